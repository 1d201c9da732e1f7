/*
 * Keeps the top scores of the current game grouped by leaderboard type, in a dictionary from type
 * to list. A fetch asks for one type, ordered by descending score and capped at
 * LeaderboardReturnLimit. It then merges each returned entry into the list for its own Type,
 * creating that list on first use, before raising the update event and then the success callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using Parse;

namespace ValraNix
{
	public static class LeaderboardManager
	{
		private const int DEFAULT_LEADERBOARD_RETURN_LIMIT = 100;
		
		public static event Action LeadboardsUpdate{
			add
			{
				_leadboardsUpdate += value;
			}
			remove
			{
				_leadboardsUpdate -= value;
			}
		}

		/// <summary>
		/// Caps the rows returned per query; it starts at 100 and can be changed before a fetch.
		/// </summary>
		public static int LeaderboardReturnLimit {get; set;}

		static LeaderboardManager()
		{
			LeaderboardReturnLimit = DEFAULT_LEADERBOARD_RETURN_LIMIT;
			
			_topLeaderboards = new Dictionary<int, List<Leaderboard>>();
		}

		//Add success and fail callback here since we will be querying.
		public static void FetchTopLeaderboardsByType(int leaderboardTpe, Action successCallback = null, Action failureCallback = null)
		{
			var query = new ParseQuery<Leaderboard>().WhereEqualTo("GameId", ValraNixManager.CurrentGameId)
				.WhereEqualTo("Type", leaderboardTpe)
				.OrderByDescending("Score")
				.Limit(LeaderboardReturnLimit);

			ValraNixManager.PerformFindAsync(query, (leaderboard) =>
				{
					FetchLeaderboardSuccess(leaderboard, successCallback);
				}, failureCallback);
		}

		private static void FetchLeaderboardSuccess(IEnumerable<Leaderboard> leaderboards, Action successCallback)
		{
			UpdateLeaderboards(leaderboards);
			successCallback.InvokeInMainUnityThread();
		}

		private static void UpdateLeaderboards(IEnumerable<Leaderboard> leaderboards)
		{
			foreach(var leaderboard in leaderboards)
			{
				AddToTopLeaderboardByType(leaderboard);
			}

			// Wrapping the event in a method lets it be scheduled through InvokeInMainUnityThread,
			// and the null check runs only when it executes, because this event has no default
			// handler.
			Action callLeaderboardUpdate = CallLeaderboardUpdate;
			callLeaderboardUpdate.InvokeInMainUnityThread();
		}

		private static void CallLeaderboardUpdate()
		{
			if(_leadboardsUpdate != null)
			{
				_leadboardsUpdate();
			}
		}

		private static void AddToTopLeaderboardByType(Leaderboard leaderboard)
		{
			CreateLeaderByTypeIfNeeded(leaderboard.Type);
			_topLeaderboards[leaderboard.Type].AddOrReplaceParseObjectToList(leaderboard);
		}

		/// <summary>
		/// Each type's list is created lazily, so the dictionary only has keys for types that have
		/// returned at least one entry.
		/// </summary>
		private static void CreateLeaderByTypeIfNeeded(int leaderboardType)
		{
			if(!_topLeaderboards.ContainsKey(leaderboardType))
			{
				_topLeaderboards.Add(leaderboardType, new List<Leaderboard>());
			}
		}

		private static event Action _leadboardsUpdate;
		private static Dictionary<int, List<Leaderboard>> _topLeaderboards;
	}
}
