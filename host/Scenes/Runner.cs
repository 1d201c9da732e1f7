// The single-player runner's two scenes in their plainest form.
// "Boot": the camera, the BootLoader and the persistent managers it starts (ads, unlocks with the shop's items,
// cached and synced player data, analytics, purchases, screen conversion, social services, login); it loads the game.
// "Singleplayer_randomized": the camera that follows the runner (with the screen transition), the runner, the level
// builder with its start platform (its first spike and the first run's jump tutorial) and one spawn info a level skin,
// the background, the sound manager, the Interface with the replay parts and the clock, the speed-up, and the NGUI
// screen: the score and gems, the start area (a click on "StartCollider" starts the run), the power suit button, the
// end-of-run board ("GameOver": "TryAgain", "Replay/Button"), the death photo, the loading overlay and the missile warning;
// and the menus (see Menus): the shop ("Menu/Shop"), the challenge menu with the settings and the leaderboard
// ("Menu/ChallengeMenu"), the store and the settings train, the gems menu ("HUD/AddGems", "GemsMenu"), the power suit
// menu ("PurchaseMenu"), the end-of-run board's post, share, rate and free gems buttons. The Interface shows the daily
// bonus ("Popups/DailyReward") and, on the back key, the exit question.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Host.Kit;
using static Host.RunnerAssets;

namespace Host.Scenes
{
    /// <summary>
    /// Most wiring goes through Set, which fills a component's field named by a string, so each
    /// string here must match that field's name exactly, spelling included.
    /// </summary>
    public static class Runner
    {
        public const string BootScene = "Boot", GameScene = "Singleplayer_randomized";
        /// <summary>Where the run begins (world x): the camera's menu spot, the runner, the first spike, the tutorial, the start platform's end.</summary>
        public const float CameraX = -50.5f, PlayerX = -56f, FirstSpikeX = -40f, TutorialX = -44f, StartX = -70f, StartEndX = -30f;

        // ---------- Boot ----------

        public static void Boot()
        {
            MainCamera();
            Obj("ObmeLorAdManager").AddComponent<ObmeLorAdManager>();
            var unlocks = Obj("UnlockManager").AddComponent<UnlockManager>();
            // Unlockables builds new Unlockable objects on every call, so this array and the one
            // Shop reads are separate instances with the same values.
            Set(unlocks, "_unlocks", Unlockables());
            Obj("CachedDataManager").AddComponent<CachedDataManager>();
            Obj("LocalDataManager").AddComponent<LocalDataManager>();
            Obj("FlurryCombo").AddComponent<FlurryCombo>();
            Obj("IAPManager").AddComponent<IAPManager>();
            Obj("ConversionManager").AddComponent<ConversionManager>();
            Obj("SocialMediaManager").AddComponent<SocialMediaManager>();
            Obj("ObmeLorLoginManager").AddComponent<ObmeLorLoginManager>();
            // BootLoader is added last; Unity runs Awake as soon as a component is added to an
            // active GameObject, so every other manager here has had its Awake before BootLoader's
            // runs.
            Obj("BootLoader").AddComponent<BootLoader>();
        }

        /// <summary>The shop's items: the power-ups, the player skins and the level skins (the classic ones owned).</summary>
        static Unlockable[] Unlockables()
        {
            // Their titles and texts are their own (no text keys).
            Unlockable Item(string name, Enums.UnlockType type, int price, string text) =>
                new Unlockable { Name = name, Type = type, Price = price, SpriteName = name, ShopDescription = text, _titleKey = Enums.TextKeys.NONE, _descriptionKey = Enums.TextKeys.NONE };
            // Items go in tab order: power-ups, then player skins, then level skins.
            var list = new List<Unlockable>();
            // Only these three power-up types are sold, each at 100; PowerupType is set after Item
            // because Item leaves the type-specific fields unset.
            foreach (var type in new[] { Enums.PowerUpType.Bear, Enums.PowerUpType.Buster, Enums.PowerUpType.PrincessFloat })
            {
                var item = Item(type.ToString(), Enums.UnlockType.Powerup, 100, "A power-up for one run.");
                item.PowerupType = type;
                list.Add(item);
            }
            // Every PlayerSkinType value gets an item at 500, and only Classic has Unlocked true.
            foreach (Enums.PlayerSkinType skin in Enum.GetValues(typeof(Enums.PlayerSkinType)))
            {
                var item = Item(skin.ToString(), Enums.UnlockType.PlayerSkin, 500, "A look for the runner.");
                item.PlayerSkinType = skin;
                item.Unlocked = skin == Enums.PlayerSkinType.Classic;
                list.Add(item);
            }
            // Default is skipped, so it never becomes a shop item; the other level skins cost 1000
            // and only Classic starts unlocked.
            foreach (var level in Skins)
                if (level != Enums.LevelSkinType.Default)
                {
                    var item = Item(level.ToString(), Enums.UnlockType.LevelSkin, 1000, "A look for the level.");
                    item.LevelSkinType = level;
                    item.Unlocked = level == Enums.LevelSkinType.Classic;
                    list.Add(item);
                }
            return list.ToArray();
        }

