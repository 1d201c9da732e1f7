using UnityEngine;
using System.Collections;

///<summary>
///when the camera needs to follow the player, we are going to ask this class beacuse
///this class reacts to the OnInitCamera event
///</summary>
public class CameraRunnerScript : MonoBehaviour 
{
    #region Variables

    #region Static
    /// <summary>
    /// Set in Awake, so the last instance to wake wins.
    /// </summary>
    public static CameraRunnerScript Instance { get; private set; }
    #endregion

    #region Serialized

    /// <summary>
    /// The thing we want to follow in the game
    /// </summary>
    [SerializeField]
    private Transform  _toFollow;
    
    /// <summary>
    /// the purchase menu tween for destroyed building powerups
    /// </summary>
    [SerializeField]
    private TweenPosition _purcahseMenuTween;

    /// <summary>
    /// reference to powerup sprites we will need to flip them 
    /// </summary>
    [SerializeField]
    private Transform _powerup;

    [SerializeField]
    private Transform _zoomTransitioner;

    [SerializeField]
    private Transform _player;

    /// <summary>
    /// the duration of the screen shaking effect
    /// </summary>
    [SerializeField]
    private float _screenShakeDuration = .5f;

    /// <summary>
    /// the animation curve that dictates the effect strength of the screen shake
    /// </summary>
    [SerializeField]
    private AnimationCurve _screenShakeProfile = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 0.333f);

    #endregion
    
    #region Non Serialized

    /// <summary>
    /// Flipped values mirror the scene about y = -0.5 and reverse z. Camera y 0 becomes -1, and the
    /// menu target 3.61 becomes -1 - 3.61 = -4.61.
    /// </summary>
    private readonly Vector3 UNFLIPPED_CAMERA_POSITION = new Vector3(-50.5f, 0, -10);
    private readonly Vector3 FLIPPED_CAMERA_POSITION = new Vector3(-50.5f, -1, 10);

    /// <summary>
    /// Y -180 followed by Z -180 equals a half turn about X. The camera looks back along -z with up
    /// pointing at -y, so the view is upside down.
    /// </summary>
    private readonly Vector3 FLIPPED_CAMERA_ROTATION = new Vector3(0, -180, -180);

    private readonly Vector3 UNFLIPPED_PURCHASEMENU_FROM = new Vector3(-50.5f, 0, -10);
    private readonly Vector3 UNFLIPPED_PURCHASEMENU_TO = new Vector3(-50.5f, 3.610f, -10);
    private readonly Vector3 FLIPPED_PURCHASEMENU_FROM = new Vector3(-50.5f, -1, 10);
    private readonly Vector3 FLIPPED_PURCHASEMENU_TO = new Vector3(-50.5f, -4.610f, 10);

    /// <summary>
    /// if we should change our camera target each frame
    /// </summary>
    public bool Follow { get; set; }

    private bool _flipped = false;

    /// <summary>
    /// This is (1,1,1) while unflipped and (1,1,-1) while flipped, for callers to Scale positions
    /// with.
    /// </summary>
    private Vector3 _controlForZFlip;
    public Vector3 ControlForZFlip
    {
        get { return _controlForZFlip; }
    }

    #endregion

    #region Cached Elements
    /// <summary>
    /// Cached Transform for faster lookup
    /// </summary>
    private Vector3 _viewTarget;
    private Transform _transform;
	#endregion

	#endregion

	#region Event Handlers

    //  register for our event
    private void OnEnable()
    {
        // Paired with the unsubscribe in OnDisable so a disabled or destroyed camera never
        // receives skin changes.
        EventManager.OnLevelSkinChange += SetupCameraOrientation;
    }

    //  release our event
    private void OnDisable()
    {
        EventManager.OnLevelSkinChange -= SetupCameraOrientation;
    }

    #endregion

	#region MonoBehaviour Handlers

    //  cache some stuff
	void Awake()
    {
        Instance = this;
        // Keeps the camera's starting y and z; following only ever changes x.
        _viewTarget = transform.position;
        _transform = transform;
        Follow = false;
        _flipped = false;
        _controlForZFlip = Vector3.one;
	}
    
    // Update is called once per frame
    void Update()
    {
        if (Follow)
        {
            FollowTargetsXPosition();
        }
    }

	#endregion

	#region Code
    private void FollowTargetsXPosition()
    {
        if (_toFollow != null)
        {
            _viewTarget.x = _toFollow.position.x;
        }
        // Written even when there is no target, so the camera snaps back to _viewTarget after a
        // shake offset.
        _transform.position = _viewTarget;
    }

    /// <summary>
    /// called by a delegate, checks if we need to flip the camera
    /// </summary>
    /// <param name="levelSkinType">what type of level skin we are choosing for this game</param>
    private void SetupCameraOrientation(Enums.LevelSkinType levelSkinType)
    {
        // Only the Christmas skin flips; every other skin restores the normal view.
        if (levelSkinType == Enums.LevelSkinType.Christmas)
        {
            FlipScreen();
            
        }
        else
        {
            UnFlipScreen();
        }
    }

    public void CauseScreenShake()
    {
        StartCoroutine(ShakeScreen());
    }

    /// <summary>
    /// wiggle the crap out of the camera when called
    /// </summary>
    private IEnumerator ShakeScreen()
    {
        // Timer runs from 1 to 0. With a duration of 0.5 at 60 fps each frame removes 1/30, about
        // 30 frames. The default curve gives strength 0.333 at the start and 0 at the end, so the
        // last frame lands on _viewTarget.
        float timer = 1f;
        while (timer > 0)
        {
            // Offsets are taken from _viewTarget, not from the current position, so they never
            // accumulate.
            Vector3 pos = _viewTarget;

            timer = Mathf.Clamp01(timer - (Time.deltaTime / _screenShakeDuration));

            // A random length up to the curve value, in a random direction.
            float magnitude = _screenShakeProfile.Evaluate(timer) * UnityEngine.Random.value;
            float angle = UnityEngine.Random.value * Mathf.PI * 2;

            pos.x += Mathf.Cos(angle) * magnitude;
            pos.y += Mathf.Sin(angle) * magnitude;

            _transform.position = pos;

            yield return null;
        }
    }

    public void FlipScreen()
    {
        // The guard matters because FlipZPosition toggles sign. A second flip would put the
        // powerup and transitioner back to their old z.
        if (!_flipped)
        {
            _flipped = true;
            _controlForZFlip = new Vector3(1, 1, -1);
            
            // Also resets the follow target, so following resumes from this fixed point.
            _transform.position = _viewTarget = FLIPPED_CAMERA_POSITION;
            _transform.localEulerAngles = FLIPPED_CAMERA_ROTATION;

            _purcahseMenuTween.from = FLIPPED_PURCHASEMENU_FROM;
            _purcahseMenuTween.to = FLIPPED_PURCHASEMENU_TO;
            
            //  Move our player away from the screen so that it is not seen in the entire level
            if (_player != null)
            {
                Vector3 pos = _player.position;
                // Behind the flipped camera; 1.5 here versus -0.5 when unflipped.
                pos.z = 1.5f;
                _player.position = pos;
            }

            FlipZPosition(_powerup);
            FlipZPosition(_zoomTransitioner);
        }
    }

    public void UnFlipScreen()
    {
        if (_flipped)
        {
            _flipped = false;
            _controlForZFlip = Vector3.one;

            _transform.position = _viewTarget = UNFLIPPED_CAMERA_POSITION;
            _transform.localEulerAngles = Vector3.zero;

            _purcahseMenuTween.from = UNFLIPPED_PURCHASEMENU_FROM;
            _purcahseMenuTween.to = UNFLIPPED_PURCHASEMENU_TO;

            if (_player != null)
            {
                Vector3 pos = _player.position;
                pos.z = -.5f;
                _player.position = pos;
            }

            FlipZPosition(_powerup);
            FlipZPosition(_zoomTransitioner);
        }
    }

    /// <summary>
    /// Gives the entire transform a single side flip
    /// </summary>
    /// <param name="transform"></param>
    private void FlipZPosition(Transform transform)
    {
        if (transform != null)
        {
            // Negates local z only. Applied once on flip and once on unflip, it restores the
            // original value.
            transform.localPosition = Vector3.Scale(transform.localPosition, new Vector3(1, 1, -1));
        }
    }
	#endregion
}
