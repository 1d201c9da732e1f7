/*
 * Maps the Parse class "_Product" to typed properties, each reading or writing the field of the
 * same name. ProductManager fetches the rows whose GameId equals ValraNixManager.CurrentGameId and
 * looks one up by comparing title. A purchase sends only the product's ObjectId to a cloud
 * function, so the cost and currency here are read, not sent.
 */
using Parse;
using UnityEngine;

namespace ValraNix
{
    /// <summary>
    /// Parse object representing Products the user can buy
    /// </summary>
    [ParseClassName("_Product")]
    public class Product : ParseObject
    {
        /// <summary>
        /// title field
        /// </summary>
        [ParseFieldName("title")]
        public string title
        {
            // The key is lowercase, unlike the other fields; the test scene reads the same values
            // through product["title"] and product["subtitle"].
            get { return GetProperty<string>("title"); }
            set { SetProperty<string>(value, "title"); }
        }
        
        /// <summary>
        /// subtitle field
        /// </summary>
        [ParseFieldName("subtitle")]
        public string subtitle
        {
            get { return GetProperty<string>("subtitle"); }
            set { SetProperty<string>(value, "subtitle"); }
        }
        
        /// <summary>
        /// GameItem field
        /// </summary>
        [ParseFieldName("GameItem")]
        public GameItem GameItem
        {
            // Read through GetProperty as a GameItem, the ValraNix type also listed by
            // GameItemManager.
            get { return GetProperty<GameItem>("GameItem"); }
            set { SetProperty<GameItem>(value, "GameItem"); }
        }
        
        /// <summary>
        /// CurrencyType field
        /// </summary>
        [ParseFieldName("CurrencyType")]
        public string CurrencyType
        {
            get { return GetProperty<string>("CurrencyType"); }
            set { SetProperty<string>(value, "CurrencyType"); }
        }
        
        /// <summary>
        /// Cost field
        /// </summary>
        [ParseFieldName("Cost")]
        public int Cost
        {
            get { return GetProperty<int>("Cost"); }
            set { SetProperty<int>(value, "Cost"); }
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
    }
}
