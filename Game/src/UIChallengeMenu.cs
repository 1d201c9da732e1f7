/*
 * Runs a two-tab menu that opens one tab at a time. Clicking while closed opens that tab and adds
 * the menu to the popup queue. Clicking the open tab closes the menu, and clicking the other tab
 * swaps them. A null _currentTab means no tab is open.
 */
using UnityEngine;

public class UIChallengeMenu : UIPopup
{
	#region Editor Properties

	[SerializeField]
	private GameObject SettingsTab;

	[SerializeField]
	private GameObject LeaderboardTab;

	[SerializeField]
	private GameObject CloseCollider;

	#endregion

	#region Private Fields

	private GameObject _currentTab;
	private GameObject _clickedTab;

	#endregion

	#region Class MEthods

	public override bool ClosePopup()
	{
		RemoveFromQueue();
		CloseMenu();

		return true; // force closes the menu to prevent TNG
	}

	public void ClickedTabButton()
	{
		// The clicked button's name picks the tab. Any other name keeps the previous _clickedTab,
		// which is null before the first match.
		switch(UIButton.current.name)
		{
			case "Settings":
				_clickedTab = SettingsTab;
				break;
			case "Leaderboard":
				_clickedTab = LeaderboardTab;
				break;
			default:
				break;
		}

		if (_currentTab == null)
		{
			AddToQueue();
			_clickedTab.SetActive(true);
			_currentTab = _clickedTab;
			CloseCollider.SetActive(true);
		}
		else if (_currentTab == _clickedTab)
		{
			ClosePopup();
		}
		else
		{
			_currentTab.SetActive(false);
			_clickedTab.SetActive(true);
			_currentTab = _clickedTab;
		}
	}

	public void ForceSetLeaderboardTab()
	{
		// Only records this tab as current; it does not activate the tab or the close collider.
		_currentTab = LeaderboardTab;
	}

	public void CloseMenu()
	{
		if (_currentTab != null)
		{
			_currentTab.SetActive(false);
			_currentTab = null;
		}
		CloseCollider.SetActive(false);

		//Send Event for UIButton Click
		if (EventManager.OnUIButtonClicked != null)
		{
			EventManager.OnUIButtonClicked(UIButtonType.CloseMenu);
		}
	}
	#endregion
}
