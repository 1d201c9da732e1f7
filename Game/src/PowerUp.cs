/*
 * Holds the behaviour shared by all power-ups. Init stores the player and its cached components,
 * then for each Has flag either binds the matching virtual method to the player's delegate or asks
 * the player to reset that piece of core gameplay, plays the equip sound and calls OnEquip. The
 * default methods reproduce plain running and jumping. The default obstacle, stuck and fall
 * handlers run the player's default death, then consume the power-up through OnUsedUp, which
 * announces None, plays the used-up sound and destroys the object.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

[Serializable]
public class PowerUp : MonoBehaviour
{
    public Enums.PowerUpType Type;

    /// <summary>
    /// In Init, each Has flag decides whether the matching method replaces the player's own
    /// behaviour.
    /// </summary>
    public bool HasJumpInput;
    public bool HasSetVelocity;
    public bool HasPerformJump;
    public bool HasCheckStuck;
    public bool HasCheckFall;
    public bool HasOnHitObstacle;
    public bool HasOnStuck;
    public bool HasOnFall;
    public bool HasOnStartGame;

    /// <summary>
    /// Init sets the player's UseGoatTrotter to the opposite of this flag.
    /// </summary>
    public bool DisableGoatTrotter;
    
    public AudioClip EquipSound;
    public AudioClip ActivateSound;
    public AudioClip UsedUpSound;

    protected Player _player;
    protected CachedComponents _components;

    public virtual void JumpInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _player.CurrentMovement.JumpTime = Time.time;
        }
    }

    public virtual void SetVelocity()
    {
        Rigidbody2D thisRigidbody = _components.rigidbody;

        thisRigidbody.velocity = new Vector2(_player.CurrentMovement.MoveSpeed, thisRigidbody.velocity.y);
    }

    public virtual void PerformJump()
    {
        Movement move = _player.CurrentMovement;
        Rigidbody2D thisRigidbody = _components.rigidbody;

        if (move.Grounded)
        {
            // A jump needs a click within 0.1 seconds, so a click at 5.00 jumps on a check at 5.05
            // but not on one at 5.15. Jumping blocks repeats until the player leaves the ground,
            // where the else branch clears it.
            if (!move.Jumping && Time.time - move.JumpTime < 0.1f)
            {
                move.Grounded = false;
                move.Jumping = true;

                Vector2 velocity = thisRigidbody.velocity; velocity.y = move.JumpSpeed;
                thisRigidbody.velocity = velocity;

                audio.Play();

                // Only the local player's jumps count toward lifetime stats.
                if (_player.Type == PlayerType.Local && LifetimeStatsManager.MyStats != null)
                    LifetimeStatsManager.MyStats.TotalJumps++;
            }
        }
        else
        {
            move.Jumping = false;
        }
    }

    public virtual void CheckFall()
    {
        //Do Nothing
    }

    public virtual void CheckStuck()
    {
        //Do Nothing
    }

    public virtual void OnEquip()
    {
        // Do nothing
    }

    /// <summary>
    /// Works the same as OnUsedUp() except that it can first raise OnUsedPowerUp.
    /// </summary>
    public virtual void OnUsedUp(bool callUsedUpEvent)
    {
        if (callUsedUpEvent && _player.OnUsedPowerUp != null)
            _player.OnUsedPowerUp(Type);

        // Announcing None lets listeners such as PowerUpInitializer equip the None setup.
        if (_player.OnEquipPowerUp != null)
            _player.OnEquipPowerUp(Enums.PowerUpType.None);

        if (UsedUpSound != null)
            SoundManager.Instance.Play(UsedUpSound);

        Destroy(gameObject);
    }

    public virtual void OnUsedUp()
    {
        if (_player.OnEquipPowerUp != null)
            _player.OnEquipPowerUp(Enums.PowerUpType.None);

        if (UsedUpSound != null)
            SoundManager.Instance.Play(UsedUpSound);

        Destroy(gameObject);
    }

    public virtual void OnHitObstacle(DeadlyObstacle obstacle)
    {
        _player.DefaultHitObstacle(obstacle);

        Debug.Log("Calling OnUsedUp from OnHitObstacle");

        OnUsedUp();
    }

    public virtual void OnStuck()
    {
        _player.DefaultStuck();
        Debug.Log("Calling OnUsedUp from OnStuck");

        OnUsedUp();
    }

    public virtual void OnFall()
    {
        _player.DefaultFall();
        Debug.Log("Calling OnUsedUp from OnFall");

        OnUsedUp();
    }

    public virtual void OnStartGame()
    {
        // Do nothing
    }

    /// <summary>
    /// Must run before any bound delegate fires, because every method here reads _player or
    /// _components. OnEquip runs last so that overrides see the bindings already in place.
    /// </summary>
    public virtual void Init(Player player)
    {
        _player = player;
        _components = _player.Components;

        // Input handling and jump execution are bound only for the local player, and every other
        // player gets the reset versions.
        bool localPlayer = _player.Type == PlayerType.Local;

        #region HOOK UP (Probably similar for most powerups)

        /* Sets up all of the input stuff and resets if a powerup doesn't need it */
        
        // JumpInput
        if (HasJumpInput && localPlayer)
            _player.JumpInput = JumpInput;        
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.JumpInput);

        if (HasSetVelocity)
            _player.SetVelocity = SetVelocity;
        else 
            _player.ResetCoreGameplay(Enums.CoreGameplay.SetVelocity);

        if (HasPerformJump && localPlayer)
            _player.PerformJump = PerformJump;        
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.PerformJump);

        if (HasCheckStuck)
            _player.CheckStuck = CheckStuck;
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.CheckStuck);

        if (HasCheckFall)
            _player.CheckFall = CheckFall;       
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.CheckFall);

        if (HasOnHitObstacle)
            _player.OnHitObstacle = OnHitObstacle;
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.OnHitObstacle);

        if (HasOnStuck)
            _player.OnStuck = OnStuck;
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.OnStuck);

        if (HasOnFall)
            _player.OnFall = OnFall;        
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.OnFall);
        
        // Unlike the other hooks, OnStartGame is added to the player's event rather than replacing
        // it.
        if (HasOnStartGame)
            _player.OnStartGame += OnStartGame;
        else
            _player.ResetCoreGameplay(Enums.CoreGameplay.OnStartGame);

        player.UseGoatTrotter = !DisableGoatTrotter;
        
        #endregion
 
        // Play the equip sound
        if (EquipSound != null)
            SoundManager.Instance.Play(EquipSound);

        // Hook up powerup-specific events
        OnEquip();
    }
}
