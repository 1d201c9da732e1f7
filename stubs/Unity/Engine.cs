// Stand-in for the engine's (Unity's) runtime: scenes from the host's registry, the frame loop, messages by name,
// coroutines, Invoke, Instantiate as a deep copy, Destroy at frame end. The host drives it with Step().
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StubEngine
{
    public sealed class SceneData
    {
        public string name; public int buildIndex;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public static class Engine
    {
        static readonly Dictionary<string, (int index, Action build)> registry = new Dictionary<string, (int, Action)>();
        static readonly List<string> order = new List<string>();
        internal static SceneData active = new SceneData { name = "", buildIndex = -1 };
        internal static SceneData ddol = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<(Object obj, float at)> timedDestroys = new List<(Object, float)>();
        static readonly List<Object> pendingDestroys = new List<Object>();
        static readonly ConcurrentQueue<Action> mainQueue = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly List<Action> frameHooks = new List<Action>();
        static string pendingScene;
        static int building;
        static float fixedAccumulator;

        /// <summary>Set while FixedUpdate runs (Time.deltaTime then answers the fixed step).</summary>
        internal static bool inFixed;
        public static event Action<string> SceneLoaded;
        public static bool IsQuitting { get; private set; }

        // ---------- scenes ----------
        public static void RegisterScene(string name, Action build)
        {
            if (!registry.ContainsKey(name)) order.Add(name);
            registry[name] = (order.IndexOf(name), build);
        }
        public static bool HasScene(string name) => registry.ContainsKey(name);
        public static IEnumerable<string> SceneNames => order;
        internal static SceneData ActiveScene => active;
        internal static IEnumerable<SceneData> LoadedScenes { get { yield return active; yield return ddol; } }
        internal static string SceneNameAt(int index) => index >= 0 && index < order.Count ? order[index] : null;

        /// <summary>Queues a scene load; it happens at the end of the frame, as in the engine.</summary>
        public static void RequestLoad(string name)
        {
            if (!registry.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
            pendingScene = name;
        }

        /// <summary>Loads a scene now: the current scene's objects are destroyed, the new one is built, then woken.</summary>
        public static void LoadSceneNow(string name)
        {
            if (!registry.TryGetValue(name, out var entry)) throw new ArgumentException("no scene " + name);
            var old = active;
            foreach (var root in old.roots.ToArray()) DestroyNow(root);
            if (old.buildIndex >= 0) SceneManager.RaiseUnloaded(new Scene(old));
            active = new SceneData { name = name, buildIndex = entry.index };
            building++;
            try { entry.build(); }
            finally { building--; }
            WakeAll(active.roots.ToArray());
            SceneManager.RaiseLoaded(new Scene(active));
            SceneLoaded?.Invoke(name);
        }

        /// <summary>Builds objects without waking them (Awake/OnEnable run when the returned scope ends).</summary>
        public static IDisposable Building()
        {
            building++;
            var before = new HashSet<GameObject>(active.roots);
            return new Scope(() =>
            {
                building--;
                if (building == 0) WakeAll(active.roots.Where(r => !before.Contains(r)).ToArray());
            });
        }
        sealed class Scope : IDisposable { readonly Action a; public Scope(Action a) { this.a = a; } public void Dispose() => a(); }

        internal static void RegisterRoot(GameObject go, SceneData scene = null)
        {
            scene = scene ?? active;
            SetSceneRecursive(go.transform, scene);
            if (!scene.roots.Contains(go)) scene.roots.Add(go);
        }
        internal static void UnregisterRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
        }
        internal static void SetSceneRecursive(Transform t, SceneData scene)
        {
            foreach (var d in t.SelfAndDescendants()) d.go.sceneData = scene;
        }
        /// <summary>Takes an object out of every scene: it becomes an asset (a prefab) that only Instantiate copies.</summary>
        public static void MakeAsset(GameObject go)
        {
            if (go.transform.parentTr != null) go.transform.SetParent(null);
            UnregisterRoot(go);
            SetSceneRecursive(go.transform, null);
        }
        internal static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null || go.sceneData == null) return;
            go = go.transform.root.gameObject;
            UnregisterRoot(go);
            RegisterRoot(go, ddol);
        }

        public static IEnumerable<GameObject> AllGameObjects(bool includeInactive)
        {
            foreach (var s in LoadedScenes)
                foreach (var r in s.roots.ToArray())
                    foreach (var t in r.transform.SelfAndDescendants())
                        if (!t.go.destroyed && (includeInactive || t.go.activeInHierarchy)) yield return t.go;
        }
        internal static IEnumerable<Component> AllComponents(bool includeInactive) =>
            AllGameObjects(includeInactive).SelectMany(g => g.components.Where(c => !c.destroyed && (includeInactive || !(c is Behaviour b) || b.enabled)));

        internal static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                bool absolute = name.StartsWith("/");
                string path = name.TrimStart('/');
                foreach (var g in AllGameObjects(false))
                {
                    string p = g.transform.Path();
                    if (p == path || (!absolute && p.EndsWith("/" + path))) return g;
                }
                return null;
            }
            return AllGameObjects(false).FirstOrDefault(g => g.name == name);
        }

        /// <summary>Finds an object by its slash path from a root, active or not (used by the host's commands).</summary>
        public static GameObject FindPath(string path, bool includeInactive = true)
        {
            path = path.Trim('/');
            var all = AllGameObjects(includeInactive).ToList();
            return all.FirstOrDefault(g => g.transform.Path() == path)
                ?? all.FirstOrDefault(g => g.transform.Path().EndsWith("/" + path))
                ?? all.FirstOrDefault(g => g.name == path);
        }

        // ---------- lifecycle ----------
        static void WakeAll(IEnumerable<GameObject> roots)
        {
            var list = new List<MonoBehaviour>();
            foreach (var r in roots)
                foreach (var t in r.transform.SelfAndDescendants())
                    if (t.go.activeInHierarchy)
                        list.AddRange(t.go.components.OfType<MonoBehaviour>());
            foreach (var b in list) Wake(b);
        }
        static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || b.go.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (!behaviours.Contains(b)) behaviours.Add(b);
                Call(b, "Awake");
            }
            if (b.enabledFlag && !b.destroyed && b.go.activeInHierarchy) Call(b, "OnEnable");
        }
        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour b && building == 0 && c.go.activeInHierarchy) Wake(b);
        }
        internal static void OnActiveChanged(GameObject go, bool nowActive)
        {
            var subtree = go.transform.SelfAndDescendants().Where(t => t.go.activeSelfFlag || t == go.transform).Select(t => t.go).ToList();
            foreach (var g in subtree)
            {
                if (g != go && !g.activeInHierarchy && nowActive) continue;
                foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (nowActive)
                    {
                        if (building == 0 && g.activeInHierarchy) Wake(b);
                    }
                    else if (b.awoken)
                    {
                        if (b.enabledFlag) Call(b, "OnDisable");
                        StopCoroutines(b, c => true);
                    }
                }
            }
        }
        internal static void OnEnabledChanged(Behaviour b, bool value)
        {
            if (!(b is MonoBehaviour m) || !b.go.activeInHierarchy) return;
            if (value) { if (building == 0) Wake(m); }
            else if (m.awoken) Call(m, "OnDisable");
        }

        // ---------- destroy ----------
        internal static void Destroy(Object obj, float t)
        {
            if (obj is null || obj.destroyed) return;
            if (t > 0f) timedDestroys.Add((obj, Time.time + t));
            else if (!pendingDestroys.Contains(obj)) pendingDestroys.Add(obj);
        }
        public static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = go.transform.SelfAndDescendants().ToList();
                if (go.activeInHierarchy)
                    foreach (var t in all)
                        if (t.go.activeInHierarchy)
                            foreach (var b in t.go.components.OfType<MonoBehaviour>().Where(x => x.awoken && x.enabledFlag).ToList()) Call(b, "OnDisable");
                foreach (var t in all)
                    foreach (var b in t.go.components.OfType<MonoBehaviour>().Where(x => x.awoken).ToList()) Call(b, "OnDestroy");
                if (go.transform.parentTr != null) go.transform.parentTr.children.Remove(go.transform);
                else UnregisterRoot(go);
                foreach (var t in all)
                {
                    foreach (var c in t.go.components) { c.destroyed = true; if (c is MonoBehaviour mb) Forget(mb); }
                    t.go.destroyed = true;
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour b && b.awoken)
                {
                    if (b.enabledFlag && b.go.activeInHierarchy) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                c.go.components.Remove(c);
                c.destroyed = true;
                if (c is MonoBehaviour mb2) Forget(mb2);
            }
            else obj.destroyed = true;
        }
        static void Forget(MonoBehaviour b)
        {
            behaviours.Remove(b);
            StopCoroutines(b, c => true);
            invokes.RemoveAll(i => i.owner == (object)b);
        }

        // ---------- instantiate ----------
        internal static Object Instantiate(Object original, Vector3? pos, Quaternion? rot)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            // An object that is neither a GameObject nor a component is copied member by member,
            // so its arrays, lists and other reference fields stay shared with the original,
            // whereas Unity gives the copy its own serialized data.
            if (srcGo == null) { var copy = original.ShallowCopy(); copy.instanceId = Object.NewId(); return copy; }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            foreach (var kv in map) if (kv.Value is Component k && !(k is Transform)) Remap(k, map);
            RegisterRoot(clone);
            if (pos != null) clone.transform.position = pos.Value;
            if (rot != null) clone.transform.rotation = rot.Value;
            if (building == 0 && clone.sceneData != null) WakeAll(new[] { clone });
            return original is GameObject ? clone : (Object)map[original];
        }
        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, isStatic = src.isStatic };
            dst.activeSelfFlag = src.activeSelfFlag;
            var tr = (Transform)src.transform.ShallowCopy();
            tr.instanceId = Object.NewId(); tr.go = dst; tr.parentTr = null; tr.children = new List<Transform>(); tr.destroyed = false;
            dst.components[0] = tr;
            map[src] = dst; map[src.transform] = tr;
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var k = (Component)c.ShallowCopy();
                k.instanceId = Object.NewId(); k.go = dst;
                if (k is MonoBehaviour m) { m.awoken = false; m.started = false; }
                dst.components.Add(k);
                map[c] = k;
            }
            foreach (var ch in src.transform.children.Where(c => !c.destroyed))
            {
                var cc = CloneTree(ch.go, map);
                cc.transform.parentTr = tr; tr.children.Add(cc.transform);
            }
            return dst;
        }
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static void Remap(object k, Dictionary<Object, Object> map)
        {
            // A script's private field the engine does not serialize is not copied: the copy holds what its own
            // initializer gives it (a plain object there is never shared with the original).
            object own = k is MonoBehaviour && k.GetType().Assembly != typeof(Engine).Assembly ? Activator.CreateInstance(k.GetType(), true) : null;
            for (Type t = k.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private value-type and string fields, and readonly fields, are skipped
                    // before the reset below, so the copy keeps the original's values or
                    // references; Unity copies only serialized fields and leaves the rest at their
                    // initial values.
                    if (f.FieldType.IsValueType || f.FieldType == typeof(string) || f.IsInitOnly) continue;
                    object v = f.GetValue(k);
                    // Public fields are never reset here, so a public [NonSerialized] field is
                    // copied or remapped, unlike Unity, which does not copy it.
                    if (own != null && !(v is Object) && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) { f.SetValue(k, f.GetValue(own)); continue; }
                    if (v == null) continue;
                    object n = RemapValue(v, map);
                    if (!ReferenceEquals(n, v)) f.SetValue(k, n);
                }
        }
        static object RemapValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var n) ? n : v;
            if (v is UnityEventBase ev) return ev.CloneFor(x => x is Object xo && map.TryGetValue(xo, out var xn) ? xn : x);
            // Arrays of value types, such as float[], fall through to the final return and stay
            // shared with the original, while Unity gives the clone its own copy.
            if (v is Array arr && !arr.GetType().GetElementType().IsValueType && arr.Rank == 1)
            {
                var copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) { var e = copy.GetValue(i); if (e != null) copy.SetValue(RemapValue(e, map), i); }
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) copy.Add(e == null ? null : RemapValue(e, map));
                return copy;
            }
            // A plain [Serializable] class of the game's is serialized by value: the copy gets its own instance.
            Type pt = v.GetType();
            if (pt.IsClass && pt.IsSerializable && !(v is Delegate) && !pt.Assembly.GetName().Name.StartsWith("System"))
            {
                object copy = memberwiseClone.Invoke(v, null);
                Remap(copy, map);
                return copy;
            }
            return v;
        }

        // ---------- messages ----------
        internal static MethodInfo FindMethod(Type t, string name, int argc)
        {
            var key = (t, name, argc);
            if (methodCache.TryGetValue(key, out var m)) return m;
            for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType)
            {
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && (argc < 0 || mi.GetParameters().Length == argc));
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }
        /// <summary>Calls a message on one behaviour, as the engine does: by name, any visibility; an IEnumerator result runs as a coroutine.</summary>
        public static bool Call(MonoBehaviour b, string name, params object[] args)
        {
            var m = FindMethod(b.GetType(), name, args.Length);
            if (m == null && args.Length == 1) { m = FindMethod(b.GetType(), name, 0); if (m != null) args = new object[0]; }
            if (m == null) return false;
            try
            {
                object r = m.Invoke(b, args);
                if (r is IEnumerator e) StartCoroutine(b, e, name);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            catch (ArgumentException ex) { Debug.LogException(ex); }
            return true;
        }
        public static bool SendMessageTo(GameObject go, string method, object value, bool hasArg)
        {
            if (go == null || go.destroyed) return false;
            bool any = false;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.destroyed) any |= hasArg ? Call(b, method, value) : Call(b, method);
            return any;
        }
        /// <summary>Sends a message to every active behaviour in the loaded scenes (as PUN and the engine do for callbacks).</summary>
        public static void SendToAll(string method, params object[] args)
        {
            foreach (var b in AllComponents(false).OfType<MonoBehaviour>().ToList())
                if (!b.destroyed && b.go.activeInHierarchy) Call(b, method, args);
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, methodName = name };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => c.owner == (object)owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
        }
        enum Phase { Frame, Fixed, EndOfFrame }
        static void Advance(Coroutine c)
        {
            c.waitFor = null; c.waitUntil = 0;
            while (!c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case null: c.waitFor = Phase.Frame; return;
                    case WaitForSeconds w: c.waitFor = w; c.waitUntil = Time.time + w.seconds; return;
                    case WaitForFixedUpdate _: c.waitFor = Phase.Fixed; return;
                    case WaitForEndOfFrame _: c.waitFor = Phase.EndOfFrame; return;
                    case Coroutine other: if (other.done) continue; c.waitFor = other; return;
                    case CustomYieldInstruction cy: c.waitFor = cy; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case AsyncOperation op: c.waitFor = op; return;
                    default: c.waitFor = Phase.Frame; return;
                }
            }
        }
        static void Finish(Coroutine c) { c.done = true; coroutines.Remove(c); }
        static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.waitFor)
            {
                case Phase p: return p == phase;
                case WaitForSeconds _: return phase == Phase.Frame && Time.time >= c.waitUntil;
                case Coroutine other: return phase == Phase.Frame && other.done;
                case CustomYieldInstruction cy: return phase == Phase.Frame && !cy.keepWaiting;
                case AsyncOperation op: return phase == Phase.Frame && op.isDone;
                default: return phase == Phase.Frame;
            }
        }
        static void RunCoroutines(Phase phase)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || !Ready(c, phase)) continue;
                if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { Finish(c); continue; }
                Advance(c);
            }
        }

        // ---------- invoke ----------
        internal static void AddInvoke(MonoBehaviour b, string method, float time) => invokes.Add((b, method, Time.time + time));
        internal static void CancelInvoke(MonoBehaviour b, string method) => invokes.RemoveAll(i => i.owner == (object)b && i.method == method);
        static void RunInvokes()
        {
            foreach (var inv in invokes.ToList())
            {
                if (inv.at > Time.time || !invokes.Contains(inv)) continue;
                invokes.Remove(inv);
                if (inv.owner.destroyed) continue;
                if (inv.owner.go.activeInHierarchy) Call(inv.owner, inv.method);
            }
        }

        // ---------- frame loop ----------
        /// <summary>Runs an action on the main thread at the start of the next frame (stand-ins use it for network callbacks).</summary>
        public static void Post(Action a) => mainQueue.Enqueue(a);
        /// <summary>Runs every frame before the scripts' Update (stand-ins use it to service their connections).</summary>
        public static void AddFrameHook(Action a) { if (!frameHooks.Contains(a)) frameHooks.Add(a); }

        static void Each(string message, Func<MonoBehaviour, bool> when)
        {
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && b.started && b.isActiveAndEnabled && when(b)) Call(b, message);
        }

        /// <summary>Advances the game by one frame of dt seconds (unscaled).</summary>
        public static void Step(float dt)
        {
            Time.BeginFrame(dt);
            while (mainQueue.TryDequeue(out var a))
            {
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            foreach (var h in frameHooks.ToList())
            {
                try { h(); } catch (Exception ex) { Debug.LogException(ex); }
            }
            foreach (var b in behaviours.ToList())
                if (!b.destroyed && !b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                inFixed = true;
                try
                {
                    Each("FixedUpdate", b => true);
                    Physics2D.Simulate(Time.fixedDeltaTime);
                    RunCoroutines(Phase.Fixed);
                }
                finally { inFixed = false; }
            }
            Each("Update", b => true);
            RunInvokes();
            RunCoroutines(Phase.Frame);
            Each("LateUpdate", b => true);
            Renderer.SendVisibility();
            GUI.BeginFrame();
            Each("OnGUI", b => true);
            GUI.EndFrame();
            RunCoroutines(Phase.EndOfFrame);
            foreach (var td in timedDestroys.Where(x => x.at <= Time.time).ToList()) { timedDestroys.Remove(td); Destroy(td.obj, 0f); }
            foreach (var o in pendingDestroys.ToList()) DestroyNow(o);
            pendingDestroys.Clear();
            Input.EndFrame();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadSceneNow(s); }
        }

        /// <summary>Sends OnApplicationQuit to every behaviour, as the engine does when the program ends.</summary>
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            // Only the message is sent: unlike Unity on quit, no OnDisable or OnDestroy follows
            // and no object is destroyed.
            SendToAll("OnApplicationQuit");
        }

        /// <summary>Forgets every object, scene and timer (tests start each run from here).</summary>
        public static void Reset()
        {
            foreach (var b in behaviours.Where(b => b.awoken && b.enabledFlag && !b.destroyed && b.go.activeInHierarchy).ToList()) Call(b, "OnDisable");
            foreach (var s in LoadedScenes)
                foreach (var t in s.roots.ToArray().SelectMany(r => r.transform.SelfAndDescendants()))
                {
                    foreach (var c in t.go.components) c.destroyed = true;
                    t.go.destroyed = true;
                }
            active = new SceneData { name = "", buildIndex = -1 };
            ddol = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
            behaviours.Clear(); coroutines.Clear(); invokes.Clear(); timedDestroys.Clear(); pendingDestroys.Clear();
            frameHooks.Clear(); registry.Clear(); order.Clear();
            while (mainQueue.TryDequeue(out _)) { }
            pendingScene = null; building = 0; fixedAccumulator = 0; IsQuitting = false;
            SceneLoaded = null;
            Time.Reset();
            Input.EndFrame();
            Resources.Clear();
            Physics2D.Reset();
            SceneManager.ClearEvents();
        }
        public static string PendingScene => pendingScene;
        public static string ActiveSceneName => active.name;
    }
}
