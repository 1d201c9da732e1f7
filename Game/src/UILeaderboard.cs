/*
 * Fills a scrolling leaderboard with the cached top challenges when the user is logged in, and
 * shows a login panel otherwise. PopulateGrid clears old rows, spawns one item per challenge
 * sorted by score, then repositions the grid and resets the scroll view, holding a loading overlay
 * throughout.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using ValraNix;

public class UILeaderboard : MonoBehaviour {

	[SerializeField] private GameObject _leaderboardItem;
	[SerializeField] private GameObject _noResults;
	[SerializeField] private GameObject _loginGUI;
	[SerializeField] private GameObject _searchGUI;

	[SerializeField] private UIGrid _grid;
	[SerializeField] private UIScrollView _scrollView;

	void OnEnable () {
		if(UserManager.IsLoggedIn) {
			_loginGUI.SetActive(false);
			_searchGUI.SetActive(true);
			StartCoroutine(PopulateGrid(CachedDataManager.Instance.LocalTopLeaderboards, true));	
		} else {
			_loginGUI.SetActive(true);
			_searchGUI.SetActive(false);
		}
	}

	public IEnumerator PopulateGrid(List<GoatChallenge> list, bool clearExisting = false) {
		Interface.Instance.ShowLoadingOverlay();

		if(clearExisting) {
			// Unity destroys objects at the end of the frame, so one frame is waited before new
			// rows are added.
			ClearGrid();
			yield return null;
		}

		// A null or empty list shows the no-results object instead; the overlay is hidden in both
		// cases.
		if(list != null && list.Any()) {
			_noResults.SetActive(false);

			// Highest score first, e.g. scores 90, 300, 120 become rows 300, 120, 90.
			var sortedChallenges = list.OrderByDescending(o => o.Score).ToList();
			
			foreach (GoatChallenge challenge in sortedChallenges) {	
				GameObject challengeItem = Instantiate(_leaderboardItem);
				challengeItem.transform.parent = this.gameObject.transform;
				challengeItem.transform.localScale = Vector3.one;
				challengeItem.GetComponent<UILeaderboardItem>().Initialize(challenge);
			}

			_grid.Reposition();

			// The scroll view is reset a frame after repositioning.
			yield return null;
			_scrollView.ResetPosition();
		} else {
			_noResults.SetActive(true);
		}

		Interface.Instance.HideLoadingOverlay();
	}

	public void ClearGrid() {
		//Copy to a list first because Destroy is delayed
		foreach(Transform t in _grid.GetChildList()) {
			Destroy(t.gameObject);
		} 
	}
}
