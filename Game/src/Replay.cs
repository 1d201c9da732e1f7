/*
 * When online, logs a replay event, unlocks an achievement and plays the last recorded gameplay.
 * When offline, it spawns the no-connectivity popup.
 */
using UnityEngine;

public class Replay : MonoBehaviour
{
    public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            FlurryCombo.Instance.LogEvent("watch_everyplay");
            
            UpsightManager.CustomEvent("Watch_Replay", "Social_Media", null, "Everyplay", null, false);
            
            SocialMediaManager.Instance.UnlockAchievement(Achievement.MilkingYourself);
            Everyplay.PlayLastRecording();
        } else {
            Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }
}
