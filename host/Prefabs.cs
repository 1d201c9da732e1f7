// The race's prefabs in their plainest form, registered as Resources under the paths the scripts instantiate:
// "Characters/<character>" (the online runner, one a catalogue character), "Characters/Player2" (the runner of the
// race against bots), "TrollItems/<item skin>" for every catalogue item plus "TrollItems/Bam", and "CannonBase".
// Also the layer settings the race relies on (the project's collision matrix).
using System;
using System.Collections.Generic;
using System.Reflection;
using StubEngine;
using UnityEngine;
using static Host.Kit;

namespace Host
{
    public static class Prefabs
    {
        /// <summary>Layers: the local runner (NetworkSync puts it on 9; the bot race's runners are on it too), item bodies,
        /// and the hazards that pop a bubble.</summary>
        public const int RunnerLayer = 9, ItemLayer = 10, HazardLayer = 17;
        /// <summary>A runner's mass: with the default gravity a jump clears about 1.5 units.</summary>
        public const float RunnerMass = 8f;
        static readonly string[] Marks = { "SpeedMark", "MagnetMark", "BubbleMark", "BalloonMark", "LightningMark" };

        public static void Register()
        {
            // Item bodies roll and rest on the ground but do not push the local runner; their hazard parts still hit it.
            Physics2D.IgnoreLayerCollision(RunnerLayer, ItemLayer);
            // The runners of the race against bots pass through each other (online, the others' runners are triggers).
            Physics2D.IgnoreLayerCollision(RunnerLayer, RunnerLayer);
            using (Engine.Building())
            {
                foreach (var (type, name) in Assets.Catalogue())
                {
                    if (type == "Character") Resources.Register("Characters/" + name, Runner(name));
                    else Resources.Register("TrollItems/" + name, Item(type, name));
                }
                Resources.Register("Characters/Player2", BotRunner());
                Resources.Register("TrollItems/Bam", Networked("Bam"));
                Resources.Register("CannonBase", CannonBase());
            }
        }

        // ---------- runners ----------

        /// <summary>The online runner: synced by NetworkSync, driven by PlayerController; still until the race starts.</summary>
        static GameObject Runner(string character)
        {
            var go = Body(character, out var rb, out var circle);
            var pc = go.AddComponent<PlayerController>();
            var sync = go.AddComponent<NetworkSync>();
            var view = go.AddComponent<PhotonView>();
            view.ObservedComponents = new List<Component> { sync };
            pc.rb2d = rb;
            pc.bc2d = circle;
            pc.aSource = go.GetComponent<AudioSource>();
            pc.normalShader = Shader.Find("tk2d/Blend2TexVertexColor");
            pc.isPausing = true;
            var normal = Look(go, character);
            pc.psd = normal.GetComponent<PlayerSkinDisplayer>();
            normal.GetComponent<PlayerStretcher>().playerController = pc;
            Feet(go).AddComponent<GroundDetection>().pc = pc;
            RankBar(go);
            return go;
        }

        /// <summary>The runner of the race against bots (the player and the bots alike); still until the race starts.</summary>
        static GameObject BotRunner()
        {
            var go = Body("Player2", out var rb, out var circle);
            go.layer = RunnerLayer;
            rb.isKinematic = false;
            var ai = go.AddComponent<PlayerAIController>();
            ai.rb2d = rb;
            ai.bc2d = circle;
            ai.aSource = go.GetComponent<AudioSource>();
            ai.normalShader = Shader.Find("tk2d/Blend2TexVertexColor");
            ai.isPausing = true;
            var normal = Look(go, "MOUNTY");
            ai.psd = normal.GetComponent<PlayerSkinDisplayer>();
            normal.GetComponent<PlayerStretcher>().playerAIController = ai;
            Feet(go).AddComponent<GroundDetectionAI>().pc = ai;
            RankBar(go);
            return go;
        }

