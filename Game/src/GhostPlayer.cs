/*
 * A see-through goat whose jumps are triggered from outside rather than by input, and which has
 * CanDie cleared in Init. Init stores the skins, raises the skin-change events and sets
 * CurrentPowerUp, which Start later equips through the OnEquipPowerUp handler wired in OnEnable.
 * PauseGhost and UnPauseGhost work as a pair: the first saves the velocity and makes the body
 * kinematic, and the second restores that velocity and wakes the body. DropFromObstacle plays a
 * fall-back animation and returns the body to physics so it drops.
 */
using System;
using UnityEngine;

public class GhostPlayer : Player
{
    #region Statics

    /// <summary>
    /// Holds only the velocity from the most recent PauseGhost call, so a second pause without an
    /// unpause in between overwrites it.
    /// </summary>
    private Vector2 _pausedVelocity;

    //lower opacity on the goat
    private float _transparencyFactor = 0.3f;

    #endregion

    #region Properties

    public Enums.PlayerSkinType PlayerSkin
    {
        get;
        private set;
    }
    public Enums.LevelSkinType LevelSkin
    {
        get;
        private set;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Start equips whatever CurrentPowerUp holds when it runs, so the power-up passed here takes
    /// effect through Start.
    /// </summary>
    public void Init(Enums.PlayerSkinType playerSkin, Enums.LevelSkinType levelSkin, Enums.PowerUpType powerUp)
    {
        PlayerSkin = playerSkin;
        LevelSkin = levelSkin;

        EventManager.OnLevelSkinChange(LevelSkin);
        EventManager.OnPlayerSkinChange(UnlockManager.Instance.CurrentPlayerSkin, LevelSkin);

        CurrentPowerUp = powerUp;

        CanDie = false;
    }

    public void PauseGhost()
    {
        // Pausing marks the ghost Dead, and UnPauseGhost sets it back to Running whatever state it
        // had before the pause.
        CurrentPlayerState = Enums.PlayerState.Dead;
        _goatAnimator.Stop();
        _pausedVelocity = _rigidbody.velocity;
        // The velocity is read before the body turns kinematic, so UnPauseGhost can put the motion
        // back.
        _rigidbody.isKinematic = true;
    }

    public void UnPauseGhost()
    {
        CurrentPlayerState = Enums.PlayerState.Running;
        _goatAnimator.Play();
        _rigidbody.isKinematic = false;
        _rigidbody.velocity = _pausedVelocity;
        // Wakes the body so the restored velocity is simulated straight away.
        _rigidbody.WakeUp();
    }

    #endregion

    #region Main Methods implementation

    protected override void Awake()
    {
        Type = PlayerType.Ghost;
        base.Awake();
    }

    void OnEnable()
    {
        // Both start events get the same handler pair, and OnDisable removes exactly these, so the
        // subscriptions stay balanced over repeated enable and disable.
        EventManager.OnStartGame += AddEventsToBeCalledAfterStart;
        EventManager.OnStartGame += OnPlayerStartGame;
        EventManager.OnStartJumpTutorial += AddEventsToBeCalledAfterStart;
        EventManager.OnStartJumpTutorial += OnPlayerStartGame;
        OnEquipPowerUp += EquipPowerUp;

        //more transparency!
        tk2dSprite normalSprite = _normal.GetComponent<tk2dSprite>();
        Color newColor = normalSprite.color;
        // Sets the alpha of the opaque art, so every enable gives the same 0.3.
        newColor.a = _transparencyFactor;
        normalSprite.color = newColor;

        //also this one. never forget
        tk2dSprite powerSprite = _powerUp.GetComponent<tk2dSprite>();
        newColor = powerSprite.color;
        newColor.a = _transparencyFactor;
        powerSprite.color = newColor;
    }

    void OnDisable()
    {
        EventManager.OnStartGame -= AddEventsToBeCalledAfterStart;
        EventManager.OnStartGame -= OnPlayerStartGame;
        EventManager.OnStartJumpTutorial -= AddEventsToBeCalledAfterStart;
        EventManager.OnStartJumpTutorial -= OnPlayerStartGame;
        OnEquipPowerUp -= EquipPowerUp;
    }

    void Start()
    {
        OnEquipPowerUp(CurrentPowerUp);
    }

    public override void DoTheJump()
    {
        // No grounded check or input-timing window: any call jumps unless a jump is already in
        // progress or the ghost is dead.
        if (!_movement.Jumping && !IsDead)
        {
            Grounded = false;
            _movement.Jumping = true;
            Vector2 velocity = _rigidbody.velocity;
            velocity.y = _movement.JumpSpeed;
            _rigidbody.velocity = velocity;
        }
    }

    protected override void OnCollisionStay2D(Collision2D col)
    {
        if (collider2D.isTrigger == false)
        {

            _currentContactPoints = col.contacts;
            // A floor contact marks the ghost grounded, sets the counter to 8 and restarts the
            // point combo at 0.
            if (IsFloor(_currentContactPoints))
            {
                Grounded = true;
                _movement.UngroundedCounter = 8;
                _pointCounter = 0;
            }
            // The break means only the first contact is examined; if its normal points mostly left
            // (x below -0.75), its collider name goes into the static DeathComponent[0] that
            // Player types share.
            foreach (ContactPoint2D contactPoint in _currentContactPoints)
            {
                if (contactPoint.normal.x < -0.75f)
                {
                    Player.DeathComponent[0] =
                        contactPoint.collider.name;
                }
                break;
            }
        }
    }

    protected override void DefaultStartGame()
    {
        Begin(false);
    }

    public void DropFromObstacle(DeadlyObstacle killer)
    {
        DeathInfo dropInfo = new DeathInfo();

        dropInfo.Type = DeathType.KillJumpSmackWall;
        dropInfo.AnimationName = "FallBack";

        SetAnimation(dropInfo, killer);

        // The body is switched back to non-kinematic after the animation is set, so physics drops
        // it.
        Components.rigidbody.isKinematic = false;
    }

    #endregion
}
