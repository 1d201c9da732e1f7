/*
 * Draws an immediate-mode Unity test menu that sends requests through the ValraNix managers to a
 * Parse backend and logs the results. OnGUI runs a small state machine on _menuState and re-reads
 * UserManager.IsLoggedIn on every call, so a login moves any pre-login screen to the CRUD menu and
 * a logout moves the post-login menus back to the main menu. The login and sign-up screens set the
 * shared _waiting flag before their request. Every menu except the main one then shows only a
 * waiting label until OnUserLoggedIn, OnUserLoggedOut or a failure callback clears the flag. The
 * CRUD and functions menus send requests straight from button clicks without touching the flag.
 * Awake passes the serialized game id on and subscribes to the user events, and OnDestroy removes
 * them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Parse;

namespace ValraNix
{
    /// <summary>
    /// A Scene designed to test the integration of Parse
    /// </summary>
    public class ParseTestScript : MonoBehaviour
    {
        /// <summary>
        /// Possible states
        /// </summary>
        private enum MenuState
        {
            /// <summary>
            /// OnGUI splits the states into two groups. None, LoggingIn and SigningUp are kept only
            /// while logged out and jump to CRUDMenu on login, while CRUDMenu and FunctionsMenu are
            /// kept only while logged in and fall back to None on logout.
            /// </summary>
            None,
            LoggingIn,
            SigningUp,
            CRUDMenu,
            FunctionsMenu,
            /// <summary>
            /// LoggingOut draws nothing and only waits for UserManager.IsLoggedIn to turn false
            /// before returning to None.
            /// </summary>
            LoggingOut
        }
        
        /// <summary>
        /// Game Id for the game imported in ObmeLor Cloud
        /// </summary>
        [SerializeField]
        private GameId _gameId = GameId.Puzzle;
        
        /// <summary>
        /// What the menu is showing
        /// </summary>
        private MenuState _menuState = MenuState.None;
        
        /// <summary>
        /// Username input
        /// </summary>
        private string _username = "UserName";
        
        /// <summary>
        /// Password input
        /// </summary>
        private string _password = "Password";
        
        /// <summary>
        /// Email input
        /// </summary>
        private string _email = "Email";
        
        /// <summary>
        /// Whether we are communicating with the server for the current frame
        /// </summary>
        private bool _waiting = false;
        
        /// <summary>
        /// Level number string
        /// </summary>
        private string _levelNumber = "num";
        
        /// <summary>
        /// Level number to set
        /// </summary>
        private string _setLevelNumber = "num";
        
        /// <summary>
        /// Stars to set for the level
        /// </summary>
        private string _setStars = "stars";
        
        /// <summary>
        /// Score to set for the level
        /// </summary>
        private string _setScore = "score";
        
        /// <summary>
        /// The score to use for a score based search
        /// </summary>
        private string _searchScore = "score";
        
        /// <summary>
        /// The name to use for a name based search
        /// </summary>
        private string _searchName = "name";
        
        /// <summary>
        /// Called when the script is loaded as active
        /// </summary>
        void Awake()
        {
            // Awake runs before any OnGUI call, so the game id set in the inspector (Puzzle unless
            // changed) is passed on before any button can send a request.
            ValraNixManager.Initialize(_gameId);
            // These subscriptions are removed in OnDestroy, so the static events do not keep this
            // object alive after the scene is unloaded.
            UserManager.UserLoggedOut += OnUserLoggedOut;
            UserManager.UserLoggedIn += OnUserLoggedIn;
        }

        /// <summary>
        /// Unity calls this when the component is destroyed; each removal takes out the same method
        /// group that Awake added.
        /// </summary>
        void OnDestroy()
        {
            UserManager.UserLoggedOut -= OnUserLoggedOut;
            UserManager.UserLoggedIn -= OnUserLoggedIn;
        }

        /// <summary>
        /// Called when GUI should be drawn
        /// </summary>
        private void OnGUI()
        {
            // Unity can call OnGUI several times per frame, once per GUI event, so the state is
            // re-checked each time. A call that changes the state draws nothing, and the new menu
            // appears on the next call. Example: with a user already logged in at start, the first
            // call moves None to CRUDMenu and the second draws the CRUD buttons.
            switch (_menuState)
            {
                case MenuState.None:
                    if (!UserManager.IsLoggedIn)
                    {
                        ShowMainMenu();
                    }
                    else
                    {
                        _menuState = MenuState.CRUDMenu;
                    }
                break;
                
                case MenuState.LoggingIn:
                    if (!UserManager.IsLoggedIn)
                    {
                        ShowLoginMenu();
                    }
                    else
                    {
                        // The login screen is left as soon as IsLoggedIn reads true, whether or
                        // not a callback has cleared _waiting yet; if it is still set, the CRUD
                        // menu shows only the waiting label until it clears.
                        _menuState = MenuState.CRUDMenu;
                    }
                break;
                
                case MenuState.SigningUp:
                    if (!UserManager.IsLoggedIn)
                    {
                        ShowCreateMenu();
                    }
                    else
                    {
                        _menuState = MenuState.CRUDMenu;
                    }
                break;
                
                case MenuState.CRUDMenu:
                    if (UserManager.IsLoggedIn)
                    {
                        ShowCRUDMenu();
                    }
                    else
                    {
                        // A logout from either post-login menu is noticed here by polling, not
                        // through OnUserLoggedOut, which changes only the wait flag.
                        _menuState = MenuState.None;
                    }
                break;
                
                case MenuState.FunctionsMenu:
                    if (UserManager.IsLoggedIn)
                    {
                        ShowFunctionsMenu();
                    }
                    else
                    {
                        _menuState = MenuState.None;
                    }
                break;
                
                case MenuState.LoggingOut:
                    if (!UserManager.IsLoggedIn)
                    {
                        _menuState = MenuState.None;
                    }
                break;
            }
        }
        
        /// <summary>
        /// Shows the initial menu
        /// </summary>
        private void ShowMainMenu()
        {
            // Rows are 25 px high on a 30 px pitch starting at y 5, so the second button sits at y
            // 35; the other menus use the same grid.
            if (GUI.Button(new Rect(5, 5, 300, 25), "Sign up")) {
                _menuState = MenuState.SigningUp;
            }
            if (GUI.Button(new Rect(5, 35, 300, 25), "Sign-in")) {
                _menuState = MenuState.LoggingIn;
            }
        }
        
        /// <summary>
        /// Shows the login menu
        /// </summary>
        private void ShowLoginMenu()
        {
            // While a login request is pending, the inputs and the Back button are hidden, so the
            // state cannot change until the flag clears.
            if (ShowWaiting())
            {
                return;
            }

            // TextArea returns the edited text on each call, and assigning it back keeps the edits
            // across OnGUI calls. The initial texts act as placeholders and are sent as they are
            // if left unchanged.
            _username = GUI.TextArea(new Rect(5, 5, 300, 25), _username);
            _password = GUI.TextArea(new Rect(5, 35, 300, 25), _password);

            if (GUI.Button(new Rect(5, 65, 300, 25), "Login"))
            {
                _waiting = true;
                // OnUserLoggedIn is passed here as the success callback and is also subscribed to
                // the UserLoggedIn event, so it may run twice per login. Both runs only clear the
                // wait flag, as a failure does.
                UserManager.Login(_username, _password, OnUserLoggedIn, () => { _waiting = false; });
            }
            if (GUI.Button(new Rect(5, 95, 300, 25), "Back")) {
                _menuState = MenuState.None;
            }
        }
        
        /// <summary>
        /// Shows the signup menu
        /// </summary>
        private void ShowCreateMenu()
        {
            if (ShowWaiting())
            {
                return;
            }

            // The sign-up screen shares _username and _password with the login screen, so text
            // typed on one screen shows up on the other.
            _username = GUI.TextArea(new Rect(5, 5, 300, 25), _username);
            _password = GUI.TextArea(new Rect(5, 35, 300, 25), _password);
            _email = GUI.TextArea(new Rect(5, 65, 300, 25), _email);
            
            if (GUI.Button(new Rect(5, 95, 300, 25), "Create Account"))
            {
                // The wait flag is set here; a failure clears it, a success through OnUserLoggedIn.
                _waiting = true;
                UserManager.CreateAccount(_username, _password, _email,
                                          () =>
                                          {
                                              // No state change is made here; OnGUI leaves
                                              // SigningUp once UserManager.IsLoggedIn reads true.
                                              UnityEngine.Debug.Log("create user succeeded");
                                          },
                                          () =>
                                          {
                                              UnityEngine.Debug.Log("create user failed");
                                              _waiting = false;
                                          });
            }
            if (GUI.Button(new Rect(5, 125, 300, 25), "Back"))
            {
                _menuState = MenuState.None;
            }
        }
        
        /// <summary>
        /// Shows the CRUD menu
        /// </summary>
        private void ShowCRUDMenu()
        {
            if (ShowWaiting())
            {
                return;
            }
            
            // None of the CRUD requests set _waiting, so the menu stays usable while they run and
            // each click sends another request; results appear only in the log.
            if (GUI.Button(new Rect(5, 5, 300, 25), "Fetch Currency"))
            {
                CurrencyManager.FetchCurrency(()=>
                {
                    // Logs both balances as read back from CurrencyManager after the fetch.
                    Debug.Log("currency: " + CurrencyManager.PuzzleGems + " " + CurrencyManager.GoatGems);
                }, ()=>
                {
                    Debug.Log("failed to fetch currency");
                });
            }
            if (GUI.Button(new Rect(5, 35, 300, 25), "Fetch Game Items"))
            {
                GameItemManager.FetchAllGameItems(()=>
                {
                    Debug.Log("Game Items:");
                    foreach (GameItem item in GameItemManager.GameItems)
                    {
                        Debug.Log("\t" + item.Name + " : " + item.GameId + " : " + item.Attributes);
                    }
                }, ()=>
                {
                    Debug.Log("failed to fetch game items");
                });
            }
            if (GUI.Button(new Rect(5, 65, 300, 25), "Fetch Inventory"))
            {
                InventoryManager.FetchInventory(()=>
                {
                    Debug.Log("Fetched inventory:");
                    foreach (Inventory inventory in InventoryManager.InventoryItems)
                    {
                        // Logs only the ObjectId of the game item that each inventory entry refers
                        // to.
                        Debug.Log("\titem: " + inventory.GameItem.ObjectId);
                    }
                }, ()=>
                {
                    Debug.Log("failed to fetch inventory");
                });
            }
            if (GUI.Button(new Rect(5, 95, 300, 25), "Fetch Products"))
            {
                // ProductManager.FetchAllProducts queries the products whose GameId equals
                // ValraNixManager.CurrentGameId. On success it passes them to
                // UpdateParseObjectList on its product list and raises ProductsUpdated before this
                // callback runs. The Purchase Product button reads that same list.
                ProductManager.FetchAllProducts(()=>
                {
                    Debug.Log("Fetched products:");
                    foreach (Product product in ProductManager.Products)
                    {
                        // Reading the "title" and "subtitle" keys through the indexer can throw
                        // for a product; the catch logs the message and the loop goes on with the
                        // next product.
                        try
                        {
                            Debug.Log("\tproduct objectId: " + product.ObjectId);
                            Debug.Log("\t\t" + product["title"] + ": " + product["subtitle"]);
                        }
                        catch (Exception e)
                        {
                            Debug.Log("exception: " + e.Message);
                        }
                    }
                }, ()=>
                {
                    Debug.Log("Failed to fetch products");
                });
            }
            if (GUI.Button(new Rect(5, 125, 300, 25), "Fetch Puzzle Levels"))
            {
                // The callback lists LevelManager<PuzzleLevel>.Levels as level number, stars and
                // score.
                LevelManager<PuzzleLevel>.FetchAllLevels(()=>
                {
                    Debug.Log("Fetched levels:");
                    foreach (PuzzleLevel level in LevelManager<PuzzleLevel>.Levels)
                    {
                        Debug.Log("\t" + level.LevelNumber + " " + level.Stars + " " + level.Score);
                    }
                }, ()=>
                {
                    Debug.Log("Failed to fetch levels");
                });
            }
            // text fields don't move to next line
            _levelNumber = GUI.TextField(new Rect(5, 155, 40, 25), _levelNumber);
            // Because && short-circuits, the text is parsed only when the button is clicked, and a
            // failed parse makes the click do nothing. Example: typing 12 fetches level 12, while
            // 12a sends nothing.
            if (GUI.Button(new Rect(50, 155, 255, 25), "Fetch Puzzle Level") && Int32.TryParse(_levelNumber, out int levelNumber))
            {
                // The placeholder "num" or empty input is no number, and nothing is fetched.
                LevelManager<PuzzleLevel>.FetchLevel(levelNumber, ()=>
                {
                    // The lookup uses the number fetched, even if the text field was edited meanwhile.
                    PuzzleLevel level = LevelManager<PuzzleLevel>.GetLevelByLevelNumber(levelNumber);
                    Debug.Log("Fetched level: " + level.LevelNumber + " " + level.Stars + " " + level.Score);
                }, ()=>
                {
                    // Logs the field's text as it stands when the failure arrives.
                    Debug.Log("Failed to fetch level: " + _levelNumber);
                });
            }
            // The three 40 px fields at x 5, 50 and 95 leave 5 px gaps. The button starts at x 140
            // and spans 165 px, so it ends at 305, the same right edge as the full-width buttons.
            _setLevelNumber = GUI.TextField(new Rect(5, 185, 40, 25), _setLevelNumber);
            _setStars = GUI.TextField(new Rect(50, 185, 40, 25), _setStars);
            _setScore = GUI.TextField(new Rect(95, 185, 40, 25), _setScore);
            // Parsing stops at the first field that fails. Example: 3, 2 and 1500 store level 3
            // with 2 stars and a score of 1500.
            if (GUI.Button(new Rect(140, 185, 165, 25), "Store Puzzle Level") && Int32.TryParse(_setLevelNumber, out int setLevelNumber)
                && Int32.TryParse(_setStars, out int setStars) && Int32.TryParse(_setScore, out int setScore))
            {
                // All three fields must parse as integers before anything is sent; the placeholder
                // text sends nothing.
                PuzzleLevel level = new PuzzleLevel{
                    LevelNumber = setLevelNumber,
                    Stars = setStars,
                    Score = setScore
                };
                // The level is built locally from the three fields and handed to StoreLevel; the
                // outcome is only logged.
                LevelManager<PuzzleLevel>.StoreLevel(level, () =>
                {
                    Debug.Log("level stored");
                }, () =>
                {
                    Debug.Log("failed to store level");
                });
            }
            // PlayerDataManager.FetchPlayerData asks ValraNixManager.PerformFirstAsync for the
            // first PlayerData whose User matches ParseUser.CurrentUser. It stores the result in
            // PlayerDataManager.PlayerData and raises PlayerDataUpdated before this callback. It
            // fails at once when nobody is logged in, but the CRUD menu is drawn only while
            // UserManager.IsLoggedIn is true.
            if (GUI.Button(new Rect(5, 215, 300, 25), "Fetch Player Data"))
            {
                PlayerDataManager.FetchPlayerData(()=>
                {
                    Debug.Log("fetch player data successful");
                }, ()=>
                {
                    Debug.Log("fetch player data failed");
                });
            }
            // The row at y 245 is left empty, so the switch button sits at 275.
            if (GUI.Button(new Rect(5, 275, 300, 25), "- Switch to Functions -")) {
                _menuState = MenuState.FunctionsMenu;
            }
            // 270 + 35 gives y 305, one 30 px row below the switch button at 275.
            ShowLogout(270 + 35);
        }
        
        /// <summary>
        /// Shows the function testing menu
        /// </summary>
        private void ShowFunctionsMenu()
        {
            if (ShowWaiting())
            {
                return;
            }
            
            if (GUI.Button(new Rect(5, 5, 300, 25), "Purchase Product"))
            {
                // This uses whatever list the last product fetch left. With no fetch yet the list
                // is empty and nothing is bought.
                IEnumerable<Product> products = ProductManager.Products;
                IEnumerator<Product> prodIt = products.GetEnumerator();
                // Only the first product in the list is bought. ProductManager.PurchaseProduct
                // sends its ObjectId under the key "product" to the "PurchaseProduct" cloud
                // function.
                if (prodIt.MoveNext())
                    ProductManager.PurchaseProduct(prodIt.Current, (Dictionary<string, object> dictionary) =>
                                                {
                                                    // On success, logs the value stored under the
                                                    // "message" key of the dictionary passed back for
                                                    // the purchase.
                                                    Debug.Log(dictionary["message"]);
                                                }, (string message) =>
                                                {
                                                    Debug.Log("failed to purchase product: " + message);
                                                });
            }
            if (GUI.Button(new Rect(5, 35, 300, 25), "Goat Batch Store"))
            {
                // Three runs, each built from an integer and a label, go together with the player
                // data in one batched store.
                List<GoatBatchedRequestManager.RunData> runs = new List<GoatBatchedRequestManager.RunData>();
                runs.Add(new GoatBatchedRequestManager.RunData(10, "run 1"));
                runs.Add(new GoatBatchedRequestManager.RunData(2, "run 2"));
                runs.Add(new GoatBatchedRequestManager.RunData(3, "run 3"));
                // The player data is built locally with a fixed ObjectId and new Data text, not
                // taken from PlayerDataManager.PlayerData.
                PlayerData playerData = new PlayerData();
                playerData.ObjectId = "pvX4eUqhFE";
                playerData.Data = "even more data";
                GoatBatchedRequestManager.Store(playerData, runs, (List<int> placings) =>
                                                {
                                                    String placingString = "placings: ";
                                                    foreach (int placing in placings)
                                                    {
                                                        // Each placing adds its number and a comma, so
                                                        // placings 1, 4 and 2 log as "placings: 1, 4, 2, "
                                                        // with a trailing separator.
                                                        placingString += placing + ", ";
                                                    }
                                                    Debug.Log("successfully batched store: " + placingString);
                                                }, (string message) =>
                                                {
                                                    Debug.Log("batch store failed: " + message);
                                                });
            }
            if (GUI.Button(new Rect(5, 65, 300, 25), "Goat Batch Fetch"))
            {
                Debug.Log("calling goat batch fetch");
                // The callback captures startTime, so the logged time runs from the click to the
                // callback; a reply 1.5 s after the click logs 1.5 seconds. The fetched player
                // data and leaderboards themselves are not logged.
                DateTime startTime = DateTime.Now;
                GoatBatchedRequestManager.Fetch((PlayerData playerData, List<GoatBatchedRequestManager.LeaderboardAndChallengeData> leaderboardsAndChallenges) =>
                                                {
                                                    DateTime endTime = DateTime.Now;
                                                    Debug.Log("request response time: " + (endTime - startTime).TotalSeconds + " seconds");
                                                }, (string errorMessage) =>
                                                {
                                                    Debug.Log("goat batch fetch error: " + errorMessage);
                                                });
            }
            if (GUI.Button(new Rect(5, 95, 300, 25), "Goat Batch Sync"))
            {
                Debug.Log("calling boat batch sync");
                // Sync takes the same three runs and player data as the store button and hands
                // back the fetched data and the placings in one callback.
                List<GoatBatchedRequestManager.RunData> runs = new List<GoatBatchedRequestManager.RunData>();
                runs.Add(new GoatBatchedRequestManager.RunData(10, "run 1"));
                runs.Add(new GoatBatchedRequestManager.RunData(2, "run 2"));
                runs.Add(new GoatBatchedRequestManager.RunData(3, "run 3"));
                PlayerData playerData = new PlayerData();
                playerData.ObjectId = "pvX4eUqhFE";
                playerData.Data = "even more data";
                DateTime startTime = DateTime.Now;
                GoatBatchedRequestManager.Sync(playerData, runs, (PlayerData fetchedPlayerData, List<GoatBatchedRequestManager.LeaderboardAndChallengeData> leaderboardsAndChallenges, List<int> placings) =>
                                               {
                                                    Debug.Log("goat batch sync succeeded");
                                                    String placingString = "  placings: ";
                                                    foreach (int placing in placings)
                                                    {
                                                        placingString += placing + ", ";
                                                    }
                                                    Debug.Log(placingString);
                                                    DateTime endTime = DateTime.Now;
                                                    Debug.Log("request response time: " + (endTime - startTime).TotalSeconds + " seconds");
                                                }, (string message) =>
                                               {
                                                    Debug.Log("goat batch sync failed: " + message);
                                                });
            }
            // The 50 px field plus a 5 px gap puts the button at x 60; at 245 px wide it ends at
            // 305.
            _searchScore = GUI.TextField(new Rect(5, 125, 50, 25), _searchScore);
            if (GUI.Button(new Rect(60, 125, 245, 25), "Goat Search By Score") && int.TryParse(_searchScore, out int searchScore))
            {
                // The placeholder "score" is no number, and no request is made.
                GoatChallengeSearchManager.FetchChallengesByScore(searchScore, (List<Challenge> challenges) =>
                                                                  {
                                                                    // Logs the number of challenges, then each
                                                                    // challenge's Data indented by two spaces.
                                                                    Debug.Log("Fetched " + challenges.Count + " challenges");
                                                                    foreach (Challenge challenge in challenges)
                                                                    {
                                                                        Debug.Log("  " + challenge.Data);
                                                                    }
                                                                  }, (string errorMessage) =>
                                                                  {
                                                                    Debug.Log("Failed to fetch challenges: " + errorMessage);
                                                                  });
            }
            _searchName = GUI.TextField(new Rect(5, 155, 50, 25), _searchName);
            // The name search parses nothing, so the text goes into the request as typed,
            // including the placeholder "name" or an empty string.
            if (GUI.Button(new Rect(60, 155, 245, 25), "Goat Search By Name"))
            {
                GoatChallengeSearchManager.FetchChallengesByName(_searchName, (List<Challenge> challenges) =>
                                                                 {
                                                                    Debug.Log("Fetched " + challenges.Count + " challenges");
                                                                    foreach (Challenge challenge in challenges)
                                                                    {
                                                                        Debug.Log("  " + challenge.Data);
                                                                    }
                                                                 }, (string errorMessage) =>
                                                                 {
                                                                    Debug.Log("Failed to fetch challenges: " + errorMessage);
                                                                 });
            }
            
            if (GUI.Button(new Rect(5, 185, 300, 25), "- Switch to CRUD -")) {
                _menuState = MenuState.CRUDMenu;
            }
            // 180 + 35 gives y 215, one row below the switch button at 185.
            ShowLogout(180 + 35);
        }
        
        /// <summary>
        /// Shows the logout button
        /// </summary>
        private void ShowLogout(float yPosition)
        {
            // Logout is hidden whenever _waiting is set, the same test the calling menus make at
            // their start.
            if (ShowWaiting())
            {
                return;
            }
            
            // Logout is given no callbacks; the menu leaves CRUDMenu or FunctionsMenu when OnGUI
            // next sees IsLoggedIn as false.
            if (GUI.Button(new Rect(5, yPosition, 300, 25), "Logout"))
            {
                UserManager.Logout();
            }
        }
        
        /// <summary>
        /// Shows a wait label if we're waiting for communication to finish
        /// </summary>
        /// <returns>Whether we're waiting or not</returns>
        private bool ShowWaiting()
        {
            // The label is 100 px high at the top left, over where a menu's first rows would be;
            // callers return when this is true, so the label is drawn alone.
            if (_waiting)
            {
                GUI.Label(new Rect(5, 5, 300, 100), "Communicating with server");
                return true;
            }
            return false;
        }
        
        ///<summary> Called when a user is logged in
        /// </summary>
        private void OnUserLoggedIn()
        {
            // Clearing _waiting lets the menus draw again; the move to the CRUD menu itself
            // happens in OnGUI.
            Debug.Log("Logged In");
            _waiting = false;
        }
        
        /// <summary>
        /// Called when the current user is logged out
        /// </summary>
        private void OnUserLoggedOut()
        {
            // Clearing the flag keeps the login and sign-up screens from showing the waiting label
            // after a logout.
            Debug.Log("Logged Out");
            _waiting = false;
        }
    }
}
