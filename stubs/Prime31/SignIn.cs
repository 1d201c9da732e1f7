// Stand-in for the Prime31 sign-in plug-ins (Facebook, Twitter, Google Play game services) and the store-page helper:
// init succeeds; a login succeeds only for the user given by FB_USER_ID/FB_USER_NAME, TW_USER_ID/TW_USER_NAME or
// GP_USER_ID, else it is cancelled through the plug-in's own failure event. Nothing is shown or posted anywhere.
using System;
using StubEngine;
using UnityEngine;

static class SignInSettings
{
    public static string Get(string name) => Environment.GetEnvironmentVariable(name) is string s && s.Length > 0 ? s : null;
}

public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    public static event Action<Prime31.P31Error> loginFailedEvent;
    internal static void SessionOpened() => sessionOpenedEvent?.Invoke();
    internal static void LoginFailed(string message) => loginFailedEvent?.Invoke(new Prime31.P31Error { message = message });
}

public static class FacebookCombo
{
    internal static string UserId { get; private set; }

    /// <summary>
    /// Only logs. The real Prime31 init starts the Facebook SDK with the app's settings.
    /// </summary>
    public static void init() => Debug.Log("[Facebook] init");
    public static void login()
    {
        Engine.Post(() =>
        {
            UserId = SignInSettings.Get("FB_USER_ID");
            if (UserId != null) FacebookManager.SessionOpened();
            else FacebookManager.LoginFailed("login cancelled");
        });
    }
    public static bool isSessionValid() => UserId != null;
    /// <summary>
    /// The token is built from the user id and no Facebook service would accept it. The real call
    /// returns the session's Facebook access token.
    /// </summary>
    public static string getAccessToken() => UserId != null ? "token-" + UserId : null;
}

namespace Prime31
{
    public class P31Error
    {
        public string message = "";
        public override string ToString() => message;
    }

    public class FacebookMeResult
    {
        public string id = "";
        public string name = "";
    }

    public class Facebook
    {
        public static Facebook instance { get; } = new Facebook();

        /// <summary>Answers the signed-in user (raw JSON text and parsed result); without a session the result is null.</summary>
        public void getMe(Action<string, FacebookMeResult> completionHandler)
        {
            Engine.Post(() =>
            {
                if (!FacebookCombo.isSessionValid()) { completionHandler?.Invoke("{\"error\":\"not logged in\"}", null); return; }
                var me = new FacebookMeResult { id = FacebookCombo.UserId, name = SignInSettings.Get("FB_USER_NAME") ?? "" };
                completionHandler?.Invoke("{\"id\":\"" + me.id + "\",\"name\":\"" + me.name.Replace("\"", "\\\"") + "\"}", me);
            });
        }
    }
}

public static class TwitterManager
{
    public static event Action<string> loginSucceededEvent;
    public static event Action<string> loginFailedEvent;
    public static event Action<object> requestDidFinishEvent;
    public static event Action<string> requestDidFailEvent;
    internal static void LoginSucceeded(string user) => loginSucceededEvent?.Invoke(user);
    internal static void LoginFailed(string error) => loginFailedEvent?.Invoke(error);
    internal static void RequestFinished(object result) => requestDidFinishEvent?.Invoke(result);
    internal static void RequestFailed(string error) => requestDidFailEvent?.Invoke(error);
}

public static class TwitterCombo
{
    static string userId;

    /// <summary>
    /// Both keys are ignored and no Twitter app is set up. The real plug-in uses them to sign its
    /// requests.
    /// </summary>
    public static void init(string consumerKey, string consumerSecret) => Debug.Log("[Twitter] init");
    public static bool isLoggedIn() => userId != null;
    public static void showLoginDialog()
    {
        Engine.Post(() =>
        {
            userId = SignInSettings.Get("TW_USER_ID");
            if (userId != null) TwitterManager.LoginSucceeded(SignInSettings.Get("TW_USER_NAME") ?? userId);
            else TwitterManager.LoginFailed("login cancelled");
        });
    }
    /// <summary>Nothing is posted: logged in, the request is reported done; else it fails.</summary>
    public static void postStatusUpdate(string status, string pathToImage)
    {
        Debug.Log("[Twitter] status: " + status + (pathToImage != null ? " (image " + pathToImage + ")" : ""));
        Engine.Post(() =>
        {
            // The reported result is a small made-up object holding only the user id, not the
            // response Twitter sends back.
            if (userId != null) TwitterManager.RequestFinished("{\"user\":\"" + userId + "\"}");
            else TwitterManager.RequestFailed("not logged in");
        });
    }
}

public enum GPGLeaderboardTimeScope { AllTime }

public static class PlayGameServices
{
    static string playerId;
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;

    public static bool isSignedIn() => playerId != null;
    public static void authenticate()
    {
        Engine.Post(() =>
        {
            playerId = SignInSettings.Get("GP_USER_ID");
            if (playerId != null) authenticationSucceededEvent?.Invoke(playerId);
            else authenticationFailedEvent?.Invoke("sign-in cancelled");
        });
    }
    public static void showLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope) => Debug.Log("[GPG] leaderboard " + leaderboardId + " not shown");
    public static void showAchievements() => Debug.Log("[GPG] achievements not shown");
    /// <summary>
    /// Nothing is unlocked or stored, and the notification flag is ignored. The real call records
    /// the achievement with Google Play game services.
    /// </summary>
    public static void unlockAchievement(string achievementId, bool showsCompletionNotification) => Debug.Log("[GPG] unlock " + achievementId);
    /// <summary>
    /// Steps are counted nowhere, so no incremental achievement ever completes here.
    /// </summary>
    public static void incrementAchievement(string achievementId, int numSteps) => Debug.Log("[GPG] increment " + achievementId + " by " + numSteps);
}

public static class EtceteraAndroid
{
    /// <summary>
    /// The flag is ignored and no page opens. The real helper opens the app's Play Store page, in
    /// the browser when the flag asks for it.
    /// </summary>
    public static void openReviewPageInPlayStore(bool openInBrowser) => Debug.Log("[Etcetera] store review page not opened");
}
