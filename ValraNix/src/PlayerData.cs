/*
 * Maps a Parse object of class "PlayerData" to typed properties, each reading or writing the Parse
 * field of the same name. PlayerDataManager finds a player's row by matching User against
 * ParseUser.CurrentUser. GameId holds an integer game id, and Data holds a free-form string.
 */
using Parse;
using UnityEngine;

namespace ValraNix
{
    /// <summary>
    /// Parse object representing PlayerData
    /// </summary>
    [ParseClassName("PlayerData")]
    public class PlayerData : ParseObject
    {
        /// <summary>
        /// User field
        /// </summary>
        [ParseFieldName("User")]
        public ParseUser User
        {
            get { return GetProperty<ParseUser>("User"); }
            set { SetProperty<ParseUser>(value, "User"); }
        }
        
        /// <summary>
        /// GameId field
        /// </summary>
        [ParseFieldName("GameId")]
        public int GameId
        {
            get { return GetProperty<int>("GameId"); }
            set { SetProperty<int>(value, "GameId"); }
        }
        
        /// <summary>
        /// Data field
        /// </summary>
        [ParseFieldName("Data")]
        public string Data
        {
            get { return GetProperty<string>("Data"); }
            set { SetProperty<string>(value, "Data"); }
        }
    }
}
