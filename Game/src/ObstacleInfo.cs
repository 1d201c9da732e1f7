/*
 * Shared data for one obstacle; DeadlyObstacle fills it and changes it at night.
 */
using UnityEngine;

public class ObstacleInfo
{
    public NightType Night;

    public DeathType Death;

    public ObstacleType Obstacle;

    public Transform Trans;

    public PointAwarder PointAward;

    public tk2dSprite Sprite;

    public tk2dSpriteAnimator Animator;
}
