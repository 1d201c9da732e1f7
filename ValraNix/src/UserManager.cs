/*
 * Wraps the Parse user session: logging in with a password or a Facebook token, signing up, and
 * logging out. It raises UserLoggedIn or UserLoggedOut after each of these succeeds. Callbacks and
 * events fire from task continuations, so unless they are moved with InvokeInMainUnityThread they
 * may arrive off the main thread.
 */
namespace ValraNix {

	using System;
	using System.Collections.Generic;

	using Parse;
	using ValraNix.Constants;

	public static class UserManager {

		#region Events

		private static event Action _userLoggedIn;
		
		/// <summary>
		/// A public add/remove over a private event lets outside code subscribe while only this
		/// class can raise it.
		/// </summary>
		public static event Action UserLoggedIn {
			add { _userLoggedIn += value; }
			remove { _userLoggedIn -= value; }
		}

		private static event Action _userLoggedOut;

		public static event Action UserLoggedOut {
			add { _userLoggedOut += value; }
			remove { _userLoggedOut -= value; }
		}

		#endregion

		#region Properties

		public static bool IsLoggedIn {
			// True whenever the Parse SDK holds a current user, whichever method signed in.
			get { return (ParseUser.CurrentUser != null); }
		}

		#endregion

		#region Public Functions
		public static void Login(string username, string password, Action successCallback = null, Action failureCallback = null) {
			ParseUser.LogInAsync(username, password).ContinueWith((task) => {
				// On success UserLoggedIn is raised before the caller's callback. HandleComplete
				// decides from the task which path is taken.
				ParseTaskDelegateWithoutResult<ParseUser>.Create(() => { _userLoggedIn.SafeInvoke(); successCallback.SafeInvoke(); }, failureCallback).HandleComplete(task, null);
			});
		}

		public static void CreateAccount(string username, string password, string email, Action successCallback = null, Action failureCallback = null) {
			ParseUser user = new ParseUser() { Username = username, Password = password, Email = email };

			user.SignUpAsync().ContinueWith((task) => {
				if(task.WasSuccessful()) {
					Dictionary<string, object> parameters = new Dictionary<string, object>();
					// New accounts are set up by this cloud function with an empty parameter set.
					// If it fails, the failure reaches failureCallback even though sign-up itself
					// succeeded.
					ValraNixManager.CallCloudFunction(CloudFunctionNames.INITIALIZE_USER, parameters, (_) => {
						if(_userLoggedIn != null) {
							_userLoggedIn();
						}

						// UserLoggedIn is raised on the continuation's thread, and only the
						// caller's callback is moved to the main thread.
						successCallback.InvokeInMainUnityThread();
					}, (_) => {
						failureCallback.InvokeInMainUnityThread();
					});
				}
				else {
					failureCallback.InvokeInMainUnityThread();
				}
			});
		}
		
		public static void Logout() {
			ParseUser.LogOut();

			if(_userLoggedOut != null) {
				// Raised synchronously on the caller's thread after the local session is cleared.
				_userLoggedOut();
			}
		}

		public static void LoginWithFacebook(string userId, string accessToken, DateTime tokenExpiration, Action successCallback = null, Action failureCallback = null) {
			ParseFacebookUtils.LogInAsync(userId, accessToken, tokenExpiration).ContinueWith((task) => {
				ParseTaskDelegateWithoutResult<ParseUser>.Create(() => { _userLoggedIn.SafeInvoke(); successCallback.SafeInvoke(); }, failureCallback).HandleComplete(task, null);
			});
		}

		#endregion
	}
}
