/// <summary>
/// The menu buttons reported through EventManager.OnUIButtonClicked.
/// </summary>
public enum UIButtonType
{
	ActivateItem,
	BuyItem,
	CloseMenu,
	ClosePopup,
	LevelTab,
	PowerupTab,
	Purchase,
	SkinsTab
}
