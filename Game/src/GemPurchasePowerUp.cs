/*
 * Buys one power suit for 100 gems when the balance is at least the price; with fewer gems a click
 * does nothing and logs no event.
 */
using UnityEngine;

public class GemPurchasePowerUp : UIButtonBase {

    private int _powerUpPrice = 100;

    public override void ClickEvent()
    {
        if (Interface.Instance.GemScore >= _powerUpPrice)
        {
            FlurryCombo.Instance.LogEvent("Buy_Suit_Gems");
            UpsightManager.CustomEvent("Buy_Suit_Gems", "Power_Up_Menu", null, null, null);
            Interface.Instance.GemScore -= _powerUpPrice;
            Interface.Instance.PowerSuitCount++;
        }
    }
}
