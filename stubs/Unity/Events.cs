// Stand-in for the engine's (Unity's) UnityEvent: persistent calls (target object + method name), which the host uses
// to wire buttons in the scenes it builds and which Instantiate re-points into the copy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates UnityEvent with persistent calls only, invoked by reflection and copied by CloneFor
    /// with remapped targets, plus a SceneManager that has one active scene taken from
    /// StubEngine.Engine.
    /// </summary>
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        internal sealed class Persistent { public object target; public string method; public object arg; public bool hasArg; }
        internal List<Persistent> persistent = new List<Persistent>();

        /// <summary>Adds a call wired in the scene: target's method by name, with an optional fixed argument.</summary>
        public void AddPersistentListener(Object target, string method) => persistent.Add(new Persistent { target = target, method = method });
        public void AddPersistentListener(Object target, string method, object arg) => persistent.Add(new Persistent { target = target, method = method, arg = arg, hasArg = true });

        protected void InvokePersistent(object dynamicArg, bool hasDynamic)
        {
            foreach (var p in persistent.ToList())
            {
                if (p.target is Object o && !o) continue;
                object[] args = p.hasArg ? new[] { p.arg } : hasDynamic ? new[] { dynamicArg } : new object[0];
                // Matches a method only by name and argument count, then falls back to a
                // parameterless one; Unity matches a persistent call by parameter type.
                var m = p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(mi => mi.Name == p.method && mi.GetParameters().Length == args.Length)
                    ?? p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(mi => mi.Name == p.method && mi.GetParameters().Length == 0);
                if (m == null) { Debug.LogError("Missing method " + p.method + " on " + p.target); continue; }
                if (m.GetParameters().Length == 0) args = new object[0];
                try { m.Invoke(p.target, args); }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
        }
        internal UnityEventBase CloneFor(Func<object, object> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.persistent = persistent.Select(p => new Persistent { target = remap(p.target), method = p.method, arg = p.arg is Object ? remap(p.arg) : p.arg, hasArg = p.hasArg }).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent(null, false);
        }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 v)
        {
            InvokePersistent(v, true);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using StubEngine;
    using UnityEngine.Events;

    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly SceneData data;
        internal Scene(SceneData d) { data = d; }
        public string name => data?.name ?? "";
        public int buildIndex => data?.buildIndex ?? -1;
        public string path => data == null ? "" : "Assets/Scenes/" + data.name + ".unity";
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, LoadSceneMode.Single);
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        public static Scene GetActiveScene() => new Scene(Engine.ActiveScene);
        /// <summary>
        /// Always one scene here, and GetSceneAt ignores its index; Unity returns the scene at that
        /// index and throws when the index is out of range.
        /// </summary>
        public static int sceneCount => 1;
        public static Scene GetSceneAt(int i) => new Scene(Engine.ActiveScene);
        public static void LoadScene(string name) => Engine.RequestLoad(name);
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; }
    }
}
