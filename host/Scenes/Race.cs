// A race map scene (Map1..Map4) in its plainest form: a straight course from the start to the Flag (ground, a step
// with a wall to jump, a drop with its fall zone, item boxes, a spike, a cannon spot, walls at both ends), the podium,
// the camera, the race's two managers (GameManager online with its PhotonView, AIManager against bots: each removes
// itself in the other mode) and the in-race canvas they share.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Host.Kit;

namespace Host.Scenes
{
    public static class Race
    {
        /// <summary>Where the course's parts are (world x): runners start near 0.</summary>
        public const float StepX = 50f, StepTop = 0.8f, DropX = 80f, SpikeX = 35f, CannonX = 100f, FlagX = 150f, PedestalX = 165f;
        public static readonly float[] BoxXs = { 12f, 20f, 90f, 125f };

        static GameManager gm;
        static AIManager aim;

        public static void Build(string map)
        {
            MainCamera().gameObject.AddComponent<CameraMovement>();
            gm = Obj("Manager", Obj("GameObject")).AddComponent<GameManager>();
            View(gm.gameObject, 4);
            aim = Obj("AIManager").AddComponent<AIManager>();
            Course(map);
            Hud();
        }

        // ---------- the course ----------

        static void Course(string map)
        {
            var level = Obj(map);
            Solid("Ground", level, new Vector2(95f, -1f), new Vector2(210f, 2f)).tag = "Ground";
            Solid("Block", level, new Vector2((StepX + DropX) / 2, StepTop / 2), new Vector2(DropX - StepX, StepTop)).tag = "Ground";
            Wall("Wall", level, new Vector2(StepX - 0.1f, StepTop / 2), new Vector2(0.2f, StepTop));
            Wall("WallStart", level, new Vector2(-9.5f, 5f), new Vector2(1f, 10f));
            Wall("WallEnd", level, new Vector2(195.5f, 5f), new Vector2(1f, 10f));
            Zone("Fall", level, new Vector2(DropX + 1.5f, 0.45f), new Vector2(3f, 0.6f));
            // Bots jump where a runner must jump.
            Zone("AIJump", level, new Vector2(SpikeX - 3f, 1f), new Vector2(1f, 2f)).tag = "AIJumpMust";
            Zone("AIJump", level, new Vector2(StepX - 1.5f, 1f), new Vector2(1f, 2f)).tag = "AIJumpMust";

            var boxes = Obj("ItemBoxes", level);
            foreach (float x in BoxXs)
            {
                var box = Zone("MBox", boxes, new Vector2(x, 0.5f), new Vector2(0.8f, 0.8f));
                box.AddComponent<SpriteRenderer>();
            }

            // A spike of the map: its PhotonView carries no owner, so a death on it is nobody's kill.
            var trap = Obj("SpikeTrap", level);
            trap.transform.position = new Vector3(SpikeX, 0.25f, 0);
            trap.AddComponent<SpikeBehaviour>();
            View(trap, 5);
            Prefabs.SpikeParts(trap, "Spike");

            gm.spawnMark = aim.spawnMark = Obj("SpawnMark", level);
            Obj("CannonSpot", gm.spawnMark).transform.position = new Vector3(CannonX, 0, 0);

            Zone("Flag", null, new Vector2(FlagX, 6f), new Vector2(1f, 12f));
            var pedestal = Obj("Pedestal");
            pedestal.transform.position = new Vector3(PedestalX, 0, 0);
            string[] places = { "1st", "2nd", "3rd", "4th" };
            float[] dx = { 0f, -2f, 2f, 4f }, height = { 3f, 2.5f, 2f, 1.5f };
            for (int i = 0; i < 4; i++) Obj(places[i], pedestal).transform.position = new Vector3(PedestalX + dx[i], height[i], 0);
        }

        internal static GameObject Solid(string name, GameObject parent, Vector2 center, Vector2 size)
        {
            var go = Obj(name, parent);
            go.transform.position = center;
            go.AddComponent<BoxCollider2D>().size = size;
            return go;
        }
        internal static GameObject Zone(string name, GameObject parent, Vector2 center, Vector2 size)
        {
            var go = Solid(name, parent, center, size);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }
        /// <summary>A wall: solid, and a touch zone on its face (tag Wall) that stops a runner until it jumps over.</summary>
        static void Wall(string name, GameObject parent, Vector2 center, Vector2 size)
        {
            var go = Solid(name, parent, center, size);
            go.tag = "Wall";
            var face = go.AddComponent<BoxCollider2D>();
            face.size = new Vector2(size.x + 0.6f, size.y - 0.1f);
            face.isTrigger = true;
        }

        // ---------- the in-race canvas ----------

