// Scene "LobbyAlt" in its plainest form: the lobby manager with every panel, child, row template and button call
// that its partial files look up or bind, the notification panel with the notification templates, and the spin wheel.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the scene's object tree in code and wires each button to a lobby handler by method
    /// name. All builders share the one LobbyManager held in lm, so every builder must run after
    /// Build has created it.
    /// </summary>
    public static class LobbyAlt
    {
        /// <summary>
        /// Set once by Build and captured by every builder and local function. It is also read at
        /// click time by NoticeClose, so it must keep pointing at the same manager for the scene's
        /// lifetime.
        /// </summary>
        static LobbyManager lm;
        /// <summary>
        /// The notification panel created by Notifications. NoticeClose hides it, so a Close that
        /// runs before Notifications has run would find it null.
        /// </summary>
        static GameObject notes;

        /// <summary>
        /// The order matters in two places. The manager must exist before any builder assigns its
        /// fields. Clan must run before anything that calls NamePanel, because NamePanel parents
        /// its panel under lm.clanPanel.
        /// </summary>
        public static void Build()
        {
            MainCamera();
            // The manager is a component on its own scene object, not on the canvas, so hiding
            // canvas panels never disables it.
            lm = Obj("LobbyManager").AddComponent<LobbyManager>();
            var canvas = Canvas();

            TopBar(canvas);
            Menus(canvas);
            Settings(canvas);
            Clan(canvas);
            CreateClan(canvas);
            Shop(canvas);
            HallOfFame(canvas);
            Missions(canvas);
            SlotPanel(canvas);
            Notifications(canvas);
        }

        /// <summary>
        /// The six top tabs each call the colour reset with their own GameObject and then the
        /// matching Show method. The list order is the order of mainMenuButtonGroup.
        /// </summary>
        static void TopBar(GameObject canvas)
        {
            var bar = Ui("TopBarPanel", canvas);
            // The coin and gem texts are children of the bar, so they stay visible whichever main
            // panel is shown.
            lm.topBarPanel = bar;
            lm.playerCoin = Text("Coin", bar);
            lm.playerGem = Text("Gem", bar);
            lm.mainMenuButtonGroup = new List<GameObject>
            {
                Nav(bar, "HomeBTN", "HOME", "ResetTopButtonColor", "ShowMainMenuPanel"),
                Nav(bar, "ClanBTN", "CLAN", "ResetTopButtonColor", "ShowClanPanel"),
                Nav(bar, "ShopBTN", "SHOP", "ResetTopButtonColor", "ShowItemShopPanel"),
                Nav(bar, "MissionBTN", "MISSION", "ResetTopButtonColor", "ShowMissionPanel"),
                Nav(bar, "HOFBTN", "HALL OF FAME", "ResetTopButtonColor", "ShowHOFPanel"),
                Nav(bar, "SettingBTN", "SETTING", "ResetTopButtonColor", "ShowSettingPanel"),
            };
            // The click sound is bound after Nav's two listeners, so on a tap it runs third, after
            // the colour reset and the panel switch.
            foreach (var b in lm.mainMenuButtonGroup) b.GetComponent<Button>().On(lm, "PlayClickSound");
        }

        /// <summary>
        /// The main menu is the only panel here that starts active. The multiplayer, single-player
        /// and bot panels are created hidden and reached only through their buttons.
        /// </summary>
        static void Menus(GameObject canvas)
        {
            lm.mainMenuPanel = Ui("MainMenuPanel", canvas);
            // Both modes are two-level menus: this panel leads to a submenu, and each submenu's
            // BackBTN returns here through ShowMainMenuPanel.
            Button("MultiPlayerBTN", lm.mainMenuPanel, "MULTIPLAYER").On(lm, "ShowMultiPlayerPanel");
            Button("SinglePlayerBTN", lm.mainMenuPanel, "SINGLE PLAYER").On(lm, "ShowSinglePlayerPanel");

            lm.multiPlayerMenu = Ui("MultiPlayerMenu", canvas, false);
            Button("QuickPlayBTN", lm.multiPlayerMenu, "QUICK PLAY").On(lm, "QuickPlay");
            // Play with friends needs the friend list: the button is enabled once the hall of fame has loaded it.
            var pwf = Button("PWFBTN", lm.multiPlayerMenu, "PLAY WITH FRIENDS").On(lm, "PWF");
            pwf.interactable = false;
            // Only the GameObject is stored, so the code that later enables the button has to
            // fetch its Button component from it.
            lm.pwfBTN = pwf.gameObject;
            Button("BackBTN", lm.multiPlayerMenu, "BACK").On(lm, "ShowMainMenuPanel");

            lm.singlePlayerMenu = Ui("SinglePlayerMenu", canvas, false);
            Button("PlayWithBotBTN", lm.singlePlayerMenu, "PLAY WITH BOTS").On(lm, "ShowPlayWithBotPanel");
            Button("TutorialBTN", lm.singlePlayerMenu, "TUTORIAL").On(lm, "LoadTutorial");
            Button("BackBTN", lm.singlePlayerMenu, "BACK").On(lm, "ShowMainMenuPanel");

            // The bot race maps: a tap marks a map, a second tap on it loads the scene named by its text.
            lm.botPanel = Ui("BotPanel", canvas, false);
            // The map buttons go under their own MapList child, which keeps BackBTN out of the
            // list. mapButtonGroup therefore holds map buttons only.
            var maps = Ui("MapList", lm.botPanel);
            lm.mapButtonGroup = new List<GameObject>();
            // Each map string serves as the button's name and its label. An empty Assets.Maps
            // leaves the bot panel with only BackBTN.
            foreach (var map in Assets.Maps)
            {
                var b = Button(map, maps, map);
                // Each map button carries its own Outline, and it passes its own GameObject to
                // ChooseAIMap. That lets the handler tell which entry in mapButtonGroup was
                // tapped.
                b.gameObject.AddComponent<Outline>();
                b.On(lm, "ChooseAIMap", b.gameObject);
                lm.mapButtonGroup.Add(b.gameObject);
            }
            Button("BackBTN", lm.botPanel, "BACK").On(lm, "ShowMainMenuPanel");
        }

        /// <summary>
        /// Each setting button passes its own GameObject to its handler, so a toggle such as
        /// BGMToggle can change the label of the button that was pressed.
        /// </summary>
        static void Settings(GameObject canvas)
        {
            lm.settingPanel = Ui("SettingPanel", canvas, false);
            lm.fbBTN = Setting("FBBTN", "CONNECT WITH FB", "FBAction");
            lm.twBTN = Setting("TWBTN", "CONNECT WITH TW", "TWAction");
            lm.gpBTN = Setting("GPBTN", "CONNECT WITH GP", "GPAction");
            lm.gcBTN = Setting("GCBTN", "CONNECT WITH GC", "GCAction");
            lm.bgmBTN = Setting("BGMBTN", "BGM ON", "BGMToggle");
            lm.sfxBTN = Setting("SFXBTN", "SFX ON", "SFXToggle");

            // The local function captures lm and lm.settingPanel. It returns the button's
            // GameObject, which is what the six manager fields store.
            GameObject Setting(string name, string label, string method)
            {
                var b = Button(name, lm.settingPanel, label);
                // The On call and the gameObject access happen on the same Button, so the field
                // gets the object that actually carries the listener.
                return b.On(lm, method, b.gameObject).gameObject;
            }
        }

        static void Clan(GameObject canvas)
        {
            // ClanPanel is the parent of the info, log, member and leader-only panels, so hiding
            // it hides them all together.
            lm.clanPanel = Ui("ClanPanel", canvas, false);

            lm.clanInfoPanel = Ui("ClanInfoPanel", lm.clanPanel);
            // Texts is called twice so that the Emblem image sits between Leader and Member in
            // sibling order. Children are created in call order: Name, Leader, Emblem, Member,
            // Score.
            Texts(lm.clanInfoPanel, "Name", "Leader");
            Image("Emblem", lm.clanInfoPanel);
            Texts(lm.clanInfoPanel, "Member", "Score");

            // The log and the chat, each a scrolled list, and the chat's input.
            lm.clanLogPanel = Ui("ClanLogPanel", lm.clanPanel);
            // The log rows use "LogView" as their scrolled container instead of the default
            // ListContainer.
            lm.clanLogPrefab = ListOf(lm.clanLogPanel, "ClanLogPrefab", "LogView");
            Text("Activity", lm.clanLogPrefab);
            var chatView = Ui("ChatView", lm.clanLogPanel);
            // The chat view gets its own ScrollRect here because it is built by hand rather than
            // through ListOf. Its row template is a bare inactive Text under Content.
            chatView.AddComponent<ScrollRect>();
            // The trailing false creates the chat template inactive. The stored value is its
            // GameObject, not the Text.
            lm.clanChatPrefab = Text("ClanChatPrefab", Ui("Content", chatView), "", false).gameObject;
            var send = Button("SendBTN", lm.clanLogPanel, "SEND").On(lm, "SendClanChat");
            // SendBTN must exist before the field, because Field binds the keyboard to a confirm
            // button that it is given.
            lm.clanChatInput = Field("ChatInput", lm.clanLogPanel, send, "Say something ...");
            // inputTXT and clanChatInput refer to the same Text object, so a change made through
            // one is seen through the other.
            lm.inputTXT = lm.clanChatInput;

            // The member list starts hidden and the log shows by default. The INFO and MEMBERS
            // buttons swap the two.
            lm.clanMemberPanel = Ui("ClanMemberPanel", lm.clanPanel, false);
            lm.clanMemberPrefab = ListOf(lm.clanMemberPanel, "ClanMemberPrefab");
            // Every member row template has these six texts, in this sibling order.
            Texts(lm.clanMemberPrefab, "Rank", "Name", "Win", "Kill", "Death", "Score");

            // Leader-only popups: a name typed on the keyboard, confirmed by their button.
            lm.inviteMemberPanel = NamePanel("InviteMemberPanel", "INVITE", "InviteMember");
            lm.kickMemberPanel = NamePanel("KickMemberPanel", "KICK", "KickMember");
            lm.appointLeaderPanel = NamePanel("AppointLeaderPanel", "APPOINT", "AppointNewLeader");

            var group = Ui("ClanButtonGroup", lm.clanPanel);
            lm.clanButtonGroup = group;
            // Invite, Kick and Appoint start inactive, while Info, Members and Quit start active.
            // The last argument of ClanNav is the button's starting state.
            ClanNav("InviteBTN", "INVITE", false).On(lm.inviteMemberPanel, "SetActive", true);
            ClanNav("KickBTN", "KICK", false).On(lm.kickMemberPanel, "SetActive", true);
            // Each tab chains two SetActive listeners. Info hides the member panel and then shows
            // the log, and Members does the reverse, so exactly one of the two is active after
            // either tap.
            ClanNav("InfoBTN", "INFO", true).On(lm.clanMemberPanel, "SetActive", false).On(lm.clanLogPanel, "SetActive", true);
            ClanNav("MemberBTN", "MEMBERS", true).On(lm.clanLogPanel, "SetActive", false).On(lm.clanMemberPanel, "SetActive", true);
            ClanNav("AppointBTN", "APPOINT", false).On(lm.appointLeaderPanel, "SetActive", true);
            // Quit does not leave the clan directly. CheckToQuitClan runs first, and the actual
            // QuitClan call is bound only to the confirm panel's YesBTN.
            ClanNav("QuitBTN", "QUIT", true).On(lm, "CheckToQuitClan");

            lm.quitClanConfirmPanel = Ui("QuitClanConfirmPanel", canvas, false);
            Button("YesBTN", lm.quitClanConfirmPanel, "QUIT").On(lm, "QuitClan");
            // Cancel just hides the confirm panel, and no lobby handler runs.
            Button("NoBTN", lm.quitClanConfirmPanel, "CANCEL").On(lm.quitClanConfirmPanel, "SetActive", false);

            // Each message box gets the texts listed after its name. AppointLeaderFirstMessageBox
            // has none and carries only its OK button.
            lm.kickDoneMessageBox = Box(canvas, "KickDoneMessageBox", "Text", "KickedName");
            lm.kickErrorMessageBox = Box(canvas, "KickErrorMessageBox", "Text");
            lm.inviteDoneMessageBox = Box(canvas, "InviteDoneMessageBox", "InvitedName");
            lm.inviteErrorMessageBox = Box(canvas, "InviteErrorMessageBox", "Text");
            lm.appointLeaderFirstMessageBox = Box(canvas, "AppointLeaderFirstMessageBox");
            lm.appointLeaderDoneMessageBox = Box(canvas, "AppointLeaderDoneMessageBox", "AssignedName");

            // A local function so it can capture group. Every clan tab first passes itself to
            // ResetClanButtonColor, and the caller's chained On adds the tab's own action after
            // that.
            Button ClanNav(string name, string label, bool active)
            {
                var b = Button(name, group, label, active);
                return b.On(lm, "ResetClanButtonColor", b.gameObject);
            }
        }

        /// <summary>
        /// Builds the three name-entry popups with the same layout. Closing one only hides it, and
        /// the typed name stays in its NameInput text.
        /// </summary>
        static GameObject NamePanel(string name, string label, string method)
        {
            var panel = Ui(name, lm.clanPanel, false);
            var confirm = Button("ConfirmBTN", panel, label).On(lm, method);
            // ConfirmBTN is created before the field, because Field needs it as the button the
            // keyboard presses on close.
            Field("NameInput", panel, confirm);
            Button("CloseBTN", panel, "CLOSE").On(panel, "SetActive", false);
            return panel;
        }

        static void CreateClan(GameObject canvas)
        {
            lm.createClanPanel = Ui("CreateClanPanel", canvas, false);
            var panel = lm.createClanPanel;
            lm.clanEmblem = Image("Emblem", panel);
            // The emblem starts on the sprite at UI/Emblems/1. Resources.Load returns null if that
            // resource is absent, which leaves the Image without a sprite.
            lm.clanEmblem.sprite = Resources.Load<Sprite>("UI/Emblems/1");
            Button("PrevEmblemBTN", panel, "<").On(lm, "PreviousEmblem");
            Button("NextEmblemBTN", panel, ">").On(lm, "NextEmblem");
            // The league a player needs to apply; its caption is the number written with the clan.
            var require = Ui("ScoreRequire", panel).AddComponent<Dropdown>();
            // The caption is a child Text already showing "0", and the single option added matches
            // it. Until more options are added, the dropdown can only read "0".
            require.captionText = Text("Label", require.gameObject, "0");
            require.options.Add(new Dropdown.OptionData("0"));
            lm.scoreRequire = require;

            lm.createClanConfirmBox = Ui("CreateClanConfirmBox", canvas, false);
            Text("Text", lm.createClanConfirmBox, "CREATE THIS CLAN FOR 500 GOLD?");
            // The confirm runs CreateClan and then hides its own box, in listener order, so the
            // box is already closed when the handler's result boxes appear.
            Button("ConfirmBTN", lm.createClanConfirmBox, "CREATE").On(lm, "CreateClan").On(lm.createClanConfirmBox, "SetActive", false);
            Button("CancelBTN", lm.createClanConfirmBox, "CANCEL").On(lm.createClanConfirmBox, "SetActive", false);
            // CREATE only opens the confirm box, and the clan is created from there. The button
            // must exist before the ClanName field that presses it when the keyboard closes.
            var create = Button("CreateBTN", panel, "CREATE").On(lm.createClanConfirmBox, "SetActive", true);
            lm.createClanName = Field("ClanName", panel, create);

            lm.createClanErrorMessageBox = Box(canvas, "CreateClanErrorMessageBox", "Text");
            lm.createClanDoneMessageBox = Box(canvas, "CreateClanDoneMessageBox", "Text");
        }

        static void Shop(GameObject canvas)
        {
            // Within the shop, the skin and item panels start hidden, while the top-level item
            // name text and the SKIN and ITEM tabs are visible.
            var shop = Ui("ShopPanel", canvas, false);
            lm.shopPanel = shop;
            lm.itemNameDemo = Text("ItemName", shop);
            Nav(shop, "SkinBTN", "SKIN", "ResetShopButtonColor", "ShowSkinPanel");
            Nav(shop, "ItemBTN", "ITEM", "ResetShopButtonColor", "ShowItemPanel");
            // HAT, GLASSES and PET only recolour the tabs. Unlike SKIN and ITEM, they are not
            // bound to any Show method.
            foreach (var (name, label) in new[] { ("HatBTN", "HAT"), ("GlassesBTN", "GLASSES"), ("PetBTN", "PET") })
            {
                var b = Button(name, shop, label);
                b.On(lm, "ResetShopButtonColor", b.gameObject);
            }

            // The catalogue is read once and filtered for each list. Entries whose type matches
            // none of the filters get no row.
            var catalogue = Assets.Catalogue();

            // Skins: the character shown on the demo and one row a catalogue character.
            lm.skinPanel = Ui("SkinPanel", shop, false);
            // The skin demo sits two levels deep, SkinPanel/Demo/PSD, with a "_Normal" child
            // carrying the SkinDisplayer. lm.psd holds the PSD object, not the displayer.
            var psd = Ui("PSD", Ui("Demo", lm.skinPanel));
            SkinDisplayer(Obj("_Normal", psd));
            lm.psd = psd;
            lm.skinListContainer = Ui("Content", Ui("ListContainer", lm.skinPanel));
            // One row per catalogue entry of type "Character", named after the item. A tap shows
            // it on the demo, and UseBTN passes the row to UseSkin.
            foreach (var item in catalogue.Where(c => c.type == "Character")) ShopRow(lm.skinListContainer, item.name, "ShowSkinDemo", "UseSkin");

            // Troll items: one category a child (its rows under "Content"), browsed by child order, then the demo.
            lm.itemPanel = Ui("ItemPanel", shop, false);
            GameObject Category(string cat)
            {
                // Only the SAW list starts active, because cat == "SAW" is true only for it. The
                // other seven lists are created hidden.
                var content = Ui("Content", Ui(cat + "List", lm.itemPanel, cat == "SAW"));
                foreach (var item in catalogue.Where(c => c.type == cat)) ShopRow(content, item.name, "ShowItemDemo", "UseItem");
                return content;
            }
            // These eight calls fix the lists' sibling order under ItemPanel: SAWList is 0 and
            // SPIKEList is 7, followed by Demo, CategoryIcon, PrevBTN and NextBTN. Reordering them
            // changes the browse order.
            lm.sawListContainer = Category("SAW");
            lm.balloonListContainer = Category("BALLOON");
            lm.bubbleListContainer = Category("BUBBLE");
            lm.giftboxListContainer = Category("GIFTBOX");
            lm.lightningListContainer = Category("LIGHTNING");
            lm.magnetListContainer = Category("MAGNET");
            lm.speedListContainer = Category("SPEED");
            lm.spikeListContainer = Category("SPIKE");
            Image("Demo", lm.itemPanel);
            lm.itemDemoIndicator = Image("CategoryIcon", lm.itemPanel).gameObject;
            Button("PrevBTN", lm.itemPanel, "<").On(lm, "PrevItemCategory");
            Button("NextBTN", lm.itemPanel, ">").On(lm, "NextItemCategory");

            // The "using" markers are children of the shop itself, so they are not scrolled with
            // any list.
            lm.usingSkinIndicator = Image("UsingSkinIndicator", shop).gameObject;
            lm.usingItemIndicator = Image("UsingItemIndicator", shop).gameObject;

            // Both buy buttons start inactive with no caption. Their four child texts carry the
            // item name, quantity, currency and type instead of a label.
            lm.buySkinBTN = Button("BuySkinBTN", shop, null, false).On(lm, "BuySkin").gameObject;
            Texts(lm.buySkinBTN, "ItemName", "Quantity", "Currency", "Type");
            lm.buyItemBTN = Button("BuyItemBTN", shop, null, false).On(lm, "BuyItem").gameObject;
            Texts(lm.buyItemBTN, "ItemName", "Quantity", "Currency", "Type");

            // Each confirm box has both a Coin and a Gem image. Which one is shown depends on the
            // currency of the item being bought.
            lm.buySkinConfirmBox = Ui("BuySkinConfirmBox", canvas, false);
            Texts(lm.buySkinConfirmBox, "ItemName", "Quantity");
            Image("Coin", lm.buySkinConfirmBox);
            Image("Gem", lm.buySkinConfirmBox);
            Button("ConfirmBTN", lm.buySkinConfirmBox, "BUY").On(lm, "ConfirmBuySkin");
            Button("CancelBTN", lm.buySkinConfirmBox, "CANCEL").On(lm, "CancelBuySkin");

            lm.buyItemConfirmBox = Ui("BuyItemConfirmBox", canvas, false);
            Texts(lm.buyItemConfirmBox, "ItemName", "Quantity");
            Image("Demo", lm.buyItemConfirmBox);
            Image("Coin", lm.buyItemConfirmBox);
            Image("Gem", lm.buyItemConfirmBox);
            Button("ConfirmBTN", lm.buyItemConfirmBox, "BUY").On(lm, "ConfirmBuyItem");
            Button("CancelBTN", lm.buyItemConfirmBox, "CANCEL").On(lm, "CancelBuyItem");

            // The "not enough" box also carries both currency images. Its OK button goes through a
            // lobby handler rather than a plain SetActive.
            lm.notAbleToBuyMessageBox = Ui("NotAbleToBuyMessageBox", canvas, false);
            Text("Text", lm.notAbleToBuyMessageBox, "NOT ENOUGH");
            Image("Coin", lm.notAbleToBuyMessageBox);
            Image("Gem", lm.notAbleToBuyMessageBox);
            Button("CloseBTN", lm.notAbleToBuyMessageBox, "OK").On(lm, "CloseNotAbleToBuyMessageBox");
        }

        /// <summary>A shop row named after its item: a tap shows it, UseBTN (shown when owned) uses it; the price and its currency.</summary>
        static void ShopRow(GameObject content, string name, string demo, string use)
        {
            // The row itself is a button with no caption, and its children give the price display.
            var row = Button(name, content);
            row.On(lm, demo, row.gameObject);
            // UseBTN starts inactive and passes the whole row, not itself, so the handler can read
            // the row's name as the item.
            Button("UseBTN", row.gameObject, "USE", false).On(lm, use, row.gameObject);
            Text("Quantity", row.gameObject);
            Image("Coin", row.gameObject);
            Image("BGCurrency", row.gameObject);
            Image("Gem", row.gameObject);
        }

        static void HallOfFame(GameObject canvas)
        {
            // The four tabs follow the same colour-then-show pattern as the top bar. ADD FRIEND
            // opens its popup without recolouring any tab.
            var hof = Ui("HOFPanel", canvas, false);
            lm.hofPanel = hof;
            Nav(hof, "TopClansBTN", "TOP CLANS", "ResetHoFButtonColor", "ShowTopClanPanel");
            Nav(hof, "TopPlayersBTN", "TOP PLAYERS", "ResetHoFButtonColor", "ShowTopPlayerPanel");
            Nav(hof, "FriendsBTN", "FRIENDS", "ResetHoFButtonColor", "ShowTopFriendPanel");
            Nav(hof, "FBFriendsBTN", "FB FRIENDS", "ResetHoFButtonColor", "ShowTopFBFriendPanel");
            Button("AddFriendBTN", hof, "ADD FRIEND").On(lm, "ShowAddFriendPanel");

            lm.topClanPanel = Ui("TopClanPanel", hof, false);
            lm.topClanPrefab = ListOf(lm.topClanPanel, "TopClanPrefab");
            // Built in order Rank, Name, Icon, Score, Req, Master, so Icon is the third child of
            // each clan row.
            var clanRow = lm.topClanPrefab;
            Texts(clanRow, "Rank", "Name");
            Image("Icon", clanRow);
            Texts(clanRow, "Score", "Req", "Master");
            // The Find must come after Texts has created "Name". Apply and Withdraw both pass that
            // Name object, so rows cloned from the template resolve their own clan name.
            var clanName = clanRow.transform.Find("Name").gameObject;
            // Apply and Withdraw both start inactive, to be switched on by the row filler.
            Button("ApplyBTN", clanRow, "APPLY", false).On(lm, "ApplyToClan", clanName);
            Button("WithdrawBTN", clanRow, "WITHDRAW", false).On(lm, "CancelClanApply", clanName);

            lm.topPlayerPanel = Ui("TopPlayerPanel", hof, false);
            lm.topPlayerPrefab = ListOf(lm.topPlayerPanel, "TopPlayerPrefab");
            Texts(lm.topPlayerPrefab, "Rank", "Name", "Win", "Score", "Kill", "Death");
            // The friends and FB friends tables copy the top players' six columns. Only the FB
            // friend row adds an Avatar image.
            lm.topFriendPanel = Ui("TopFriendPanel", hof, false);
            lm.topFriendPrefab = ListOf(lm.topFriendPanel, "TopFriendPrefab");
            Texts(lm.topFriendPrefab, "Rank", "Name", "Win", "Score", "Kill", "Death");
            lm.topFBFriendPanel = Ui("TopFBFriendPanel", hof, false);
            lm.topFBFriendPrefab = ListOf(lm.topFBFriendPanel, "TopFBFriendPrefab");
            Texts(lm.topFBFriendPrefab, "Rank", "Name", "Win", "Score", "Kill", "Death");
            Image("Avatar", lm.topFBFriendPrefab);

            lm.addFriendPanel = Ui("AddFriendPanel", hof, false);
            // ADD is created first so the field can take it as its confirm button, and its
            // listener is bound only after the field exists. That way it can pass the field's
            // GameObject to AddFriend.
            var add = Button("AddBTN", lm.addFriendPanel, "ADD");
            var friendName = Field("FriendName", lm.addFriendPanel, add);
            add.On(lm, "AddFriend", friendName.gameObject);
            Button("CloseBTN", lm.addFriendPanel, "CLOSE").On(lm, "CloseAddFriendPanel");

            lm.addFriendMessageBox = Ui("AddFriendMessageBox", canvas, false);
            Text("Text", lm.addFriendMessageBox);
            Button("CloseBTN", lm.addFriendMessageBox, "OK").On(lm, "CloseAddFriendMessageBox");
            // The apply box shows a ClanName text, while the cancel box has only its OK button.
            lm.applyClanMessageBox = Ui("ApplyClanMessageBox", canvas, false);
            Text("ClanName", lm.applyClanMessageBox);
            Button("CloseBTN", lm.applyClanMessageBox, "OK").On(lm, "CloseApplyClanMessageBox");
            lm.cancelClanMessageBox = Ui("CancelClanMessageBox", canvas, false);
            // This OK is bound to CloseApplyClanMessageBox, the same handler as the apply box.
            Button("CloseBTN", lm.cancelClanMessageBox, "OK").On(lm, "CloseApplyClanMessageBox");
        }

        static void Missions(GameObject canvas)
        {
            // The four mission tabs reuse the shared colour-then-show pattern with
            // ResetMissionButtonColor.
            var missions = Ui("MissionPanel", canvas, false);
            lm.missionPanel = missions;
            Nav(missions, "DailyBTN", "DAILY", "ResetMissionButtonColor", "ShowDailyTaskPanel");
            Nav(missions, "WeeklyBTN", "WEEKLY", "ResetMissionButtonColor", "ShowWeeklyTaskPanel");
            Nav(missions, "LifetimeBTN", "LIFETIME", "ResetMissionButtonColor", "ShowLifetimeTaskPanel");
            Nav(missions, "EarnGemBTN", "EARN GEMS", "ResetMissionButtonColor", "ShowEarnGemPanel");
            // Both timers are "Time" texts. The daily reset panel starts visible and the weekly
            // one hidden.
            lm.timeDisplay = Text("Time", Ui("ResetPanel", missions));
            lm.timeWeekDisplay = Text("Time", Ui("ResetWeekPanel", missions, false));

            lm.dailyTaskPanel = Ui("DailyTaskPanel", missions, false);
            // The three task lists share one row layout built by MissionRow, and they differ only
            // in panel and template name.
            lm.dailyTaskPrefab = MissionRow(lm.dailyTaskPanel, "DailyMissionPrefab");
            lm.weeklyTaskPanel = Ui("WeeklyTaskPanel", missions, false);
            lm.weeklyTaskPrefab = MissionRow(lm.weeklyTaskPanel, "WeeklyMissionPrefab");
            lm.lifetimeTaskPanel = Ui("LifetimeTaskPanel", missions, false);
            lm.lifetimeTaskPrefab = MissionRow(lm.lifetimeTaskPanel, "LifetimeMissionPrefab");

            // Earning gems: fixed rows for the social missions, the rewarded video and the offer wall.
            lm.earnGemTaskPanel = Ui("EarnGemTaskPanel", missions, false);
            // Unlike the mission lists, these rows are built active and fixed, not as inactive
            // templates that get cloned.
            var content = Ui("Content", Ui("ListContainer", lm.earnGemTaskPanel));
            GemRow(content, "ConnectFBPrefab", "LoginFBBTN", "LoginFacebook");
            lm.loginTWBTN = GemRow(content, "ConnectTWPrefab", "LoginTWBTN", "LoginTwitter");
            lm.loginGPBTN = GemRow(content, "ConnectGPPrefab", "LoginGPGBTN", "LoginGooglePlay");
            // A null method leaves LoginGCBTN with no listener, because GemRow only binds when
            // method is not null.
            lm.loginGCBTN = GemRow(content, "ConnectGCPrefab", "LoginGCBTN", null);
            lm.followTWBTN = GemRow(content, "FollowTWPrefab", "FollowTWBTN", "FollowTwitter");
            // The FB rows are built like the others, but their buttons are not stored on the
            // manager.
            GemRow(content, "LikeFBPrefab", "LikeFBBTN", "LikeFacebook");
            Button("WatchAdsBTN", lm.earnGemTaskPanel, "WATCH A VIDEO").On(lm, "WatchAds");
            Button("OfferWallBTN", lm.earnGemTaskPanel, "OFFER WALL").On(lm, "OfferWall");
            // gemTips is a direct child of the earn-gem panel, outside the scrolled list.
            lm.gemTips = Text("GemTips", lm.earnGemTaskPanel);
        }

        /// <summary>A mission row template: the texts its filler sets, the Coin claim button and the claimed mask.</summary>
        static GameObject MissionRow(GameObject panel, string name)
        {
            // The template comes back inactive from ListOf. Its Coin claim button passes the row,
            // so a clone passes itself.
            var row = ListOf(panel, name);
            Texts(row, "Description", "Progress", "Quantity", "ID");
            Button("Coin", row, "CLAIM").On(lm, "ClaimReward", row);
            // The completion mask starts hidden and is stretched over the whole row, so once it is
            // shown it covers the claim button.
            Cover(Image("CompleteMask", row, false));
            return row;
        }

        /// <summary>Lays a graphic over its whole parent (anchors stretched), so a tap on the parent stops at it.</summary>
        static void Cover(Image mask)
        {
            // The cast expects the Image to have a RectTransform. Anchors of (0,0) and (1,1) tie
            // the mask's edges to the parent's, and its offsets are left as they were.
            var rect = (RectTransform)mask.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
        }

        /// <summary>A fixed social mission row: its action button, the Gem claim button (no Coin shown) and the texts.</summary>
        static GameObject GemRow(GameObject content, string name, string action, string method)
        {
            // The row is built active under Content, so these rows show as soon as their panel
            // does.
            var row = Ui(name, content);
            Texts(row, "Description", "Progress", "Quantity", "ID");
            var act = Button(action, row, "GO");
            if (method != null) act.On(lm, method);
            // The Coin image is kept but hidden, so these rows match the layout of mission rows
            // while only the Gem button shows.
            Image("Coin", row, false);
            // The Gem claim starts non-interactable and must be enabled before a reward can be
            // claimed.
            Button("Gem", row, "CLAIM").On(lm, "ClaimReward", row).interactable = false;
            Cover(Image("CompleteMask", row, false));
            // Returns the action button's GameObject, not the row. That is why loginTWBTN and the
            // other fields hold the GO buttons.
            return act.gameObject;
        }

        /// <summary>The daily spin: the wheel (its segments named by their reward, "<n>C" coins or "<n>G" gems) turns
        /// under the arrow, whose Wheel script hands the segment it last touched to the lobby.</summary>
        static void SlotPanel(GameObject canvas)
        {
            lm.slotPanel = Ui("SlotPanel", canvas, false);
            var wheel = Obj("Wheel", lm.slotPanel);
            // A kinematic Rigidbody2D ignores gravity and forces and moves only as it is driven.
            // It also lets the segments' trigger colliders and the arrow's trigger raise trigger
            // events with each other.
            wheel.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            string[] rewards = { "100C", "5G", "200C", "10G", "300C", "15G", "500C", "20G" };
            for (int i = 0; i < rewards.Length; i++)
            {
                // The segments are spaced evenly by angle. With eight rewards, a step is π/4: i =
                // 0 gives (0, 2), i = 2 gives (2, 0) and i = 4 gives (0, −2), all on a circle of
                // radius 2.
                float a = i * Mathf.PI * 2 / rewards.Length;
                var segment = Obj(rewards[i], wheel);
                // Sin on x and Cos on y start segment 0 at the top and go clockwise, so the first
                // reward starts right under the arrow.
                segment.transform.localPosition = new Vector3(Mathf.Sin(a) * 2, Mathf.Cos(a) * 2, 0);
                // Each segment is only a trigger named after its reward. The segment the arrow
                // touches is identified by its name.
                segment.AddComponent<BoxCollider2D>().isTrigger = true;
            }
            var arrow = Obj("Arrow", lm.slotPanel);
            // The arrow sits at (0, 2), the same point as segment 0 before any spin.
            arrow.transform.localPosition = new Vector3(0, 2, 0);
            var pointer = arrow.AddComponent<BoxCollider2D>();
            pointer.isTrigger = true;
            // The 0.2 by 0.2 pointer is small compared with the 2-unit radius, so it touches only
            // a small patch of the rim at any moment.
            pointer.size = new Vector2(0.2f, 0.2f);
            // The Wheel script is given the wheel object and the manager directly.
            var w = arrow.AddComponent<Wheel>();
            w.wheel = wheel;
            w.lm = lm;
            lm.arrow = arrow;
            // SpinWheel receives the wheel object to turn. The arrow itself never moves.
            Button("SpinBTN", lm.slotPanel, "SPIN").On(lm, "SpinWheel", wheel);
        }

        static void Notifications(GameObject canvas)
        {
            // Hidden at first, and NoticeClose hides it again when the last information
            // notification closes.
            notes = Ui("NotificationPanel", canvas, false);
            lm.notificationPanel = notes;
            // Shown as it is (not copied) when a social id belongs to another account, which it then loads.
            lm.socialAccountExistPrefab = Note(notes, "SocialAccountExistPrefab", "Account", "Social");
            Button("LoadBTN", lm.socialAccountExistPrefab, "LOAD").On(lm, "LoadSaveAccount");

            // Every template lives under this inactive Templates object, so none of them shows
            // even if it is activated in place.
            var templates = Ui("Templates", canvas, false);
            // Friend and clan invites pass RequestName to their accept and reject handlers. The
            // clan request also gets a Score text after RequestName.
            lm.friendInvitePrefab = Request(templates, "FriendInvitePrefab", "AcceptFriendRequest", "RejectFriendRequest");
            lm.clanInvitePrefab = Request(templates, "ClanInvitePrefab", "AcceptClanRequest", "RejectClanRequest");
            lm.clanRequestPrefab = Request(templates, "ClanRequestPrefab", "AcceptMember", "RejectMember", "Score");
            lm.roomInvitePrefab = Closable(Note(templates, "RoomInvitePrefab", "RequestName", "RoomName"));
            // The Find must follow Note, which created RoomName. JOIN passes the RoomName Text
            // component, not its GameObject.
            var room = lm.roomInvitePrefab.transform.Find("RoomName").GetComponent<Text>();
            // JOIN is created after Closable, so CloseBTN precedes AcceptBTN among the room
            // invite's children.
            Button("AcceptBTN", lm.roomInvitePrefab, "JOIN").On(lm, "AcceptRoomInvite", room);

            lm.friendRequestAcceptedPrefab = Closable(Note(templates, "FriendRequestAcceptedPrefab", "RequestName"));
            lm.clanRequestAcceptedPrefab = Closable(Note(templates, "ClanRequestAcceptedPrefab", "Clan"));
            lm.clanKickPrefab = Closable(Note(templates, "ClanKickPrefab", "Clan"));
            lm.clanJoinedPrefab = Closable(Note(templates, "ClanJoinedPrefab", "Clan"));
            lm.appointLeaderPrefab = Closable(Note(templates, "AppointLeaderPrefab", "Leader"));
            lm.becomeLeaderPrefab = Closable(Note(templates, "BecomeLeaderPrefab"));
            lm.socialAccountLinkedPrefab = Closable(Note(templates, "SocialAccountLinkedPrefab", "Social"));
            lm.spinMessagePrefab = Closable(Note(templates, "SpinMessagePrefab", "Text"));
            // The spin message carries both a Coin and a Gem image. Which one is shown depends on
            // the reward that was won.
            Image("Coin", lm.spinMessagePrefab);
            Image("Gem", lm.spinMessagePrefab);
            lm.watchFullVideoPrefab = Closable(Note(templates, "WatchFullVideoPrefab"));
            Text("Text", lm.watchFullVideoPrefab, "WATCH THE WHOLE VIDEO TO GET THE REWARD");
        }

        /// <summary>A notification template: a panel with the texts its handler fills.</summary>
        static GameObject Note(GameObject parent, string name, params string[] texts)
        {
            // Created inactive, with one Text child per name, in the order given.
            var go = Ui(name, parent, false);
            foreach (var t in texts) Text(t, go);
            return go;
        }

        /// <summary>A request template: accept and reject pass the RequestName text to the lobby's handlers.</summary>
        static GameObject Request(GameObject parent, string name, string accept, string reject, params string[] more)
        {
            // RequestName always comes first. For example, more = {"Score"} gives the texts
            // RequestName and Score.
            var go = Note(parent, name, new[] { "RequestName" }.Concat(more).ToArray());
            // Accept and Reject both receive this same GameObject. A clone of the template passes
            // its own RequestName child.
            var requestName = go.transform.Find("RequestName").gameObject;
            Button("AcceptBTN", go, "ACCEPT").On(lm, accept, requestName);
            Button("RejectBTN", go, "REJECT").On(lm, reject, requestName);
            return go;
        }

        /// <summary>An information notification: its CloseBTN removes it and lowers the lobby's count of notifications;
        /// the panel hides with the last one, as the lobby's own handlers do.</summary>
        static GameObject Closable(GameObject note)
        {
            // The note is given to the destroyer as its _popup, so its close action refers to this
            // note.
            var destroyer = note.AddComponent<UIDestroyPopup>();
            RunnerAssets.Set(destroyer, "_popup", note);
            // Two listeners run in order on OK: the destroyer's ClickDestroyEvent first, then
            // NoticeClose.Close.
            Button("CloseBTN", note, "OK").On(destroyer, "ClickDestroyEvent").On(note.AddComponent<NoticeClose>(), "Close");
            return note;
        }

        /// <summary>The scene's close of an information notification.</summary>
        class NoticeClose : MonoBehaviour
        {
            public void Close()
            {
                // The panel hides only when the decrement lands exactly on 0. For example, with
                // two notes shown the first close leaves 1 and the panel stays up, and the second
                // close reaches 0 and hides it.
                if (--lm.notificationCount == 0) notes.SetActive(false);
            }
        }

        /// <summary>A message box with its texts and an OK button that hides it.</summary>
        static GameObject Box(GameObject parent, string name, params string[] texts)
        {
            // Boxes are hidden on OK rather than removed, so the same box can be shown again.
            var box = Note(parent, name, texts);
            Button("CloseBTN", box, "OK").On(box, "SetActive", false);
            return box;
        }

        /// <summary>A tab button: marks itself with the group's colour method, then shows its panel.</summary>
        static GameObject Nav(GameObject parent, string name, string label, string colorMethod, string show)
        {
            var b = Button(name, parent, label);
            // The colour method gets the tab's own GameObject and runs before the show method. The
            // result is the tab's GameObject, as stored in mainMenuButtonGroup.
            return b.On(lm, colorMethod, b.gameObject).On(lm, show).gameObject;
        }

        /// <summary>A text the player fills on the on-screen keyboard: tapping it opens the keyboard for it, and
        /// closing the keyboard presses confirm.</summary>
        static Text Field(string name, GameObject parent, Button confirm, string text = "")
        {
            // The field is a plain Text, not an InputField, and it starts with the given
            // placeholder text, which is empty by default.
            var t = Text(name, parent, text);
            // The text gets its own Button so it can receive taps. OpenTSK receives the Text, and
            // SelectButtonForTSK receives the confirm button.
            t.gameObject.AddComponent<Button>().On(lm, "OpenTSK", t).On(lm, "SelectButtonForTSK", confirm);
            return t;
        }

        /// <summary>A scrolled list of rows: PANEL/CONTAINER (the ScrollRect)/Content/TEMPLATE, the template inactive.</summary>
        static GameObject ListOf(GameObject panel, string template, string container = "ListContainer")
        {
            // Every list gets its own ScrollRect container and a Content child. The template is
            // created inactive under Content, and the template, not the container, is returned.
            var view = Ui(container, panel);
            view.AddComponent<ScrollRect>();
            return Ui(template, Ui("Content", view), false);
        }

        static void Texts(GameObject parent, params string[] names)
        {
            // Children are created in the order given, which becomes their sibling order, so later
            // Find calls by name work regardless of position.
            foreach (var n in names) Text(n, parent);
        }
    }
}
