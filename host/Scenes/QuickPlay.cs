// Scene "QuickPlay" in its plainest form: the search panel, the room with its four player slots, the two map vote
// buttons with their counts and the countdown, the quit button, and the notification panel, as QuickPlayManager uses
// them; its PhotonView carries the room's ServerCommand calls.
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host.Scenes
{
    public static class QuickPlay
    {
        public static void Build()
        {
            MainCamera();
            var managerGo = Obj("QuickPlayManager");
            View(managerGo, 3);
            var m = managerGo.AddComponent<QuickPlayManager>();
            var canvas = Canvas();

            m.ground = Ui("Ground", canvas, false);
            m.playerList = PlayerSlots(m.ground);
            m.map1BTN = MapButton("Map1BTN", m.ground, m, "VoteMap1");
            m.map2BTN = MapButton("Map2BTN", m.ground, m, "VoteMap2");
            m.countDownText = Text("CountDownText", m.ground, "WAITING FOR PLAYERS!");

            m.loadingPanel = Ui("LoadingPanel", canvas);
            m.loadingText = Text("LoadingText", m.loadingPanel);

            m.quitBTN = Button("QuitBTN", canvas, "QUIT").On(m, "PlayClickSound").On(m, "QuitQuickPlay");
            m.quitBTN.interactable = false;

            m.notificationPanel = Ui("NotificationPanel", canvas, false);
            var disconnected = Ui("DisconnectedPrefab", m.notificationPanel, false);
            Text("Text", disconnected, "DISCONNECTED FROM SERVER");
            Button("ReloadBTN", disconnected, "RELOAD").On(m, "ReloadGame");
        }

        /// <summary>A map vote button: the map's thumbnail and name (set on joining the room) and the vote count.</summary>
        static GameObject MapButton(string name, GameObject parent, QuickPlayManager m, string vote)
        {
            var b = Button(name, parent, "").On(m, "PlayClickSound").On(m, vote);
            Text("Text", Ui("AmountBG", b.gameObject), "0");
            return b.gameObject;
        }
    }
}
