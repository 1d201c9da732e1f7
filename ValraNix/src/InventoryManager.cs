/*
 * Caches the current user's inventory records for the current game in a static list.
 * FetchInventory refuses to run without a logged-in user, then queries by user and
 * ValraNixManager.CurrentGameId. On success it merges the results into the list, raises
 * InventoryUpdated and finally calls the success callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Parse;

namespace ValraNix
{
	public static class InventoryManager
	{
		public static event Action InventoryUpdated
		{
			add
			{
				_inventoryUpdated += value;
			}
			remove
			{
				_inventoryUpdated -= value;
			}
		}

		/// <summary>
		/// Returns the cached list itself, so callers observe later merges.
		/// </summary>
		public static IEnumerable<Inventory> InventoryItems
		{
			get
			{
				return _inventory;
			}
		}

		/// <summary>
		/// Starting with an empty list lets InventoryItems be read before the first fetch.
		/// </summary>
		static InventoryManager()
		{
			_inventory = new List<Inventory>();
		}

		public static void FetchInventory(Action successCallback = null, Action failureCallback = null)
		{
			if(!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot fetch inventory when not logged in");
				failureCallback.InvokeInMainUnityThread();
				return;
			}

			var query = new ParseQuery<Inventory>()
				.WhereEqualTo("User", ParseUser.CurrentUser)
				.WhereEqualTo("GameId", ValraNixManager.CurrentGameId);

			ValraNixManager.PerformFindAsync(query, (inventory) =>
				{
					FetchInventorySuccess(inventory, successCallback);
				}, failureCallback);
		}

		private static void FetchInventorySuccess(IEnumerable<Inventory> inventory, Action successCallback)
		{
			UpdateInventory(inventory);
			successCallback.InvokeInMainUnityThread();
		}

		private static void UpdateInventory(IEnumerable<Inventory> inventory)
		{
			_inventory.UpdateParseObjectList(inventory);

			_inventoryUpdated.InvokeInMainUnityThread();
		}

		private static event Action _inventoryUpdated;
		private static List<Inventory> _inventory;
	}
}
