// Stand-in for the Parse SDK's users: ParseUser (sign up, log in, log out, the current user) and ParseFacebookUtils
// (log in with a Facebook user id). The users and their sessions live in the in-process store StubParse.ParseServer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using StubParse;

namespace Parse
{
    [ParseClassName("_User")]
    public class ParseUser : ParseObject
    {
        static volatile ParseUser current;
        internal string sessionToken;
        string password;

        public string Username { get => GetProperty<string>("username"); set => SetProperty(value, "username"); }
        public string Email { get => GetProperty<string>("email"); set => SetProperty(value, "email"); }
        public string Password { set => password = value; }

        /// <summary>The user of this device's session; null when logged out.</summary>
        public static ParseUser CurrentUser => current;
        internal static string CurrentSessionToken => current?.sessionToken;

        /// <summary>Creates the account (the username must be free) and makes it the current user.</summary>
        public Task SignUpAsync()
        {
            string name = Username, email = Email, pass = password;
            return Task.Run(() =>
            {
                Merge(ParseServer.SignUp(name, pass, email));
                password = null;
                current = this;
            });
        }

        public static Task<ParseUser> LogInAsync(string username, string password) =>
            Task.Run(() => Become(ParseServer.LogIn(username, password)));

        /// <summary>Ends the session on the server and forgets the current user.</summary>
        public static void LogOut()
        {
            var user = current;
            current = null;
            if (user?.sessionToken != null) ParseServer.LogOut(user.sessionToken);
        }

        internal static ParseUser Become(IDictionary<string, object> json)
        {
            var user = new ParseUser();
            user.Merge(json);
            current = user;
            return user;
        }
    }

    public static class ParseFacebookUtils
    {
        /// <summary>Logs in the user linked to this Facebook user id; the first log-in makes the user.</summary>
        public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration) =>
            Task.Run(() => ParseUser.Become(ParseServer.LogInWithFacebook(userId, accessToken, expiration)));
    }
}