        // ---------- Singleplayer_randomized ----------

        public static void Game()
        {
            // The camera starts at the menu spot, x = -50.5, which is 5.5 units ahead of the
            // runner at -56; at z = -10 it sits in front of everything built here.
            var camera = MainCamera();
            camera.transform.position = new Vector3(CameraX, 0, -10);
            var cameraRunner = camera.gameObject.AddComponent<CameraRunnerScript>();
            // The purchase menu's camera tween (it runs only when the menu opens).
            var menuTween = camera.gameObject.AddComponent<TweenPosition>();
            menuTween.enabled = false;
            // From and to share x and z, so this tween only lifts the camera by 3.61; the UI
            // camera tween in Menus rises by the same 3.61.
            menuTween.from = new Vector3(CameraX, 0, -10);
            menuTween.to = new Vector3(CameraX, 3.61f, -10);
            var zoom = Obj("ZoomTransitioner", camera.gameObject);
            // A child one unit in front of the camera, its renderer off at first, so it draws
            // nothing until something turns it on.
            zoom.transform.localPosition = new Vector3(0, 0, 1);
            zoom.AddComponent<MeshRenderer>().enabled = false;
            zoom.AddComponent<ZoomTransitioner>();

            var player = RunnerAssets.Runner("Player", true);
            // The runner stands at x = -56, on the start platform that spans -70 to -30, at z =
            // -0.5, nearer the camera than the platform at z = 0.
            player.transform.position = new Vector3(PlayerX, 0.5f, -0.5f);

            var background = Obj("Background");
            // The background shares the camera's x and sits at z = 10, behind the level.
            background.transform.position = new Vector3(CameraX, 0, 10);
            Obj("Sky", background).AddComponent<tk2dSprite>().SetSprite("Day/Sky");

            var builder = Obj("LevelBuilder").AddComponent<LevelBuilder>();
            var startPlatform = StartPlatform();
            // The start platform is given twice, as _startComponent and as _levelParent; the
            // camera's transform is the _creationFocus.
            Set(builder, "_startComponent", startPlatform);
            Set(builder, "_creationFocus", camera.transform);
            Set(builder, "_backgroundParent", background);
            Set(builder, "_levelParent", startPlatform.gameObject);
            // One spawn info per level skin, its sprite collection and library both named after
            // the skin, e.g. Classic gives "Classic" for both.
            Set(builder, "_spawnInfos", Array.ConvertAll(Skins, s => new LevelSpawnInfo { CurrentSkin = s, SpriteCollectionName = s.ToString(), SpriteLibraryName = s.ToString() }));
            var pieces = new List<LevelBuilder.LevelPrefabGroup.LevelPrefab>();
            // Each piece prefab is loaded by the path Piece + its name; Resources.Load returns
            // null when no asset is at that path, leaving that entry's Prefab null.
            foreach (var p in Pieces) pieces.Add(new LevelBuilder.LevelPrefabGroup.LevelPrefab { Prefab = Resources.Load<GameObject>(Piece + p.name) });
            // All pieces go into a single group named "Pieces", the builder's only group.
            var group = new LevelBuilder.LevelPrefabGroup();
            Set(group, "_name", "Pieces");
            Set(group, "_prefabs", pieces.ToArray());
            Set(builder, "_prefabGroups", new[] { group });

            Sound();

            var hub = Obj("Interface");
            var ui = Obj("UI Root");
            ui.transform.position = new Vector3(CameraX, 0, 0);
            var face = hub.AddComponent<Interface>();
            hub.AddComponent<EventListenerManager>();
            hub.AddComponent<DayTimeTracker>();
            hub.AddComponent<ReplayManager>();
            hub.AddComponent<ReplayRecorder>();
            Set(hub.AddComponent<ReplayPlayer>(), "_ghostPrefab", Resources.Load<GameObject>("Runner/Ghost"));
            hub.AddComponent<TimeScaleManager>();
            // Popups are prefabs loaded from Resources, not objects in the scene; public fields
            // are assigned directly, private ones through Set.
            face.PopupNoConnectivity = Resources.Load<GameObject>(Popups + "NoConnectivity");
            // ObmeLorLoginManager.Instance is read once, at build time, so whatever it holds when
            // Game runs is what gets wired; ChallengeMenu reads it the same way.
            face.PopupFBLogin = FBLoginPopup(ObmeLorLoginManager.Instance);
            face.PopupPreAd = Resources.Load<GameObject>(Popups + "PreAd");
            face.PopupCongrats = Resources.Load<GameObject>(Popups + "Congrats");
            face.PopupContinue = Resources.Load<GameObject>(Popups + "Continue");
            Set(face, "_popupChallengeEnd", Resources.Load<GameObject>(Popups + "ChallengeEnd"));
            // The runner from RunnerAssets must have a child "_Normal" with a PlayerSkinDisplayer,
            // as Find and GetComponent are chained with no check.
            Set(face, "_playerSkin", player.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>());

            var hud = Obj("HUD", ui);
            Set(face, "_scoreLabel", Label("Score", hud, "0"));
            Set(face, "_gemLabel", Label("Gems", hud, "0"));
            var suit = Obj("PowerSuit", hud);
            // The purchase menu starts inactive under the UI root and is later handed to the suit
            // button, the store, the free gems link and its own close button.
            var purchaseMenu = Obj("PurchaseMenu", ui, false);
            var suitButton = Obj("Button", suit);
            suitButton.AddComponent<BoxCollider>();
            suitButton.AddComponent<tk2dUIItem>();
            suitButton.AddComponent<tk2dSprite>().SetSprite("PowerSuit");
            var activate = suitButton.AddComponent<PowerUpActivate>();
            // The suit button gets the runner's LocalPlayer, the purchase menu and a linear curve
            // from 0 to 1.
            Set(activate, "_player", player.GetComponent<LocalPlayer>());
            Set(activate, "_purchaseMenu", purchaseMenu);
            Set(activate, "_activateSuit", AudioClip.Create("ActivateSuit"));
            Set(activate, "_curve", AnimationCurve.Linear(0, 0, 1, 1));

            var menu = Obj("Menu", ui);
            Label("TapToStart", menu, "TAP TO START");
            var start = Obj("StartCollider", ui);
            start.AddComponent<BoxCollider>();
            var startCollider = start.AddComponent<StartCollider>();
            // A click on the start collider calls ClickedStartCollider; HiddenUI lists the menu
            // and the collider itself.
            start.AddComponent<UIButton>().onClick.Add(new EventDelegate(startCollider, "ClickedStartCollider"));
            startCollider.HiddenUI = new[] { menu, start };
            startCollider.Background = background.transform;

            var gameOver = Obj("GameOver", ui);
            // The end-of-run board carries the end score and high score labels, both empty until
            // set.
            Set(face, "_endOfRun", gameOver);
            Set(face, "_endScoreLabel", Label("Score", gameOver, ""));
            Set(face, "_highScoreLabel", Label("HighScore", gameOver, ""));
            var tryAgainGo = Obj("TryAgain", gameOver);
            tryAgainGo.AddComponent<BoxCollider>();
            // TryAgain has two sounds, a Beep on its AudioSource and a Click as BtnClick, and its
            // UIButton calls ClickEvent.
            tryAgainGo.AddComponent<AudioSource>().clip = AudioClip.Create("Beep");
            var tryAgain = tryAgainGo.AddComponent<TryAgain>();
            tryAgain.BtnClick = AudioClip.Create("Click");
            tryAgainGo.AddComponent<UIButton>().onClick.Add(new EventDelegate(tryAgain, "ClickEvent"));
            var replay = Obj("Replay", gameOver);
            // The Replay script sits on the Replay object, while its child "Button" is the
            // clickable part that calls Replay's ClickEvent.
            NguiButton("Button", replay, replay.AddComponent<Replay>(), "ClickEvent");

            var polaroid = Obj("Polaroid", ui).AddComponent<Polaroid>();
            // The main camera fills both the scene camera field and the NGUI camera field.
            Set(polaroid, "_camera", camera);
            Set(polaroid, "_NGUICamera", camera);
            Set(polaroid, "_texture", Obj("Photo", polaroid.gameObject).AddComponent<UITexture>());
            var falling = Obj("Falling", polaroid.gameObject).AddComponent<UITexture>();
            falling.enabled = false;
            Set(polaroid, "_playerFalling", falling);
            // Only the Classic skin has a texture entry, a 4 by 4 texture named "Classic".
            Set(polaroid, "_textures", new[] { new PlayerSkinTexture { skin = Enums.PlayerSkinType.Classic, texture = new Texture2D(4, 4) { name = "Classic" } } });
            Set(polaroid, "_localOffSet", new Vector3(-4, 2, 0));
            Set(polaroid, "_slerpTime", 0.5f);
            Set(face, "_polaroid", polaroid);
            var overlay = Obj("LoadingOverlay", ui);
            Set(overlay.AddComponent<SetLoadingText>(), "_loadingLabel", Label("Label", overlay, ""));
            // The overlay's own MeshRenderer is the only renderer UIRenderInFront is given.
            Set(overlay.AddComponent<UIRenderInFront>(), "_renderers", new Renderer[] { overlay.AddComponent<MeshRenderer>() });
            Set(face, "_loadingOverlay", overlay);
            Set(face, "_warning", Obj("Warning", ui));

            Set(face, "_dailyReward", Resources.Load<GameObject>(Popups + "DailyReward"));
            Set(face, "_exitGameMenu", Resources.Load<GameObject>(Popups + "ExitGame"));
            Set(face, "_submitTutorialPointer", Obj("TutorialPointer", ui, false));
            // Menus runs only after the menu, HUD, end-of-run board and purchase menu exist, since
            // it hangs buttons on each of them.
            Menus(ui, menu, hud, gameOver, purchaseMenu, player, menuTween);

            // The camera script is wired last, once the runner, the suit, the zoom transitioner
            // and the menu tween all exist; _toFollow and _player both get the runner's transform.
            Set(cameraRunner, "_toFollow", player.transform);
            Set(cameraRunner, "_purcahseMenuTween", menuTween);
            Set(cameraRunner, "_powerup", suit.transform);
            Set(cameraRunner, "_zoomTransitioner", zoom.transform);
            Set(cameraRunner, "_player", player.transform);
        }

