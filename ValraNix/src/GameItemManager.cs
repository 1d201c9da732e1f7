/*
 * Caches the enabled game items of the current game in a static list. FetchAllGameItems queries by
 * ValraNixManager.CurrentGameId and Enabled equal to true, and on success merges the results into
 * the list, raises GameItemsUpdated and then calls the success callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Parse;

namespace ValraNix
{
	public static class GameItemManager
	{
		public static event Action GameItemsUpdated
		{
			add
			{
				_gameItemsUpdated += value;
			}
			remove
			{
				_gameItemsUpdated -= value;
			}
		}

		/// <summary>
		/// Returns the cached list itself rather than a copy, so callers see later merges.
		/// </summary>
		public static IEnumerable<GameItem> GameItems
		{
			get
			{
				return _gameItems;
			}
		}

		/// <summary>
		/// The list starts empty, so GameItems can be enumerated before any fetch.
		/// </summary>
		static GameItemManager()
		{
			_gameItems = new List<GameItem>();
		}

		public static void FetchAllGameItems(Action successCallback = null, Action failureCallback = null)
		{
			var query = new ParseQuery<GameItem>()
				.WhereEqualTo("GameId", ValraNixManager.CurrentGameId)
				.WhereEqualTo("Enabled", true);

			ValraNixManager.PerformFindAsync(query, (gameItems) =>
				{
					FetchGameItemsSuccess(gameItems, successCallback);
				}, failureCallback);
		}

		private static void FetchGameItemsSuccess(IEnumerable<GameItem> gameItems, Action successCallback)
		{
			UpdateGameItems(gameItems);
			successCallback.InvokeInMainUnityThread();
		}

		private static void UpdateGameItems(IEnumerable<GameItem> gameItems)
		{
			_gameItems.UpdateParseObjectList(gameItems);

			_gameItemsUpdated.InvokeInMainUnityThread();
		}

		private static event Action _gameItemsUpdated;
		private static List<GameItem> _gameItems;
	}
}
