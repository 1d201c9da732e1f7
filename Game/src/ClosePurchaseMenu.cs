using UnityEngine;

public class ClosePurchaseMenu : UIButtonBase
{
    // The UI for selecting to buy the suit or goats
    [SerializeField]
    private GameObject _purchaseMenu;

    public override void ClickEvent()
    {
        // Logged before the menu is hidden so both analytics services see the close.
        FlurryCombo.Instance.LogEvent("PowerUp_Menu_Hide");
        UpsightManager.CustomEvent("Hide", "Power_Up_Menu", null, null, null);
        _purchaseMenu.SetActive(false);
    }
}
