using UnityEngine;

public class OpenStore : UIButtonBase
{
    // The UI used to show IAP's and GemPurchases
    [SerializeField]
    private GameObject _store;

    public override void ClickEvent()
    {
        // Extra true argument is passed only for this event.
        UpsightManager.CustomEvent("Show_ShoppingCart", "Power_Up_Menu", null, null, null, true);
        _store.SetActive(true);
    }
}
