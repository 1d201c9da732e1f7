// The single-player runner's two scenes in their plainest form.
// "Boot": the camera, the BootLoader and the persistent managers it starts (ads, unlocks with the shop's items,
// cached and synced player data, analytics, purchases, screen conversion, social services, login); it loads the game.
// "Singleplayer_randomized": the camera that follows the runner (with the screen transition), the runner, the level
// builder with its start platform (its first spike and the first run's jump tutorial) and one spawn info a level skin,
// the background, the sound manager, the Interface with the replay parts and the clock, the speed-up, and the NGUI
// screen: the score and gems, the start area (a click on "StartCollider" starts the run), the power suit button, the
// end-of-run board ("GameOver": "TryAgain", "Replay/Button"), the death photo, the loading overlay and the missile warning.
using System;
using System.Collections.Generic;
using UnityEngine;
using static Host.Kit;
using static Host.RunnerAssets;

namespace Host.Scenes
{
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
            Set(unlocks, "_unlocks", Unlockables());
            Obj("CachedDataManager").AddComponent<CachedDataManager>();
            Obj("LocalDataManager").AddComponent<LocalDataManager>();
            Obj("FlurryCombo").AddComponent<FlurryCombo>();
            Obj("IAPManager").AddComponent<IAPManager>();
            Obj("ConversionManager").AddComponent<ConversionManager>();
            Obj("SocialMediaManager").AddComponent<SocialMediaManager>();
            Obj("ObmeLorLoginManager").AddComponent<ObmeLorLoginManager>();
            Obj("BootLoader").AddComponent<BootLoader>();
        }

        /// <summary>The shop's items: the power-ups, the player skins and the level skins (the classic ones owned).</summary>
        static Unlockable[] Unlockables()
        {
            var list = new List<Unlockable>();
            foreach (var type in new[] { Enums.PowerUpType.Bear, Enums.PowerUpType.Buster, Enums.PowerUpType.PrincessFloat })
                list.Add(new Unlockable { Name = type.ToString(), Type = Enums.UnlockType.Powerup, PowerupType = type, Price = 100, SpriteName = type.ToString() });
            foreach (Enums.PlayerSkinType skin in Enum.GetValues(typeof(Enums.PlayerSkinType)))
                list.Add(new Unlockable { Name = skin.ToString(), Type = Enums.UnlockType.PlayerSkin, PlayerSkinType = skin, Price = 500, Unlocked = skin == Enums.PlayerSkinType.Classic, SpriteName = skin.ToString() });
            foreach (var level in Skins)
                if (level != Enums.LevelSkinType.Default)
                    list.Add(new Unlockable { Name = level.ToString(), Type = Enums.UnlockType.LevelSkin, LevelSkinType = level, Price = 1000, Unlocked = level == Enums.LevelSkinType.Classic, SpriteName = level.ToString() });
            return list.ToArray();
        }

        // ---------- Singleplayer_randomized ----------

        public static void Game()
        {
            var camera = MainCamera();
            camera.transform.position = new Vector3(CameraX, 0, -10);
            var cameraRunner = camera.gameObject.AddComponent<CameraRunnerScript>();
            // The purchase menu's camera tween (it runs only when the menu opens).
            var menuTween = camera.gameObject.AddComponent<TweenPosition>();
            menuTween.enabled = false;
            menuTween.from = new Vector3(CameraX, 0, -10);
            menuTween.to = new Vector3(CameraX, 3.61f, -10);
            var zoom = Obj("ZoomTransitioner", camera.gameObject);
            zoom.transform.localPosition = new Vector3(0, 0, 1);
            zoom.AddComponent<MeshRenderer>().enabled = false;
            zoom.AddComponent<ZoomTransitioner>();

            var player = RunnerAssets.Runner("Player", true);
            player.transform.position = new Vector3(PlayerX, 0.5f, -0.5f);

            var background = Obj("Background");
            background.transform.position = new Vector3(CameraX, 0, 10);
            Obj("Sky", background).AddComponent<tk2dSprite>().SetSprite("Day/Sky");

            var builder = Obj("LevelBuilder").AddComponent<LevelBuilder>();
            var startPlatform = StartPlatform();
            Set(builder, "_startComponent", startPlatform);
            Set(builder, "_creationFocus", camera.transform);
            Set(builder, "_backgroundParent", background);
            Set(builder, "_levelParent", startPlatform.gameObject);
            Set(builder, "_spawnInfos", Array.ConvertAll(Skins, s => new LevelSpawnInfo { CurrentSkin = s, SpriteCollectionName = s.ToString(), SpriteLibraryName = s.ToString() }));
            var pieces = new List<LevelBuilder.LevelPrefabGroup.LevelPrefab>();
            foreach (var p in Pieces) pieces.Add(new LevelBuilder.LevelPrefabGroup.LevelPrefab { Prefab = Resources.Load<GameObject>(Piece + p.name) });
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
            face.PopupNoConnectivity = Resources.Load<GameObject>(Popups + "NoConnectivity");
            face.PopupFBLogin = Resources.Load<GameObject>(Popups + "FBLogin");
            face.PopupPreAd = Resources.Load<GameObject>(Popups + "PreAd");
            face.PopupCongrats = Resources.Load<GameObject>(Popups + "Congrats");
            face.PopupContinue = Resources.Load<GameObject>(Popups + "Continue");
            Set(face, "_popupChallengeEnd", Resources.Load<GameObject>(Popups + "ChallengeEnd"));
            Set(face, "_playerSkin", player.transform.Find("_Normal").GetComponent<PlayerSkinDisplayer>());

            var hud = Obj("HUD", ui);
            Set(face, "_scoreLabel", Label("Score", hud, "0"));
            Set(face, "_gemLabel", Label("Gems", hud, "0"));
            var suit = Obj("PowerSuit", hud);
            var purchaseMenu = Obj("PurchaseMenu", ui, false);
            var suitButton = Obj("Button", suit);
            suitButton.AddComponent<BoxCollider>();
            suitButton.AddComponent<tk2dUIItem>();
            suitButton.AddComponent<tk2dSprite>().SetSprite("PowerSuit");
            var activate = suitButton.AddComponent<PowerUpActivate>();
            Set(activate, "_player", player.GetComponent<LocalPlayer>());
            Set(activate, "_purchaseMenu", purchaseMenu);
            Set(activate, "_activateSuit", AudioClip.Create("ActivateSuit"));
            Set(activate, "_curve", AnimationCurve.Linear(0, 0, 1, 1));

            var menu = Obj("Menu", ui);
            Label("TapToStart", menu, "TAP TO START");
            var start = Obj("StartCollider", ui);
            start.AddComponent<BoxCollider>();
            var startCollider = start.AddComponent<StartCollider>();
            start.AddComponent<UIButton>().onClick.Add(new EventDelegate(startCollider, "ClickedStartCollider"));
            startCollider.HiddenUI = new[] { menu, start };
            startCollider.Background = background.transform;

            var gameOver = Obj("GameOver", ui);
            Set(face, "_endOfRun", gameOver);
            Set(face, "_endScoreLabel", Label("Score", gameOver, ""));
            Set(face, "_highScoreLabel", Label("HighScore", gameOver, ""));
            var tryAgainGo = Obj("TryAgain", gameOver);
            tryAgainGo.AddComponent<BoxCollider>();
            tryAgainGo.AddComponent<AudioSource>().clip = AudioClip.Create("Beep");
            var tryAgain = tryAgainGo.AddComponent<TryAgain>();
            tryAgain.BtnClick = AudioClip.Create("Click");
            tryAgainGo.AddComponent<UIButton>().onClick.Add(new EventDelegate(tryAgain, "ClickEvent"));
            var replay = Obj("Replay", gameOver);
            NguiButton("Button", replay, replay.AddComponent<Replay>(), "ClickEvent");

            var polaroid = Obj("Polaroid", ui).AddComponent<Polaroid>();
            Set(polaroid, "_camera", camera);
            Set(polaroid, "_NGUICamera", camera);
            Set(polaroid, "_texture", Obj("Photo", polaroid.gameObject).AddComponent<UITexture>());
            var falling = Obj("Falling", polaroid.gameObject).AddComponent<UITexture>();
            falling.enabled = false;
            Set(polaroid, "_playerFalling", falling);
            Set(polaroid, "_textures", new[] { new PlayerSkinTexture { skin = Enums.PlayerSkinType.Classic, texture = new Texture2D(4, 4) { name = "Classic" } } });
            Set(polaroid, "_localOffSet", new Vector3(-4, 2, 0));
            Set(polaroid, "_slerpTime", 0.5f);
            Set(face, "_polaroid", polaroid);
            Set(face, "_loadingOverlay", Obj("LoadingOverlay", ui));
            Set(face, "_warning", Obj("Warning", ui));

            Set(cameraRunner, "_toFollow", player.transform);
            Set(cameraRunner, "_purcahseMenuTween", menuTween);
            Set(cameraRunner, "_powerup", suit.transform);
            Set(cameraRunner, "_zoomTransitioner", zoom.transform);
            Set(cameraRunner, "_player", player.transform);
        }

        /// <summary>
        /// The start platform: one floor from the start to the first piece, the first spike, and before it the first
        /// run's tap-to-jump tutorial (its trigger, hand, text and overlay).
        /// </summary>
        static LevelComponent StartPlatform()
        {
            var go = Obj("_StartPlatform");
            go.transform.position = new Vector3(StartX, 0, 0);
            var piece = go.AddComponent<LevelComponent>();
            Set(piece, "_startPoint", Vector3.zero);
            Set(piece, "_endPoint", new Vector3(StartEndX - StartX, 0, 0));
            Set(piece, "_permanents", new GoPosition[0]);
            Floor("Floor", go, 0, StartEndX - StartX, 0);

            var first = Spike("FirstSpike", DeathType.KillFloor, true);
            first.transform.SetParent(go.transform);
            first.transform.position = new Vector3(FirstSpikeX, 0, 0);

            var tutorial = Obj("Tutorial", go);
            tutorial.transform.position = new Vector3(TutorialX, 0, 0);
            var hand = Obj("Hand", tutorial, false);
            Obj("Finger", hand).AddComponent<tk2dSprite>().SetSprite("Tutorial/Hand");
            var text = Obj("Text", tutorial, false);
            text.AddComponent<tk2dTextMesh>().text = "TAP TO JUMP";
            var overlay = Obj("Overlay", tutorial, false);
            overlay.AddComponent<tk2dSprite>().SetSprite("Tutorial/Overlay");
            var trigger = Obj("TapTrigger", tutorial);
            trigger.transform.localPosition = new Vector3(0, 1, 0);
            var box = trigger.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.2f, 2f);
            box.isTrigger = true;
            var tap = trigger.AddComponent<TapToJumpTutorial>();
            Set(tap, "_tutHand", hand);
            Set(tap, "_tutText", text);
            Set(tap, "_tutOverlay", overlay);
            Set(tap, "_tutParent", tutorial);
            Set(tap, "_curve", AnimationCurve.Linear(0, 0, 1, 30));
            return piece;
        }

        /// <summary>The sound manager: its own source and the music's, the spare source, the level music and death sounds.</summary>
        static void Sound()
        {
            var go = Obj("SoundManager");
            go.AddComponent<AudioSource>();
            var music = Obj("Music", go).AddComponent<AudioSource>();
            var sound = go.AddComponent<SoundManager>();
            var levels = (Enums.LevelSkinType[])Skins.Clone();
            Set(sound, "_oneShotSoundPrefab", Resources.Load<GameObject>("Runner/OneShotSound"));
            Set(sound, "_click", AudioClip.Create("Click"));
            Set(sound, "_musicSource", music);
            Set(sound, "_levelMusics", new[] { new LevelMusic { Description = "Run", Levels = levels, Music = AudioClip.Create("RunMusic") } });
            var deaths = (DeathType[])Enum.GetValues(typeof(DeathType));
            Set(sound, "_levelSounds", new[] { new LevelSounds { Description = "Deaths", Levels = levels, DeathSounds = new[] { new DeathSound { Description = "Death", Deaths = deaths, Clips = new[] { AudioClip.Create("Death") } } } } });
            Set(sound, "_levelNightPassSounds", new[] { new LevelSounds { Description = "Night pass", Levels = levels, DeathSounds = new[] { new DeathSound { Description = "Pass", Deaths = deaths, Clips = new[] { AudioClip.Create("NightPass") } } } } });
            Set(sound, "_closeCallSounds", new[] { new PlayerSpecificSound { Description = "Close call", Clips = new[] { AudioClip.Create("CloseCall") } } });
            Set(sound, "_onFireSounds", new[] { new PlayerSpecificSound { Description = "On fire", Clips = new[] { AudioClip.Create("OnFire") } } });
        }
    }
}
