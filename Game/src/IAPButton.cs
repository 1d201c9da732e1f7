/*
 * Shows a store price on a button and starts that product's purchase on click. Awake always takes
 * the GOAT label as the product key and copies its price text from IAPManager.PriceLabels when the
 * key exists. ClickEvent buys that product only when online and when no other app has focus.
 */
using UnityEngine;

public class IAPButton : MonoBehaviour
{

    [SerializeField]
    private string _IAPLabelGOAT;

    [SerializeField]
    private string _IAPLabelMOO;

    [SerializeField]
    private UILabel _priceLabel;

    private string _inAppPurchaseLabel;
    private string _currencySymbol;

    private void Awake()
    {

        _inAppPurchaseLabel = _IAPLabelGOAT;
        if (IAPManager.PriceLabels.ContainsKey(_inAppPurchaseLabel))
        {
            // The symbol ("¥" for JPY, "$" for any other code) goes into _currencySymbol, while
            // the label shows the PriceLabels text unchanged.
            if (IAPManager.CurrencyCode == "JPY")
                _currencySymbol = "¥";
            else
                _currencySymbol = "$";

            _priceLabel.text = IAPManager.PriceLabels[_inAppPurchaseLabel];
           
        }
    }

    public void ClickEvent()
    {
        if (!SocialMediaManager.Instance.OtherAppFocus)
        {
            Debug.Log("Click event on IAP Button : " + _inAppPurchaseLabel);
            if (Interface.Instance.NetworkReachable)
            {
                IAPManager.Instance.PurchaseProduct(_inAppPurchaseLabel);
            }
            else
            {
                Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 3.5f, 0), Quaternion.identity);
            }
        }
    }
}
