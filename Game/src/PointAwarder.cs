/*
 * Point trigger that is a child of a DeadlyObstacle. The first time a local player enters it
 * without the PowerBall power-up, it asks the player for a point. If a point is given, it fires
 * the jump-over event. Day obstacles are tinted: missiles turn grey and give an extra point at
 * night, and others pulse in the combo colour. Night obstacles play their Pass clip and, on
 * matching skins, a blood spurt. IsSpent blocks further points until Reset.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dSpriteAnimator), typeof(tk2dSprite))]
public class PointAwarder : MonoBehaviour
{
    [SerializeField]
    private tk2dSprite _spikeSprite;

	[SerializeField]
	private tk2dSprite _pulseSprite;
	
    [SerializeField]
	private tk2dSpriteAnimator _pulseAnim;

    [SerializeField]
    private ParticleSystem _bloodSpurt;

    [SerializeField]
    private JumpOverOptions[] _jumpOverOptions;

	private Color _origColor;
	private DeadlyObstacle _obstacle;

	/// <summary>
	/// Static, so it holds the position of whichever trigger was entered most recently.
	/// </summary>
	public static Vector3 CurrentPosition
    {
        get;
        private set;
    }

    public bool IsSpent
    {
        get;
        set;
    }

    #region monoBehaviour

    private void Awake()
    {
		_pulseSprite.renderer.enabled = false;
		_pulseAnim.AnimationCompleted += OnClipEnd;
    }

	/// <summary>
	/// With no argument the colour is default(Color), which is transparent black.
	/// </summary>
	private void PlayPulseAnimation(Color pulseColor = default (Color))
	{
		_pulseSprite.renderer.enabled = true;
		_pulseSprite.color = pulseColor;

		_pulseAnim.Play();
	}

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (IsSpent == false)
        {
            // Captured on each entry while unspent, before any tint is applied, so Reset can
            // restore it.
            _origColor = _spikeSprite.color;
            CurrentPosition = transform.position;
            // The parent must carry a DeadlyObstacle; otherwise nothing happens.
            if ((_obstacle = transform.parent.GetComponent<DeadlyObstacle>()) != null)
            {
                LocalPlayer player = other.gameObject.GetComponent<LocalPlayer>();
                PointComboLevel pcl = null;
                if (player != null && CanCollectPoint())
                {
                    // A null combo level means no point was given, and the trigger stays unspent.
                    if ((pcl = player.AwardPoint()) != null)
                    {
                        if (EventManager.OnJumpOverSpike != null)
                        {
                            EventManager.OnJumpOverSpike.Invoke(pcl, _obstacle);
                        }
                        switch (_obstacle.Night)
                        {
                            case (NightType.NA):
                                if (_obstacle.ObstacleDeathType == DeathType.Missile)
                                {

                                    // Missiles passed while the moon is out give a second point.
                                    if (DayTimeTracker.Instance.MoonIsOut())
                                    {
                                        player.AwardPoint();
                                    }
                                    _spikeSprite.color = new Color32(175, 175, 175, 255);
                                }
                                else
                                {
                                    PlayPulseAnimation(pcl.Color);
                                    _spikeSprite.color = pcl.Color;
                                }
                                // Combo levels above 5 unlock an achievement; for example, level 6
                                // does, level 5 doesn't.
                                if (pcl.Level > 5)
                                {
                                    SocialMediaManager.Instance.UnlockAchievement(Achievement.WhateverFloatsYourGoat, true);
                                }
                                break;
                            case (NightType.Single):
                                _obstacle.Anim.Play("Night/Spike/Pass");
                                PlayJumpOverOptions();
                                break;
                            case (NightType.DoubleRight):
                                _obstacle.Anim.Play("Night/DoubleRight/Pass");
                                PlayJumpOverOptions();
                                break;
                        }
                        // Marked spent only after a point has been given.
                        IsSpent = true;
                    }
                }
            }
        }
    }

    private bool CanCollectPoint()
    {
        return LocalPlayer.Instance.CurrentPowerUp != Enums.PowerUpType.PowerBall;
    }
		
    /// <summary>
    /// Hides the pulse sprite after any clip on the pulse animator has finished.
    /// </summary>
    private void OnClipEnd(tk2dSpriteAnimator anim, tk2dSpriteAnimationClip clip)
    {
        _pulseSprite.renderer.enabled = false;
    }

    /// <summary>
    /// Called by spirit ghost only
    /// </summary>
    public void Reset()
    {
        // Brings back the colour captured on the last entry and allows another point.
        IsSpent = false;
        _spikeSprite.color = _origColor;
		_pulseSprite.renderer.enabled = false;
    }

    #endregion

    private void PlayJumpOverOptions()
    {
        JumpOverOptions selectedJumpOverOption = SelectJumpOverOptions(UnlockManager.Instance.ActiveLevelSkin);

        // When no option matches the active skin, an error is logged and nothing plays.
        if(selectedJumpOverOption != null)
        {
            if(selectedJumpOverOption.UsesParticles)
            {
                _bloodSpurt.Play();
            }
        }
        else
        {
            Debug.LogError("Couldn't find option");
        }
    }

    /// <summary>
    /// Returns the first entry, in array order, that lists the given level. An entry with no levels
    /// matches any level, so it only works as a fallback if it comes after the specific entries;
    /// placed first, it would always be chosen.
    /// </summary>
    private JumpOverOptions SelectJumpOverOptions(Enums.LevelSkinType level)
    {
        foreach(JumpOverOptions item in _jumpOverOptions)
        {
            // if values allow for multiple levels to trigger a behaviour
            // check all those values
            if (item.Levels != null && item.Levels.Length > 0)
            {
                foreach (Enums.LevelSkinType levelType in item.Levels)
                {
                    if (levelType == level)
                    {
                        return item;
                    }
                }
            }
            else
            {
                return item;
            }
        }
        return null;
    }

}