        static void Hud()
        {
            var canvas = Canvas();
            gm.canvasInGame = aim.canvasInGame = canvas;
            gm.blank = aim.blank = Sprite.Blank("Blank");

            Both(Button("JumpBTN", canvas, "JUMP"), "JumpBTN");
            var troll = Button("TrollBTN", canvas);
            Image("Image", troll.gameObject);
            Both(troll, "TrollBTN", "");
            gm.trollBTN = aim.trollBTN = troll.gameObject;

            var sound = Button("ToggleSoundBTN", canvas);
            Image("On", sound.gameObject);
            Image("Off", sound.gameObject, false);
            Both(sound, "ToggleSound", sound.gameObject);
            gm.toggleSoundBTN = aim.toggleSoundBTN = sound.gameObject;

            MiniMap(canvas);

            var guide = Ui("Guide", canvas, false);
            Text("Text", guide);

            var ranking = Ui("RankingPanel", canvas, false);
            var names = Ui("Name", ranking);
            var times = Ui("Time", ranking);
            for (int i = 1; i <= 4; i++)
            {
                Text("Player" + i + "Name", names, "", false);
                Text("Player" + i + "Time", times, "", false);
            }

            var result = Ui("ResultPanel", canvas, false);
            foreach (var s in new[] { "SummaryGold", "SummaryLeague", "SummaryTime", "SummaryDeath", "SummaryKill" })
                Text("Text", Ui(s, result));
            Both(Button("MainMenuBTN", result, "MAIN MENU"), "MainMenu");
            Both(Button("ReplayBTN", canvas, "REPLAY", false), "Replay");
            Button("ShareBTN", canvas, "SHARE", false).On(gm, "ShareIMGBTN");

            var added = Ui("AddFriendNotification", canvas, false);
            Text("Text", added, "FRIEND REQUEST SENT");
            Button("CloseBTN", added, "OK").On(added, "SetActive", false);

            var disconnected = Ui("DisconnectedPrefab", canvas, false);
            Text("Text", disconnected, "DISCONNECTED FROM SERVER");
            Both(Button("ReloadBTN", disconnected, "RELOAD"), "ReloadGame");

            Chat(canvas);
            Friends(canvas);
        }

        /// <summary>Wires a button to the same call on both managers (only the one of the race's mode stays).</summary>
        static void Both(Button b, string method) { b.On(gm, method); b.On(aim, method); }
        static void Both(Button b, string method, object arg) { b.On(gm, method, arg); b.On(aim, method, arg); }

        /// <summary>The minimap: slots "1".."4" (1 is the player's), each with an icon "Image".</summary>
        static void MiniMap(GameObject canvas)
        {
            var mini = Ui("MiniMap", canvas);
            var track = Ui("Image", mini);
            var slots = new List<GameObject>();
            for (int i = 1; i <= 4; i++)
            {
                var slot = Ui(i.ToString(), track);
                Image("Image", slot);
                slots.Add(slot);
            }
            gm.miniMap = aim.miniMap = mini;
            gm.miniMapList = slots;
            aim.miniMapList = new List<GameObject>(slots);
        }

        /// <summary>The chat after the race: the input (a tap opens the keyboard), send, and the panel toggle.</summary>
        static void Chat(GameObject canvas)
        {
            gm.chatPanel = Ui("ChatPanel", canvas, false);
            var scroll = Ui("ScrollView", gm.chatPanel);
            scroll.AddComponent<ScrollRect>();
            gm.chatPrefab = Text("ChatPrefab", Ui("Content", scroll), "", false).gameObject;

            var input = Text("ChatInput", canvas, "Say something ...", false);
            gm.chatInput = aim.chatInput = input.gameObject;
            gm.inputTXT = input;
            var send = Button("SendBTN", canvas, "SEND", false).On(gm, "SendChat");
            gm.sendBTN = aim.sendBTN = send.gameObject;
            input.gameObject.AddComponent<Button>().On(gm, "OpenTSK", input).On(gm, "SelectButtonForTSK", send);

            var toggle = Button("ToggleBTN", canvas, "CHAT", false).On(gm, "ToggleChatPanel", gm.chatPanel);
            Image("NewMessage", toggle.gameObject, false);
            gm.toggleBTN = toggle.gameObject;
        }

        /// <summary>The friend request a podium tap sends, and the note that it was accepted.</summary>
        static void Friends(GameObject canvas)
        {
            var invite = Ui("FriendInvitePrefab", canvas, false);
            var who = Text("RequestName", invite);
            Text("Text", invite, "WANTS TO BE YOUR FRIEND");
            Button("AcceptBTN", invite, "ACCEPT").On(gm, "AcceptFriend", who);
            Button("RejectBTN", invite, "REJECT").On(gm, "RejectFriend", who);
            gm.friendInvitePrefab = invite;

            var accepted = Ui("BecomeFriendPrefab", canvas, false);
            Text("RequestName", accepted);
            Text("Text", accepted, "IS NOW YOUR FRIEND");
            Button("CloseBTN", accepted, "OK").On(gm, "CloseBecomeFriendPanel", accepted);
            gm.becomeFriendPrefab = accepted;
        }
    }
}
