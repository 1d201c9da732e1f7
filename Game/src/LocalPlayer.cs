/*
 * Drives the player-controlled goat: clicks are timestamped each frame and turned into jumps by a
 * fixed-step coroutine, points walk up a combo table, and deaths are classified, counted and
 * reported. Awake stores the single live instance behind a static property. During the jump
 * tutorial, the jump, stuck and fall delegates are cleared and then restored when it ends. While a
 * challenge replay plays, a death can be held back by a continue popup up to three times:
 * RespawnPlayer revives the goat at the stored x position with a power ball jump, and
 * ContinueDeath finishes the stored death instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LocalPlayer : Player
{
    #region Statics

    private const int CONTINUES_ALLOWED = 3;

    private static LocalPlayer _instance;
    #endregion

    #region Private variables

    /// <summary>
    /// Stored by KillLocal so ContinueDeath can finish the same death later.
    /// </summary>
    private DeathInfo _currentDeathInfo;

    //on player death, we just get the old position before the goat fell off screen
    private float _deathXPosition;

    //store the number of continues so we don't go past our allowed amount.
    private int _continuesUsed;

    /// <summary>
    /// Combo table indexed by consecutive points; the default holds a single level, so every point
    /// gets that level.
    /// </summary>
    [SerializeField]
    private PointComboLevel[] _comboLevels = new PointComboLevel[] { new PointComboLevel() };

    #endregion

    #region Properties

    public static LocalPlayer Instance
    {
        get
        {
            return _instance;
        }
    }

    public int ContinuesUsed
    {
        get
        {
            return _continuesUsed;
        }
    }

    #endregion

    public AudioClip GetGem;

    #region Public Methods

    public override void Stop()
    {
        CurrentPlayerState = Enums.PlayerState.Paused;
        _goatAnimator.Stop();
        _rigidbody.velocity = Vector2.zero;
        _movement.MoveSpeed = 0;
    }

    /// <summary>
    /// Returns null once the goat is dead, so callers get no level for points scored after death.
    /// </summary>
    public override PointComboLevel AwardPoint()
    {
        if (CurrentPlayerState != Enums.PlayerState.Dead)
        {
            Interface.Instance.AwardPoint();

            // The index is clamped to the last table entry; with 3 levels and _pointCounter at 5,
            // level 2 is returned and the counter moves on to 6.
            PointComboLevel level = _comboLevels[Mathf.Clamp(_pointCounter, 0, _comboLevels.Length - 1)];
            _pointCounter++;
            return level;
        }

        return null;
    }

    //this is called when the player chooses to continue.
    public void RespawnPlayer()
    {
        Interface.Instance.CurrentGameState = Enums.GameState.InSession;
        CurrentPlayerState = Enums.PlayerState.Running;

        // Reappears at the x saved by ShowContinuePopup, at height 4, so the run carries on from
        // where the goat died.
        transform.position = new Vector3(_deathXPosition, 4f);

        _cameraRunner.Follow = true;

        _rigidbody.isKinematic = false;

        // A power ball is equipped and its jump started at once, lifting the revived goat.
        _instance.OnEquipPowerUp(Enums.PowerUpType.PowerBall);
        GetComponentInChildren<PowerBallPowerUp>().StartJump();

        ReplayPlayer.Instance.UnPause();

        // Counted after the respawn; KillLocal offers a continue only while this is below
        // CONTINUES_ALLOWED, so the fourth death in a play session goes straight to BecomeDead.
        _continuesUsed++;
    }

    #endregion

    #region Main Methods Implementation

    protected override void Awake()
    {
        // Assigned before base.Awake so the Instance access below already returns this object.
        _instance = this;
        Type = PlayerType.Local;

        base.Awake();

        Instance.CurrentPowerUp = Enums.PowerUpType.None;
        CanDie = true;
    }

    void Start()
    {
        SetDefaultSkin();

        // Cached camera runner that RespawnPlayer later sets to follow the goat again.
        _cameraRunner = (CameraRunnerScript)Camera.main.GetComponent(typeof(CameraRunnerScript));
    }

    void OnEnable()
    {
        EventManager.OnStartGame += AddEventsToBeCalledAfterStart;
        EventManager.OnStartGame += OnPlayerStartGame;
        EventManager.OnStartJumpTutorial += AddEventsToBeCalledAfterStart;
        EventManager.OnStartJumpTutorial += CallStartJumpTutorialRoutines;
        // Multicast delegates call handlers in the order they were added, so ResetPlayer runs
        // before the jump delegates are restored.
        EventManager.OnEndJumpTutorial += ResetPlayer;
        EventManager.OnEndJumpTutorial += CallEndJumpTutorialRoutines;
        EventManager.OnLocalPlayerDeath += RemoveEventsToBeDoneAfterDeath;
        OnEquipPowerUp += EquipPowerUp;
    }

    void OnDisable()
    {
        EventManager.OnStartGame -= AddEventsToBeCalledAfterStart;
        EventManager.OnStartGame -= OnPlayerStartGame;
        EventManager.OnStartJumpTutorial -= AddEventsToBeCalledAfterStart;
        EventManager.OnStartJumpTutorial -= CallStartJumpTutorialRoutines;
        EventManager.OnEndJumpTutorial -= ResetPlayer;
        EventManager.OnEndJumpTutorial -= CallEndJumpTutorialRoutines;
        EventManager.OnLocalPlayerDeath -= RemoveEventsToBeDoneAfterDeath;
        OnEquipPowerUp -= EquipPowerUp;
    }

    private void CallStartJumpTutorialRoutines()
    {
        CurrentPlayerState = Enums.PlayerState.Running;
        // Clearing these delegates lets the tutorial run the update coroutines with no jump input,
        // no jump, and no stuck or fall checks; CallEndJumpTutorialRoutines puts them back.
        JumpInput = null;
        PerformJump = null;
        CheckStuck = null;
        CheckFall = null;
        StartCoroutine(CoreUpdateRoutine());
        StartCoroutine(CoreFixedUpdateRoutine());
        StartCoroutine(IntermittentFixedUpdateRoutine());
    }

    private void ResetPlayer()
    {
        CurrentPlayerState = _lastPlayerState;
        Begin(true);
    }

    private void CallEndJumpTutorialRoutines()
    {
        JumpInput = HandleJumpInput;
        PerformJump = DoTheJump;
        CheckStuck = DetectStuck;
        CheckFall = DetectFall;
    }

    private void OnPlayerHitObstacle(DeadlyObstacle obstacle)
    {
        // Each raiser checks for null first so that an event with no subscribers is simply
        // skipped.
        if (OnHitObstacle != null)
        {
            OnHitObstacle(obstacle);
        }
    }

    private void OnPlayerFall()
    {
        if (OnFall != null)
        {
            Debug.Log("Calling Player.OnFall");
            OnFall();
        }
    }

    private void OnPlayerStuck()
    {
        if (OnStuck != null)
        {
            Debug.Log("Calling Player.OnStuck");
            OnStuck();
        }
    }

    protected override void HandleJumpInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Only the click time is recorded here; the jump itself happens in DoTheJump on a
            // later fixed step.
            _movement.JumpTime = Time.time;
        }
    }

    public override void DoTheJump()
    {
        if (_movement.Grounded)
        {
            // A click counts if it came less than 0.1 s before a grounded fixed step: a click at
            // 2.00 s followed by landing at 2.08 s still jumps, but landing at 2.12 s does not.
            if (!_movement.Jumping && Time.time - _movement.JumpTime < 0.1f)
            {
                if (ReplayManager.Instance != null && ReplayManager.Instance.Mode == ReplayMode.Record)
                {
                    // In record mode the x position of every jump is logged.
                    ReplayRecorder.Instance.AddJump(transform.position.x);
                }

                Grounded = false;
                _movement.Jumping = true;

                Vector2 velocity = _rigidbody.velocity;
                velocity.y = _movement.JumpSpeed;
                _rigidbody.velocity = velocity;
                audio.Play();

                if (LifetimeStatsManager.MyStats != null)
                {
                    LifetimeStatsManager.MyStats.TotalJumps++;
                }
            }
        }
        else
        {
            // While the goat is airborne the Jumping flag is cleared, so the next grounded step
            // can start a new jump.
            _movement.Jumping = false;
        }
    }

    protected override IEnumerator CoreFixedUpdateRoutine()
    {
        while (!IsDead)
        {
            if (SetVelocity != null)
            {
                SetVelocity();
            }
            else
            {
                Debug.Log("SetVelocity event is null!");
            }

            // PerformJump is null during the jump tutorial, so the loop then only sets velocity.
            if (PerformJump != null)
            {
                PerformJump();
            }

            yield return new WaitForFixedUpdate();
        }
    }

    protected override void KillLocal(DeathType death = DeathType.None, DeadlyObstacle killer = null)
    {
        DeathInfo info = GetDeathInfo(death, killer);

        // A death type of None means this contact kills nothing, and the method ends with no
        // effects.
        if (info != null && info.Type == DeathType.None)
        {
            return;
        }

        if (info.ShakePlayer)
        {
            StartCoroutine(BodyShake(1f));
        }

        // Position, stopping, animation and physics are applied in that order before the cause of
        // death is recorded.
        SetPosition(info, killer);
        StopPlayer(info, killer);
        SetAnimation(info, killer);
        HandlePhysics(info);
        SetCauseOfDeath(info.Type);
        UnlockAchievements(info.Type, killer);
        _currentDeathInfo = info;
        CameraRunnerScript.Instance.Follow = false;

        // A continue is offered only when a replay is playing, fewer than three continues have
        // been used, and the challenge has not already been beaten.
        if (ReplayManager.Instance != null
            && ReplayManager.Instance.Mode == ReplayMode.Play
            && _continuesUsed < CONTINUES_ALLOWED
            && !ReplayPlayer.Instance.BeatChallenge)
        {
            ShowContinuePopup();
        }
        else
        {
            if (ReplayManager.Instance != null && ReplayManager.Instance.Mode == ReplayMode.Record)
            {
                // In record mode the x position of the death is logged before the goat dies.
                ReplayRecorder.Instance.AddDeathPosition(gameObject.transform.position.x);
            }

            if (!IsDead)
            {
                BecomeDead(info);
            }
        } 
    }

    /// <summary>
    /// Finishes the death that KillLocal held back, using the DeathInfo stored at that time.
    /// </summary>
    public void ContinueDeath()
    {
        BecomeDead(_currentDeathInfo);
    }

    #endregion

    #region Private Methods

    private void ShowContinuePopup()
    {
        Interface.Instance.CurrentGameState = Enums.GameState.Dead;
        CurrentPlayerState = Enums.PlayerState.Dead;

        _deathXPosition = this.transform.position.x;

        //pause everything.
        _rigidbody.velocity = new Vector2(0, _rigidbody.velocity.y);
        SoundManager.Instance.Pause();
        if (ReplayPlayer.Instance != null)
        {
            ReplayPlayer.Instance.Pause();
        }

        //the popup will handle follow-up effects
        Instantiate(Interface.Instance.PopupContinue, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);

    }

    private void SetCauseOfDeath(DeathType type)
    {
        // Any other death type leaves CauseOfDeath and the component slots unchanged.
        switch (type)
        {
            case DeathType.KillFall:
                Player.CauseOfDeath = "Fall";
                Player.DeathComponent[0] = _fallInfo.NextLevelComponent;
                Player.DeathComponent[1]
                    = null;
                break;
            case DeathType.KillSmackWall:
                Player.CauseOfDeath = "Smack_Wall";
                // For wall deaths slot 0 keeps whatever collision code wrote there, and only slot
                // 1 is cleared.
                Player.DeathComponent[1] = null;
                break;
            case DeathType.KillJumpSmackWall:
                Player.CauseOfDeath = "Jump_Smack_Wall";
                Player.DeathComponent[1] = null;
                break;
        }
    }

    private void UnlockAchievements(DeathType type, DeadlyObstacle killer)
    {
        SocialMediaManager.Instance.CheckForDeathTypeAchievement(type);
    }

    protected override void BecomeDead(DeathInfo info)
    {
        CurrentPlayerState = Enums.PlayerState.Dead;

        // Each death type adds to one lifetime counter, and types not listed add to none.
        switch (info.Type)
        {
            case DeathType.KillFloor:
            case DeathType.KillCeiling:
            case DeathType.KillLeft:
            case DeathType.KillSmackDaySpike:
            case DeathType.KillObstacleInBack:
                if (LifetimeStatsManager.MyStats != null)
                {
                    LifetimeStatsManager.MyStats.TotalDeathSpike++;
                }
                break;

            case DeathType.KillNightFloor:
            case DeathType.KillNightCeiling:
            case DeathType.KillNightDoubleRight:
            case DeathType.KillNightDoubleLeft:
                if (LifetimeStatsManager.MyStats != null)
                {
                    LifetimeStatsManager.MyStats.TotalDeathZombie++;
                }
                break;

            case DeathType.KillSmackWall:
            case DeathType.KillJumpSmackWall:
                if (LifetimeStatsManager.MyStats != null)
                {
                    LifetimeStatsManager.MyStats.TotalDeathWall++;
                }
                break;

            case DeathType.KillFall:
                if (LifetimeStatsManager.MyStats != null)
                {
                    LifetimeStatsManager.MyStats.TotalDeathFall++;
                }
                break;
        }

        // Listeners run before the interface's death coroutine starts; they include this object's
        // own RemoveEventsToBeDoneAfterDeath handler, added in OnEnable.
        if (EventManager.OnLocalPlayerDeath != null)
        {
            EventManager.OnLocalPlayerDeath(info);
        }

        StartCoroutine(Interface.Instance.HandleDeath());
    }

    /// <summary>
    /// Plays each clip in turn and waits the given number of seconds after each one starts, the
    /// last included.
    /// </summary>
    private IEnumerator PlayPausePlay(AudioClip[] clips, float pause = 0)
    {
        foreach (AudioClip clip in clips)
        {
            SoundManager.Instance.Play(clip, false);
            yield return new WaitForSeconds(pause);
        }
    }
    #endregion
}
