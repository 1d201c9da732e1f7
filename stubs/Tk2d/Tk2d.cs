// Stand-in for the 2D Toolkit (tk2d) sprite, text and animation components: they keep their state only; nothing is drawn.
// A tk2dUIItem is pressed by the host (SimulateClick), which raises its events.
using System;
using System.Linq;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour { }
public class tk2dSpriteDefinition { public string name = ""; }

public class tk2dBaseSprite : MonoBehaviour
{
    public tk2dSpriteCollectionData Collection { get; set; }
    public string SpriteName { get; private set; } = "";
    public tk2dSpriteDefinition CurrentSprite => new tk2dSpriteDefinition { name = SpriteName };
    public Color color { get; set; } = Color.white;
    public Vector3 scale { get; set; } = Vector3.one;
    public bool FlipX { get; set; }
    public bool FlipY { get; set; }
    public void SetSprite(string name) => SpriteName = name ?? "";
    public void SetSprite(tk2dSpriteCollectionData collection, string name) { Collection = collection; SetSprite(name); }
}
public class tk2dSprite : tk2dBaseSprite { }

public class tk2dSpriteAnimationFrame { public int spriteId; }
public class tk2dSpriteAnimationClip
{
    public string name = "";
    public float fps = 30f;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
}
public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
    public tk2dSpriteAnimationClip GetClipByName(string name) => clips.FirstOrDefault(c => c.name == name);
}
public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library { get; set; }
    public tk2dSpriteAnimationClip CurrentClip { get; private set; }
    public int CurrentFrame { get; private set; }
    public bool Playing { get; private set; }
    public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
    /// <summary>Plays a clip of the library by name (a clip of that name stands in when the library lacks it).</summary>
    public void Play(string name)
    {
        CurrentClip = Library?.GetClipByName(name) ?? new tk2dSpriteAnimationClip { name = name };
        CurrentFrame = 0; Playing = true;
    }
    public void Play() { if (CurrentClip != null) Playing = true; }
    public bool IsPlaying(string name) => Playing && CurrentClip != null && CurrentClip.name == name;
    public void Stop() => Playing = false;
    public void StopAndResetFrame() { Playing = false; CurrentFrame = 0; }
}

public class tk2dTiledSprite : tk2dBaseSprite { }

public class tk2dTextMesh : MonoBehaviour
{
    string mText = "";
    public string text { get => mText; set => mText = value ?? ""; }
    public Color color { get; set; } = Color.white;
    public void Commit() { }
}

/// <summary>A touchable item: the host presses it (SimulateClick), which raises OnDown, OnUp, OnClick and OnRelease.</summary>
public class tk2dUIItem : MonoBehaviour
{
    // Handlers belong to this instance only: a copy made by Instantiate starts with none.
    sealed class Handlers { public tk2dUIItem owner; public Action down, up, click, release; }
    Handlers h;
    Handlers H => h != null && h.owner == this ? h : (h = new Handlers { owner = this });

    public event Action OnDown { add => H.down += value; remove => H.down -= value; }
    public event Action OnUp { add => H.up += value; remove => H.up -= value; }
    public event Action OnClick { add => H.click += value; remove => H.click -= value; }
    public event Action OnRelease { add => H.release += value; remove => H.release -= value; }

    /// <summary>The host's tap; an inactive item, or one whose collider is disabled, ignores it.</summary>
    public bool SimulateClick()
    {
        if (!enabled || !gameObject.activeInHierarchy || (collider != null && !collider.enabled)) return false;
        H.down?.Invoke();
        H.up?.Invoke();
        H.click?.Invoke();
        H.release?.Invoke();
        return true;
    }
}
