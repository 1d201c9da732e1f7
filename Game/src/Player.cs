/*
 * Drives a 2D runner character. Once the game starts, three coroutines run it: one sets forward
 * velocity every physics step, one polls jump input and vertical direction every frame, and one
 * tests every few physics frames whether the player has stalled or dropped below a fall line. Most
 * behaviours sit in public delegate fields that Awake and ResetCoreGameplay point at default
 * methods, so other code can swap them. Collision and trigger callbacks keep the grounded flag and
 * the fall threshold current, and changes in grounding raise events that switch the run and jump
 * clips. A stall, a fall or an obstacle hit leads to KillLocal, which picks a DeathInfo from the
 * serialized array, applies its position, physics, animation and cause-of-death settings, and then
 * calls BecomeDead, which ends the coroutine loops.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Pairs a combo level with its sounds and colour. AwardPoint returns one of these, but the base
/// implementation returns null.
/// </summary>
[System.Serializable]
public class PointComboLevel
{
    public int Level;
    public AudioClip Sound;
    public AudioClip ZombieSound;
    public Color Color = Color.white;
}

/// <summary>
/// Motion state shared by Player's coroutines and collision callbacks. MoveSpeed and JumpSpeed
/// start at the ORIG constants, and Begin resets MoveSpeed back to ORIGMOVESPEED.
/// </summary>
[System.Serializable]
public class Movement
{
    public const float ORIGMOVESPEED = 10f;
    public const float ORIGJUMPSPEED = 18f;
    public const float JUMPBUFFERINSECS = 0.1f;
    /// <summary>
    /// Number of fixed frames IntermittentFixedUpdateRoutine waits between checks, so DetectStuck
    /// compares x positions 4 physics steps apart.
    /// </summary>
    public const int STUCKCHECKTHRESHOLD = 4;
    public float JumpTime;
    /// <summary>
    /// Refilled to 8 by OnCollisionStay2D on every floor contact and counted down by
    /// CheckForUngroundedByFall. Grounded turns false only when it reaches zero.
    /// </summary>
    public int UngroundedCounter;
    public bool Jumping;
    public bool TappedTwice;
    public Vector3 LastPosition;
    public Vector3 LastStuckCheckPosition;
    private bool _grounded = true;
    public float MoveSpeed = ORIGMOVESPEED;
    public float JumpSpeed = ORIGJUMPSPEED;
    public Enums.YDirection CurrentYDirection = Enums.YDirection.Constant;

    /// <summary>
    /// Plain storage only; the grounding events are raised by Player.Grounded, not here.
    /// </summary>
    public bool Grounded
    {
        get { return _grounded; }
        set
        {
            if (value != _grounded) _grounded = value;
        }
    }
}

[System.Serializable]
public class FallInfo
{
    /// <summary>
    /// Added to a platform's y to get the fall line; for example, a block at y 2 gives a threshold
    /// of 1.5.
    /// </summary>
    public const float JUMPBUFFER = -0.5f;
    /// <summary>
    /// Holds the default 0 until GetNextYFall first sets it, so until then any y below 0 counts as
    /// a fall.
    /// </summary>
    public float FallThreshold;
    public string NextLevelComponent;
    /// <summary>
    /// y of the next block when that block is higher. DetectFall lifts FallThreshold to this value
    /// minus 0.5 once the player climbs above it, and GetNextYFall puts back 10 otherwise.
    /// </summary>
    public float HigherPlatformFallThreshold = 10;
}

/// <summary>
/// Only parentTransform is filled in by Awake. goatTransform, goatAnimator and rigidbody are read
/// directly by LateUpdate, RunVelocity and the death steps, so they must be assigned elsewhere,
/// such as in the inspector.
/// </summary>
[System.Serializable]
public class CachedComponents
{
    public Transform parentTransform;
    public Transform goatTransform;
    public Transform powerUpTransform;
    public Rigidbody2D rigidbody;
    public Collider2D collider;
    public Renderer renderer;
    public tk2dSpriteAnimator goatAnimator;
    public tk2dSpriteAnimator powerUpAnimator;
    public tk2dSprite powerUpSprite;
}

/// <summary>
/// One configured reaction to a death type. GetDeathInfo returns the first array entry whose Type
/// matches, and each Set*, ApplyForce and WaitForGround flag decides whether its paired value is
/// used.
/// </summary>
[System.Serializable]
public class DeathInfo
{
    public string Description;
    public DeathType Type;
    public Vector3 Offset;
    public bool SetVelocity;
    public Vector2 Velocity;
    public bool SetAngularVelocity;
    public float AngularVelocity;
    public string AnimationName;
    public bool ApplyForce;
    public Vector2 Force;
    public bool WaitForGround;
    public string CauseOfDeath;
    /// <summary>
    /// StopPlayer writes this to the rigidbody on every death, so false actively makes the body
    /// non-kinematic.
    /// </summary>
    public bool BecomeKinematic = true;
    public bool CameraFollow = true;
    public bool ShakePlayer = true;
}

/// <summary>
/// Stop, AwardPoint, DefaultStartGame, HandleJumpInput and DoTheJump do nothing here, so jumping
/// and start-of-game behaviour come only from subclasses or from reassigned delegates.
/// </summary>
public class Player : MonoBehaviour
{
    [SerializeField]
    protected LayerMask _whatIsGround;
    [SerializeField]
    protected GameObject _normal;
    [SerializeField]
    protected GameObject _powerUp;
    [SerializeField]
    protected DeathInfo[] _deathInfos;
    [SerializeField]
    protected GameObject _smoke;
    [SerializeField]
    protected AudioClip _jumpSmackWallLand;
    /// <summary>
    /// The CurrentPlayerState setter copies the old value into _lastPlayerState on every set, even
    /// when the new value equals the old one.
    /// </summary>
    protected Enums.PlayerState _currentPlayerState;
    protected Enums.PlayerState _lastPlayerState;
    [SerializeField]
    protected AnimationCurve _deathVibrateProfile = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.1f);

    /// <summary>
    /// HandlePhysics touches the camera only while this is non-null.
    /// </summary>
    protected CameraRunnerScript _cameraRunner;

    public PlayerType Type;
    protected Movement _movement = new Movement();
    protected FallInfo _fallInfo = new FallInfo();
    public CachedComponents Components = new CachedComponents();
    public AudioClip KillObstacle;

    protected Rigidbody2D _rigidbody;
    protected tk2dSpriteAnimator _goatAnimator;
    protected tk2dSpriteAnimator _powerUpAnimator;

    protected ContactPoint2D[] _currentContactPoints;
    protected int _pointCounter;

    public Enums.PowerUpType CurrentPowerUp;
    /// <summary>
    /// Vertical bob for each frame of the run clip, indexed by the animator's current frame in
    /// LateUpdate. A run clip with more than 4 frames would index past the end of this array.
    /// </summary>
    protected float[] _yRunAnimationOffsets = new float[4] { 0.0f, 0.15f, 0.25f, 0.15f };
    public string RunAnimation = "Run";
    public string JumpAnimation = "Jump";

    /// <summary>
    /// Swappable behaviour slots. Awake assigns the defaults, ResetCoreGameplay restores them, and
    /// every call site in this class checks for null, so a null slot skips that step.
    /// </summary>
    public System.Action JumpInput;
    public System.Action SetVelocity;
    public System.Action PerformJump;
    public System.Action CheckFall;
    public System.Action CheckStuck;
    public System.Action<DeadlyObstacle> OnHitObstacle;
    public System.Action OnFall;
    public System.Action OnStuck;
    public System.Action OnStartGame;
    public System.Action<Enums.PowerUpType> OnEquipPowerUp;
    public System.Action<Enums.PowerUpType> OnUsedPowerUp;
    /// <summary>
    /// Raised by the Grounded setter only when the value actually changes.
    /// </summary>
    public System.Action OnBecameGrounded;
    public System.Action OnBecameUngrounded;

    public bool UseGoatTrotter { get; set; }
    public bool IsDead
    {
        get
        {
            return _currentPlayerState == Enums.PlayerState.Dead;
        }
    }
    public bool CanDie { get; set; }
    public bool Jumping
    {
        get
        {
            return _movement.Jumping;
        }
    }
    public bool UsedDoubleTap
    {
        get;
        set;
    }
    public Enums.PlayerState CurrentPlayerState
    {
        get
        {
            return _currentPlayerState;
        }
        set
        {
            _lastPlayerState = _currentPlayerState;
            _currentPlayerState = value;
        }
    }
    public DeathInfo[] DeathInfos
    {
        get
        {
            return _deathInfos;
        }
    }
    public Movement CurrentMovement
    {
        get
        {
            return _movement;
        }
    }

    /// <summary>
    /// Static, so all Player instances share these. SetCauseOfDeath writes them, and every Awake
    /// replaces DeathComponent with a new two-slot array.
    /// </summary>
    public static string CauseOfDeath { get; set; }
    public static string[] DeathComponent { get; set; }

    public bool Grounded
    {
        get { return _movement.Grounded; }
        protected set
        {
            // The events fire only on a real change. Becoming grounded also clears Jumping, which
            // lets later floor contacts in OnCollisionStay2D ground the player again.
            if (value != _movement.Grounded)
            {
                _movement.Grounded = value;
                if (value)
                {
                    if (OnBecameGrounded != null) OnBecameGrounded();
                    _movement.Jumping = false;
                }
                else
                {
                    if (OnBecameUngrounded != null) OnBecameUngrounded();
                }
            }
        }
    }

    /// <summary>
    /// Starts the run, optionally with an immediate jump. JumpTime is stamped before DoTheJump is
    /// called. Horizontal speed is then reset to ORIGMOVESPEED while the current vertical velocity
    /// is kept, and the ungrounded counter is cleared.
    /// </summary>
    public void Begin(bool jump)
    {
        if (jump)
        {
            CheckStatePlayAnimation(JumpAnimation);
            _movement.JumpTime = Time.time;
            DoTheJump();
        }
        else
        {
            CheckStatePlayAnimation(RunAnimation);
        }
        _movement.MoveSpeed = Movement.ORIGMOVESPEED;
        _rigidbody.velocity = new Vector2(_movement.MoveSpeed, rigidbody2D.velocity.y);
        _movement.UngroundedCounter = 0;
    }

    public virtual void Stop()
    {

    }

    public virtual PointComboLevel AwardPoint()
    {
        return null;
    }

    /// <summary>
    /// All restores the same nine defaults that Awake assigns, and each other value restores one
    /// slot. With no arguments nothing changes, and duplicate values simply assign the same default
    /// again.
    /// </summary>
    public void ResetCoreGameplay(params Enums.CoreGameplay[] toReset)
    {
        foreach (Enums.CoreGameplay reset in toReset)
        {
            switch (reset)
            {
                case Enums.CoreGameplay.All:
                    CheckFall = DetectFall;
                    CheckStuck = DetectStuck;
                    JumpInput = HandleJumpInput;
                    PerformJump = DoTheJump;
                    SetVelocity = RunVelocity;
                    OnFall = DefaultFall;
                    OnStuck = DefaultStuck;
                    OnHitObstacle = DefaultHitObstacle;
                    OnStartGame = DefaultStartGame;
                    break;
                case Enums.CoreGameplay.CheckFall:
                    CheckFall = DetectFall;
                    break;
                case Enums.CoreGameplay.CheckStuck:
                    CheckStuck = DetectStuck;
                    break;
                case Enums.CoreGameplay.JumpInput:
                    JumpInput = HandleJumpInput;
                    break;
                case Enums.CoreGameplay.PerformJump:
                    PerformJump = DoTheJump;
                    break;
                case Enums.CoreGameplay.SetVelocity:
                    SetVelocity = RunVelocity;
                    break;
                case Enums.CoreGameplay.OnFall:
                    OnFall = DefaultFall;
                    break;
                case Enums.CoreGameplay.OnStuck:
                    OnStuck = DefaultStuck;
                    break;
                case Enums.CoreGameplay.OnHitObstacle:
                    OnHitObstacle = DefaultHitObstacle;
                    break;
                case Enums.CoreGameplay.OnStartGame:
                    OnStartGame = DefaultStartGame;
                    break;
            }
        }
    }

    /// <summary>
    /// Caches components and installs the default delegates before any coroutine reads them.
    /// _normal and _powerUp must each carry a sprite animator.
    /// </summary>
    protected virtual void Awake()
    {
        Components.parentTransform = transform;
        _rigidbody = rigidbody2D;
        _goatAnimator = _normal.GetComponent<tk2dSpriteAnimator>();
        _powerUpAnimator = _powerUp.GetComponent<tk2dSpriteAnimator>();
        JumpInput = HandleJumpInput;
        SetVelocity = RunVelocity;
        PerformJump = DoTheJump;
        CheckFall = DetectFall;
        CheckStuck = DetectStuck;
        OnStartGame = DefaultStartGame;
        OnHitObstacle = DefaultHitObstacle;
        OnFall = DefaultFall;
        OnStuck = DefaultStuck;
        _movement.LastPosition = Components.parentTransform.position;
        _movement.LastStuckCheckPosition = Components.parentTransform.position;
        DeathComponent = new string[2];
        UseGoatTrotter = true;
    }

    /// <summary>
    /// Runs each frame after Update. While trotting on the ground, it sets goatTransform's local y
    /// from the offsets table; for example, frame 2 gives y 0.25. Otherwise it snaps goatTransform
    /// back to the origin, but only when no power-up is equipped.
    /// </summary>
    private void LateUpdate()
    {
        if (UseGoatTrotter && CurrentPlayerState == Enums.PlayerState.Running && Grounded)
        {
            Vector3 pos = Components.goatTransform.localPosition;
            Components.goatTransform.localPosition = new Vector3(
                pos.x,
                0 + _yRunAnimationOffsets[Components.goatAnimator.CurrentFrame],
                pos.z
            );
        }
        else if (CurrentPowerUp == Enums.PowerUpType.None)
        {
            Components.goatTransform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Hooked to both grounding events. It plays Run on the ground or Jump in the air, unless the
    /// player is dead or that clip is already current, so a clip is never restarted.
    /// </summary>
    protected void SetJumpRunAnimation()
    {
        if (Grounded && CurrentPlayerState != Enums.PlayerState.Dead && _goatAnimator.CurrentClip.name != RunAnimation)
        {
            CheckStatePlayAnimation(RunAnimation);
        }
        else if (!Grounded && CurrentPlayerState != Enums.PlayerState.Dead && _goatAnimator.CurrentClip.name != JumpAnimation)
        {
            CheckStatePlayAnimation(JumpAnimation);
        }
    }

    /// <summary>
    /// When paused, the animator is stopped instead of starting the clip, so callers need not check
    /// for pause themselves.
    /// </summary>
    protected void CheckStatePlayAnimation(string clipName)
    {
        switch (_currentPlayerState)
        {
            case Enums.PlayerState.Paused:
                _goatAnimator.Stop();
                break;
            default:
                _goatAnimator.Play(clipName);
                break;
        }
    }

    protected void ResetLocalPosition()
    {
        if (UseGoatTrotter && CurrentPlayerState == Enums.PlayerState.Running)
        {
            Components.goatTransform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// The timer drops by twice the frame time each frame, so a start value of 1.0 lasts about 0.5
    /// seconds. Each frame's offset points in a random direction, with a length equal to the curve
    /// value at the remaining time multiplied by a random factor.
    /// </summary>
    protected IEnumerator BodyShake(float shakeTimer)
    {
        while (shakeTimer > 0)
        {
            shakeTimer -= Time.deltaTime / 0.5f;
            Vector3 vibrateOffset = Vector3.zero;
            float magnitude = _deathVibrateProfile.Evaluate(shakeTimer) * Random.value;
            float angle = Random.value * Mathf.PI * 2.0f;
            vibrateOffset.x += Mathf.Cos(angle) * magnitude;
            vibrateOffset.y += Mathf.Sin(angle) * magnitude;
            _goatAnimator.transform.localPosition = vibrateOffset;
            yield return null;
        }
    }

    /// <summary>
    /// Each call adds one more subscription, so pair each call with RemoveEventsToBeDoneAfterDeath,
    /// which removes the same three handlers.
    /// </summary>
    protected void AddEventsToBeCalledAfterStart()
    {
        OnBecameGrounded += SetJumpRunAnimation;
        OnBecameUngrounded += SetJumpRunAnimation;
        OnBecameUngrounded += ResetLocalPosition;
    }

    /// <summary>
    /// The state is set to Running before the coroutines start. Each coroutine loops only while not
    /// Dead, and DetectStuck counts a stall only while Running.
    /// </summary>
    protected void OnPlayerStartGame()
    {
        CurrentPlayerState = Enums.PlayerState.Running;
        StartCoroutine(CoreUpdateRoutine());
        StartCoroutine(CoreFixedUpdateRoutine());
        StartCoroutine(IntermittentFixedUpdateRoutine());
        if (OnStartGame != null) OnStartGame();
    }

    /// <summary>
    /// The info argument is not read; only the three subscriptions are removed.
    /// </summary>
    protected void RemoveEventsToBeDoneAfterDeath(DeathInfo info)
    {
        OnBecameGrounded -= SetJumpRunAnimation;
        OnBecameUngrounded -= SetJumpRunAnimation;
        OnBecameUngrounded -= ResetLocalPosition;
    }

    protected void EquipPowerUp(Enums.PowerUpType powerUp)
    {
        CurrentPowerUp = powerUp;
    }

    /// <summary>
    /// Lets the obstacle choose the death type. DefaultFall and DefaultStuck instead pass fixed
    /// types, which DetermineDeathType may refine.
    /// </summary>
    public void DefaultHitObstacle(DeadlyObstacle killer)
    {
        KillLocal(killer.ObstacleDeathType, killer);
    }

    public void DefaultFall()
    {
        KillLocal(death: DeathType.KillFall);
    }

    public void DefaultStuck()
    {
        KillLocal(death: DeathType.KillStop);
    }

    protected virtual void DefaultStartGame()
    {

    }

    /// <summary>
    /// Reads jump input and then classifies vertical motion, once per frame, until a frame begins
    /// with the player dead.
    /// </summary>
    protected IEnumerator CoreUpdateRoutine()
    {
        while (!IsDead)
        {
            if (JumpInput != null) JumpInput();
            GetYDirection(Components.parentTransform.position.y, _movement);
            yield return null;
        }
    }

    /// <summary>
    /// Compares the current y with the last recorded y using a dead zone of 0.02. A rise of 0.05
    /// gives Rising, and a change of 0.01 either way gives Constant. LastPosition is then read from
    /// the transform, not from the argument.
    /// </summary>
    protected void GetYDirection(float currentYPosition, Movement movement)
    {
        if ((currentYPosition - movement.LastPosition.y) > 0.02)
        {
            movement.CurrentYDirection = Enums.YDirection.Rising;
        }
        else if ((currentYPosition - movement.LastPosition.y) < -0.02)
        {
            movement.CurrentYDirection = Enums.YDirection.Falling;
        }
        else
        {
            movement.CurrentYDirection = Enums.YDirection.Constant;
        }
        movement.LastPosition = Components.parentTransform.position;
    }

    protected virtual void HandleJumpInput()
    {

    }

    public virtual void DoTheJump()
    {

    }

    /// <summary>
    /// Calls SetVelocity once per physics step. Subclasses can override the whole loop.
    /// </summary>
    protected virtual IEnumerator CoreFixedUpdateRoutine()
    {
        while (!IsDead)
        {
            if (SetVelocity != null) SetVelocity();
            else Debug.Log("SetVelocity event is null!");
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Waits STUCKCHECKTHRESHOLD fixed frames between checks. Stuck is tested before fall within
    /// each round.
    /// </summary>
    protected IEnumerator IntermittentFixedUpdateRoutine()
    {
        while (!IsDead)
        {
            yield return StartCoroutine(this.WaitForFixedFrames(Movement.STUCKCHECKTHRESHOLD));
            if (CheckStuck != null) CheckStuck();
            if (CheckFall != null) CheckFall();
        }
    }

    /// <summary>
    /// Replaces x velocity with MoveSpeed each step but keeps the current y, so gravity and jumps
    /// still act.
    /// </summary>
    protected void RunVelocity()
    {
        _rigidbody.velocity = new Vector2(_movement.MoveSpeed, Components.rigidbody.velocity.y);
    }

    /// <summary>
    /// Both x values are rounded to two decimals, so a move such as 3.141 to 3.144 (both 3.14)
    /// counts as no movement over the interval.
    /// </summary>
    protected void DetectStuck()
    {
        bool isPositionSame = Round(Components.parentTransform.position.x, 2) == Round(_movement.LastStuckCheckPosition.x, 2);
        // The player counts as stuck only while Running, on the ground (a wall in front) as in the
        // air (against a wall's side).
        bool isStuck = isPositionSame && (_currentPlayerState == Enums.PlayerState.Running);
        if (isStuck && (OnStuck != null)) OnStuck();
        // Updated whether or not the player was stuck, so each check compares only against the
        // previous check.
        _movement.LastStuckCheckPosition = Components.parentTransform.position;
    }

    /// <summary>
    /// When the player climbs above HigherPlatformFallThreshold, the fall line is raised to that
    /// height minus 0.5; the inequality guard skips writing it again once it is set. For example, a
    /// higher block at 4 and a player at 4.2 give a threshold of 3.5, so a later y of 3.4 triggers
    /// OnFall.
    /// </summary>
    protected void DetectFall()
    {
        float playerHeightRunning = Components.parentTransform.position.y;
        if (_fallInfo.FallThreshold != _fallInfo.HigherPlatformFallThreshold + FallInfo.JUMPBUFFER && playerHeightRunning > _fallInfo.HigherPlatformFallThreshold)
        {
            _fallInfo.FallThreshold = _fallInfo.HigherPlatformFallThreshold + FallInfo.JUMPBUFFER;
        }
        if (playerHeightRunning < _fallInfo.FallThreshold)
        {
            if (OnFall != null) OnFall();
        }
    }

    /// <summary>
    /// Does nothing unless CanDie, and returns early when no DeathInfo matches or the match has
    /// type None. The steps run in a fixed order: shake, reposition, rigidbody setup, animation,
    /// force and camera, cause of death. Only after all of them is BecomeDead called, and only if
    /// the player is not already dead.
    /// </summary>
    protected virtual void KillLocal(DeathType death = DeathType.None, DeadlyObstacle killer = null)
    {
        if (CanDie)
        {
            DeathInfo infoOfDeath = GetDeathInfo(death, killer);
            if (infoOfDeath == null || infoOfDeath.Type == DeathType.None) return;
            if (infoOfDeath.ShakePlayer) StartCoroutine(BodyShake(1.0f));
            SetPosition(infoOfDeath, killer);
            StopPlayer(infoOfDeath, killer);
            SetAnimation(infoOfDeath, killer);
            HandlePhysics(infoOfDeath);
            SetCauseOfDeath(infoOfDeath.Type);
            if (!IsDead) BecomeDead(infoOfDeath);
        }
    }

    /// <summary>
    /// Maps a requested death to the type to look up. KillStop depends on height above ground: 0.6
    /// gives KillSmackWall, while 1.0 or no ground below (infinity) gives KillJumpSmackWall.
    /// KillFloor gives KillObstacleInFront while vertical motion is Constant and KillObstacleInBack
    /// otherwise. Once dead, KillFloor gives InBack only for a non-kinematic body and None
    /// otherwise.
    /// </summary>
    private DeathType DetermineDeathType(DeathType death, DeadlyObstacle killer)
    {
        switch (death)
        {
            case DeathType.None:
                return DeathType.None;
            case DeathType.KillFall:
                return DeathType.KillFall;
            case DeathType.KillStop:
                float distToGround = DistanceToGround();
                if (distToGround <= 0.75f)
                {
                    return DeathType.KillSmackWall;
                }
                return DeathType.KillJumpSmackWall;
            case DeathType.KillCeiling:
                return DeathType.KillCeiling;
            case DeathType.KillFloor:
                float dist = DistanceToGround();
                if (IsDead == false)
                {
                    return (_movement.CurrentYDirection == Enums.YDirection.Constant || (dist <= 0.5f && _movement.CurrentYDirection == Enums.YDirection.Constant)) ? DeathType.KillObstacleInFront : DeathType.KillObstacleInBack;
                }
                else if (IsDead == true && _rigidbody.isKinematic == false)
                {
                    return DeathType.KillObstacleInBack;
                }

                break;
            case DeathType.KillLeft:
            case DeathType.KillNightFloor:
            case DeathType.KillNightCeiling:
            case DeathType.KillNightDoubleRight:
            case DeathType.KillNightDoubleLeft:
            case DeathType.Missile:
                // These types take the obstacle's own type, so killer must be non-null for them.
                return killer.ObstacleDeathType;
            default:
                return death;
        }
        return DeathType.None;
    }

    /// <summary>
    /// Linear search in which the first entry with the resolved type wins. A null result is treated
    /// by KillLocal as no death.
    /// </summary>
    protected DeathInfo GetDeathInfo(DeathType type, DeadlyObstacle killer)
    {
        DeathType deathType = DetermineDeathType(type, killer);
        for (int i = 0; i < _deathInfos.Length; i++)
        {
            if (_deathInfos[i].Type == deathType)
            {
                return _deathInfos[i];
            }
        }
        return null;
    }

    /// <summary>
    /// With a killer, the player is first moved to the killer's position plus the info's offset.
    /// goatTransform's local offset (when trotting) and its rotation are reset either way.
    /// </summary>
    protected void SetPosition(DeathInfo info, DeadlyObstacle killer)
    {
        if (killer != null)
        {
            AlignWilToDeath(killer.transform.position, info.Offset);
        }
        if (UseGoatTrotter) Components.goatTransform.localPosition = Vector3.zero;
        Components.goatTransform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Velocity and angular velocity are written only when their flags are set; otherwise the body
    /// keeps its current motion.
    /// </summary>
    protected void StopPlayer(DeathInfo info, DeadlyObstacle killer)
    {
        Components.rigidbody.isKinematic = info.BecomeKinematic;
        if (info.SetVelocity)
        {
            Components.rigidbody.velocity = info.Velocity;
        }
        if (info.SetAngularVelocity)
        {
            Components.rigidbody.angularVelocity = info.AngularVelocity;
        }
    }

    /// <summary>
    /// Plays the info's clip even while paused. Missile deaths spawn the smoke prefab as a child at
    /// local z -1, start its Smoke, and remove the killer. Night deaths let the killer play its own
    /// animation and pass IsDead, which is still false on a first death because BecomeDead runs
    /// later.
    /// </summary>
    protected void SetAnimation(DeathInfo info, DeadlyObstacle killer)
    {
        _goatAnimator.Play(info.AnimationName);
        switch (info.Type)
        {
            case DeathType.Missile:
                GameObject smoke = Instantiate(_smoke);
                smoke.transform.parent = transform;
                smoke.transform.localPosition = new Vector3(0, 0, -1);
                smoke.GetComponent<ScoreThresholdFlames>().Smoke.Play();
                killer.KillObstacle(LocalPlayer.Instance, false);
                break;
            case DeathType.KillNightFloor:
            case DeathType.KillNightCeiling:
            case DeathType.KillNightDoubleRight:
            case DeathType.KillNightDoubleLeft:
                killer.PlayDeathAnimation(IsDead);
                break;
        }
    }

    protected void HandlePhysics(DeathInfo info)
    {
        if (_cameraRunner != null) _cameraRunner.Follow = info.CameraFollow;
        if (info.ApplyForce)
        {
            Debug.Log("Adding this force" + info.Force);
            Components.rigidbody.AddForce(info.Force);
        }
        if (info.WaitForGround)
        {
            StartCoroutine(WaitForGround());
        }
    }

    /// <summary>
    /// Only falls and the two wall smacks record a cause; other types leave the previous static
    /// values. A fall stores the block name chosen by GetNextYFall. The wall smacks keep slot 0 as
    /// last written by OnCollisionStay2D.
    /// </summary>
    private void SetCauseOfDeath(DeathType type)
    {
        switch (type)
        {
            case DeathType.KillFall:
                CauseOfDeath = "Fall";
                DeathComponent[0] = _fallInfo.NextLevelComponent;
                DeathComponent[1] = null;
                break;
            case DeathType.KillSmackWall:
                CauseOfDeath = "Smack_Wall";
                DeathComponent[1] = null;
                break;
            case DeathType.KillJumpSmackWall:
                CauseOfDeath = "Jump_Smack_Wall";
                DeathComponent[1] = null;
                break;
        }
    }

    /// <summary>
    /// x and y use the raw offset, but z uses the offset scaled component-wise by ControlForZFlip.
    /// For example, a scale of (1,1,-1) with offset z 1 gives a z one unit below the collider's z.
    /// </summary>
    private void AlignWilToDeath(Vector3 colliderPosition, Vector3 offset)
    {
        Vector3 position = Components.parentTransform.position;
        position.x = colliderPosition.x + offset.x;
        position.y = colliderPosition.y + offset.y;
        offset = Vector3.Scale(offset, CameraRunnerScript.Instance.ControlForZFlip);
        position.z = colliderPosition.z + offset.z;
        Components.parentTransform.position = position;
    }

    /// <summary>
    /// Waits up to 2.5 seconds in total: first, if grounded at the start, for the player to leave
    /// the ground, then for it to land. On landing it stops all motion, plays Land and plays the
    /// landing sound. If the time runs out first, nothing happens.
    /// </summary>
    private IEnumerator WaitForGround()
    {
        float waitCounter = 2.5f;
        if (Grounded)
        {
            while (Grounded)
            {
                waitCounter -= Time.deltaTime;
                if (waitCounter < 0) { yield break; }
                yield return null;
            }
        }
        while (!Grounded)
        {
            waitCounter -= Time.deltaTime;
            if (waitCounter < 0) { yield break; }
            yield return null;
        }
        _rigidbody.velocity = Vector2.zero;
        _rigidbody.angularVelocity = 0f;
        CheckStatePlayAnimation("Land");
        SoundManager.Instance.Play(_jumpSmackWallLand, false);
    }

    protected virtual void BecomeDead(DeathInfo info)
    {
        CurrentPlayerState = Enums.PlayerState.Dead;
    }

    /// <summary>
    /// Only triggers tagged BlockEnd update fall data, and the trigger's parent is expected to be
    /// one of the on-screen blocks.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "BlockEnd") GetNextYFall(other, _fallInfo);
    }

    /// <summary>
    /// Finds the block that owns the trigger in BlocksOnScreen and sets the fall line from it or
    /// from the next block. For the last block, the line is this block's y minus 0.5. When the next
    /// block is higher, the line stays at this block's height minus 0.5 and the next block's y
    /// becomes HigherPlatformFallThreshold. Otherwise the next block sets the line; for example,
    /// blocks at y 2 then 1 give 0.5.
    /// </summary>
    private void GetNextYFall(Collider2D other, FallInfo fall)
    {
        for (int i = 0; i < Interface.Instance.BlocksOnScreen.Count; i++)
        {
            if (Interface.Instance.BlocksOnScreen[i] == other.transform.parent.gameObject)
            {
                if ((i + 1) == Interface.Instance.BlocksOnScreen.Count)
                {
                    fall.NextLevelComponent = Interface.Instance.BlocksOnScreen[i].name;
                    fall.FallThreshold = Interface.Instance.BlocksOnScreen[i].transform.position.y + FallInfo.JUMPBUFFER;
                    return;
                }
                else if ((Interface.Instance.BlocksOnScreen[i + 1].transform.position.y - Interface.Instance.BlocksOnScreen[i].transform.position.y) > 0)
                {
                    fall.NextLevelComponent = Interface.Instance.BlocksOnScreen[i].name;
                    fall.HigherPlatformFallThreshold = Interface.Instance.BlocksOnScreen[i + 1].transform.position.y;
                    fall.FallThreshold = Interface.Instance.BlocksOnScreen[i].transform.position.y + FallInfo.JUMPBUFFER;
                    return;
                }
                else
                {
                    fall.NextLevelComponent = Interface.Instance.BlocksOnScreen[i + 1].name;
                    fall.HigherPlatformFallThreshold = 10;
                    fall.FallThreshold = Interface.Instance.BlocksOnScreen[i + 1].transform.position.y + FallInfo.JUMPBUFFER;
                    return;
                }
            }
        }
        // Reached only when the parent is not in the list, in which case FallThreshold is left
        // unchanged.
        fall.HigherPlatformFallThreshold = 10;
    }

    /// <summary>
    /// Skipped while the player's collider is a trigger. A floor contact while not jumping grounds
    /// the player, clears _pointCounter and refills the counter to 8, so ungrounding needs eight
    /// fixed steps with no floor contact. The loop breaks after its first pass, so only the first
    /// contact point can record a wall name in DeathComponent[0].
    /// </summary>
    protected virtual void OnCollisionStay2D(Collision2D col)
    {
        if (collider2D.isTrigger) { return; }
        _currentContactPoints = col.contacts;
        if (!Jumping && IsFloor(_currentContactPoints))
        {
            Grounded = true;
            _movement.UngroundedCounter = 8;
            _pointCounter = 0;
        }
        foreach (ContactPoint2D point in _currentContactPoints)
        {
            if (point.normal.x < -0.75f) { DeathComponent[0] = point.collider.name; }
            break;
        }
    }

    /// <summary>
    /// A contact counts as floor only if its normal points almost straight up, meaning y above
    /// 0.95, which is within about 18 degrees of vertical.
    /// </summary>
    protected bool IsFloor(ContactPoint2D[] contacts)
    {
        foreach (ContactPoint2D contact in contacts)
        {
            if (contact.normal.y > 0.95f) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Starts a countdown on each exit while grounded. Extra copies end as soon as another copy
    /// changes the counter.
    /// </summary>
    void OnCollisionExit2D(Collision2D col)
    {
        if (Grounded)
        {
            StartCoroutine(CheckForUngroundedByFall());
        }
    }

    /// <summary>
    /// Lowers the counter by one per fixed step as long as nothing else changes it. A floor contact
    /// that refills it, or Grounded already being false, ends the coroutine, so Grounded flips to
    /// false only after 8 steps with no floor contact.
    /// </summary>
    private IEnumerator CheckForUngroundedByFall()
    {
        int lastUngroundedCounter = _movement.UngroundedCounter;
        while (_movement.UngroundedCounter > 0)
        {
            if (lastUngroundedCounter == _movement.UngroundedCounter && Grounded)
            {
                _movement.UngroundedCounter -= 1;
            }
            else
            {
                yield break;
            }
            lastUngroundedCounter = _movement.UngroundedCounter;
            yield return new WaitForFixedUpdate();
        }
        Grounded = false;
    }

    /// <summary>
    /// Returns true when rising faster than 5 units per second. Every true result also raises the
    /// close-call event and asks for the achievement unlock.
    /// </summary>
    public bool JumpUpInvulnerable()
    {
        if (_rigidbody.velocity.y > 5)
        {
            if (EventManager.OnCloseCall != null) EventManager.OnCloseCall();
            SocialMediaManager.Instance.UnlockAchievement(Achievement.TheyAlmostGoatMe, true, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Casts straight down from the player's pivot against ground layers only. The distance is
    /// measured to the hit collider's transform, not to the hit point, and is infinity when nothing
    /// is below.
    /// </summary>
    protected float DistanceToGround()
    {
        RaycastHit2D hit = Physics2D.Raycast(new Vector2(Components.parentTransform.position.x, Components.parentTransform.position.y), new Vector2(0, -1), float.PositiveInfinity, _whatIsGround);
        if (hit)
        {
            return Components.parentTransform.position.y - hit.collider.transform.position.y;
        }
        return float.PositiveInfinity;
    }

    /// <summary>
    /// For example, Round(3.146, 2) turns 314.6 into 315 and returns 3.15. Mathf.Round sends exact
    /// halves to the even integer.
    /// </summary>
    protected float Round(float value, int digits)
    {
        float mult = Mathf.Pow(10.0f, digits);
        return Mathf.Round(value * mult) / mult;
    }

    /// <summary>
    /// Only the Cow skin is replaced, with Classic, after which the change event is raised with the
    /// new player skin and the current level skin; other skins are left as they are.
    /// </summary>
    protected void SetDefaultSkin()
    {
        if (UnlockManager.Instance.CurrentPlayerSkin == Enums.PlayerSkinType.Cow)
        {
            UnlockManager.Instance.CurrentPlayerSkin = Enums.PlayerSkinType.Classic;
            if (EventManager.OnPlayerSkinChange != null) EventManager.OnPlayerSkinChange(UnlockManager.Instance.CurrentPlayerSkin, UnlockManager.Instance.CurrentLevelSkin);
        }
    }
}
