/*
 * Drives the items menu with its powerup, player-skin and level-skin tabs, where skins are
 * previewed as toggles are picked and committed only when the menu closes. _currentTab tracks the
 * open tab, and _tempSkinID and _tempLevelID hold the last previewed choices until CloseMenu
 * applies unlocked ones, saves, and broadcasts the resulting skins. Powerup previews briefly swap
 * UnlockManager's current skin to the previewed one while OnEquipPowerUp fires, then restore it.
 * The menu joins the shared popup stack only when a tab opens from the closed state.
 */
using UnityEngine;

public class UIItemsMenu : UIPopup {

	[SerializeField] private GameObject PowerupsTab;
	[SerializeField] private GameObject SkinsTab;
	[SerializeField] private GameObject ThemesTab;
	[SerializeField] private GameObject CloseCollider;
	[SerializeField] private GameObject BuyPopup;

	[SerializeField] private GameObject _menuItemMounty;
	[SerializeField] private GameObject _menuItemCow;
	[SerializeField] private GameObject _menuItemUltraCow;

	[SerializeField] private GameObject _equipEffect;
	[SerializeField] private Transform _playerTransform;
	[SerializeField] private AudioClip _equipSound;

	private GameObject _currentTab;
	private GameObject _clickedTab;

	private string _tempSkinID;
	private string _tempLevelID;

	private bool _skinTabFirstLoad;
	private bool _levelTabFirstLoad;
		
	/// <summary>
	/// Does not call the base Awake, so the menu is not added to the popup stack until
	/// ClickedTabButton opens it.
	/// </summary>
	protected override void Awake () {
		SetDefaultMenuItemSkin();
		// First-load flags suppress the equip effect for the toggle that SetActiveToggle checks on
		// opening, and let that sync run once per tab.
		_skinTabFirstLoad = true;
		_levelTabFirstLoad = true;
	}

	private void SetDefaultMenuItemSkin() {
		_menuItemCow.SetActive(false);
		_menuItemUltraCow.SetActive(false);
	}

	public override bool ClosePopup() {
		RemoveFromQueue();
		CloseMenu();
		return true;
	}

