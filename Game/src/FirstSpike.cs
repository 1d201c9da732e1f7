/*
 * Variant of DeadlyObstacle for the first spike, which only reacts to a running local player. With
 * no power-up it records a fixed cause of death, reports the hit and unlocks an achievement. With
 * the Bear power-up it only switches off its collider and reports the hit. Any other power-up
 * passes through without effect.
 */
using UnityEngine;
using Enums;

public class FirstSpike : DeadlyObstacle
{
    public override void OnTriggerEnter2D(Collider2D other)
    {
        if (!(ObstacleDeathType == DeathType.None))
        {
            LocalPlayer player;
            if ((player = other.GetComponent<LocalPlayer>()) != null)
            {
                switch (player.CurrentPlayerState)
                {
                    case PlayerState.Running:
                        switch (player.CurrentPowerUp)
                        {
                            case PowerUpType.Bear:
                                // disable collider so bear doesn't bounce back down
                                // bear still collides with the floor, however, cause of death is different - floor vs ceiling.
                                collider2D.enabled = false;
                                // With Bear the cause of death is not recorded here, because the
                                // floor records it instead.
                                player.OnHitObstacle.Invoke(this);
                                break;
                            case PowerUpType.None:
                                DetermineCauseOfDeath(player);
                                player.OnHitObstacle.Invoke(this);
                                SocialMediaManager.Instance.UnlockAchievement(Achievement.YoureGoingToGoFarKid, true);
                                break;
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// The base class method is private, so this is a separate method and the call above uses it.
    /// It stores the root name as is, with no "(Clone)" trimming.
    /// </summary>
    private void DetermineCauseOfDeath(LocalPlayer player)
    {
        if (!player.IsDead) //retain topmost obstacle retrieval
        {
            string death = "spike_floor";
            string root = transform.root.name;

            Player.DeathComponent[0] = root;
            Player.DeathComponent[1] = name;
            Player.CauseOfDeath = death;

            
        }
    }
}
