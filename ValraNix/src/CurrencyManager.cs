/*
 * Holds the current user's Currency record in a static cache. FetchCurrency queries for the record
 * whose User is the current user, stores the result, then raises the update event and calls the
 * success callback, both through InvokeInMainUnityThread. Until a fetch succeeds, both gem counts
 * read as zero.
 */
using System;
using UnityEngine;
using Parse;

namespace ValraNix
{
	public static class CurrencyManager
	{
		private static Currency _currency;

		public static event Action CurrencyUpdated
		{
			add
			{
				_currencyUpdated += value;
			}
			remove
			{
				_currencyUpdated -= value;
			}
		}

		public static bool CurrencyIsValid
		{
			get
			{
				return _currency != null;
			}
		}

		public static int PuzzleGems
		{
			get
			{
				// Returns 0 rather than throwing when no record has been fetched yet.
				return CurrencyIsValid? _currency.PuzzleGems : 0;
			}
		}

		public static int GoatGems
		{
			get
			{
				return CurrencyIsValid? _currency.GoatGems : 0;
			}
		}

		static CurrencyManager()
		{
			_currency = null;
			// Subscribing an empty handler keeps the event non-null, so raising it needs no null
			// check.
			_currencyUpdated += () => { };
		}

		public static void FetchCurrency(Action successCallback = null, Action failureCallback = null)
		{
			if(!UserManager.IsLoggedIn)
			{
				Debug.LogError("Cannot fetch currency when not logged in");
				failureCallback.InvokeInMainUnityThread();
				return;
			}

			// Build the query.
			ParseQuery<Currency> query =  new ParseQuery<Currency>()
				.WhereEqualTo("User", ParseUser.CurrentUser);

			ValraNixManager.PerformFirstAsync(query, (currency) =>
				{
					FetchCurrencySuccess(currency, successCallback);
				}, failureCallback);
		}

		private static void FetchCurrencySuccess(Currency currency, Action successCallback)
		{
			UpdateCurrency(currency);
			successCallback.InvokeInMainUnityThread();
		}

		private static void UpdateCurrency(Currency currency)
		{
			_currency = currency;

			_currencyUpdated.InvokeInMainUnityThread();
		}

		private static event Action _currencyUpdated;
	}
}
