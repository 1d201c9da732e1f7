/*
 * Starts purchase of the first IAPManager.ProductIDs entry when online and runs
 * Interface.WaitForFocus on this object; offline it spawns the popup at the prefab's own position.
 */
using UnityEngine;

public class IAPGoats : UIButtonBase
{
    public override void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            FlurryCombo.Instance.LogEvent("Begin_Purchase");
            IAPManager.Instance.PurchaseProduct(IAPManager.ProductIDs[0]);
            UpsightManager.CustomEvent("Begin", "Power_Up_Menu", null, "Purchase", null);
            StartCoroutine(Interface.Instance.WaitForFocus());
        }
        else
        {
            Instantiate(Interface.Instance.PopupNoConnectivity);
        }
    }
}
