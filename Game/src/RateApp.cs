/*
 * Opens the game's Play Store review page when online, records the click as PlayerPrefs
 * "ClickedRate" = 1 and in Interface.ClickedRateButton, then hides the button; offline it shows
 * the no-connectivity popup.
 */
using UnityEngine;

public class RateApp : MonoBehaviour
{
    /// <summary>
    /// Opens the app in the play store
    /// </summary>
    public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            FlurryCombo.Instance.LogEvent("Visit_AppStore_Page");
            UpsightManager.CustomEvent("Visit_AppStore_Page", "External_Links", null, null, null);
            EtceteraAndroid.openReviewPageInPlayStore(false);
            PlayerPrefs.SetInt("ClickedRate", 1);
            Interface.Instance.ClickedRateButton = true;
            // Writes prefs at once so the flag is stored even if the app is closed while the store
            // is open.
            PlayerPrefs.Save();
            gameObject.SetActive(false);
        }
        else
        {
            Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }
}
