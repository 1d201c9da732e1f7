// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service: init succeeds; a login succeeds only for the user
// id and name given by the settings FB_USER_ID and FB_USER_NAME, else it is cancelled. The graph answers from that
// user: its friends are the ids in FB_USER_FRIENDS, the pages it likes the ids in FB_USER_LIKES (comma separated).
using System;
using System.Collections.Generic;
using System.Linq;
using StubEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string RawResult { get; }
    }
    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }


    class Result : ILoginResult, IGraphResult
    {
        public string RawResult { get; set; }
        public string Error { get; set; }
        public override string ToString() => RawResult ?? "";
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }
        static string UserId => Environment.GetEnvironmentVariable("FB_USER_ID");
        static string UserName => Environment.GetEnvironmentVariable("FB_USER_NAME");

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            Engine.Post(() => { IsInitialized = true; onInitComplete?.Invoke(); });
        }
        public static void ActivateApp() { }
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Engine.Post(() =>
            {
                var r = new Result();
                if (!string.IsNullOrEmpty(UserId))
                {
                    IsLoggedIn = true;
                    r.RawResult = "{\"user_id\":\"" + UserId + "\"}";
                }
                else { r.RawResult = "{\"cancelled\":true}"; }
                callback?.Invoke(r);
            });
        }
        public static void LogOut() { IsLoggedIn = false; }

        static string[] UserList(string name) => (Environment.GetEnvironmentVariable(name) ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        static string Data(IEnumerable<string> ids) => "{\"data\":[" + string.Join(",", ids.Select(id => "{\"id\":\"" + id + "\"}")) + "]}";

        /// <summary>Answers "me" with the signed-in user, "me/friends" with its friends, "me/likes/PAGE" with that page if it
        /// likes it; other lists as empty data.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Engine.Post(() =>
            {
                var r = new Result();
                string path = query.Split('?')[0].Trim('/');
                if (!IsLoggedIn) r.Error = "not logged in";
                else if (query.TrimStart('/').StartsWith("me?") || query.Trim('/') == "me")
                    r.RawResult = "{\"id\":\"" + UserId + "\",\"name\":\"" + (UserName ?? "") + "\"}";
                else if (path == "me/friends") r.RawResult = Data(UserList("FB_USER_FRIENDS"));
                else if (path.StartsWith("me/likes/")) r.RawResult = Data(UserList("FB_USER_LIKES").Where(p => path == "me/likes/" + p));
                else r.RawResult = "{\"data\":[]}";
                callback?.Invoke(r);
            });
        }
    }
}


