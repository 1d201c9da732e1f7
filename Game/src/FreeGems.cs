/*
 * Shows a free-gems offer-wall button only when the offer wall is enabled and ads are allowed. A
 * click is ignored while another app has focus. Offline, a click spawns the no-connectivity popup.
 * Otherwise it opens the ad and starts AdTimeout.
 */
using UnityEngine;
using System.Collections;

public class FreeGems : MonoBehaviour
{
    private void Start()
    {
        if (ObmeLorAdManager.Instance.OfferWallEnabled && Interface.Instance.CanShowAds)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void ClickEvent()
    {
        if (!SocialMediaManager.Instance.OtherAppFocus)
        {
            if (Interface.Instance.NetworkReachable)
            {
                ObmeLorAdManager.Instance.ShowNativeXAd("Store Open");
                StartCoroutine(AdTimeout());
            }
            else
            {
                Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
            }
        }
    }

    // If their is no Ad to show or if they close it
    private IEnumerator AdTimeout()
    {
        // After a fixed 8 seconds the ad-playing and other-app-focus flags are cleared, whether
        // the ad opened, failed or is still showing.
        yield return new WaitForSeconds(8f);
        ObmeLorAdManager.Instance.PlayingAd = false;
        SocialMediaManager.Instance.OtherAppFocus = false;
    }
}