        // ---------- the menus ----------

        /// <summary>
        /// The runner's screens: in the main menu (hidden when a run starts) the shop, the challenge menu (settings and
        /// leaderboard), the store and the settings train; in the HUD the gems button and the gems menu it slides in; the
        /// power suit menu; on the end-of-run board the post ("flag"), share, rate, free gems and friends buttons.
        /// </summary>
        static void Menus(GameObject ui, GameObject menu, GameObject hud, GameObject gameOver, GameObject purchaseMenu, GameObject player, TweenPosition mainCameraTween)
        {
            // The shop and the challenge menu both hang under the main menu object.
            Shop(menu, player);
            ChallengeMenu(menu);

            // The store and the settings train (2D Toolkit).
            Set(Tk2dButton<OpenStore>("Store", menu), "_store", purchaseMenu);
            // The settings train hangs from the screen's right edge.
            var right = Obj("Right", menu);
            Set(right.AddComponent<UIElementAnchor>(), "_anchorPosition", AnchorPosition.Right);
            var train = Obj("SettingsTrain", right);
            // The gear sits under the menu, not under the train, and gets the train's transform
            // and a linear curve from 0 to 3.
            var gear = Tk2dButton<SettingsButton>("SettingsGear", menu);
            gear.GetComponent<tk2dSprite>().SetSprite("settings_01");
            Set(gear, "_settingsTrain", train.transform);
            Set(gear, "_trainCurve", AnimationCurve.Linear(0, 0, 1, 3));
            Tk2dButton<GameCenterLogin>("GameCenter", train);
            Set(Tk2dButton<InstantiatePopup>("Stats", train), "_popup", Resources.Load<GameObject>(Popups + "LifetimeStats"));
            // A foreach over a Transform visits only its direct children, here GameCenter and
            // Stats; each must carry a MeshRenderer, and all of them are switched off.
            foreach (Transform t in train.transform) t.GetComponent<MeshRenderer>().enabled = false;

            // The gems menu: the HUD's button (or the faded background) slides both cameras to it.
            var gems = Obj("GemsMenu", ui).AddComponent<UIPurchaseMenu>();
            // The HUD's AddGems button and the menu's FadeOut both call ClickedGemsButton on the
            // same UIPurchaseMenu; AddGems is pinned at 90% of the screen's width and height,
            // without scaling.
            var addGems = NguiButton("AddGems", hud, gems, "ClickedGemsButton").AddComponent<AnchorToScreen>();
            Set(addGems, "_anchor", new ScreenPoint { PercentX = 0.9f, PercentY = 0.9f });
            Set(addGems, "_scale", false);
            Set(addGems, "_scaleThese", new Transform[0]);
            gems.FadeOut = NguiButton("FadeOut", gems.gameObject, gems, "ClickedGemsButton", false);
            gems.FadeOutLower = Obj("FadeOutLower", gems.gameObject, false);
            // The loop starts at 1, so ProductIDs[0] gets no button: with four IDs it makes Gems1,
            // Gems2 and Gems3, each given the ID at its own index and a price label.
            for (int i = 1; i < IAPManager.ProductIDs.Length; i++)
            {
                var product = NguiScript<IAPButton>("Gems" + i, gems.gameObject);
                Set(product, "_IAPLabelGOAT", IAPManager.ProductIDs[i]);
                Set(product, "_priceLabel", Label("Price", product.gameObject, ""));
            }
            Set(gems, "_bundleFreeGems", NguiScript<FreeGems>("FreeGems", gems.gameObject).gameObject);
            Set(gems, "_bundlePlayBBG", NguiScript<PlayBB>("PlayBB", gems.gameObject).gameObject);
            // The UI root's camera tween is disabled, rises to (0, 3.61, 0) and leaves its from
            // value unset.
            var uiCamera = Obj("Camera", ui).AddComponent<TweenPosition>();
            uiCamera.enabled = false;
            uiCamera.to = new Vector3(0, 3.61f, 0);
            gems.UICameraTween = uiCamera;
            // The gems menu holds both tweens, this one and the main camera's from Game.
            gems.MainCameraTween = mainCameraTween;

            // The power suit menu (2D Toolkit): buy suits with money or one with gems.
            Tk2dButton<IAPGoats>("BuySuits", purchaseMenu);
            Tk2dButton<GemPurchasePowerUp>("BuySuitWithGems", purchaseMenu);
            // The Close button gets the purchase menu it sits in.
            Set(Tk2dButton<ClosePurchaseMenu>("Close", purchaseMenu), "_purchaseMenu", purchaseMenu);

            // The end-of-run board.
            var flag = NguiScript<FlagButton>("Flag", gameOver, "Click");
            Set(flag, "_flagButton", flag.gameObject);
            Set(flag, "_popupPrefab", Resources.Load<GameObject>(Popups + "FlagRecord"));
            var twitter = NguiScript<TwitterPostScore>("Twitter", gameOver);
            // The bird is a child of the Twitter button, with a sprite animation and a disabled
            // TweenTransform; OffScreen is another child of the same button.
            var bird = Obj("Bird", twitter.gameObject);
            bird.AddComponent<UISpriteAnimation>();
            Set(twitter, "_bird", bird.transform);
            Set(twitter, "_offScreenPoint", Obj("OffScreen", twitter.gameObject).transform);
            var fly = bird.AddComponent<TweenTransform>();
            fly.enabled = false;
            Set(twitter, "_flyTween", fly);
            NguiScript<RateApp>("Rate", gameOver);
            // What covers the banner ad's place, so taps there do not reach the board.
            var blocker = Obj("AdBlocker", gameOver);
            blocker.AddComponent<BoxCollider>();
            blocker.AddComponent<AdButtonBlocker>();
            // The free gems link gets the same purchase menu as the store.
            Set(Tk2dButton<FreeGemsLink>("FreeGems", gameOver), "_purchaseMenu", purchaseMenu);
            var friends = Tk2dButton<SocialLeaderboard>("Friends", gameOver);
            // Global starts inactive, so Friends is the one shown at first.
            var global = Tk2dButton<SocialLeaderboard>("Global", gameOver, false);
            // Each leaderboard button gets the other as _enableThisLeaderboard, so Friends points
            // at Global and Global at Friends; both get a Click sound and an empty picture array.
            foreach (var (board, other) in new[] { (friends, global), (global, friends) })
            {
                Set(board, "_click", AudioClip.Create("Click"));
                Set(board, "_picture", new GameObject[0]);
                Set(board, "_enableThisLeaderboard", other.gameObject);
            }
        }

