// The player's input, one command a line: click PATH, type PATH TEXT, tap, back, wait SECONDS, show [PATH], quit.
using System;
using System.IO;
using System.Linq;
using System.Text;
using StubEngine;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Commands
    {
        /// <summary>Runs one command; answers the seconds to wait before the next one (wait), or -1 for quit.</summary>
        public static float Run(string line, TextWriter output)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return 0;
            int sp = line.IndexOf(' ');
            string verb = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (verb)
            {
                case "click": output.WriteLine(Click(rest)); return 0;
                case "type":
                    {
                        int s = rest.IndexOf(' ');
                        output.WriteLine(s < 0 ? Type(rest, "") : Type(rest.Substring(0, s), rest.Substring(s + 1)));
                        return 0;
                    }
                case "tap": Input.Tap(); return 0;
                case "back": Input.PressKey(KeyCode.Escape); return 0;
                case "wait": return float.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float w) ? w : 0;
                case "show": output.Write(Show(rest)); return 0;
                case "quit": return -1;
                default: output.WriteLine("unknown command: " + verb + " (click, type, tap, back, wait, show, quit)"); return 0;
            }
        }

        /// <summary>Presses what is at PATH as the player would: a button (uGUI, NGUI, 2D Toolkit), a toggle, a clickable object, or an OnGUI button by its label.</summary>
        public static string Click(string path)
        {
            var go = Engine.FindPath(path, false);
            if (go == null)
            {
                if (GUI.Drawn.Contains("[" + path + "]")) { GUI.Click(path); return "clicked [" + path + "]"; }
                return "nothing to click at " + path;
            }
            var b = go.GetComponent<Button>();
            if (b != null)
            {
                if (!b.interactable) return go.transform.Path() + " is not interactable";
                if (CoveredBy(go.transform) is Transform cover) return go.transform.Path() + " is under " + cover.Path();
                b.Press();
                return "clicked " + go.transform.Path();
            }
            // NGUI buttons and toggles, and 2D Toolkit items, are pressed through their stand-ins.
            var ngui = (Component)go.GetComponent<UIButton>() ?? go.GetComponent<UIToggle>();
            var item = go.GetComponent<tk2dUIItem>();
            if (ngui != null || item != null)
            {
                bool pressed = ngui is UIButton nb ? nb.Press() : ngui is UIToggle nt ? nt.Press() : false;
                if (item != null) pressed |= item.SimulateClick();
                return pressed ? "clicked " + go.transform.Path() : go.transform.Path() + " is not pressable";
            }
            if (Engine.SendMessageTo(go, "OnMouseDown", null, false) | Engine.SendMessageTo(go, "OnClick", null, false))
                return "clicked " + go.transform.Path();
            return "nothing to click at " + path;
        }

        /// <summary>
        /// The engine's tap goes to the top-most graphic under the finger: an active image drawn later than the
        /// button (a later sibling of the button or of one of its parents) and stretched over that parent covers it.
        /// </summary>
        static Transform CoveredBy(Transform t)
        {
            for (; t.parent != null; t = t.parent)
            {
                var later = t.parent.Cast<Transform>().SkipWhile(c => c != t).Skip(1);
                var cover = later.OfType<RectTransform>().FirstOrDefault(c => c.gameObject.activeInHierarchy && c.GetComponent<Image>() != null
                    && c.anchorMin == Vector2.zero && c.anchorMax == Vector2.one);
                if (cover != null) return cover;
            }
            return null;
        }

        /// <summary>
        /// Types into an input field, into the open on-screen keyboard ("keyboard"), which then closes, or into an OnGUI
        /// text field named by the text it shows.
        /// </summary>
        public static string Type(string path, string text)
        {
            if (path == "keyboard")
            {
                var k = TouchScreenKeyboard.Current;
                if (k == null) return "no keyboard is open";
                k.Submit(text);
                return "typed on the keyboard";
            }
            var go = Engine.FindPath(path, false);
            if (go == null)
            {
                if (GUI.Drawn.Contains("{" + path + "}")) { GUI.Type(path, text); return "typed into {" + path + "}"; }
                return "nothing to type into at " + path;
            }
            var f = go.GetComponent<InputField>();
            if (f != null) { f.Type(text); return "typed into " + go.transform.Path(); }
            var t = go.GetComponent<Text>();
            if (t != null) { t.text = text; return "typed into " + go.transform.Path(); }
            var n = go.GetComponent<UIInput>();
            if (n != null)
            {
                if (!n.enabled || (n.collider != null && !n.collider.enabled)) return go.transform.Path() + " is locked";
                n.value = text;
                return "typed into " + go.transform.Path();
            }
            return "nothing to type into at " + path;
        }

        /// <summary>The active objects (under PATH) with their texts, one a line, indented by depth.</summary>
        public static string Show(string path)
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene " + Engine.ActiveSceneName);
            var roots = string.IsNullOrEmpty(path) ? Engine.AllGameObjects(false).Where(g => g.transform.parent == null).ToList()
                : new[] { Engine.FindPath(path, false) }.Where(g => g != null).ToList();
            foreach (var r in roots) Describe(r.transform, 0, sb);
            foreach (var l in GUI.Drawn) sb.AppendLine("gui " + l);
            return sb.ToString();
        }
        static void Describe(Transform t, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeInHierarchy) return;
            string line = new string(' ', depth * 2) + t.name;
            var text = t.GetComponent<Text>();
            if (text != null && text.text.Length > 0) line += " \"" + text.text.Replace("\n", "\\n") + "\"";
            var b = t.GetComponent<Button>();
            if (b != null) line += b.interactable ? " [button]" : " [button, off]";
            var f = t.GetComponent<InputField>();
            if (f != null) line += " [input]";
            // NGUI and 2D Toolkit: texts, input fields, buttons and toggles.
            var label = t.GetComponent<UILabel>();
            if (label != null && label.enabled && label.text.Length > 0) line += " \"" + label.text.Replace("\n", "\\n") + "\"";
            var mesh = t.GetComponent<tk2dTextMesh>();
            if (mesh != null && mesh.text.Length > 0) line += " \"" + mesh.text.Replace("\n", "\\n") + "\"";
            var input = t.GetComponent<UIInput>();
            if (input != null) line += " [input \"" + input.value + "\"" + (input.collider != null && !input.collider.enabled ? ", locked]" : "]");
            var toggle = t.GetComponent<UIToggle>();
            if (toggle != null) line += toggle.value ? " [x]" : " [ ]";
            else if (t.GetComponent<UIButton>() is UIButton nb) line += nb.enabled && (nb.collider == null || nb.collider.enabled) ? " [button]" : " [button, off]";
            else if (t.GetComponent<tk2dUIItem>() != null) line += " [button]";
            var img = t.GetComponent<Image>();
            if (img != null && img.sprite != null && img.sprite.name != t.name) line += " <" + img.sprite.name + ">";
            if (t.GetComponent<tk2dSpriteAnimator>() is tk2dSpriteAnimator anim && anim.Library != null) line += " <" + anim.Library.name + ": " + anim.CurrentClip?.name + ">";
            sb.AppendLine(line);
            foreach (Transform c in t) Describe(c, depth + 1, sb);
        }
    }
}
