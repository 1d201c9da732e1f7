// Helpers the host's scenes are built with: plain objects, uGUI pieces and persistent button calls, blank art.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public static class Kit
    {
        public static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.SetActive(active);
            return go;
        }
        public static GameObject Obj(string name, GameObject parent, bool active = true) => Obj(name, parent?.transform, active);

        public static T Add<T>(GameObject go) where T : Component => go.AddComponent<T>();

        public static GameObject Ui(string name, GameObject parent, bool active = true)
        {
            var go = Obj(name, parent, active);
            go.AddComponent<RectTransform>();
            return go;
        }
        public static Text Text(string name, GameObject parent, string text = "", bool active = true)
        {
            var t = Ui(name, parent, active).AddComponent<Text>();
            t.text = text;
            return t;
        }
        public static Image Image(string name, GameObject parent, bool active = true)
        {
            var i = Ui(name, parent, active).AddComponent<Image>();
            i.sprite = Sprite.Blank(name);
            return i;
        }
        /// <summary>A button with an Image and a child "Text"; the calls are wired as the scene would be.</summary>
        public static Button Button(string name, GameObject parent, string label = null, bool active = true)
        {
            var go = Ui(name, parent, active);
            go.AddComponent<Image>().sprite = Sprite.Blank(name);
            var b = go.AddComponent<Button>();
            if (label != null) Text("Text", go, label);
            return b;
        }
        public static Button On(this Button b, Object target, string method)
        {
            b.onClick.AddPersistentListener(target, method);
            return b;
        }
        public static Button On(this Button b, Object target, string method, object arg)
        {
            b.onClick.AddPersistentListener(target, method, arg);
            return b;
        }
        public static InputField Input(string name, GameObject parent, bool active = true)
        {
            var go = Ui(name, parent, active);
            go.AddComponent<Image>();
            var f = go.AddComponent<InputField>();
            f.textComponent = Text("Text", go);
            f.placeholder = Text("Placeholder", go, "");
            return f;
        }
        /// <summary>The main camera with the AudioSource the scripts play their sounds on.</summary>
        public static Camera MainCamera()
        {
            var go = Obj("Main Camera");
            go.tag = "MainCamera";
            go.transform.position = new Vector3(0, 0, -10);
            go.AddComponent<AudioSource>();
            return go.AddComponent<Camera>();
        }
        public static GameObject Canvas(string name = "Canvas")
        {
            var go = Ui(name, null);
            go.AddComponent<Canvas>();
            return go;
        }
        /// <summary>A scene PhotonView with its fixed id (ids 1-999, one a view across the scenes).</summary>
        public static PhotonView View(GameObject go, int id)
        {
            var v = go.AddComponent<PhotonView>();
            v.viewID = id;
            return v;
        }

        /// <summary>A room's four player slots: Player1-4 (inactive), each with Name, Username and the look _Normal.</summary>
        /// <summary>A room's four player slots (Player1..Player4) under the ground, each with its names and skin.</summary>
        public static System.Collections.Generic.List<GameObject> PlayerSlots(GameObject ground)
        {
            var slots = new System.Collections.Generic.List<GameObject>();
            for (int i = 1; i <= 4; i++)
            {
                var slot = Ui("Player" + i, ground, false);
                Text("Name", slot);
                Text("Username", slot);
                SkinDisplayer(Obj("_Normal", slot));
                slots.Add(slot);
            }
            return slots;
        }

        /// <summary>A character's look: a sprite animator and a skin displayer that knows the skin libraries.</summary>
        public static PlayerSkinDisplayer SkinDisplayer(GameObject go)
        {
            var animator = go.AddComponent<tk2dSpriteAnimator>();
            var psd = go.AddComponent<PlayerSkinDisplayer>();
            psd._goatAnimator = animator;
            psd._playerSkins = new System.Collections.Generic.List<PlayerSkin>();
            foreach (Enums.PlayerSkinType type in Enum.GetValues(typeof(Enums.PlayerSkinType)))
                psd._playerSkins.Add(new PlayerSkin
                {
                    Description = type.ToString(), Type = type,
                    Levels = RunnerAssets.Skins.Select(level => new LevelLibrary { Level = level, AnimationLibrary = Assets.SkinLibrary(type, level) }).ToList()
                });
            return psd;
        }
    }
}
