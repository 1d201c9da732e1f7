using System;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using UnityEngine;

namespace ValraNix
{
    /// <summary>
    /// Manages fetching and storing of player data
    /// </summary>
    public static class PlayerDataManager
    {
        static PlayerDataManager()
        {
            // There is nothing to read until a fetch succeeds, so StorePlayerData refuses to run
            // before that.
            PlayerData = null;
        }
        
        /// <summary>
        /// Updated event for User Stats updated, uses MainUnityThread
        /// </summary>
        public static event Action PlayerDataUpdated
        {
            add { _playerDataUpdated += value; }
            remove { _playerDataUpdated -= value; }
        }
        
        /// <summary>
        /// Event for User Stats updated, uses MainUnityThread
        /// </summary>
        private static event Action _playerDataUpdated;
        
        /// <summary>
        /// The current player data
        /// </summary>
        public static PlayerData PlayerData { get; private set; }
        
        /// <summary>
        /// Fetches player data from the server asynchronously
        /// </summary>
        /// <param name="successCallback">Called when the fetch is successful</param>
        /// <param name="failureCallback">Called when the fetch has failed</param>
        public static void FetchPlayerData(Action successCallback = null, Action failureCallback = null)
        {
            if (!UserManager.IsLoggedIn)
            {
                Debug.LogError("Cannot fetch player data when not logged in");
                // failureCallback defaults to null, so InvokeInMainUnityThread is called on a
                // possibly null delegate.
                failureCallback.InvokeInMainUnityThread();
                return;
            }
            
            // Query by the current user; PerformFirstAsync keeps only the first match if several
            // rows exist.
            ParseQuery<PlayerData> query = new ParseQuery<PlayerData>().WhereEqualTo("User", ParseUser.CurrentUser);
            
            ValraNixManager.PerformFirstAsync(query, (PlayerData playerData) =>
            {
                FetchPlayerDataSuccess(playerData, successCallback);
            }, failureCallback);
        }
        
        /// <summary>
        /// Called when the player data was successfully fetched
        /// </summary>
        /// <param name="playerData">Fetched data</param>
        /// <param name="successCallback">Callback for success</param>
        private static void FetchPlayerDataSuccess(PlayerData playerData, Action successCallback)
        {
            UpdatePlayerData(playerData);
            successCallback.InvokeInMainUnityThread();
        }
        
        /// <summary>
        /// Updates the local store for the player data
        /// </summary>
        /// <param name="playerData">New data</param>
        private static void UpdatePlayerData(PlayerData playerData)
        {
            PlayerData = playerData;
            // Subscribers are told on the main Unity thread, after PlayerData has been replaced.
            _playerDataUpdated.InvokeInMainUnityThread();
        }
        
        /// <summary>
        /// Stores the player data on the server 
        /// </summary>
        /// <param name="successCallback">Called when the store was successful</param>
        /// <param name="failureCallback">Called when the store has failed</param>
        public static void StorePlayerData(Action successCallback = null, Action failureCallback = null)
        {
            if (!UserManager.IsLoggedIn)
            {
                Debug.LogError("Cannot store player data when not logged in");
                failureCallback.InvokeInMainUnityThread();
                return;
            }
            
            if (PlayerData == null)
            {
                Debug.LogError("Cannot store player data when the data is null");
                failureCallback.InvokeInMainUnityThread();
                return;
            }
            
            // The private ACL is set on every save, so it is applied even to objects that were
            // fetched with other permissions.
            ValraNixManager.SetPrivateACLOnObject(PlayerData);
            
            // ContinueWith runs off the main thread, so both callbacks are handed to the main
            // Unity thread.
            PlayerData.SaveAsync().ContinueWith((Task task) =>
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
    }
}
