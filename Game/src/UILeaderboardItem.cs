/*
 * Shows one leaderboard challenge (owner, score, hours left and a level icon) and, when its toggle
 * is checked, loads that challenge's run into the replay player. Unchecking an item that was
 * checked returns replays to record mode.
 */
using UnityEngine;
using System;

public class UILeaderboardItem : MonoBehaviour {

	private const string CLASSIC_LEVEL_SPRITE = "Level_Classic";
	private const string FROZEN_LEVEL_SPRITE = "Level_Frozen";
	private const string JUNGLE_LEVEL_SPRITE = "Level_Jungle";
	private const string EXPLOSIONBAY_LEVEL_SPRITE = "Level_Paradise";
	private const string CHRISTMAS_LEVEL_SPRITE = "Level_Xmas";

	private GoatChallenge _challenge;
	private const int TOGGLE_GROUP_ID = 3;
	private bool _wasToggled;

	[SerializeField] private UILabel _name;
	[SerializeField] private UILabel _score;
	[SerializeField] private UILabel _remainingHours;
	[SerializeField] private UISprite _iconSprite;

	public void Initialize(GoatChallenge challenge) {
		_challenge = challenge;

		_name.text = challenge.Owner;
		_score.text = challenge.Score.ToString();
		_remainingHours.text = GetHoursRemaining(challenge.CreatedAt).ToString() + "H";

        // A level string matching no case leaves the sprite as it was.
        switch (challenge.Level) {
        case "Classic":
            _iconSprite.spriteName = CLASSIC_LEVEL_SPRITE;
            break;
        case "Frozen":
            _iconSprite.spriteName = FROZEN_LEVEL_SPRITE;
            break;
        case "Jungle":
            _iconSprite.spriteName = JUNGLE_LEVEL_SPRITE;
            break;
        case "ExplosionBay":
            _iconSprite.spriteName = EXPLOSIONBAY_LEVEL_SPRITE;
            break;
        case "Christmas":
            _iconSprite.spriteName = CHRISTMAS_LEVEL_SPRITE;
            break;
        }
	}

	public void Clicked() {	
		if(UIToggle.current.value) {
			_wasToggled = true;
			
			ReplayManager.Instance.Mode = ReplayMode.Record;
			
			ReplayManager.Instance.Mode = ReplayMode.Play;
			ReplayPlayer.Instance.SetRunData(_challenge);
		} else if(_wasToggled) {
			_wasToggled = false;
			ReplayManager.Instance.Mode = ReplayMode.Record;
		}
	}
	
	/// <summary>
	/// Challenges last two days from creation: one created 47.2 hours ago has 0.8 hours left, which
	/// rounds up to 1 and shows as "1H".
	/// </summary>
	private double GetHoursRemaining(DateTime createdDate) {
		DateTime exp = createdDate.AddDays(2);
		return Math.Ceiling((exp - DateTime.UtcNow).TotalHours);
	}
}
