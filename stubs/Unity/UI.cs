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
        public RectTransform rectTransform => transform as RectTransform;
        public bool IsActive() => isActiveAndEnabled;
    }
    public class BaseEventData { public GameObject selectedObject; }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem es) { }
        public Vector2 position;
        public GameObject pointerPress, pointerEnter;
        public int clickCount = 1;
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData e); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData e); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData e); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData e); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData e); }
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject go) => currentSelectedGameObject = go;
        public bool IsPointerOverGameObject() => false;
        void Awake() { current = this; }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public void CrossFadeAlpha(float a, float d, bool ignoreTimeScale) { var c = color; c.a = a; color = c; }
        public void CrossFadeColor(Color c, float d, bool i, bool a) { color = c; }
        public void SetAllDirty() { }
        public void SetVerticesDirty() { }
    }
    public class MaskableGraphic : Graphic { public bool maskable { get; set; } = true; }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public class Font : Object { }

    public class Text : MaskableGraphic
    {
        string value = "";
        public virtual string text { get => value; set => this.value = value ?? ""; }
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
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
        public float preferredWidth => value.Split('\n').Max(l => l.Length) * fontSize * 0.5f;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool fillClockwise { get; set; } = true;
        public bool preserveAspect { get; set; }
        public void SetNativeSize() { }
    }
    public class RawImage : MaskableGraphic { public Texture texture { get; set; } public Rect uvRect { get; set; } }

    public struct ColorBlock { public Color normalColor, highlightedColor, pressedColor, disabledColor; public float colorMultiplier, fadeDuration; }
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image ?? GetComponent<Image>(); set => targetGraphic = value; }
        public ColorBlock colors { get; set; }
        public virtual void Select() { EventSystem.current?.SetSelectedGameObject(gameObject); }
        public bool IsInteractable() => interactable;
    }
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        /// <summary>A press by the player: only an interactable, active button reacts.</summary>
        public void Press() { if (isActiveAndEnabled && interactable) onClick.Invoke(); }
    }
    public class ToggleGroup : UIBehaviour { public bool allowSwitchOff { get; set; } }
    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool on;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public ToggleGroup group { get; set; }
        public Graphic graphic { get; set; }
        public bool isOn { get => on; set { if (on == value) return; on = value; onValueChanged.Invoke(value); } }
    }
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float v;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public float value { get => v; set { float n = Mathf.Clamp(value, minValue, maxValue); if (n == v) return; v = n; onValueChanged.Invoke(n); } }
        public float normalizedValue { get => maxValue == minValue ? 0 : (v - minValue) / (maxValue - minValue); set => this.value = minValue + value * (maxValue - minValue); }
    }
    public class Scrollbar : Selectable { public float value { get; set; } public float size { get; set; } = 1f; }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public enum ContentType { Standard, Alphanumeric, IntegerNumber, Password, Name, EmailAddress }
        string value = "";
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public int characterLimit { get; set; }
        public ContentType contentType { get; set; }
        public bool isFocused { get; private set; }
        public bool readOnly { get; set; }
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
        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() { isFocused = false; }
        /// <summary>The host's "type": the player types the text and leaves the field.</summary>
        public void Type(string typed) { text = typed; onEndEdit.Invoke(this.value); }
    }

    public class Dropdown : Selectable
    {
        public class OptionData { public string text; public Sprite image; public OptionData() { } public OptionData(string t) { text = t; } }
        public class DropdownEvent : UnityEvent<int> { }
        int v;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public Text captionText { get; set; }
        public int value { get => v; set { if (v == value) return; v = value; RefreshShownValue(); onValueChanged.Invoke(value); } }
        public void ClearOptions() => options.Clear();
        public void AddOptions(List<string> o) => options.AddRange(o.Select(s => new OptionData(s)));
        public void AddOptions(List<OptionData> o) => options.AddRange(o);
        public void RefreshShownValue() { if (captionText != null && v >= 0 && v < options.Count) captionText.text = options[v].text; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float verticalNormalizedPosition { get; set; } = 1f;
        public float horizontalNormalizedPosition { get; set; }
        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; } }
        public Vector2 velocity { get; set; }
        public void StopMovement() => velocity = Vector2.zero;
    }

    public class RectOffset { public int left, right, top, bottom; public RectOffset() { } public RectOffset(int l, int r, int t, int b) { left = l; right = r; top = t; bottom = b; } }
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
    }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; }
        public int constraintCount { get; set; } = 2;
    }
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1; public float minWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1; public float preferredWidth { get; set; } = -1;
        public bool ignoreLayout { get; set; }
    }
    public static class LayoutRebuilder { public static void ForceRebuildLayoutImmediate(RectTransform r) { } public static void MarkLayoutForRebuild(RectTransform r) { } }
    public abstract class BaseMeshEffect : UIBehaviour { }
    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
        public bool useGraphicAlpha { get; set; } = true;
    }
    public class Outline : Shadow { }
    public class Mask : UIBehaviour { public bool showMaskGraphic { get; set; } = true; }
    public class RectMask2D : UIBehaviour { }
    public class CanvasScaler : UIBehaviour { public Vector2 referenceResolution { get; set; } = new Vector2(800, 600); }
    public class GraphicRaycaster : UIBehaviour { }
}
