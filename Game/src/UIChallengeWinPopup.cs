using UnityEngine;

public class UIChallengeWinPopup : UIPopup
{
	#region Editor Properties

	[SerializeField]
	private UILabel _titleLabel;

	[SerializeField]
	private UILabel _messageLabel;
	
	#endregion

	#region Unity Methods

	private void Start()
	{
		if (ReplayPlayer.Instance.BeatChallenge)
		{
			_titleLabel.text = Language.Get(Enums.TextKeys.CHALLENGE_END_WIN_TITLE.ToString());

			// If they beat a challenge & they are in the top 100 they should recieve a gem reward
			if (ReplayPlayer.Instance.Top100 && ReplayPlayer.Instance.RewardAmount > 0)
			{
				// The gem reward is given only on a win that ranks in the top 100 and pays more
				// than zero.
				_messageLabel.text = string.Format(Language.Get(Enums.TextKeys.CHALLENGE_END_WIN_TOP_MESSAGE.ToString()), ReplayPlayer.Instance.RewardAmount);
				Debug.Log("Awarding " + ReplayPlayer.Instance.RewardAmount);
				Interface.Instance.GemScore += ReplayPlayer.Instance.RewardAmount;

				// Set challenge as rewarded (so they can not claim again)
				ReplayPlayer.Instance.AddChallengeToRewarded();
			}
			else
			{
				_messageLabel.text = Language.Get(Enums.TextKeys.CHALLENGE_END_WIN_MESSAGE.ToString());
			}
		}
		else
		{
			_titleLabel.text = Language.Get(Enums.TextKeys.CHALLENGE_END_LOSE_TITLE.ToString());
			_messageLabel.text = Language.Get(Enums.TextKeys.CHALLENGE_END_LOSE_MESSAGE.ToString());
		}
	}

	#endregion
}