        /// <summary>
        /// The shop: its tab buttons ("Powerups", "Skins", "Themes"), a grid of items for each tab (hidden until the
        /// tab opens) and the collider that closes it.
        /// </summary>
        static void Shop(GameObject menu, GameObject player)
        {
            var go = Obj("Shop", menu);
            var shop = go.AddComponent<UIItemsMenu>();
            // All three tab buttons call the same ClickedTabButton on the shop.
            foreach (var tab in new[] { "Powerups", "Skins", "Themes" }) NguiButton(tab, go, shop, "ClickedTabButton");
            // Each unlock type maps to its inactive grid, a field name, the toggle's handler and
            // an NGUI toggle group: 1, 2 and 4.
            var tabs = new Dictionary<Enums.UnlockType, (GameObject grid, string field, string handler, int group)>
            {
                { Enums.UnlockType.Powerup, (Obj("PowerupsTab", go, false), "PowerupsTab", "ClickedPowerup", 1) },
                { Enums.UnlockType.PlayerSkin, (Obj("SkinsTab", go, false), "SkinsTab", "ClickedPlayerSkin", 2) },
                { Enums.UnlockType.LevelSkin, (Obj("ThemesTab", go, false), "ThemesTab", "ClickedLevelSkin", 4) },
            };
            var items = new Dictionary<string, GameObject>();
            // Unlockables only yields these three types, so the lookup on unlock.Type finds an
            // entry for every item.
            foreach (var unlock in Unlockables())
            {
                var tab = tabs[unlock.Type];
                // The first item of a tab adds the UIGrid, and later items reuse it.
                var grid = tab.grid.GetComponent<UIGrid>() ?? tab.grid.AddComponent<UIGrid>();
                grid.sortByName = true;
                var item = Obj(unlock.Name, tab.grid);
                // The key is the name alone, so a later item with the same name replaces the
                // earlier entry.
                items[unlock.Name] = item;
                var menuItem = item.AddComponent<UIMenuItem>();
                // The ID joins type and name, e.g. the Classic player skin gives
                // "PlayerSkin_Classic".
                menuItem.ID = unlock.Type + "_" + unlock.Name;
                var toggleGo = Obj("Toggle", item);
                toggleGo.AddComponent<BoxCollider>();
                toggleGo.AddComponent<UISprite>().spriteName = "Toggle";
                var toggle = toggleGo.AddComponent<UIToggle>();
                // Toggles sharing a group act as one choice within their tab; only power-up
                // toggles may all be off at once.
                toggle.group = tab.group;
                toggle.optionCanBeNone = unlock.Type == Enums.UnlockType.Powerup;
                // Each toggle change calls its tab's handler on the shop, e.g. ClickedPlayerSkin
                // for a skin.
                toggle.onChange.Add(new EventDelegate(shop, tab.handler));
                Set(menuItem, "_toggleButton", toggle);
                // Buy calls ClickedBuy on the shop, not on the item.
                Set(menuItem, "_buyButton", NguiButton("Buy", item, shop, "ClickedBuy"));
                Set(menuItem, "_name", Label("Name", item, ""));
                Set(menuItem, "_price", Label("Price", item, ""));
                Set(menuItem, "_gemIcon", Obj("GemIcon", item));
                Set(menuItem, "_iconSprite", Obj("Icon", item).AddComponent<UISprite>());
                var circle = Obj("Circle", item);
                Set(menuItem, "_CircleSprite", circle);
                Set(menuItem, "_amount", Label("Amount", circle, ""));
                // The Disabled collider starts inactive.
                var disabled = Obj("Disabled", item, false);
                disabled.AddComponent<BoxCollider>();
                Set(menuItem, "_disableCollider", disabled);
                Set(menuItem, "_UIGrid", grid);
            }
            Set(shop, "PowerupsTab", tabs[Enums.UnlockType.Powerup].grid);
            Set(shop, "SkinsTab", tabs[Enums.UnlockType.PlayerSkin].grid);
            Set(shop, "ThemesTab", tabs[Enums.UnlockType.LevelSkin].grid);
            // CloseCollider starts inactive and calls ClosePopup on the shop.
            Set(shop, "CloseCollider", NguiButton("CloseCollider", go, shop, "ClosePopup", false));
            Set(shop, "BuyPopup", Resources.Load<GameObject>(Popups + "Buy"));
            Set(shop, "_menuItemMounty", items[Enums.PlayerSkinType.Classic.ToString()]);
            Set(shop, "_menuItemCow", items[Enums.PlayerSkinType.Cow.ToString()]);
            Set(shop, "_menuItemUltraCow", items[Enums.PlayerSkinType.UltraCow.ToString()]);
            Set(shop, "_equipEffect", Resources.Load<GameObject>("Runner/EquipEffect"));
            Set(shop, "_playerTransform", player.transform);
            Set(shop, "_equipSound", AudioClip.Create("Equip"));
        }

