/*
 * Opens the all-time Google Play Games leaderboard from a button, signing the player in first when
 * needed. ClickEvent checks network reachability and either shows the board at once or starts
 * sign-in and hands off to WaitForAuthentication. That coroutine waits for other-app focus to
 * clear, then shows the board or logs a cancelled login. Each outcome sends a matching pair of
 * Flurry and Upsight events.
 */
using UnityEngine;
using System.Collections;

public class GlobalLeaderboardButton : MonoBehaviour
{
    /// <summary>
    /// Logs into google if not logged in and pulls up the global leaderboard,
    /// otherwise just pulls up the leaderboard
    /// </summary>
    public void ClickEvent()
    {
        if (Interface.Instance.NetworkReachable)
        {
            if (PlayGameServices.isSignedIn())
            {
                FlurryCombo.Instance.LogEvent("Google_View_Global_Leaderboard");
                UpsightManager.CustomEvent("View_Global_Leaderboard", "Social_Media", null, "Google", null);
                // Same board and time scope as the call after sign-in in WaitForAuthentication; a
                // change to one should be made to both.
                SocialMediaManager.Instance.GPGShowLeaderboard(Leaderboard.GPGTopMountainGoats, GPGLeaderboardTimeScope.AllTime);
            }
            else
            {
                FlurryCombo.Instance.LogEvent("Google_Login_Begin_Global_Leaderboard");
                UpsightManager.CustomEvent("Begin_Global_Leaderboard_Button", "Social_Media", null, "Google", "Login");
                SocialMediaManager.Instance.GPGAuthenticate();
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
        // Checked once per frame; if OtherAppFocus is already false, the sign-in check runs on the
        // first frame of the coroutine.
        while (SocialMediaManager.Instance.OtherAppFocus)
        {
            yield return null;
        }

        if (PlayGameServices.isSignedIn())
        {
            FlurryCombo.Instance.LogEvent("Google_View_Global_Leaderboard");
            UpsightManager.CustomEvent("View_Global_Leaderboard", "Social_Media", null, "Google", null);
            SocialMediaManager.Instance.GPGShowLeaderboard(Leaderboard.GPGTopMountainGoats, GPGLeaderboardTimeScope.AllTime);
        }
        else
        {
            FlurryCombo.Instance.LogEvent("Google_Login_Cancelled");
            UpsightManager.CustomEvent("Cancelled", "Social_Media", null, "Google", "Login");
        }
    }
}
