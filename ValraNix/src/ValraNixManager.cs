/*
 * Handles central setup and server access. Initialize records the game, registers the Parse
 * subclasses and starts main-thread dispatch. The helpers issue cloud function calls and queries
 * whose outcomes reach success or failure callbacks. Cloud responses are read by a succeed/fail
 * key convention, while query results go to ParseTaskDelegate objects through a small executor.
 * Initialize must run before any code that defers work to the main thread, since that dispatch
 * relies on the queue it creates.
 */
namespace ValraNix {

	#region Usings
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Parse;

	#endregion

	public static class ValraNixManager {

		#region Properties

		public static GameId CurrentGameId { get; private set; }

		#endregion

		#region Public Functions

		public static void Initialize(GameId currentGameId) {
			CurrentGameId = currentGameId;
			// Registration makes Parse return these subclasses for their class names, so it has to
			// come before any query that yields them.
			InitializeParseClasses();
			UnityThreadInvocationHandler.Initialize();
		}

		#endregion

		#region Helper Functions

		private static void InitializeParseClasses() {
			ParseObject.RegisterSubclass<Challenge>();
			ParseObject.RegisterSubclass<Currency>();
			ParseObject.RegisterSubclass<GameItem>();
			ParseObject.RegisterSubclass<Inventory>();
			ParseObject.RegisterSubclass<Leaderboard>();
			ParseObject.RegisterSubclass<PlayerData>();
			ParseObject.RegisterSubclass<Product>();
			ParseObject.RegisterSubclass<PuzzleLevel>();
		}

		internal static void SetPrivateACLOnObject(ParseObject parseObject) {
			// With no current user, the object's ACL is left unchanged.
			if(ParseUser.CurrentUser != null) {
				parseObject.ACL = GetPrivateACLForCurrentUser();
			}
		}

		private static ParseACL GetPrivateACLForCurrentUser() {
			// Read and write access go only to the current user, with public access switched off
			// for both.
			return new ParseACL(ParseUser.CurrentUser) { PublicReadAccess = false, PublicWriteAccess = false };
		}

		#endregion
		
		internal static void CallCloudFunction(string functionName, Dictionary<string, object> functionParameters, Action<Dictionary<string, object>> successCallback = null, Action<string> failureCallback = null) {
			ParseCloud.CallFunctionAsync<Dictionary<string, object>>(functionName, functionParameters).ContinueWith((task) => {
				Dictionary<string, object> functionResponse;

				// The cloud function answers with either succeed, holding a payload dictionary, or
				// fail, holding a dictionary with a message. For example, {fail:{message:'x'}}
				// gives failureCallback the string 'x'.
				if(GetResult(task, out functionResponse)) {
					if(functionResponse.ContainsKey("succeed")) {
						// Callbacks run on the task continuation's thread, not on the main Unity
						// thread.
						successCallback.SafeInvoke(functionResponse["succeed"] as Dictionary<string, object>);
					}
					else if(functionResponse.ContainsKey("fail")) {
						failureCallback.SafeInvoke((functionResponse["fail"] as Dictionary<string,object>)["message"] as string);
					}
					else {
						// When neither key is present, the report lists the parameters, so {a:1}
						// becomes { "a":"1" }.
						string functionParametersDebugString = "{ ";
						foreach(KeyValuePair<string, object> functionParameter in functionParameters) {
							functionParametersDebugString += ("\"" + functionParameter.Key + "\":\"" + functionParameter.Value.ToString() + "\" ");
						}
						functionParametersDebugString += "}";
						failureCallback.SafeInvoke("Parse Cloud function \"" + functionName + "\" failed to provide a valid response.  User ID: " + ParseUser.CurrentUser.ObjectId + ".  Function parameters: " + functionParametersDebugString + ".");						
					}
				}
				else {
					string functionParametersDebugString = "{ ";
					foreach(KeyValuePair<string, object> functionParameter in functionParameters) {
						functionParametersDebugString += ("\"" + functionParameter.Key + "\":\"" + functionParameter.Value.ToString() + "\" ");
					}
					functionParametersDebugString += "}";
					// Only the first inner exception of the failed task goes into the message.
					failureCallback.SafeInvoke("Failed to get response from Parse Cloud function \"" + functionName + "\".  Exception: " + task.Exception.InnerExceptions[0].ToString() + ".  User ID: " + ParseUser.CurrentUser.ObjectId + ".  Function parameters: " + functionParametersDebugString + ".");
				}
			});
		}

		internal static void PerformFirstAsync<T>(ParseQuery<T> query, Action<T> successCallback, Action failureCallback = null) where T : ParseObject, new() {
			ParseTaskDelegateWithResult<T> taskDelegate = ParseTaskDelegateWithResult<T>.Create(successCallback, failureCallback);
			// The delegate interprets the task result and calls back, while the executor only runs
			// the query.
			QueryExecuter<T>.Create(query).ExecuteFirstAsync(taskDelegate);
		}

		internal static void PerformFindAsync<T>(ParseQuery<T> query, Action<IEnumerable<T>> successCallback = null, Action failureCallback = null) where T : ParseObject, new() {
			ParseTaskDelegateWithResult<IEnumerable<T>> taskDelegate = ParseTaskDelegateWithResult<IEnumerable<T>>.Create(successCallback, failureCallback);
			QueryExecuter<T>.Create(query).ExecuteFindAsync(taskDelegate);
		}

		/// <summary>
		/// Reading Result of a failed task would rethrow its exception, so a failed task gives false
		/// and its caller reports the failure.
		/// </summary>
		private static bool GetResult<T>(Task<T> task, out T fetchedResult) {
			fetchedResult = task.WasSuccessful() ? task.Result : default(T);
			return task.WasSuccessful();
		}

		private class QueryExecuter<T> where T : ParseObject, new() {
			
			#region Member Variables

			private ParseQuery<T> _query = null;
			
			#endregion

			#region Constructor/Destructor

			private QueryExecuter() {

			}
			
			#endregion
			
			#region Public Functions
			
			/// <summary>
			/// The private constructor forces creation through here, which rejects a null query up
			/// front rather than at execution.
			/// </summary>
			public static QueryExecuter<T> Create(ParseQuery<T> query) {
				if(query == null) {
					throw new ArgumentNullException("Cannot create a QueryExecuter with a null ParseQuery");
				}
				
				return new QueryExecuter<T>() { _query = query };
			}
			
			public void ExecuteFirstAsync(ParseTaskDelegate<T> taskDelegate) {
				_query.FirstAsync().ContinueWith((task) => {
					// The executor hands its own method to HandleComplete along with the task, and
					// what is done with it is left to the delegate.
					taskDelegate.HandleComplete(task, ExecuteFirstAsync);
				});
			}

			public void ExecuteFindAsync(ParseTaskDelegate<IEnumerable<T>> taskDelegate) {
				_query.FindAsync().ContinueWith<IEnumerable<T>>((task) => {
					taskDelegate.HandleComplete(task, ExecuteFindAsync);
					// The continuation's own null result is never read, and the returned task is
					// discarded.
					return null;
				});
			}
			
			#endregion
		}
	}
}
