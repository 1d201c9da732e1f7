// Stand-in for the engine's uGUI (UnityEngine.UI) and EventSystems: plain components holding texts, sprites, colours
// and click events. Nothing is drawn; the host prints texts and clicks buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }
    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        /// <summary>Line height times the lines the text needs at its width (about half an em a character).</summary>
        public float preferredHeight
        {
            get
            {
                float width = (transform as RectTransform)?.sizeDelta.x ?? 160f;
                int perLine = Math.Max(1, (int)(width / (fontSize * 0.5f)));
                int lines = value.Split('\n').Sum(l => Math.Max(1, (l.Length + perLine - 1) / perLine));
                return lines * fontSize * 1.15f * lineSpacing;
            }
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>A press by the player: only an interactable, active button reacts.</summary>
        public void Press() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }
        /// <summary>The typed text; as in the engine, it shows in the field's text component.</summary>
        public string text
        {
            get => value;
            set
            {
                string n = value ?? "";
                if (characterLimit > 0 && n.Length > characterLimit) n = n.Substring(0, characterLimit);
                if (n == this.value) return;
                this.value = n;
                if (textComponent != null) textComponent.text = n;
                onValueChanged.Invoke(n);
            }
        }
        /// <summary>The host's "type": the player types the text and leaves the field.</summary>
        public void Type(string typed) { text = typed; onEndEdit.Invoke(this.value); }
    }

    public class Dropdown : Selectable
    {
        public class OptionData { public OptionData(string t) { } }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public Text captionText { get; set; }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition { get; set; } = 1f;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
    }
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
    }
    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    }
    public class Outline : Shadow { }
}