        /// <summary>A runner's body: tag Player, a kinematic trigger circle (the owner's script makes it solid), a sound
        /// source, and the marks the items attach to.</summary>
        public static GameObject Body(string name, out Rigidbody2D rb, out CircleCollider2D circle)
        {
            var go = new GameObject(name) { tag = "Player" };
            rb = go.AddComponent<Rigidbody2D>();
            rb.mass = RunnerMass;
            rb.isKinematic = true;
            rb.fixedAngle = true;
            circle = go.AddComponent<CircleCollider2D>();
            circle.radius = 0.5f;
            circle.isTrigger = true;
            go.AddComponent<AudioSource>();
            Obj("Me", go, false);
            foreach (var mark in Marks) Obj(mark, go).transform.localPosition = new Vector3(0, mark == "LightningMark" ? 2.5f : 0, 0);
            Obj("Bam", go).transform.localPosition = new Vector3(0, 0.5f, 0);
            return go;
        }

        /// <summary>The look: the character's animation library, the squash and stretch, a renderer.</summary>
        public static GameObject Look(GameObject go, string character)
        {
            var normal = Obj("_Normal", go);
            normal.AddComponent<MeshRenderer>();
            var sprite = normal.AddComponent<tk2dSprite>();
            SkinDisplayer(normal).Init(character);
            var stretcher = normal.AddComponent<PlayerStretcher>();
            stretcher.player = go;
            typeof(PlayerStretcher).GetField("_sprite", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stretcher, sprite);
            return normal;
        }

        /// <summary>The feet: a thin trigger under the body that meets the ground before the body does.</summary>
        public static GameObject Feet(GameObject go)
        {
            var feet = Obj("GroundDetection", go);
            feet.transform.localPosition = new Vector3(0, -0.5f, 0);
            var box = feet.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.6f, 0.1f);
            box.isTrigger = true;
            return feet;
        }

        /// <summary>The bar over a runner on the podium: its place and the add-friend button others may tap.</summary>
        static void RankBar(GameObject go)
        {
            var bar = Obj("RankBar", go, false);
            bar.transform.localPosition = new Vector3(0, 1.5f, 0);
            var add = Obj("AddFriendBTN", bar, false);
            add.AddComponent<BoxCollider2D>().isTrigger = true;
            add.AddComponent<AddFriendBTN>();
            foreach (var r in new[] { "R1", "R2", "R3" }) Obj(r, bar, false).AddComponent<SpriteRenderer>();
        }

        // ---------- items ----------

        static GameObject Item(string type, string name)
        {
            switch (type)
            {
                case "SAW": return Saw(name);
                case "SPIKE": return Spike(name);
                case "GIFTBOX": return Giftbox(name);
                case "SPEED": return Networked(name).AddComponent<SpeedBehaviour>().gameObject;
                case "MAGNET": return Networked(name).AddComponent<MagnetBehaviour>().gameObject;
                case "BALLOON": return Networked(name).AddComponent<BalloonBehaviour>().gameObject;
                case "LIGHTNING": return Networked(name).AddComponent<LightningBehaviour>().gameObject;
                case "BUBBLE": return Bubble(name);
                default: throw new ArgumentException("no prefab for item type " + type);
            }
        }

        /// <summary>An object PhotonNetwork can instantiate: a view and a sprite.</summary>
        static GameObject Networked(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>();
            go.AddComponent<SpriteRenderer>();
            return go;
        }

        /// <summary>A body that falls and rests on the ground (item layer).</summary>
        static void ItemBody(GameObject go)
        {
            go.layer = ItemLayer;
            go.AddComponent<Rigidbody2D>().fixedAngle = true;
        }

        /// <summary>A part that kills a runner it touches (the runner's script knows it by name).</summary>
        static GameObject Hazard(string name, GameObject parent)
        {
            var h = Obj(name, parent);
            h.layer = HazardLayer;
            return h;
        }

