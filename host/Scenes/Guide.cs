// Scene "Guide" (the tutorial) in its plainest form: a straight course with the tutorial's zones (Guide-Jump before a
// step, Guide-GetItem under an item box, Guide-UseItem where the item demos are played), the bot the demos use (the
// bot race's runner, waiting inactive), the spike it jumps (SpikeGuide with its AIJump), the gift box, the Flag, the
// runner the player drives (Guide), the camera, the canvas with the tutorial's panel, hands, buttons and banners, and
// the AIManager the bot reports its deaths to (switched off: it only announces them here).
using System.Collections.Generic;
using UnityEngine;
using static Host.Kit;

namespace Host.Scenes
{
    public static class Guide
    {
        /// <summary>Where the course's parts are (world x); the ground's top is at 0, the step's at StepTop.</summary>
        public const float JumpZoneX = 10f, StepX = 13f, StepTop = 0.8f, ItemZoneX = 25f, BoxX = 29.5f, UseItemZoneX = 55f,
            BotX = 58f, SpikeX = 63f, GiftBoxX = 70f, FlagX = 120f;

        public static void Build()
        {
            MainCamera().gameObject.AddComponent<CameraMovement>();
            var canvas = Canvas();
            var guide = Runner();
            // Switched off, its Start does not run (it would set up a race against bots, or remove itself).
            var aim = Obj("AIManager").AddComponent<AIManager>();
            aim.enabled = false;
            aim.canvasInGame = canvas;
            aim.player = guide.gameObject;
            guide.player = guide.gameObject;
            guide.blank = Sprite.Blank("Blank");
            guide.normalShader = Shader.Find("tk2d/Blend2TexVertexColor");
            Course(guide);
            Hud(canvas, guide);
        }

        /// <summary>The player's runner: the race runner's body, look and feet, driven by Guide.</summary>
        static global::Guide Runner()
        {
            var go = Prefabs.Body("Player", out var rb, out _);
            go.layer = Prefabs.RunnerLayer;
            go.transform.position = new Vector3(0, 0.5f, 0);
            rb.isKinematic = false;
            Prefabs.Look(go, "MOUNTY");
            var guide = go.AddComponent<global::Guide>();
            Prefabs.Feet(go).AddComponent<GroundDetectionAI>().guide = guide;
            return guide;
        }

        static void Course(global::Guide guide)
        {
            var level = Obj("Level");
            Race.Solid("Ground", level, new Vector2(65f, -1f), new Vector2(150f, 2f)).tag = "Ground";
            Race.Solid("Step", level, new Vector2((StepX + 140f) / 2, StepTop / 2), new Vector2(140f - StepX, StepTop)).tag = "Ground";
            Race.Solid("WallStart", level, new Vector2(-9.5f, 5f), new Vector2(1f, 10f)).tag = "Wall";
            Race.Solid("WallEnd", level, new Vector2(140.5f, 5f), new Vector2(1f, 10f)).tag = "Wall";

            guide.tutHands = new List<GameObject>();
            TutorialZone("Guide-Jump", level, JumpZoneX, 0f, guide);
            TutorialZone("Guide-GetItem", level, ItemZoneX, StepTop, guide);
            TutorialZone("Guide-UseItem", level, UseItemZoneX, StepTop, guide);
            // The box hangs over the step: only a jump from the zone below reaches it.
            Race.Zone("MBox", level, new Vector2(BoxX, StepTop + 1.8f), new Vector2(0.8f, 0.8f)).AddComponent<SpriteRenderer>();

            // The bot waits at its start until the item demos; it is the bot race's runner.
            var runner = Resources.Load<GameObject>("Characters/Player2");
            var bot = Object.Instantiate(runner, new Vector3(BotX, StepTop + 0.5f, 0), Quaternion.identity);
            bot.name = "BOT";
            var ai = bot.GetComponent<PlayerAIController>();
            ai.isAI = ai.isGuide = true;
            // Standing still it slows down by itself (as on the ground): the magnet pulls it back a few units only.
            bot.GetComponent<Rigidbody2D>().drag = 1f;
            bot.SetActive(false);
            guide.target = bot;
            guide.targetDefaultPos = bot.transform.position;

            // The spike the bot jumps (its AIJump makes it jump), then runs into once the AIJump is off.
            var spike = Obj("SpikeGuide", level);
            spike.transform.position = new Vector3(SpikeX, StepTop + 0.25f, 0);
            spike.AddComponent<SpikeBehaviour>();
            Prefabs.SpikeParts(spike, "Spike");
            Race.Zone("AIJump", spike, new Vector2(SpikeX - 3f, StepTop + 1f), new Vector2(1f, 2f)).tag = "AIJumpMust";

            // The gift box of its demo (off until then), where the bot then waits for the player's items.
            var gift = Resources.Load<GameObject>("TrollItems/GIFTBOX");
            var box = Object.Instantiate(gift, new Vector3(GiftBoxX, StepTop + 0.5f, 0), Quaternion.identity);
            box.name = "GiftBox";
            box.SetActive(false);
            guide.giftBox = box;

            Race.Zone("Flag", null, new Vector2(FlagX, 6f), new Vector2(1f, 12f));
        }

        /// <summary>A tutorial zone on the floor at x, with its pointing hand (off until the zone is reached).</summary>
        static void TutorialZone(string name, GameObject parent, float x, float floor, global::Guide guide)
        {
            var zone = Race.Zone(name, parent, new Vector2(x, floor + 1f), new Vector2(1f, 2f));
            var hand = Obj("tutorial_hand", zone, false);
            hand.AddComponent<SpriteRenderer>();
            guide.tutHands.Add(hand);
        }

        static void Hud(GameObject canvas, global::Guide guide)
        {
            var announcement = Ui("Announcement", canvas);
            Text("Text", announcement);

            guide.guide = Ui("Tutorial", canvas, false);
            guide.guideText = Text("Text", guide.guide).gameObject;
            guide.handJump = Image("HandJump", canvas, false).gameObject;
            guide.handItem = Image("HandItem", canvas, false).gameObject;
            guide.handSpike = Image("HandSpike", canvas, false).gameObject;
            guide.handBox = Image("HandBox", canvas, false).gameObject;

            Button("JumpBTN", canvas, "JUMP").On(guide, "JumpBTN");
            var troll = Button("TrollBTN", canvas).On(guide, "TrollBTN", "");
            Image("Image", troll.gameObject, false).sprite = guide.blank;
            guide.trollBTN = troll.gameObject;
            Button("QuitBTN", canvas, "QUIT").On(guide, "Quit");
            Button("ReplayBTN", canvas, "REPLAY", false).On(guide, "Replay");
            Text("Gratz", canvas, "CONGRATULATIONS!", false);

            // The AIManager's banner (the bot's deaths) and the kill count it keeps.
            Text("Text", Ui("Guide", canvas, false));
            Text("Text", Ui("SummaryKill", Ui("ResultPanel", canvas, false)));
        }
    }
}
