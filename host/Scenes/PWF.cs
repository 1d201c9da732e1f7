// Scene "PWF" (play with friends) in its plainest form: the room's four player slots, the map chooser, the friend
// list and the chat, and the notification panel, as PWFManager uses them.
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the play-with-friends scene in code: a main camera, an object carrying a PWFManager,
    /// and a canvas whose UI pieces are created and stored straight into the manager's public
    /// fields. Buttons are wired to manager methods by method name through On, so the manager must
    /// exist before any button is made. The sections are the player slots under Ground, a loading
    /// panel, a map chooser, a friend list, a chat panel with a toggle between them, and a
    /// notification panel holding two message templates.
    /// </summary>
    public static class PWF
    {
        public static void Build()
        {
            MainCamera();
            var managerGo = Obj("PWFManager");
            View(managerGo, 2);
            var m = managerGo.AddComponent<PWFManager>();
            var canvas = Canvas();

            m.ground = Ui("Ground", canvas, false);
            m.playerList = PlayerSlots(m.ground);

            m.loadingPanel = Ui("LoadingPanel", canvas);
            m.loadingText = Text("LoadingText", m.loadingPanel);

            m.mapBG = Image("MapBG", canvas);
            m.mapBG.sprite = StaticMap(0);
            // The map label copies the thumbnail sprite's name. Resources.Load returns null when
            // no asset matches the path, so an empty label is the fallback rather than an
            // exception.
            m.mapName = Text("MapName", canvas, m.mapBG.sprite != null ? m.mapBG.sprite.name : "");
            m.nextMapBTN = Button("NextMapBTN", canvas, ">", false).On(m, "NextMap").gameObject;
            m.prevMapBTN = Button("PrevMapBTN", canvas, "<", false).On(m, "PrevMap").gameObject;
            m.playBTN = Button("PlayBTN", canvas, "PLAY", false).On(m, "Play").gameObject;
            m.quitBTN = Button("QuitBTN", canvas, "QUIT").On(m, "QuitPWF").gameObject;
            // The quit button is created and then switched off through its Button component, so
            // clicks are ignored until something turns it back on.
            m.quitBTN.GetComponent<Button>().interactable = false;

            var toggle = Button("ChatOrFriendBTN", canvas, "CHAT", false);
            Image("NewMessage", toggle.gameObject, false);
            // The toggle handler gets the button's own child named Text. If no child has that
            // name, Find returns null and GetComponent throws here.
            toggle.On(m, "ToggleChatAndFriendList", toggle.transform.Find("Text").GetComponent<Text>());
            m.chatOrFriendBTN = toggle.gameObject;

            m.friendPanel = Ui("FriendPanel", canvas);
            var friends = Ui("Content", Ui("ListContainer", m.friendPanel));
            // This row is a template inside the scrolling Content object; its children below are
            // the parts that each friend row carries.
            m.friendPrefab = Ui("FriendPrefab", friends, false);
            Text("FriendName", m.friendPrefab);
            Text("StatusText", m.friendPrefab);
            Image("StatusImage", m.friendPrefab);
            var invite = Button("InviteBTN", m.friendPrefab, "INVITE");
            // The invite handler receives its own button object, so the handler can tell which row
            // was clicked.
            invite.On(m, "InviteFriend", invite.gameObject);
            m.friendCount = Text("FriendCount", m.friendPanel);

            m.chatPanel = Ui("ChatPanel", canvas, false);
            var scroll = Ui("ScrollView", m.chatPanel);
            scroll.AddComponent<ScrollRect>();
            m.chatPrefab = Text("ChatPrefab", Ui("Content", scroll), "", false).gameObject;
            m.chatInput = Text("ChatInput", m.chatPanel, "Say something ...");
            // Both fields refer to the same Text object.
            m.inputTXT = m.chatInput;
            var send = Button("SendBTN", m.chatPanel, "SEND").On(m, "Chat");
            // Clicking the input text registers two handlers in this order: OpenTSK with the input
            // text, then SelectButtonForTSK with the send button.
            m.chatInput.gameObject.AddComponent<Button>().On(m, "OpenTSK", m.chatInput).On(m, "SelectButtonForTSK", send);

            m.notificationPanel = Ui("NotificationPanel", canvas, false);
            var disconnected = Ui("DisconnectedPrefab", m.notificationPanel, false);
            Text("Text", disconnected, "DISCONNECTED FROM SERVER");
            Button("ReloadBTN", disconnected, "RELOAD").On(m, "ReloadGame");
            m.friendNotReadyPrefab = Ui("FriendNotReadyPrefab", m.notificationPanel, false);
            Text("Name", m.friendNotReadyPrefab);
            // OK calls SetActive(false) directly on the notification itself, so it closes without
            // going through the manager.
            Button("CloseBTN", m.friendNotReadyPrefab, "OK").On(m.friendNotReadyPrefab, "SetActive", false);
        }

        /// <summary>
        /// Index i selects a map name from Assets.Maps, so 0 loads the first map's thumbnail.
        /// </summary>
        static Sprite StaticMap(int i) => Resources.Load<Sprite>("UI/MapThumbnails/" + Assets.Maps[i]);
    }
}
