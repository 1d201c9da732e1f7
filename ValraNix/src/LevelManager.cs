/*
 * Keeps a per-user cache of level records, keyed by level number, and syncs it with Parse.
 * FetchAllLevels and FetchLevel query objects whose User is the current user. Each result then
 * overwrites or adds its cache entry, and LevelsUpdated is raised. StoreLevel copies new stats
 * into the cached entry, creating one if absent, and saves that entry. Outcome callbacks are
 * passed through InvokeInMainUnityThread.
 */
using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;

namespace ValraNix
{
	public static class LevelManager<T> where T : ParseObject, ValraNixLevel<T>, new()
	{
		#region members

		/// <summary>
		/// Static per closed generic type, so each level type T has its own cache; keys come from
		/// each level's LevelNumber.
		/// </summary>
		private static Dictionary<int, T> _levels = new Dictionary<int, T>();

		#endregion

		#region properties

		public static IEnumerable<T> Levels
		{
			get
			{
				return _levels.Values;
			}
		}

		#endregion

		#region events

		public static event Action LevelsUpdated
		{
			add
			{
				_levelsUpdated += value;
			}
			remove
			{
				_levelsUpdated -= value;
			}
		}

		private static event Action _levelsUpdated;

		#endregion

		#region public methods

		/// <summary>
		/// Returns null for a level number that has not been cached yet, instead of throwing.
		/// </summary>
		public static T GetLevelByLevelNumber(int levelNumber)
		{
			return _levels.ContainsKey(levelNumber) ? _levels[levelNumber] : null;
		}

		//data retrieval methods

		public static void FetchAllLevels(Action successCallback = null, Action failureCallback = null)
		{
			// Fails before any query is built, so the cache and LevelsUpdated are untouched.
			if (!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot fetch player data when not logged in");
				failureCallback.InvokeInMainUnityThread();
				return;
			}

			var query = new ParseQuery<T>().WhereEqualTo("User", ParseUser.CurrentUser);
			ValraNixManager.PerformFindAsync(query, levels => FetchAllLevelsSuccess(levels, successCallback), failureCallback);
		}

		public static void FetchLevel(int levelNumber, Action successCallback = null, Action failureCallback = null)
		{
			if (!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot fetch player data when not logged in");
				failureCallback.InvokeInMainUnityThread();
				return;
			}
			var query = new ParseQuery<T> ().WhereEqualTo ("User", ParseUser.CurrentUser).WhereEqualTo ("LevelNumber", levelNumber);
			ValraNixManager.PerformFirstAsync (query, level => FetchLevelSuccess (level, successCallback), failureCallback);
		}

		private static void FetchLevelSuccess(T level, Action successCallback)
		{
			// Wraps the single result so it goes through the same update path as a full fetch.
			var levels = new List<T> {level};

			UpdateLevels(levels);
			successCallback.InvokeInMainUnityThread();
		}
		
		private static void FetchAllLevelsSuccess(IEnumerable<T> levels, Action successCallback)
		{
			UpdateLevels(levels);
			successCallback.InvokeInMainUnityThread();
		}

		private static void UpdateLevels(IEnumerable<T> levels)
		{
			foreach (var level in levels)
			{
				AddFetchedLevel(level);
			}
			// Raised once per batch, after every fetched level has been written, not once per
			// level.
			_levelsUpdated.InvokeInMainUnityThread();
		}

		//data persistence methods

		public static void StoreLevel(T level, Action successCallback, Action failureCallback)
		{
			// Must run first because it guarantees an entry exists for this LevelNumber, so the
			// indexer below cannot miss. The cached object is what gets saved, not the one passed
			// in.
			SetStatsForLevel(level);

			_levels[level.LevelNumber].SaveAsync().ContinueWith(task =>
			{
				if (task.WasSuccessful())
				{
					successCallback.InvokeInMainUnityThread();
				}
				else
				{
					failureCallback.InvokeInMainUnityThread();
				}
			});
		}

		private static void SetStatsForLevel(T levelWithNewStats)
		{
			T levelToChange = null;

			if (_levels.ContainsKey(levelWithNewStats.LevelNumber))
			{
				levelToChange = _levels[levelWithNewStats.LevelNumber];
			}
			else
			{
				// The caller's object is never put in the cache; its values are copied into this
				// fresh instance instead.
				levelToChange = new T();
				_levels.Add(levelWithNewStats.LevelNumber, levelToChange);
			}

			levelToChange.CopyValuesFromLevel(levelWithNewStats);
			levelToChange.User = ParseUser.CurrentUser;
			ValraNixManager.SetPrivateACLOnObject(levelToChange);
		}

		private static void AddFetchedLevel(T fetchedLevel)
		{
			if (_levels.ContainsKey(fetchedLevel.LevelNumber))
			{
				// A fetched object replaces the cached one outright, so values copied in earlier
				// by SetStatsForLevel give way to the server's copy.
				_levels[fetchedLevel.LevelNumber] = fetchedLevel;
			}
			else
			{
				_levels.Add(fetchedLevel.LevelNumber, fetchedLevel);
			}
		}

		#endregion
	}
}
