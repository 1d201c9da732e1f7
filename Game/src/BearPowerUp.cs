/*
 * Replaces the player's death handling with a one-time save. On a deadly obstacle hit, a fall or
 * getting stuck, it raises OnEquipPowerUp with PowerBall, spawns _wilPrefab at the goat's position
 * and hands that object's BearDeath component the player's death infos, movement, skin and death
 * type. One frame later WaitAndCallEvent passes the death on to whichever handler the player then
 * has bound for that type, raises OnUsedPowerUp and destroys this power-up. Ghost players get a
 * faded spawn and keep their own skin.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class BearPowerUp : PowerUp 
{
    [SerializeField]
    private GameObject _wilPrefab;

    /// <summary>
    /// Multiplier applied to the spawned sprite's alpha for ghost players, so an alpha of 1 becomes
    /// 0.3.
    /// </summary>
    float _transparencyFactor = 0.3f;

    public override void OnHitObstacle(DeadlyObstacle obstacle)
    {
        // Raised before the spawn so listeners such as PowerUpInitializer.ShowPowerUp can equip
        // the PowerBall setup. That rebinds the player's delegates before WaitAndCallEvent calls
        // them.
        if (_player.OnEquipPowerUp != null)
            _player.OnEquipPowerUp(Enums.PowerUpType.PowerBall);

        GameObject wil = GameObject.Instantiate(_wilPrefab, _components.goatTransform.position, Quaternion.identity);

        // set the transparency if, it's a ghost
        CheckSetGhostAlpha(wil);

        BearDeath bearDeath = wil.GetComponent<BearDeath>();
        bearDeath.WilDeath(_player.DeathInfos, _player.CurrentMovement, CurrentPlayersSkin(), obstacle.ObstacleDeathType, obstacle);

        StartCoroutine(WaitAndCallEvent(obstacle.ObstacleDeathType, obstacle));
    }

    public override void OnFall()
    {
        if (_player.OnEquipPowerUp != null)
            _player.OnEquipPowerUp(Enums.PowerUpType.PowerBall);

        GameObject wil = GameObject.Instantiate(_wilPrefab, _components.goatTransform.position, Quaternion.identity);

        // set the transparency if, it's a ghost
        CheckSetGhostAlpha(wil);

        BearDeath bearDeath = wil.GetComponent<BearDeath>();
        bearDeath.WilDeath(_player.DeathInfos, _player.CurrentMovement, CurrentPlayersSkin(), DeathType.KillFall);

        StartCoroutine(WaitAndCallEvent(DeathType.KillFall));
    }

    public override void OnStuck()
    {
        if (_player.OnEquipPowerUp != null)
            _player.OnEquipPowerUp(Enums.PowerUpType.PowerBall);

        GameObject wil = GameObject.Instantiate(_wilPrefab, _components.goatTransform.position, Quaternion.identity);

        // set the transparency if, it's a ghost
        CheckSetGhostAlpha(wil);

        BearDeath bearDeath = wil.GetComponent<BearDeath>();
        bearDeath.WilDeath(_player.DeathInfos, _player.CurrentMovement, CurrentPlayersSkin(), DeathType.KillStop);

        StartCoroutine(WaitAndCallEvent(DeathType.KillSmackWall));
    }

    public override void OnStartGame()
    {
        _components.powerUpAnimator.Play("Bear/Run");
    }
        
    void CheckSetGhostAlpha(GameObject bear)
    {
        if (_player.Type == PlayerType.Ghost)
        {
            tk2dSprite sprite = bear.GetComponentInChildren<tk2dSprite>();
            Color color = sprite.color;
            color.a *= _transparencyFactor;
            sprite.color = color;
        }
        
    }

    /// <summary>
    /// Ghost players carry their own skin. Every other player uses the skin currently selected in
    /// UnlockManager.
    /// </summary>
    Enums.PlayerSkinType CurrentPlayersSkin()
    {
        Enums.PlayerSkinType skin;
        if (_player.Type == PlayerType.Ghost)
        {
            GhostPlayer ghostPlayer = _player as GhostPlayer;
            skin = ghostPlayer.PlayerSkin;
        }
        else
        {
            skin = UnlockManager.Instance.CurrentPlayerSkin;
        }
        return skin;
    }

    IEnumerator WaitAndCallEvent(DeathType type, DeadlyObstacle obstacle = null)
    {
        yield return null;

        // KillFall goes to OnFall and both wall-smack types go to OnStuck. Any other type goes to
        // OnHitObstacle with the obstacle, which is null on the fall and stuck paths.
        switch (type)
        {
            case DeathType.KillFall:
                _player.OnFall();
                break;
            case DeathType.KillSmackWall:
            case DeathType.KillJumpSmackWall:
                _player.OnStuck();
                break;
            default:
                _player.OnHitObstacle(obstacle);
                break;
        }

        if (_player.OnUsedPowerUp != null)
            _player.OnUsedPowerUp(Type);

        Destroy(gameObject);
    }
}
