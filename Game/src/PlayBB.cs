/*
 * When online, logs a visit event to two analytics services, unlocks an achievement and opens an
 * external link. When offline, it shows the no-connectivity popup instead.
 */
using UnityEngine;

public class PlayBB : MonoBehaviour
{
    public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            FlurryCombo.Instance.LogEvent("visit_BBG");
            UpsightManager.CustomEvent("Visit_BBU", "External_Links", null, null, null, false);
            // The unlock call runs on every online click, with no check for an earlier unlock.
            SocialMediaManager.Instance.UnlockAchievement(Achievement.LocalGoatHero);
            Application.OpenURL("https://control.kochava.com/v1/cpi/click?campaign_id=YOUR_GAME_CAMPAIGN_ID&network_id=779&device_id=device_id&site_id=1&creative_id=01_dt_800x480.png");
        } else {
			Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }
}