        /// <summary>The saw falls, rolls forward (SawBehaviour) and breaks on a wall; its blade kills.</summary>
        static GameObject Saw(string name)
        {
            var go = Networked(name);
            var saw = go.AddComponent<SawBehaviour>();
            go.GetComponent<PhotonView>().ObservedComponents = new List<Component> { saw };
            ItemBody(go);
            // Dropped three units over its target's track, it lands before it catches up with a running target and
            // comes down onto a standing one as it reaches it.
            go.GetComponent<Rigidbody2D>().gravityScale = 8f;
            go.AddComponent<CircleCollider2D>().radius = 0.5f;
            var blade = Hazard("SawDetection", go).AddComponent<CircleCollider2D>();
            blade.radius = 0.5f;
            blade.isTrigger = true;
            return go;
        }

        /// <summary>The spike rests where it is dropped; its point kills, the space over it counts a jump over it.</summary>
        static GameObject Spike(string name)
        {
            var go = Networked(name);
            go.tag = "Spike";
            go.AddComponent<SpikeBehaviour>();
            ItemBody(go);
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.5f);
            SpikeParts(go);
            return go;
        }

        /// <summary>A spike's point (SpikeDetection, or "Spike" on the map) and the space over it (SpikeAvoid).</summary>
        public static void SpikeParts(GameObject go, string point = "SpikeDetection")
        {
            var tip = Hazard(point, go).AddComponent<BoxCollider2D>();
            tip.size = new Vector2(0.8f, 0.5f);
            tip.isTrigger = true;
            // Over the spike, above a jumping runner's feet: only its body passes through.
            var over = Obj("SpikeAvoid", go);
            over.transform.localPosition = new Vector3(0, 1.85f, 0);
            var space = over.AddComponent<BoxCollider2D>();
            space.size = new Vector2(0.8f, 1f);
            space.isTrigger = true;
        }

        /// <summary>The gift box: a runner coming up behind it starts the punch; the glove kills.</summary>
        static GameObject Giftbox(string name)
        {
            var go = Networked(name);
            var box = go.AddComponent<GiftboxBehaviour>();
            go.GetComponent<PhotonView>().ObservedComponents = new List<Component> { box };
            ItemBody(go);
            go.AddComponent<BoxCollider2D>();
            var zone = Obj("GiftBoxDetection", go);
            var z = zone.AddComponent<BoxCollider2D>();
            z.offset = new Vector2(-2.25f, 0.25f);
            z.size = new Vector2(3.5f, 1.5f);
            z.isTrigger = true;
            var glove = Hazard("BoxingGlove", go);
            glove.transform.localPosition = new Vector3(0, -0.03f, 0);
            var g = glove.AddComponent<BoxCollider2D>();
            g.size = new Vector2(0.6f, 0.6f);
            g.isTrigger = true;
            g.enabled = false;
            box.boxingGlove = glove;
            return go;
        }

        /// <summary>The bubble around its owner; a hazard's touch pops it (BubbleBehaviour, layer 17).</summary>
        static GameObject Bubble(string name)
        {
            var go = Networked(name);
            var bubble = go.AddComponent<BubbleBehaviour>();
            var c = go.AddComponent<CircleCollider2D>();
            c.radius = 0.8f;
            c.isTrigger = true;
            bubble.child = Obj("Shine", go).transform;
            return go;
        }

        /// <summary>The cannon: running into its mouth (CannonTrigger) puts the runner at Center and fires it along the
        /// barrel's angle.</summary>
        static GameObject CannonBase()
        {
            var go = new GameObject("CannonBase");
            go.AddComponent<PhotonView>();
            go.AddComponent<SpriteRenderer>();
            var barrel = Obj("Cannon", go);
            barrel.AddComponent<Cannon>();
            barrel.transform.localPosition = new Vector3(0, 0.8f, 0);
            barrel.transform.localEulerAngles = new Vector3(0, 0, 45);
            var mouth = Obj("CannonTrigger", barrel).AddComponent<BoxCollider2D>();
            mouth.isTrigger = true;
            Obj("Center", barrel).transform.localPosition = new Vector3(1.5f, 0, 0);
            return go;
        }
    }
}
