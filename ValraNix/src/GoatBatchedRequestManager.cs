/*
 * Sends batched Goat requests to cloud functions and unpacks their replies. Sync and Store each
 * accept player data either as a raw JSON string or as a PlayerData object, turn it into a
 * dictionary, pair it with the runs converted to score and data dictionaries, and call the sync or
 * store function; Fetch sends an empty input. Each entry point first checks UserManager.IsLoggedIn
 * and reports a failure message without calling the server if no user is logged in. On success the
 * reply's playerData, leaderboardsAndChallenges and placings entries are extracted and handed to
 * the caller's callback through InvokeInMainUnityThread.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Parse;
using ValraNix.Constants;

namespace ValraNix
{
	public static class GoatBatchedRequestManager
	{
		/// <summary>
		/// Pairs one leaderboard entry with its challenge, as read from a single element of the
		/// reply's leaderboardsAndChallenges list.
		/// </summary>
		public class LeaderboardAndChallengeData
		{
			public Leaderboard Leaderboard;
			public Challenge Challenge;

			public LeaderboardAndChallengeData (Leaderboard leaderboard, Challenge challenge) 
			{
				Leaderboard = leaderboard;
				Challenge = challenge;
			}
		}

		/// <summary>
		/// One finished run to upload: its score and its data string, sent to the cloud as a
		/// dictionary with the keys score and data.
		/// </summary>
		public class RunData
		{
			public int Score;
			public string Data;

			public RunData(int score, string data)
			{
				Score = score;
				Data = data;
			}
		}

		/// <summary>
		/// String overload: the player data is wrapped in a dictionary with only a data key, so no
		/// objectId is sent.
		/// </summary>
		public static void Sync(string playerDataJsonString, List<RunData> runs, Action<PlayerData, List<LeaderboardAndChallengeData>, List<int>> successCallback = null, Action<string> failureCallback = null)
		{
			Sync(PlayerDataJsonDictionary(playerDataJsonString), runs, successCallback, failureCallback);
		}

		/// <summary>
		/// Object overload: sends both the record's objectId and its Data.
		/// </summary>
		public static void Sync(PlayerData playerData, List<RunData> runs, Action<PlayerData, List<LeaderboardAndChallengeData>, List<int>> successCallback = null, Action<string> failureCallback = null)
		{
			Sync(PlayerDataJsonDictionary(playerData), runs, successCallback, failureCallback);
		}

		/// <summary>
		/// Shared sync path; the reply must hold playerData, leaderboardsAndChallenges and
		/// placings, because SyncSuccessCallback reads all three.
		/// </summary>
		private static void Sync(Dictionary<string, object> playerDataJson, List<RunData> runs, Action<PlayerData, List<LeaderboardAndChallengeData>, List<int>> successCallback, Action<string> failureCallback)
		{
			if(!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot perform Goat batch sync when not logged in");
				failureCallback.InvokeInMainUnityThread("Cannot perform Goat batch sync when not logged in");
				return;
			}

			var cloudFunctionInput = new Dictionary<string, object>
			{
				{"playerData", playerDataJson},
				{"runs", RunsListToDictionary(runs)}
			};

			ValraNixManager.CallCloudFunction(CloudFunctionNames.GOAT_BATCH_SYNC, cloudFunctionInput, (response) => 
				{
					SyncSuccessCallback(response, successCallback);
				}, failureCallback);
		}

		/// <summary>
		/// All three parts are parsed before the callback runs, so a missing key throws
		/// KeyNotFoundException and the caller's callback is not reached.
		/// </summary>
		private static void SyncSuccessCallback(Dictionary<string, object> cloudResponse, Action<PlayerData, List<LeaderboardAndChallengeData>, List<int>> callback)
		{
			PlayerData playerData = GetPlayerDataFromCloudResponse(cloudResponse);
			var leaderboardAndChallengeData = GetLeaderboardAndChallengeDataForCloudResponse(cloudResponse);
			var placings = GetPlacingsFromCloudResponse(cloudResponse);

			callback.InvokeInMainUnityThread(playerData, leaderboardAndChallengeData, placings);
		}

		public static void Fetch(Action<PlayerData, List<LeaderboardAndChallengeData>> successCallback = null, Action<string> failureCallback = null)
		{
			if(!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot perform Goat batch fetch when not logged in");
				failureCallback.InvokeInMainUnityThread("Cannot perform Goat batch fetch when not logged in");
				return;
			}

			// The fetch function takes no arguments, but an empty dictionary is still passed.
			var cloudFunctionInput = new Dictionary<string, object>
			{
			};

			ValraNixManager.CallCloudFunction(CloudFunctionNames.GOAT_BATCH_FETCH, cloudFunctionInput, (response) => 
				{
					FetchSuccessCallback(response, successCallback);
				}, failureCallback);
		}

		private static void FetchSuccessCallback(Dictionary<string, object> cloudResponse, Action<PlayerData, List<LeaderboardAndChallengeData>> callback)
		{
			PlayerData playerData = GetPlayerDataFromCloudResponse(cloudResponse);
			var leaderboardAndChallengeData = GetLeaderboardAndChallengeDataForCloudResponse(cloudResponse);

			callback.InvokeInMainUnityThread(playerData, leaderboardAndChallengeData);
		}

		private static PlayerData GetPlayerDataFromCloudResponse(Dictionary<string, object> cloudResponse)
		{
			// The as cast yields null instead of throwing when the entry is not a PlayerData.
			return cloudResponse["playerData"] as PlayerData;
		}

		private static List<LeaderboardAndChallengeData> GetLeaderboardAndChallengeDataForCloudResponse(Dictionary<string, object> cloudResponse)
		{
			// Each element must be a dictionary holding leaderboard and challenge keys; a missing
			// key throws, while a value of the wrong type becomes null in the pair.
			var leaderboardsAndChallenges = cloudResponse["leaderboardsAndChallenges"] as List<object>;

			var leaderboardsAndChallengesForReturn = new List<LeaderboardAndChallengeData>();
			foreach(object data in leaderboardsAndChallenges)
			{
				var dict = data as Dictionary<string, object>;
				Leaderboard leaderboard = dict["leaderboard"] as Leaderboard;
				Challenge challenge = dict["challenge"] as Challenge;
				leaderboardsAndChallengesForReturn.Add(new LeaderboardAndChallengeData(leaderboard, challenge));
			}
			return leaderboardsAndChallengesForReturn;
		}

		public static void Store(string playerDataJsonString, List<RunData> runs, Action<List<int>> successCallback = null, Action<string> failureCallback = null)
		{
			StoreWithPlayerDataJson(PlayerDataJsonDictionary(playerDataJsonString), runs, successCallback, failureCallback);
		}

		public static void Store(PlayerData playerData, List<RunData> runs, Action<List<int>> successCallback = null, Action<string> failureCallback = null)
		{
			StoreWithPlayerDataJson(PlayerDataJsonDictionary(playerData), runs, successCallback, failureCallback);
		}

		/// <summary>
		/// Builds the same request body as sync, but the reply is read only for placings.
		/// </summary>
		private static void StoreWithPlayerDataJson(Dictionary<string, object> playerDataJson, List<RunData> runs, Action<List<int>> successCallback, Action<string> failureCallback)
		{
			if(!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot perform Goat batch store when not logged in");
				failureCallback.InvokeInMainUnityThread("Cannot perform Goat batch store when not logged in");
				return;
			}

			var cloudFunctionInput = new Dictionary<string, object>
			{
				{"playerData", playerDataJson},
				{"runs", RunsListToDictionary(runs)}
			};

			ValraNixManager.CallCloudFunction(CloudFunctionNames.GOAT_BATCH_STORE, cloudFunctionInput, (response) => 
				{
					StoreSuccessCallback(response, successCallback);
				}, failureCallback);
		}

		private static void StoreSuccessCallback(Dictionary<string, object> cloudResponse, Action<List<int>> callback)
		{
			var placings = GetPlacingsFromCloudResponse(cloudResponse);
			callback.InvokeInMainUnityThread(placings);
		}

		private static List<int> GetPlacingsFromCloudResponse(Dictionary<string, object> cloudResponse)
		{
			var placings = cloudResponse["placings"] as List<object>;

			var placingsForReturn = new List<int>();
			foreach(object data in placings)
			{
				// Each number arrives boxed as a 64-bit integer, so it is unboxed as Int64 and
				// then narrowed to int; unboxing straight to int would throw InvalidCastException.
				// For example, a boxed 3L becomes 3.
				placingsForReturn.Add((int)(System.Int64)data);
			}
			return placingsForReturn;
		}

		private static Dictionary<string, object> PlayerDataJsonDictionary(string playerDataJsonString)
		{
			var playerDataDict = new Dictionary<string, object>
			{
				{"data", playerDataJsonString}
			};
			return playerDataDict;
		}

		private static Dictionary<string, object> PlayerDataJsonDictionary(PlayerData playerData)
		{
			var playerDataDict = new Dictionary<string, object>
			{
				{"objectId", playerData.ObjectId},
				{"data", playerData.Data}
			};
			return playerDataDict;
		}

		/// <summary>
		/// Keeps the order of runs, with one dictionary per run; a run with score 120 and data "x"
		/// becomes {score: 120, data: "x"}, and an empty list gives an empty list.
		/// </summary>
		private static List<Dictionary<string, object>> RunsListToDictionary(List<RunData> runs)
		{
			var runDictionaryForCloud = new List<Dictionary<string, object>>();
			foreach(RunData run in runs)
			{
				runDictionaryForCloud.Add(new Dictionary<string, object>
					{
						{"score", run.Score},
						{"data", run.Data}
					});
			}
			return runDictionaryForCloud;
		}
	}
}
