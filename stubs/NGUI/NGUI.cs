// Stand-in for the NGUI user-interface components: plain components holding the fields the game reads; nothing is
// drawn. Buttons and toggles are pressed by the host (Press), which sets UIButton.current / UIToggle.current while their
// EventDelegate lists run; tweens run to their end (in real time) and then fire their onFinished list.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AnimationOrTween
{
    public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
}

/// <summary>A call wired in the scene: a target's method by name (re-pointed into the copy by Instantiate).</summary>
public class EventDelegate : UnityEngine.Events.UnityEventBase
{
    public EventDelegate(MonoBehaviour target, string methodName) { AddPersistentListener(target, methodName); }
    public void Execute() => InvokePersistent(null, false);
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray()) d?.Execute();
    }
    internal static bool CanPress(MonoBehaviour b) =>
        b != null && b.enabled && b.gameObject.activeInHierarchy && (b.collider == null || b.collider.enabled);
}

public abstract class UIRect : MonoBehaviour
{
    public class AnchorPoint
    {
        public Transform target;
        public int absolute;
    }
    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
}

public class UILabel : UIWidget
{
    string mText = "";
    public string text { get => mText; set => mText = value ?? ""; }
}

public class UIAtlas : MonoBehaviour { }

public class UISprite : UIWidget
{
    public UIAtlas atlas;
    public string spriteName = "";
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UISpriteAnimation : MonoBehaviour
{
    public void Play() { }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;
    public string normalSprite = "";
    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// <summary>The host's click: runs onClick with `current` set; an inactive, disabled or collider-less button ignores it.</summary>
    public bool Press()
    {
        if (!EventDelegate.CanPress(this)) return false;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = prev; }
        return true;
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;
    /// <summary>The enabled toggles.</summary>
    public static List<UIToggle> list = new List<UIToggle>();
    /// <summary>Toggles sharing a non-zero group are radio buttons: checking one unchecks the others.</summary>
    public int group;
    /// <summary>A radio button that a click may also uncheck (leaving none of its group checked).</summary>
    public bool optionCanBeNone;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mValue;

    public bool value
    {
        get => mValue;
        set
        {
            if (mValue == value) return;
            if (value && group != 0)
                foreach (var t in list.ToArray())
                    if (t != this && t.group == group) t.value = false;
            mValue = value;
            var prev = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = prev; }
        }
    }

    /// <summary>The host's click: flips the toggle (a radio button only checks itself, unless it may be unchecked).</summary>
    public bool Press()
    {
        if (!EventDelegate.CanPress(this)) return false;
        value = (group != 0 && !optionCanBeNone) || !value;
        return true;
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() => list.Remove(this);
}

public class UIInput : MonoBehaviour
{
    string mValue = "";
    /// <summary>The typed text; null reads back as "".</summary>
    public string value { get => mValue; set => mValue = value ?? ""; }
    public void RemoveFocus() { }
}

public class UIGrid : MonoBehaviour
{
    public enum Arrangement { Horizontal, Vertical }
    public Arrangement arrangement = Arrangement.Horizontal;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sortByName;

    /// <summary>The active children, in hierarchy order (by name when sortByName).</summary>
    public List<Transform> GetChildList()
    {
        var kids = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var c = transform.GetChild(i);
            if (c.gameObject.activeSelf) kids.Add(c);
        }
        return sortByName ? kids.OrderBy(c => c.name, System.StringComparer.Ordinal).ToList() : kids;
    }

    /// <summary>Lays the active children out in one row (or column) of cells.</summary>
    public void Reposition()
    {
        var kids = GetChildList();
        for (int i = 0; i < kids.Count; i++)
            kids[i].localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(i * cellWidth, 0f, kids[i].localPosition.z)
                : new Vector3(0f, -i * cellHeight, kids[i].localPosition.z);
    }
}

public class UIScrollView : MonoBehaviour
{
    public void ResetPosition() { }
}

/// <summary>A tween runs while enabled, from its current point toward `to` (forward) or `from` (reverse), then stops
/// and fires onFinished with UITweener.current set.</summary>
public abstract class UITweener : MonoBehaviour
{
    public static UITweener current;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float factor;
    int dir = 1;

    public AnimationOrTween.Direction direction => dir < 0 ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward;

    public void PlayForward() => Play(true);
    public void PlayReverse() => Play(false);
    public void Play(bool forward) { dir = forward ? 1 : -1; enabled = true; }

    void Update()
    {
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        factor = duration > 0f ? Mathf.Clamp01(factor + dir * dt / duration) : (dir > 0 ? 1f : 0f);
        Apply(factor);
        if (dir > 0 ? factor < 1f : factor > 0f) return;
        enabled = false;
        var prev = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = prev; }
    }

    protected abstract void Apply(float f);
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    protected override void Apply(float f) => transform.localPosition = Vector3.Lerp(from, to, f);
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one, to = Vector3.one;
    protected override void Apply(float f) => transform.localScale = Vector3.Lerp(from, to, f);
}

public class TweenTransform : UITweener
{
    public Transform from, to;
    protected override void Apply(float f)
    {
        if (from == null || to == null) return;
        transform.position = Vector3.Lerp(from.position, to.position, f);
        transform.rotation = Quaternion.Slerp(from.rotation, to.rotation, f);
        transform.localScale = Vector3.Lerp(from.localScale, to.localScale, f);
    }
}