	public void ClickedTabButton() {	
		// A button name matching no case leaves _clickedTab as the previous click set it.
		switch(UIButton.current.name) {
		case "Powerups":
			_clickedTab = PowerupsTab;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.PowerupTab);
			}
			UpsightManager.CustomEvent("Open", "Power_Up_Menu");
			break;
		case "Skins":
			_clickedTab = SkinsTab;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.SkinsTab);
			}
			UpsightManager.CustomEvent("Open", "Player_Skins_Menu");
			break;
		case "Themes":
			_clickedTab = ThemesTab;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.LevelTab);
			}
			UpsightManager.CustomEvent("Open", "Level_Skins_Menu");
			break;
		}

		// Three cases: from closed it registers and shows the tab, a second click on the open tab
		// closes the whole menu, and another tab swaps in place.
		if(_currentTab == null) {
			AddToQueue();

			_clickedTab.SetActive(true);
			_currentTab = _clickedTab;
			CloseCollider.SetActive(true);
			SetActiveToggle(true);
		} else if(_currentTab == _clickedTab) {
			ClosePopup();
		} else {
			_currentTab.SetActive(false);
			_clickedTab.SetActive(true);
			_currentTab = _clickedTab;
			SetActiveToggle(false);
		}
	}

	/// <summary>
	/// Unlike ClickedTabButton, this path leaves the popup stack and toggles untouched, sends no
	/// analytics, and a repeat of the open tab calls CloseMenu directly.
	/// </summary>
	public void ForceOpenMenu(string tabName) {
		switch(tabName) {
		case "Powerups":
			_clickedTab = PowerupsTab;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.PowerupTab);
			}
			break;
		case "Skins":
			_clickedTab = SkinsTab;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.SkinsTab);
			}
			break;
		case "Themes":
			_clickedTab = ThemesTab;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.LevelTab);
			}
			break;
		}

		if(_currentTab == null) {			
			_clickedTab.SetActive(true);
			_currentTab = _clickedTab;
			CloseCollider.SetActive(true);
		} else if(_currentTab == _clickedTab) {
			CloseMenu();
		} else {
			_currentTab.SetActive(false);
			_clickedTab.SetActive(true);
			_currentTab = _clickedTab;
		}
	}

	public void ClickedPowerup() {
		string id = UIToggle.current.gameObject.transform.parent.GetComponent<UIMenuItem>().ID;
		bool isChecked = UIToggle.current.value;

		if(isChecked) {
			LocalPlayer.Instance.CurrentPowerUp = UnlockManager.Instance.GetUnlockable(id).PowerupType;
			if(EventManager.OnUIButtonClicked != null) {
				EventManager.OnUIButtonClicked(UIButtonType.ActivateItem);
			}
		} else {
			LocalPlayer.Instance.CurrentPowerUp = Enums.PowerUpType.None;
		}

		if(LocalPlayer.Instance.OnEquipPowerUp != null) {
			// With a skin previewed, the equip callback sees that skin for the duration of the
			// call and the committed skin is then put back.
			if(_tempSkinID != null) {
				Enums.PlayerSkinType skinType = UnlockManager.Instance.CurrentPlayerSkin;
				UnlockManager.Instance.CurrentPlayerSkin = UnlockManager.Instance.GetUnlockable(_tempSkinID).PlayerSkinType;
				LocalPlayer.Instance.OnEquipPowerUp(LocalPlayer.Instance.CurrentPowerUp);
				UnlockManager.Instance.CurrentPlayerSkin = skinType;
			} else {
				LocalPlayer.Instance.OnEquipPowerUp(LocalPlayer.Instance.CurrentPowerUp);
			}
		}
	}

	public void ClickedPlayerSkin() {
		string id = UIToggle.current.gameObject.transform.parent.GetComponent<UIMenuItem>().ID;
		bool isChecked = UIToggle.current.value;

		// Only the newly checked toggle acts; unchecking is ignored.
		if(isChecked) {
			_tempSkinID = id;

			if(EventManager.OnPlayerSkinChange != null) {
				// The preview is broadcast even for locked skins, but becomes the current skin
				// only when unlocked, and only when a skin-change listener exists.
				EventManager.OnPlayerSkinChange(UnlockManager.Instance.GetUnlockable(_tempSkinID).PlayerSkinType, UnlockManager.Instance.CurrentLevelSkin);
			
				if(UnlockManager.Instance.GetUnlockable(_tempSkinID).Unlocked) {
					UnlockManager.Instance.CurrentPlayerSkin = UnlockManager.Instance.GetUnlockable(_tempSkinID).PlayerSkinType;

					// No effect plays while a powerup is equipped or for the initial check made
					// when the tab first loads.
					if(LocalPlayer.Instance.CurrentPowerUp == Enums.PowerUpType.None && !_skinTabFirstLoad) {
						ShowEquipEffect();
					}
				}
			}

			if(LocalPlayer.Instance.OnEquipPowerUp != null) {
				Enums.PlayerSkinType skinType = UnlockManager.Instance.CurrentPlayerSkin;
				UnlockManager.Instance.CurrentPlayerSkin = UnlockManager.Instance.GetUnlockable(_tempSkinID).PlayerSkinType;
				LocalPlayer.Instance.OnEquipPowerUp(LocalPlayer.Instance.CurrentPowerUp);
				UnlockManager.Instance.CurrentPlayerSkin = skinType;
			}

			// In the shopping tutorial any skin pick counts as activating an item.
			if(EventManager.OnUIButtonClicked != null && Interface.Instance.CurrentGameState == Enums.GameState.ShoppingTutorial) {
				EventManager.OnUIButtonClicked(UIButtonType.ActivateItem);
			}

			_skinTabFirstLoad = false;
		}
	}

	public void ClickedLevelSkin() {
		string id = UIToggle.current.gameObject.transform.parent.GetComponent<UIMenuItem>().ID;
		bool isChecked = UIToggle.current.value;

		if(isChecked) {
			_tempLevelID = id;

			// Locked level skins are previewed too; only unlocked ones become current.
			EventManager.OnLevelSkinChange(UnlockManager.Instance.GetUnlockable(_tempLevelID).LevelSkinType);
			if(UnlockManager.Instance.GetUnlockable(_tempLevelID).Unlocked) {
				UnlockManager.Instance.CurrentLevelSkin = UnlockManager.Instance.GetUnlockable(_tempLevelID).LevelSkinType;

				if(!_levelTabFirstLoad) {
					ShowEquipEffect();
				}
			}

			// Picking the Frozen level skin counts as activating an item.
			if(EventManager.OnUIButtonClicked != null && UnlockManager.Instance.GetUnlockable(_tempLevelID).LevelSkinType == Enums.LevelSkinType.Frozen) {
				EventManager.OnUIButtonClicked(UIButtonType.ActivateItem);
			}

			_levelTabFirstLoad = false;
		}
	}

	public void ClickedBuy() {
		UIMenuItem buyButton = UIButton.current.gameObject.transform.parent.GetComponent<UIMenuItem>();
		string id = buyButton.ID;
		// The buy popup gets the item's ID and menu item so it can act on that entry.
		GameObject temp = Instantiate(BuyPopup, new Vector3(-50.5f, 0f, 0f), Quaternion.identity);
		temp.GetComponent<UIBuyPopup>().SetUnlockable(id, buyButton);

		if(EventManager.OnUIButtonClicked != null) {
			EventManager.OnUIButtonClicked(UIButtonType.BuyItem);
		}
	}
		
	public void CloseMenu() {  
		// An unlocked preview is committed and saved; a locked one is dropped, and the broadcast
		// below then restores the skin that is still current.
		if(_tempSkinID != null) {
			if(UnlockManager.Instance.GetUnlockable(_tempSkinID).Unlocked) {
				UnlockManager.Instance.CurrentPlayerSkin = UnlockManager.Instance.GetUnlockable(_tempSkinID).PlayerSkinType;
				UnlockManager.Instance.SaveAll();
			} else if(LocalPlayer.Instance.OnEquipPowerUp != null && _currentTab != null){
				LocalPlayer.Instance.OnEquipPowerUp(LocalPlayer.Instance.CurrentPowerUp);
			}	

			if(EventManager.OnPlayerSkinChange != null) {
				EventManager.OnPlayerSkinChange(UnlockManager.Instance.CurrentPlayerSkin, UnlockManager.Instance.CurrentLevelSkin);
			}
		}

		// Level skins are left alone while a replay is in Play mode.
		if(_tempLevelID != null && ReplayManager.Instance.Mode != ReplayMode.Play) {
			if(UnlockManager.Instance.GetUnlockable(_tempLevelID).Unlocked) {
				UnlockManager.Instance.CurrentLevelSkin = UnlockManager.Instance.GetUnlockable(_tempLevelID).LevelSkinType;
				UnlockManager.Instance.SaveAll();
			}

			EventManager.OnLevelSkinChange(UnlockManager.Instance.CurrentLevelSkin);
		}

		if(_currentTab != null) {
			_currentTab.SetActive(false);
	  		_currentTab = null;
		}

		CloseCollider.SetActive(false);

		if(EventManager.OnUIButtonClicked != null) {
			EventManager.OnUIButtonClicked(UIButtonType.CloseMenu);
		}
	}



	/// <summary>
	/// fromClosed is true when the menu opens from closed, checking the toggles that match the
	/// current skins; on a tab switch a skin type is only synced if its tab has not loaded yet.
	/// Powerup toggles are never touched.
	/// </summary>
	private void SetActiveToggle(bool fromClosed) {
		foreach(UIToggle radioButton in UIToggle.list) {
			if(radioButton.transform.parent.GetComponent<UIMenuItem>() != null) {
				Unlockable unlockable = UnlockManager.Instance.GetUnlockable(radioButton.transform.parent.GetComponent<UIMenuItem>().ID);
				if(unlockable.Type == Enums.UnlockType.PlayerSkin) {
					if(fromClosed || _skinTabFirstLoad) {
						if(unlockable.PlayerSkinType == UnlockManager.Instance.CurrentPlayerSkin) {
							radioButton.value = true;
						}
					}
				} else if(unlockable.Type == Enums.UnlockType.LevelSkin) {
					if(fromClosed || _levelTabFirstLoad) {
						if(unlockable.LevelSkinType == UnlockManager.Instance.CurrentLevelSkin) {
							radioButton.value = true;
						}
					}
				}
			}
		}
	}

	private void ShowEquipEffect() {
		var tempHolder = Instantiate(_equipEffect); 
		// The effect spawns at the player, shifted on z by the camera's ControlForZFlip offset.
		tempHolder.transform.position = new Vector3(_playerTransform.position.x, _playerTransform.position.y, _playerTransform.position.z - CameraRunnerScript.Instance.ControlForZFlip.z);
		tempHolder.GetComponent<ParticleSystem>().Play();

		SoundManager.Instance.Play(_equipSound, false);
	}
}