        /// <summary>
        /// The challenge menu's two tabs: the settings (music, vibration, Twitter, the game service's leaderboard and
        /// achievements, the songs link, the stats) and the leaderboard (the top challenges or a search's, the search
        /// with its cooldown, and the login it asks for first).
        /// </summary>
        static void ChallengeMenu(GameObject menu)
        {
            var go = Obj("ChallengeMenu", menu);
            var challenges = go.AddComponent<UIChallengeMenu>();
            // Both tab buttons call ClickedTabButton; the tabs themselves start inactive.
            NguiButton("Settings", go, challenges, "ClickedTabButton");
            NguiButton("Leaderboard", go, challenges, "ClickedTabButton");

            var settings = Obj("SettingsTab", go, false);
            NguiScript<MusicToggle>("Music", settings);
            NguiScript<VibrateToggle>("Vibrate", settings);
            // The LOGGED IN label starts inactive; the Twitter button gets it along with its own
            // sprite and UIButton, both added by NguiScript.
            var loggedIn = Label("TwitterLoggedIn", settings, "LOGGED IN", false).gameObject;
            var twitter = NguiScript<TwitterLogin>("Twitter", settings);
            Set(twitter, "_loggedInButton", loggedIn);
            Set(twitter, "_twitterConnectSprite", twitter.GetComponent<UISprite>());
            Set(twitter, "_twitterConnectButton", twitter.GetComponent<UIButton>());
            NguiScript<GlobalLeaderboardButton>("GlobalLeaderboard", settings);
            NguiScript<AchievementScreen>("Achievements", settings);
            NguiScript<JacksItunesLink>("Songs", settings);
            // Stats calls ClickCreateEvent instead of ClickEvent and gets the same LifetimeStats
            // prefab as the settings train's Stats.
            Set(NguiScript<UIInstantiatePopup>("Stats", settings, "ClickCreateEvent"), "_popup", Resources.Load<GameObject>(Popups + "LifetimeStats"));

            var leaderboardTab = Obj("LeaderboardTab", go, false);
            var scroll = Obj("Scroll", leaderboardTab).AddComponent<UIScrollView>();
            var board = Obj("Board", scroll.gameObject);
            var grid = board.AddComponent<UIGrid>();
            // The board stacks its rows vertically, 60 units apart; its row prefab comes from
            // "Runner/LeaderboardItem".
            grid.arrangement = UIGrid.Arrangement.Vertical;
            grid.cellHeight = 60f;
            var leaderboard = board.AddComponent<UILeaderboard>();
            Set(leaderboard, "_leaderboardItem", Resources.Load<GameObject>("Runner/LeaderboardItem"));
            Set(leaderboard, "_noResults", Label("NoResults", leaderboardTab, "NO RESULTS", false).gameObject);
            Set(leaderboard, "_grid", grid);
            Set(leaderboard, "_scrollView", scroll);
            var login = Obj("LoginGUI", leaderboardTab, false);
            // The Login click calls Login and then ShowLoginOverlay on the login manager, in the
            // order added; the manager is the Instance at build time.
            var loginButton = NguiButton("Login", login, ObmeLorLoginManager.Instance, "Login").GetComponent<UIButton>();
            loginButton.onClick.Add(new EventDelegate(ObmeLorLoginManager.Instance, "ShowLoginOverlay"));
            Set(leaderboard, "_loginGUI", login);
            // The search GUI starts active while the login GUI starts inactive.
            var searchGui = Obj("SearchGUI", leaderboardTab);
            Set(leaderboard, "_searchGUI", searchGui);
            var search = searchGui.AddComponent<LeaderboardSearch>();
            var input = Obj("Input", searchGui);
            input.AddComponent<BoxCollider>();
            Set(search, "_input", input.AddComponent<UIInput>());
            NguiButton("Search", searchGui, search, "ClickedSearch");
            // The search gets the leaderboard, a timer prefab, and a disabled sprite and spinner
            // that both start inactive.
            Set(search, "_leaderboard", leaderboard);
            Set(search, "_timer", Resources.Load<GameObject>("Runner/Timer"));
            Set(search, "_disabledSprite", Obj("Disabled", searchGui, false));
            Set(search, "_spinner", Obj("Spinner", searchGui, false));

            // The tab fields and the inactive close collider are set only once everything under
            // them exists.
            Set(challenges, "SettingsTab", settings);
            Set(challenges, "LeaderboardTab", leaderboardTab);
            Set(challenges, "CloseCollider", NguiButton("CloseCollider", go, challenges, "ClosePopup", false));
        }

