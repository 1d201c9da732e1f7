using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections;

public class PowerUpActivate : UIButtonBase
{
    // The player that will have their PowerUp changed
    [SerializeField]
    private LocalPlayer _player;

    // The UI for selecting to buy the suit or goats
    [SerializeField]
    private GameObject _purchaseMenu;

    // The audio clip to play when users activate the power up
    [SerializeField]
    private AudioClip _activateSuit;

    public bool activate;

    /// <summary>
    /// Kept in ObscuredPrefs, so the count persists across sessions and drives the achievement
    /// thresholds.
    /// </summary>
    private int _powerSuitsUsed
    {
        get { return ObscuredPrefs.GetInt("PowerSuitsUsed", 0); }
        set { ObscuredPrefs.SetInt("PowerSuitsUsed", value); }
    }

    private Transform _transform;

    [SerializeField]
    private AnimationCurve _curve;

    private Vector3 _originalScale;

    private void Awake()
    {
        // Scales the parent transform, not this object, so the whole button group pulses.
        _transform = gameObject.transform.parent.transform;
        StartCoroutine(GrowShrink());
    }

    // This is used to make the button scale up and down to suggest to users to use the power up
    private IEnumerator GrowShrink()
    {
        float timer = 0;
        float duration = .5f;
        float scaleAmount = 1.25f;
        _originalScale = _transform.localScale;

        // activate is only checked after a full grow and shrink cycle. The pulse finishes its
        // cycle, then the original scale is restored.
        while (!activate)
        {
            // timer goes from 0 to 1 in duration seconds (0.5s), then back, giving a 1 second
            // pulse.
            while (timer < 1)
            {
                _transform.localScale = Vector3.Slerp(_originalScale, _originalScale * scaleAmount, _curve.Evaluate(timer));
                timer += Time.deltaTime / duration;
                yield return null;
            }

            while (timer > 0)
            {
                _transform.localScale = Vector3.Slerp(_originalScale, _originalScale * scaleAmount, _curve.Evaluate(timer));
                timer -= Time.deltaTime / duration;
                yield return null;
            }
        }
        _transform.localScale = _originalScale;
    }

    // If activated the power suit is equipped and the button no longer scales up and down, otherwise show the UI for purchasing Power Ups
    public override void ClickEvent()
    {
        // The else branch covers having no suits and a suit already active. Both open the purchase
        // menu.
        if (Interface.Instance.PowerSuitCount > 0 && !activate)
        {

            FlurryCombo.Instance.LogEvent("Use_Power_Suit");
            UpsightManager.CustomEvent("Use_Power_Suit", "Power_Up_Menu", null, null, null);

            Interface.Instance.UsedPowerSuit = true;

            _powerSuitsUsed++;

            if (_powerSuitsUsed >= 3)
            {
                SocialMediaManager.Instance.UnlockAchievement(Achievement.Motorgoated, true, false);
            }
            if (_powerSuitsUsed >= 10)
            {
                SocialMediaManager.Instance.UnlockAchievement(Achievement.LosingYourWool, true, false);
            }

            // Progress is a percentage of the goal. After 2 uses, Motorgoated gets 66.7 and
            // LosingYourWool gets 20.
            SocialMediaManager.Instance.IncrementAchievement(Achievement.Motorgoated, 1, 100 * (float)_powerSuitsUsed / 3);
            SocialMediaManager.Instance.IncrementAchievement(Achievement.LosingYourWool, 1, 100 * (float)_powerSuitsUsed / 10);

            Interface.Instance.PowerSuitCount--;
            SoundManager.Instance.Play(_activateSuit);
            activate = true;

            if (_player.OnEquipPowerUp != null)
                _player.OnEquipPowerUp(Enums.PowerUpType.Bear);
        }
        else
        {
            FlurryCombo.Instance.LogEvent("PowerUp_Menu_Show");
            UpsightManager.CustomEvent("Show", "Power_Up_Menu", null, null, null);
            _purchaseMenu.SetActive(true);
        }
    }
}
