/*
 * Opens the Google Play Games achievements view from a button click, signing the player in first
 * when needed. ClickEvent checks network reachability. When the player is signed in, it shows
 * achievements at once. Otherwise it starts sign-in and hands off to WaitForAuthentication, which
 * then either shows achievements or records a cancelled login. Each path sends a matching pair of
 * Flurry and Upsight events.
 */
using UnityEngine;
using System.Collections;

public class AchievementScreen : MonoBehaviour
{

    /// <summary>
    /// Keyed per account: the PlayerPrefs key is the user ID followed by
    /// "achievementPercentComplete", and a key that was never set reads as 0.
    /// </summary>
    private int percentComplete
    {
        get { return PlayerPrefs.GetInt(SocialMediaManager.Instance.UserID + "achievementPercentComplete"); }
        set { PlayerPrefs.SetInt(SocialMediaManager.Instance.UserID + "achievementPercentComplete", value); }
    }

    /// <summary>
    /// Logs into google if the user is not logged in and pulls up their achievements,
    /// otherwise just pull up the achievements
    /// </summary>
    public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            if (PlayGameServices.isSignedIn())
            {
                FlurryCombo.Instance.LogEvent("Google_View_Achievements");
                UpsightManager.CustomEvent("View_Achievements", "Social_Media", null, "Google", null);
                SocialMediaManager.Instance.GPGShowAchievements();
            }
            else
            {
                FlurryCombo.Instance.LogEvent("Google_Login_Begin_Achievement_Button");
                UpsightManager.CustomEvent("Begin_Achievement_Button", "Social_Media", null, "Google", "Login");
                SocialMediaManager.Instance.GPGAuthenticate();
                // The coroutine runs on this MonoBehaviour, so it stops if the object is disabled
                // before sign-in ends.
                StartCoroutine(WaitForAuthentication());
            }
        }
        else
        {
            Instantiate(Interface.Instance.PopupNoConnectivity, new Vector3(-50.5f, 0, 0), Quaternion.identity);
        }
    }

    private IEnumerator WaitForAuthentication()
    {
        // Polls once per frame until SocialMediaManager clears OtherAppFocus; only then is the
        // sign-in result checked.
        while (SocialMediaManager.Instance.OtherAppFocus)
        {
            yield return null;
        }

        if (PlayGameServices.isSignedIn())
        {
            FlurryCombo.Instance.LogEvent("Google_View_Achievements");
            UpsightManager.CustomEvent("View_Achievements", "Social_Media", null, "Google", null);
            SocialMediaManager.Instance.GPGShowAchievements();
        }
        else
        {
            FlurryCombo.Instance.LogEvent("Google_Login_Cancelled");
            UpsightManager.CustomEvent("Cancelled", "Social_Media", null, "Google", "Login");
        }
    }
}