        /// <summary>An NGUI button (collider, sprite, button) that is itself the script T, whose method the click calls.</summary>
        static T NguiScript<T>(string name, GameObject parent, string method = "ClickEvent", bool active = true) where T : MonoBehaviour
        {
            var go = Obj(name, parent, active);
            go.AddComponent<BoxCollider>();
            // The sprite name is the object's name, e.g. "Rate" for the rate button.
            go.AddComponent<UISprite>().spriteName = name;
            var script = go.AddComponent<T>();
            // T is added before the UIButton so the click delegate has its target; the method
            // defaults to ClickEvent.
            go.AddComponent<UIButton>().onClick.Add(new EventDelegate(script, method));
            return script;
        }

        /// <summary>
        /// The start platform: one floor from the start to the first piece, the first spike, and before it the first
        /// run's tap-to-jump tutorial (its trigger, hand, text and overlay).
        /// </summary>
        static LevelComponent StartPlatform()
        {
            var go = Obj("_StartPlatform");
            // The platform sits at x = -70 and its end point is local (40, 0, 0), so it ends at
            // world x = -30; the floor gets the same 0-to-40 span.
            go.transform.position = new Vector3(StartX, 0, 0);
            var piece = go.AddComponent<LevelComponent>();
            Set(piece, "_startPoint", Vector3.zero);
            Set(piece, "_endPoint", new Vector3(StartEndX - StartX, 0, 0));
            Set(piece, "_permanents", new GoPosition[0]);
            Floor("Floor", go, 0, StartEndX - StartX, 0);

            var first = Spike("FirstSpike", DeathType.KillFloor, true);
            // The parent is set first and the world position after, so the spike lands at world x
            // = -40, which is local x = 30 on the platform.
            first.transform.SetParent(go.transform);
            first.transform.position = new Vector3(FirstSpikeX, 0, 0);

            var tutorial = Obj("Tutorial", go);
            // The tutorial sits at x = -44, four units before the first spike.
            tutorial.transform.position = new Vector3(TutorialX, 0, 0);
            // The hand, text and overlay start inactive and are handed to TapToJumpTutorial.
            var hand = Obj("Hand", tutorial, false);
            Obj("Finger", hand).AddComponent<tk2dSprite>().SetSprite("Tutorial/Hand");
            var text = Obj("Text", tutorial, false);
            text.AddComponent<tk2dTextMesh>().text = "TAP TO JUMP";
            var overlay = Obj("Overlay", tutorial, false);
            overlay.AddComponent<tk2dSprite>().SetSprite("Tutorial/Overlay");
            var trigger = Obj("TapTrigger", tutorial);
            // The trigger is a 0.2 by 2 box centred one unit up, so it spans y = 0 to 2 at x =
            // -44.
            trigger.transform.localPosition = new Vector3(0, 1, 0);
            var box = trigger.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.2f, 2f);
            box.isTrigger = true;
            var tap = trigger.AddComponent<TapToJumpTutorial>();
            Set(tap, "_tutHand", hand);
            Set(tap, "_tutText", text);
            Set(tap, "_tutOverlay", overlay);
            Set(tap, "_tutParent", tutorial);
            // The tutorial's curve runs linearly from 0 to 30.
            Set(tap, "_curve", AnimationCurve.Linear(0, 0, 1, 30));
            return piece;
        }

