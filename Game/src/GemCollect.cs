/*
 * A collectable gem. It picks a random colour on enable and, on the first local player contact,
 * awards one gem, or two with the Richy skin. The award goes to the on-screen gem score, the count
 * for this run, a persisted total in ObscuredPrefs, the lifetime stats if they exist, and an
 * achievement check, and then the effects explode.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GemCollect : MonoBehaviour
{
	[SerializeField]
	private string[] _gemColors;

	private bool _triggered;

	private GemEffect[] _collectEffects;
	private GameObject _sparkleEffect;

    /// <summary>
    /// Reads and writes the "GemsCollected" key directly each time, so `+=` on it does one read and
    /// one write.
    /// </summary>
    private int _totalGemsCollected
    {
        get
        {
            return ObscuredPrefs.GetInt("GemsCollected");
        }

        set
        {
            ObscuredPrefs.SetInt("GemsCollected", value);
        }
    }

    private int _gemAward;

	#region monoBehaviour

	private void Awake()
    {
        // Gems are destroyed while a replay plays. Destroy takes effect later, so the rest of
        // Awake still runs.
        if(ReplayManager.Instance.Mode == ReplayMode.Play)
        {
            Destroy(gameObject);
        }

		_collectEffects = GetComponentsInChildren <GemEffect>();
		_sparkleEffect = GetComponentInChildren<SpriteRandomizer>().gameObject;

		SetZOffsetForGemEffects();
	}

    private void SetZOffsetForGemEffects()
    {
        // Pushes the first effect's parent along z by half of the camera's z-flip control value
        // and scales the sparkle position by that vector.
        Vector3 effectPosition = _collectEffects[0].transform.parent.position;
        _collectEffects[0].transform.parent.position = new Vector3(effectPosition.x, effectPosition.y,
                                                effectPosition.z - CameraRunnerScript.Instance.ControlForZFlip.z * 0.5f);
        _sparkleEffect.transform.position = Vector3.Scale(_sparkleEffect.transform.position, 
                                                                CameraRunnerScript.Instance.ControlForZFlip);
    }

	private void OnEnable()
	{
		Init();
	}

	private void Init()
	{
        int random = RandomGenerator.Instance.RangeInt(0, _gemColors.Length);
		string colorName = _gemColors[random];

		// The chosen colour name is used both as this gem's sprite name and for every child
		// effect.
		this.GetComponent<tk2dSprite>().SetSprite(colorName);

		foreach(GemEffect gemEffect in _collectEffects)
		{
			gemEffect.SetGemColor(colorName, this.gameObject);
		}
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
        if ((other.GetComponent<LocalPlayer>() != null) &&
		    (_triggered == false))
		{
			// Set before collecting and never cleared here, so re-enabling the gem changes its
			// colour but does not allow it to be collected again.
			_triggered = true;
		
			CollectGem(other);
		}
	}

	private void CollectGem(Collider2D other)
	{
        SoundManager.Instance.Play(other.GetComponent<LocalPlayer>().GetGem);

        CalculateGemAward();

        AwardGems();
        TrackAwardedGems();
        SocialMediaManager.Instance.CheckForGemCollectAchievement(_totalGemsCollected);

		ShowGemCollected();
	}

    private void CalculateGemAward()
    {
        // Example: with the Richy skin, one pickup adds 2 to each of the gem counters below; with
        // any other skin it adds 1.
        _gemAward = (UnlockManager.Instance.CurrentPlayerSkin == Enums.PlayerSkinType.Richy) ? 2 :
                                                                                              1;
    }

    private void AwardGems()
    {
        //increment gems total by award
        Interface.Instance.GemScore += _gemAward;
    }

    private void TrackAwardedGems()
    {
        Interface.Instance.GemCollectThisRun += _gemAward;
        _totalGemsCollected += _gemAward;
        // Lifetime stats are only updated when they have been loaded.
        if (LifetimeStatsManager.MyStats != null)
        {
            LifetimeStatsManager.MyStats.TotalGems += _gemAward;
        }
    }

	private void ShowGemCollected()
	{
        _sparkleEffect.renderer.enabled = false;

		foreach(GemEffect gemEffect in _collectEffects)
		{
			StartCoroutine(gemEffect.Explode());
		}
	}

	#endregion

}
