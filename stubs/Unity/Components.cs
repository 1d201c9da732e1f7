// Stand-in for the engine's (Unity's) built-in components and assets: camera, audio, renderers, sprites, textures,
// animation and particles. They keep their state only: nothing is drawn or played.
using System;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type a) { } public RequireComponent(Type a, Type b) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string m) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get; set; } = 16f / 9f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        // Orthographic mapping between world and screen, centred on the camera.
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position; float h = orthographicSize, w = h * aspect;
            // The mapping ignores the camera's rotation, rect and projection mode, so every camera
            // is treated as an unrotated orthographic one; Unity uses the camera's actual
            // projection.
            return new Vector3((p.x - c.x + w) / (2 * w) * Screen.width, (p.y - c.y + h) / (2 * h) * Screen.height, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position; float h = orthographicSize, w = h * aspect;
            return new Vector3(c.x - w + s.x / Screen.width * 2 * w, c.y - h + s.y / Screen.height * 2 * h, c.z + s.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
        public Vector3 ViewportToScreenPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        internal bool Sees(Bounds b)
        {
            Vector3 c = transform.position; float h = orthographicSize, w = h * aspect;
            return b.max.x >= c.x - w && b.min.x <= c.x + w && b.max.y >= c.y - h && b.min.y <= c.y + h;
        }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public static AudioClip Create(string name) => new AudioClip { name = name };
    }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>The last clip played, for the host's "show".</summary>
        public AudioClip lastPlayed { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop or Pause, because nothing plays. In Unity it turns false
        /// when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; lastPlayed = clip; }
        public void PlayOneShot(AudioClip c) { lastPlayed = c; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 64;
        public virtual int height { get; set; } = 64;
        public FilterMode filterMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; pixels = new Color[Math.Max(0, width * height)]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Nothing is read here, whereas Unity copies pixels from the screen into the texture.
        /// </summary>
        public void ReadPixels(Rect r, int x, int y) { }
        public void Apply() { }
        /// <summary>A blank placeholder image: the stand-in makes no PNG data of its own.</summary>
        public byte[] EncodeToPNG() => new byte[0];
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivot) => new Sprite { name = tex?.name ?? "" };
        /// <summary>A blank placeholder sprite with a name (the host registers these as the game's art).</summary>
        public static Sprite Blank(string name) => new Sprite { name = name };
    }

    public class Shader : Object
    {
        /// <summary>
        /// A new shader is returned for any name, where Unity gives null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        public Material() { }
        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;
    }
    public class Renderer : Component
    {
        Material mat = new Material();
        public bool enabled { get; set; } = true;
        public Material material { get => mat; set => mat = value; }
        public Material sharedMaterial { get => mat; set => mat = value; }
        /// <summary>
        /// The bounds come from the transform's position and lossy scale, not from the mesh or
        /// sprite as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);
        bool seen;
        /// <summary>Once a frame: OnBecameVisible / OnBecameInvisible as a renderer enters or leaves a camera's (orthographic) view.</summary>
        internal static void SendVisibility()
        {
            var cams = Object.FindObjectsOfType<Camera>();
            foreach (var r in StubEngine.Engine.AllComponents(false).OfType<Renderer>().ToList())
            {
                if (r.destroyed) continue;
                Bounds b = r.bounds;
                bool visible = r.enabled && cams.Any(c => c.Sees(b));
                if (visible == r.seen) continue;
                r.seen = visible;
                StubEngine.Engine.SendMessageTo(r.gameObject, visible ? "OnBecameVisible" : "OnBecameInvisible", null, false);
            }
        }
    }
    public class SpriteRenderer : Renderer
    {
    }
    public class MeshRenderer : Renderer { }
    public class Mesh : Object { public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one); }
    public class MeshFilter : Component { public Mesh mesh { get; set; } = new Mesh(); }

    public class Collider : Component { public bool enabled { get; set; } = true; }
    public class BoxCollider : Collider { }

    public class Animator : Behaviour
    {
    }
    public class Animation : Behaviour
    {
    }
    public class ParticleSystem : Component
    {
        public int Emitted { get; private set; }
        public float startLifetime { get; set; } = 1f;
        public void Play() { }
        public void Emit(int count) { Emitted += count; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        /// <summary>Piecewise-linear through the keys (the engine smooths them; the values at the keys agree).</summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    return b.time == a.time ? b.value : a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time);
                }
            return keys[keys.Length - 1].value;
        }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 c, float r) { }
    }

    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions opts = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// System.Text.Json also writes public properties and skips private [SerializeField]
        /// fields, while Unity's JsonUtility writes public and [SerializeField] fields only.
        /// </summary>
        public static string ToJson(object o) => System.Text.Json.JsonSerializer.Serialize(o, o?.GetType() ?? typeof(object), opts);
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}