        /// <summary>The sound manager: its own source and the music's, the spare source, the level music and death sounds.</summary>
        static void Sound()
        {
            var go = Obj("SoundManager");
            // The manager's object carries one AudioSource and the child Music another, the one
            // passed as _musicSource.
            go.AddComponent<AudioSource>();
            var music = Obj("Music", go).AddComponent<AudioSource>();
            var sound = go.AddComponent<SoundManager>();
            // A copy of Skins, so these tables share no array with Skins.
            var levels = (Enums.LevelSkinType[])Skins.Clone();
            Set(sound, "_oneShotSoundPrefab", Resources.Load<GameObject>("Runner/OneShotSound"));
            Set(sound, "_click", AudioClip.Create("Click"));
            Set(sound, "_musicSource", music);
            Set(sound, "_levelMusics", new[] { new LevelMusic { Description = "Run", Levels = levels, Music = AudioClip.Create("RunMusic") } });
            // Every DeathType value maps to the one Death clip for every level skin; the night
            // pass table does the same with NightPass.
            var deaths = (DeathType[])Enum.GetValues(typeof(DeathType));
            Set(sound, "_levelSounds", new[] { new LevelSounds { Description = "Deaths", Levels = levels, DeathSounds = new[] { new DeathSound { Description = "Death", Deaths = deaths, Clips = new[] { AudioClip.Create("Death") } } } } });
            Set(sound, "_levelNightPassSounds", new[] { new LevelSounds { Description = "Night pass", Levels = levels, DeathSounds = new[] { new DeathSound { Description = "Pass", Deaths = deaths, Clips = new[] { AudioClip.Create("NightPass") } } } } });
            // Close call and on fire sounds each hold a single clip.
            Set(sound, "_closeCallSounds", new[] { new PlayerSpecificSound { Description = "Close call", Clips = new[] { AudioClip.Create("CloseCall") } } });
            Set(sound, "_onFireSounds", new[] { new PlayerSpecificSound { Description = "On fire", Clips = new[] { AudioClip.Create("OnFire") } } });
        }
    }
}
