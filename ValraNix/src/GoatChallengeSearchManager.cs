/*
 * Searches challenges through two cloud functions, one keyed by a score and one by a name. Both
 * send a one-entry input dictionary and share SearchSuccessCallback, which reads the reply's
 * challenges list, casts each element to Challenge and passes the list to the caller through
 * InvokeInMainUnityThread. Unlike the batch calls, neither checks for a logged-in user first.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Parse;
using ValraNix.Constants;

namespace ValraNix
{
	public static class GoatChallengeSearchManager
	{
		public static void FetchChallengesByScore(int score, Action<List<Challenge>> successCallback = null, Action<string> failureCallback = null)
		{
			var cloudFunctionInput = new Dictionary<string, object>
			{
				{"score", score}
			};

			ValraNixManager.CallCloudFunction(CloudFunctionNames.GOAT_SEARCH_SCORE, cloudFunctionInput, (response) => 
				{
					SearchSuccessCallback(response, successCallback);
				}, failureCallback);
		}

		public static void FetchChallengesByName(string name, Action<List<Challenge>> successCallback = null, Action<string> failureCallback = null)
		{
			var cloudFunctionInput = new Dictionary<string, object>
			{
				{"name", name}
			};

			ValraNixManager.CallCloudFunction(CloudFunctionNames.GOAT_SEARCH_NAME, cloudFunctionInput, (response) => 
				{
					SearchSuccessCallback(response, successCallback);
				}, failureCallback);
		}

		private static void SearchSuccessCallback(Dictionary<string, object> cloudResponse, Action<List<Challenge>> callback)
		{
			var challenges = cloudResponse["challenges"] as List<object>;

			var challengesForReturn = new List<Challenge>();
			foreach(object data in challenges)
			{
				// Elements that are not Challenge objects are added as null entries rather than
				// skipped.
				challengesForReturn.Add(data as Challenge);
			}

			callback.InvokeInMainUnityThread(challengesForReturn);
		}
	}
}
