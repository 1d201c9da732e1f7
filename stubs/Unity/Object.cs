// Stand-in for the engine's (Unity's) object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
// Plain objects in memory; the frame loop, scenes and messages live in StubEngine.Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using StubEngine;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model as plain objects in memory. A destroyed Object compares equal
    /// to null, and a GameObject always keeps its Transform first in its component list. Frame
    /// updates, messages, coroutines, Invoke, finding objects and destruction are handed to
    /// StubEngine.Engine.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        internal bool destroyed;
        internal int instanceId = NewId();
        internal static int NewId() => System.Threading.Interlocked.Increment(ref nextId);
        string objName = "";
        public virtual string name { get => objName; set => objName = value ?? ""; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);
        public static void DestroyObject(Object obj) => Engine.Destroy(obj, 0f);
        public static void DontDestroyOnLoad(Object obj) => Engine.DontDestroyOnLoad(obj);

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Engine.Instantiate(original, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => Engine.AllComponents(false).OfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.AllComponents(false).OfType<T>().ToArray();

        /// <summary>Shallow copy used by Instantiate; engine state is reset by the caller.</summary>
        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal SceneData sceneData;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            var tr = new Transform();
            tr.go = this;
            components.Add(tr);
            if (register) Engine.RegisterRoot(this);
        }

        public Transform transform => destroyed ? throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.") : (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// The tag setter accepts any string and turns null into "Untagged". Unity throws when the
        /// tag is not defined in the project.
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        /// <summary>
        /// The layer setter accepts any int. Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || sceneData == null) return false;
                for (Transform t = transform; t != null; t = t.parentTr)
                    if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool before = activeInHierarchy;
            activeSelfFlag = value;
            bool after = activeInHierarchy;
            if (before != after) Engine.OnActiveChanged(this, after);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            if (t == typeof(Transform)) return transform;
            var c = (Component)Activator.CreateInstance(t, true);
            if (c is Transform nt)
            {
                // A RectTransform takes the place of the plain Transform, as in the engine.
                var old = transform;
                nt.go = this; nt.localPosition = old.localPosition; nt.localRotation = old.localRotation; nt.localScale = old.localScale;
                nt.parentTr = old.parentTr; nt.children.AddRange(old.children);
                foreach (var ch in old.children) ch.parentTr = nt;
                if (old.parentTr != null) old.parentTr.children[old.parentTr.children.IndexOf(old)] = nt;
                components[0] = nt;
                return nt;
            }
            c.go = this;
            components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => components.FirstOrDefault(c => !c.destroyed && t.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool inactive, List<T> list)
        {
            if (!inactive && !t.go.activeInHierarchy && t.go.sceneData != null) return;
            foreach (var c in t.go.components) if (!c.destroyed && c is T x) list.Add(x);
            foreach (var ch in t.children.ToArray()) Collect(ch, inactive, list);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parentTr)
            {
                var c = t.go.GetComponent<T>();
                if (c != null && !(c is Object o && o.destroyed)) return c;
            }
            return default;
        }

        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessageTo(this, method, value, value != null) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
        public void BroadcastMessage(string method, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var go in transform.SelfAndDescendants().Select(t => t.go).ToList())
                if (go.activeInHierarchy) any |= Engine.SendMessageTo(go, method, value, value != null);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + method + " has no receiver!");
        }

        public static GameObject Find(string name) => Engine.Find(name);
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.AllGameObjects(false).Where(g => g.tagName == tag).ToArray();

        public Renderer renderer => GetComponent<Renderer>();
        public Collider2D collider2D => GetComponent<Collider2D>();
        public Collider collider => GetComponent<Collider>();
        public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Camera camera => GetComponent<Camera>();
        public Animation animation => GetComponent<Animation>();
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        /// <summary>
        /// CompareTag is a plain string comparison here. Unity logs an error when the tag is not
        /// defined.
        /// </summary>
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type t) => go.GetComponent(t);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public void BroadcastMessage(string m, object v, SendMessageOptions o) => go.BroadcastMessage(m, v, o);

        public Renderer renderer => go.renderer;
        public Collider2D collider2D => go.collider2D;
        public Collider collider => go.collider;
        public Rigidbody2D rigidbody2D => go.rigidbody2D;
        public AudioSource audio => go.audio;
        public Camera camera => go.camera;
        public Animation animation => go.animation;
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.OnEnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => enabledFlag && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Engine.FindMethod(GetType(), methodName, value != null ? 1 : 0) ?? Engine.FindMethod(GetType(), methodName, -1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var args = m.GetParameters().Length == 1 ? new[] { value } : new object[0];
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, args), methodName);
        }
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float waitUntil;
        internal bool done;
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
    }
}
