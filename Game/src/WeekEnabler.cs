/*
 * Runs the daily bonus screen. It labels the day slots and turns the consecutive-days count into
 * today's slot. It ticks the earlier slots of the week and grants today's reward straight away:
 * sound, count text, sparkle, checkmark and particle burst, then it enables the close controls. A
 * randomly chosen powerup ID, stored in Interface, is the day-5 reward. It sets the day-5 icon,
 * receives any powerup amount granted, and is replaced after a powerup is awarded. Start runs
 * SetPowerup before InitializeReward because the reward setup reads that ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WeekEnabler : MonoBehaviour
{
    /// <summary>
    /// Multiplied by the week number, this gives the index of the current week's first slot.
    /// </summary>
    [SerializeField] int            _daysPerWeek        = 5;

    [SerializeField] GameObject[]   _weeks;
    [SerializeField] GameObject[]   _days;
    [SerializeField] Rewards[]      _dailyRewards;
    [SerializeField] List<string>   _powerupRewardIDs;

    [SerializeField] GameObject     _checkMark;
    [SerializeField] GameObject     _gemBurst;
    [SerializeField] GameObject     _goatBurst;
    [SerializeField] GameObject     _rewardText;
    [SerializeField] GameObject     _sparkle;
    [SerializeField] GameObject     _xIcon;

    [SerializeField] UISprite       _bigReward;
    [SerializeField] UISprite       _day5Sprite;

    [SerializeField] UIButton       _closeCollider;

    [SerializeField] AudioClip      _gemClick;
    [SerializeField] AudioClip      _goatClick;

    [SerializeField] List<UILabel>  _dayLabels;

    int             _weekNum;

    Rewards         _myRewards;

    string          _rewardSprite;

    AudioClip       _currentClick;

    int             _consecutiveDays;

    string          _currentDay5Reward;


    void Awake()
    {
        for (int i = 0; i < _dayLabels.Count; i++)
            _dayLabels[i].text = Language.Get(Enums.TextKeys.DAILY_BONUS_DAY.ToString()) + " " + (i + 1).ToString();
    }


    void Start()
    {
        SetPowerup();
        
        _consecutiveDays = Interface.Instance.ConsecutiveDaysPlayed;

        // A count above 5 restarts the cycle: 6 becomes 1. The new count is saved, and today's day
        // of the year is stored as the start date.
        if (_consecutiveDays > 5)
        {
            _consecutiveDays = 1;

            Interface.Instance.ConsecutiveDaysPlayed = _consecutiveDays;

            Interface.Instance.StartDate = System.DateTime.Today.DayOfYear;
        }
        
        // The slot index is zero-based, so consecutive day 1 maps to slot 0.
        InitializeReward(DetermineWeek(Interface.Instance.ConsecutiveDaysPlayed), _consecutiveDays - 1);
    }

    GameObject DetermineWeek(int day)
    {
        return _weeks[0];
    }

    void SetPowerup()
    {
        // A new random ID is drawn only when none is stored. An already stored ID is reused.
        if (Interface.Instance.CurrentRewardPowerup == string.Empty)
        {
            _currentDay5Reward = _powerupRewardIDs[Random.Range(0, _powerupRewardIDs.Count)];
            Interface.Instance.CurrentRewardPowerup = _currentDay5Reward;
        } else {
            _currentDay5Reward = Interface.Instance.CurrentRewardPowerup;
        }
    }
    
    void SetNewPowerup()
    {
        // remove the current reward
        _powerupRewardIDs.Remove(_currentDay5Reward);
        
        // set the new active reward
        Interface.Instance.CurrentRewardPowerup = _powerupRewardIDs[Random.Range(0, _powerupRewardIDs.Count)];
        
        // add the old reward back in
        _powerupRewardIDs.Add(_currentDay5Reward);
        
        // set the reference to the new active reward
        _currentDay5Reward = Interface.Instance.CurrentRewardPowerup;
    }

    void InitializeReward(GameObject week, int day)
    {
        if (week != null)
            week.SetActive(true);
        else
            Debug.LogError("Week is null.  Error in DetermineWeek.");

        // The day-5 slot's icon shows the current powerup reward.
        _day5Sprite.spriteName = UnlockManager.Instance.GetUnlockable(_currentDay5Reward).SpriteName;

        // Overwrites the serialized checkmark with today's slot's child 0. Child 2 of the slot
        // supplies the reward sprite name.
        _checkMark      = _days[day].transform.GetChild(0).gameObject;
        _myRewards      = _dailyRewards[day];

        _rewardSprite   = _days[day].transform.GetChild(2).GetComponent<UISprite>().spriteName;

        // Gem rewards get the gem click sound. All other rewards get the goat click sound.
        _currentClick   = _dailyRewards[day].Gems > 0 ? _gemClick : _goatClick;
        
        // GetDailyReward's first step yields a frame, so the check-mark loop below completes
        // before any reward is granted.
        StartCoroutine(GetDailyReward());

        // Ticks the slots of the current week that come before today. With 5 days per week, week 0
        // and day index 3, slots 0 to 2 get checkmarks.
        int multiplier = _daysPerWeek * _weekNum;
        int daysToEnable = day - multiplier;

        for (int i = 0; i < daysToEnable; i++)
        {
            GameObject check = _days[i + multiplier].transform.GetChild(0).gameObject;
            check.SetActive(true);
        }
    }

    public System.Collections.IEnumerator GetDailyReward()
    {
        yield return null; // wait a frame for ConsecutiveLogins to get checked

        while (ZoomTransitioner.Instance.Zooming)
        {
            yield return null;
        }

        Interface.Instance.CollectedDailyReward = true;
        SoundManager.Instance.Play(_currentClick);

        _bigReward.spriteName = _rewardSprite;

        _rewardText.GetComponent<UILabel>().text 
            = "x " + (_myRewards.Gems > 0 ? 
                    _myRewards.Gems.ToString() : 
                    _myRewards.Powerup.ToString());

        _rewardText.SetActive(true);

        GameObject sparkleClone = Instantiate(_sparkle);
        sparkleClone.transform.parent = _bigReward.transform;
        sparkleClone.transform.localPosition = new Vector3(0f, 1.1f, -.3f);
        sparkleClone.transform.localScale *= _bigReward.transform.localScale.x;

        _checkMark.SetActive(true);

        Interface.Instance.GemScore += _myRewards.Gems;

        // The powerup count goes to the current day-5 unlockable and is saved even when it is 0.
        // Gems go straight into GemScore.
        UnlockManager.Instance.GetUnlockable(_currentDay5Reward).Amount += _myRewards.Powerup;
        UnlockManager.Instance.GetUnlockable(_currentDay5Reward).Save();

        if (_myRewards.Powerup > 0)
            SetNewPowerup();

        GameObject partClone = Instantiate(_myRewards.Gems > 0 ? _gemBurst : _goatBurst, new Vector3(_bigReward.transform.position.x, _bigReward.transform.position.y, gameObject.transform.position.z - 1f), Quaternion.identity); 
        ParticleSystem prt = partClone.GetComponent<ParticleSystem>();
        // Emits one particle per gem, or 40 per powerup. A 3-powerup reward emits 120.
        prt.Emit(_myRewards.Gems > 0 ? _myRewards.Gems : _myRewards.Powerup * 40);

        // Waits one particle lifetime before removing the burst and enabling the close collider
        // and X icon.
        yield return new WaitForSeconds(prt.startLifetime);

        Destroy(partClone);

        _closeCollider.enabled = true;
        _xIcon.SetActive(true);
    }
}
