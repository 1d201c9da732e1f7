// Stand-in for the Parse SDK's users: ParseUser (sign up, log in, log out, the current user) and ParseFacebookUtils
// (log in with a Facebook user id). The users and their sessions live in the in-process store StubParse.ParseServer;
// the current user (its fields and session token) is kept on the device, in PlayerPrefs, as the SDK keeps it.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using StubParse;

namespace Parse
{
    [ParseClassName("_User")]
    public class ParseUser : ParseObject
    {
        const string SavedKey = "ParseCurrentUser";
        static readonly object currentGate = new object();
        static ParseUser current;
        static string currentSaved = "";
        internal string sessionToken;
        string password;

        public string Username { get => GetProperty<string>("username"); set => SetProperty(value, "username"); }
        public string Email { get => GetProperty<string>("email"); set => SetProperty(value, "email"); }
        public string Password { set => password = value; }

        /// <summary>The user of this device's session; null when logged out. Read from the device's storage when it
        /// changed there (a new start of the app, another device's prefs).</summary>
        public static ParseUser CurrentUser
        {
            get
            {
                lock (currentGate)
                {
                    string saved = UnityEngine.PlayerPrefs.GetString(SavedKey);
                    if (saved == currentSaved) return current;
                    current = saved.Length == 0 ? null : new ParseUser();
                    current?.Merge((IDictionary<string, object>)ParseServer.FromJson(JsonDocument.Parse(saved).RootElement));
                    currentSaved = saved;
                    return current;
                }
            }
        }
        internal static string CurrentSessionToken => CurrentUser?.sessionToken;

        /// <summary>Creates the account (the username must be free) and makes it the current user.</summary>
        public Task SignUpAsync()
        {
            string name = Username, email = Email, pass = password;
            return Task.Run(() =>
            {
                var json = ParseServer.SignUp(name, pass, email);
                Merge(json);
                password = null;
                SetCurrent(this, json);
            });
        }

        public static Task<ParseUser> LogInAsync(string username, string password) =>
            Task.Run(() => Become(ParseServer.LogIn(username, password)));

        /// <summary>Ends the session on the server and forgets the current user.</summary>
        public static void LogOut()
        {
            var user = CurrentUser;
            if (user == null) return;
            SetCurrent(null, null);
            if (user.sessionToken != null) ParseServer.LogOut(user.sessionToken);
        }

        internal static ParseUser Become(IDictionary<string, object> json)
        {
            var user = new ParseUser();
            user.Merge(json);
            SetCurrent(user, json);
            return user;
        }

        /// <summary>A save of the current user is kept on the device too, with the fields it sent.</summary>
        internal void KeepIfCurrent(IDictionary<string, object> changes)
        {
            lock (currentGate)
            {
                if (current != this) return;
                var json = (IDictionary<string, object>)ParseServer.FromJson(JsonDocument.Parse(currentSaved).RootElement);
                foreach (var kv in changes) json[kv.Key] = kv.Value;
                SetCurrent(this, json);
            }
        }

        /// <summary>Makes the user current and keeps it (its JSON form with the session token) on the device.</summary>
        static void SetCurrent(ParseUser user, IDictionary<string, object> json)
        {
            lock (currentGate)
            {
                currentSaved = json == null ? "" : JsonSerializer.Serialize(json);
                UnityEngine.PlayerPrefs.SetString(SavedKey, currentSaved);
                current = user;
            }
        }
    }

    public static class ParseFacebookUtils
    {
        /// <summary>Logs in the user linked to this Facebook user id; the first log-in makes the user.</summary>
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration) =>
            Task.Run(() => ParseUser.Become(ParseServer.LogInWithFacebook(userId, accessToken, expiration)));
    }
}
