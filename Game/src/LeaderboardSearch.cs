/*
 * Searches the leaderboard from a text field. All-digit input queries challenges by score and
 * anything else by name, and only results from the current version fill the grid. A Timer instance
 * acts as a cooldown: while it exists the field is locked and shows the seconds left, and Update
 * unlocks it when the rounded value reaches zero. Empty input instead reloads the cached top
 * leaderboards.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ValraNix;

public class LeaderboardSearch : MonoBehaviour
{
	#region Editor Properties

	[SerializeField]
	private UIInput _input;

	[SerializeField]
	private UILeaderboard _leaderboard;

	[SerializeField]
	private GameObject _timer;

	[SerializeField]
	private GameObject _disabledSprite;

	[SerializeField]
	private GameObject _spinner;

	#endregion

	#region Class Methods

	public void ClickedSearch()
	{
		// A search runs only with nonempty input and no cooldown running; otherwise the cached
		// data is shown.
		if (_input.value != string.Empty && Timer.Instance == null)
		{
			Debug.Log("Searching for: " + _input.value);

			_leaderboard.ClearGrid();

			// The pattern also matches an empty string, but empty input never reaches this point.
			// A digit string too large for int makes TryParse fail, which leaves score at 0.
			Regex isAllNumbers = new Regex("^[0-9]*$");
			if (isAllNumbers.IsMatch(_input.value))
			{
				int score = 0;
				int.TryParse(_input.value, out score);
				GoatChallengeSearchManager.FetchChallengesByScore(score, PopuplateLeaderboardGrid, SearchFailure);
			}
			else
			{
				GoatChallengeSearchManager.FetchChallengesByName(_input.value, PopuplateLeaderboardGrid, SearchFailure);
			}

			_spinner.SetActive(true);

			// Freeze Input
			if (Timer.Instance == null)
			{
				Instantiate(_timer);
				DisableSearch();
			}
		}
		else
		{
			StartCoroutine(_leaderboard.PopulateGrid(CachedDataManager.Instance.LocalTopLeaderboards, true));
		}

		_input.value = null;
    }

    #endregion

	#region Unity Methods

	private void OnEnable()
	{
		if (Timer.Instance != null)
		{
			DisableSearch();
		}
		else
		{
			EnableSearch();
		}
	}

	private void Update()
	{
		if (Timer.Instance != null)
		{
			// While the cooldown runs, the field shows whole seconds left; for example, 2.4 rounds
			// to "2". Once it rounds to "0", the field is cleared and unlocked.
			_input.value = Mathf.RoundToInt(Timer.Instance.Duration).ToString();

			if (_input.value == "0")
			{
				EnableSearch();
			}
		}
	}

	#endregion

	#region Class Methods

	private void DisableSearch()
	{
		_input.collider.enabled = false;
		_input.RemoveFocus();
		_disabledSprite.SetActive(true);
	}

	private void EnableSearch()
	{
		_input.value = null;
		_input.collider.enabled = true;
		_disabledSprite.SetActive(false);
	}

	private void PopuplateLeaderboardGrid(List<Challenge> results)
	{
		Debug.Log("Search successful with " + results.Count + " results!");

		List<GoatChallenge> challenges = new List<GoatChallenge>();
		foreach(Challenge c in results)
		{
			GoatChallenge gc = GoatChallenge.CreateGoatChallengeFromChallenge(c);
			// Challenges from other versions are dropped, so the grid can show fewer entries than
			// the logged count.
			if (gc.Version == BootLoader.VERSION_NUMBER)
			{
				challenges.Add(gc);
			}
		}

		StartCoroutine(_leaderboard.PopulateGrid(challenges, true));
		_spinner.SetActive(false);
	}

	private void SearchFailure(string result)
	{
		Debug.Log("Could not complete search: " + result);
		_spinner.SetActive(false);
	}

	#endregion
}
