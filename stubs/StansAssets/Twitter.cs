// Stand-in for the Stan's Assets plug-ins (Android Native Twitter, Ultimate Mobile game services and sharing), sign-in
// services: init succeeds; a Twitter login succeeds only for the user id given by TW_USER_ID (and GP_USER_ID for the
// game service), else it fails. Nothing is posted or shared; the followers of a screen name are the ids TW_FOLLOWERS
// gives for it ("NAME:ID,ID").
using System;
using System.Collections.Generic;
using System.Linq;
using StubEngine;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }
    }
}

public class TWResult
{
    public TWResult(bool ok) { IsSucceeded = ok; }
    public bool IsSucceeded { get; }
}

public class TW_APIRequstResult
{
    public bool IsSucceeded { get; internal set; }
    public string responce { get; internal set; } = "";
    public List<string> ids { get; } = new List<string>();
}

public class TwitterUserInfo
{
    public string id = "";
}

public class AndroidTwitterManager : SA.Common.Pattern.Singleton<AndroidTwitterManager>
{
    public bool IsInited { get; private set; }
    public bool IsAuthed { get; private set; }
    public TwitterUserInfo userInfo { get; private set; }
    public Action<TWResult> OnTwitterInitedAction = delegate { };
    public Action<TWResult> OnAuthCompleteAction = delegate { };
    public Action<TWResult> OnUserDataRequestCompleteAction = delegate { };
    static string UserId => Environment.GetEnvironmentVariable("TW_USER_ID");

    public void Init() => Init("", "");
    /// <summary>
    /// The key and secret are ignored in this stub, and init always succeeds, unlike the plug-in,
    /// which needs the app's consumer key and secret to reach Twitter.
    /// </summary>
    public void Init(string key, string secret)
    {
        Engine.Post(() => { IsInited = true; OnTwitterInitedAction(new TWResult(true)); });
    }
    public void AuthenticateUser()
    {
        Engine.Post(() => { IsAuthed = !string.IsNullOrEmpty(UserId); OnAuthCompleteAction(new TWResult(IsAuthed)); });
    }
    public void LoadUserData()
    {
        Engine.Post(() =>
        {
            if (IsAuthed) userInfo = new TwitterUserInfo { id = UserId };
            OnUserDataRequestCompleteAction(new TWResult(IsAuthed));
        });
    }
    public void LogOut() { IsAuthed = false; userInfo = null; }
}

public class TW_FollowersIdsRequest
{
    readonly Dictionary<string, string> parameters = new Dictionary<string, string>();
    public Action<TW_APIRequstResult> ActionComplete = delegate { };
    public static TW_FollowersIdsRequest Create() => new TW_FollowersIdsRequest();
    public void AddParam(string name, string value) => parameters[name] = value;
    /// <summary>Answers the followers of the screen_name asked for from TW_FOLLOWERS ("NAME:ID,ID"); none for another name.</summary>
    public void Send() => Engine.Post(() =>
    {
        // This always reports success, even with TW_FOLLOWERS unset or another screen name,
        // whereas the plug-in's request goes to the Twitter API and can fail.
        var r = new TW_APIRequstResult { IsSucceeded = true };
        string[] f = (Environment.GetEnvironmentVariable("TW_FOLLOWERS") ?? "").Split(':', 2);
        if (f.Length == 2 && parameters.TryGetValue("screen_name", out var name) && f[0].Trim() == name)
            r.ids.AddRange(f[1].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        r.responce = "{\"ids\":[" + string.Join(",", r.ids.Select(id => "\"" + id + "\"")) + "]}";
        ActionComplete(r);
    });
}

public class UM_GameServiceManager : SA.Common.Pattern.Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected = delegate { };
    public static event Action OnPlayerDisconnected = delegate { };
    public bool IsConnected { get; private set; }
    public UM_PlayerTemplate Player => IsConnected ? new UM_PlayerTemplate { PlayerId = Environment.GetEnvironmentVariable("GP_USER_ID") } : null;
    public void Connect()
    {
        Engine.Post(() =>
        {
            IsConnected = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GP_USER_ID"));
            if (IsConnected) OnPlayerConnected();
        });
    }
    public void Disconnect() { if (IsConnected) { IsConnected = false; OnPlayerDisconnected(); } }
}

public class UM_PlayerTemplate { public string PlayerId { get; internal set; } }

public static class UM_ShareUtility
{
    public static void ShareMedia(string caption, string message, Texture2D texture) => Debug.Log("[share] " + caption + ": " + message);
}
