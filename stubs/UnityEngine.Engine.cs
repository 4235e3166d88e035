// Stand-in for the engine's (Unity's) player loop. Engine is not an engine API: the example and the
// tests call it to load scenes and run frames, as the engine itself would.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The frame loop and the world it runs: scenes, messages, Invokes, coroutines, physics and
    /// deferred destroys, at 60 frames a second paced to real time.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Game time advances by exactly FrameTime every frame, however long the frame really took,
        /// whereas Unity's time follows the real duration of each frame.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        const double Epsilon = 1e-6;

        /// <summary>Scene builders by scene name; each builds its scene in code.</summary>
        public static Dictionary<string, Action> Scenes { get; } = new Dictionary<string, Action>();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Timed> invokes = new List<Timed>();
        static readonly List<Timed> coroutines = new List<Timed>();
        static readonly List<(Object target, double at)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static double now;
        static int building;
        static FrameContext context = new FrameContext();

        /// <summary>A pending Invoke (method) or coroutine (routine) of a behaviour, due at a game time.</summary>
        internal sealed class Timed
        {
            internal readonly MonoBehaviour owner;
            internal readonly string method;
            internal readonly IEnumerator routine;
            internal double at;

            internal Timed(MonoBehaviour owner, string method, IEnumerator routine, double at)
            {
                this.owner = owner;
                this.method = method;
                this.routine = routine;
                this.at = at;
            }
        }

        /// <summary>Runs await continuations inside frames, on the loop's thread, as the engine does.</summary>
        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            internal void RunPosted()
            {
                for (int n = posted.Count; n > 0 && posted.TryDequeue(out var item); n--)
                {
                    Guard(() => item.callback(item.state));
                }
            }
        }

        /// <summary>Runs frames for the given game time, never ahead of real time.</summary>
        public static void Run(float seconds)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            var clock = Stopwatch.StartNew();
            for (int i = 1; i <= frames; i++)
            {
                Frame();
                double ahead = i * FrameTime - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(ahead));
                }
            }
        }

        /// <summary>Destroys everything, kept objects included, and clears the stand-ins' state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
            {
                DestroyNow(go);
            }
            objects.Clear();
            invokes.Clear();
            coroutines.Clear();
            destroys.Clear();
            Physics.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
            Unity.Services.Authentication.AuthenticationService.Reset();
            Unity.Services.Lobbies.LobbyService.Reset();
            Unity.Services.Relay.RelayService.Reset();
            Solana.Unity.SDK.WalletBase.Reset();
            now = 0;
            building = 0;
            context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Destroys all but the kept objects, then builds the named scene.</summary>
        internal static void LoadScene(string name)
        {
            // The old scene's objects are destroyed, with their OnDestroy calls, and the new scene
            // is built all within this call, whereas a single-mode scene load in Unity completes
            // in the next frame.
            foreach (GameObject go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
            {
                DestroyNow(go);
            }
            building++;
            try
            {
                Scenes[name]();
            }
            finally
            {
                building--;
            }
            // The engine fills a scene's fields before any Awake, so Awake waits for the builder.
            foreach (MonoBehaviour mb in SceneObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList())
            {
                TryAwake(mb);
            }
        }

        /// <summary>Makes an object kept out of the scene: not found, not updated, only cloned.</summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.isPrefab = true;
            return prefab;
        }

        internal static bool InScene(GameObject go) => !go.destroyed && !go.transform.root.gameObject.destroyed && !go.transform.root.gameObject.isPrefab;

        internal static List<GameObject> SceneObjects() => objects.Where(InScene).ToList();

        static List<MonoBehaviour> Running() =>
            SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();

        static bool Runs(MonoBehaviour mb) => !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;

        static void Frame()
        {
            now += FrameTime;
            Input.BeginFrame();
            context.RunPosted();
            foreach (MonoBehaviour mb in Running().Where(m => m.awoken && !m.started))
            {
                if (Runs(mb))
                {
                    mb.started = true;
                    // A Start declared to return IEnumerator only creates its iterator here, so
                    // its body never runs, whereas Unity runs such a Start as a coroutine.
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in Running().Where(m => m.started))
            {
                if (Runs(mb))
                {
                    Send(mb, "Update");
                }
            }
            foreach (Timed invoke in invokes.Where(i => i.at <= now + Epsilon).ToList())
            {
                invokes.Remove(invoke);
                if (!invoke.owner.destroyed)
                {
                    Send(invoke.owner, invoke.method);
                }
            }
            foreach (Timed routine in coroutines.Where(c => c.at <= now + Epsilon).ToList())
            {
                coroutines.Remove(routine);
                if (!routine.owner.destroyed && routine.owner.gameObject.activeInHierarchy)
                {
                    Step(routine);
                }
            }
            // Physics steps once a frame here, after Update, Invokes and coroutines, whereas Unity
            // runs its fixed-timestep physics and FixedUpdate before Update, as many times as the
            // elapsed time calls for, including none.
            Physics.Step();
            foreach (var destroy in destroys.Where(d => d.at <= now + Epsilon).ToList())
            {
                destroys.Remove(destroy);
                DestroyNow(destroy.target);
            }
        }

        /// <summary>Runs a coroutine to its next yield and schedules the step after.</summary>
        internal static void Step(Timed routine)
        {
            bool more = false;
            Guard(() => more = routine.routine.MoveNext());
            if (more)
            {
                // A null yield resumes on the next frame, never the current one.
                routine.at = now + (routine.routine.Current is WaitForSeconds wait ? wait.seconds : Epsilon * 10);
                coroutines.Add(routine);
            }
        }

        internal static void AwakeTree(GameObject root)
        {
            foreach (MonoBehaviour mb in root.Tree().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList())
            {
                TryAwake(mb);
            }
        }

        internal static void TryAwake(MonoBehaviour mb)
        {
            if (!mb.awoken && building == 0 && InScene(mb.gameObject) && mb.gameObject.activeInHierarchy)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
        }

        /// <summary>Calls a message method by name, at any access level, logging what it throws.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            if (!methods.TryGetValue((mb.GetType(), message), out MethodInfo method))
            {
                for (Type type = mb.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                }
                methods[(mb.GetType(), message)] = method;
            }
            if (method != null)
            {
                Guard(() => method.Invoke(mb, args));
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void ScheduleDestroy(Object target, float seconds)
        {
            if (target)
            {
                destroys.Add((target, now + seconds));
            }
        }

        static void DestroyNow(Object target)
        {
            if (!target)
            {
                return;
            }
            if (target is GameObject go)
            {
                go.transform.SetParent(null, false);
                foreach (GameObject g in go.Tree().ToList())
                {
                    foreach (Component c in g.components.ToList())
                    {
                        DestroyComponent(c);
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                DestroyComponent(component);
            }
        }

        static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour mb && mb.awoken)
            {
                Send(mb, "OnDestroy");
            }
            component.destroyed = true;
        }

        /// <summary>
        /// Clones a whole hierarchy: each component a new instance of its type, then its public and
        /// [SerializeField] fields copied, references into the hierarchy pointing at the clone's own.
        /// </summary>
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            AwakeTree(clone);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.active = source.activeSelf;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component component in source.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType());
                clone.Attach(copy);
                map[component] = copy;
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.Attributes.HasFlag(FieldAttributes.NotSerialized) || (!engineType && !field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
                    {
                        continue;
                    }
                    object value = field.GetValue(source);
                    // Only value types, strings, engine objects and generic lists of engine
                    // objects are copied here. An array, another kind of list or a serializable
                    // plain class keeps whatever the new instance's initializer gave it, whereas
                    // Unity's Instantiate copies those fields too.
                    if (field.FieldType.IsValueType || field.FieldType == typeof(string))
                    {
                        field.SetValue(target, value);
                    }
                    else if (typeof(Object).IsAssignableFrom(field.FieldType))
                    {
                        field.SetValue(target, Map(value, map));
                    }
                    else if (value is IList list && field.FieldType.IsGenericType && typeof(Object).IsAssignableFrom(field.FieldType.GetGenericArguments()[0]))
                    {
                        var copy = (IList)Activator.CreateInstance(field.FieldType);
                        foreach (object item in list)
                        {
                            copy.Add(Map(item, map));
                        }
                        field.SetValue(target, copy);
                    }
                }
            }
        }

        static object Map(object value, Dictionary<Object, Object> map) =>
            value is Object o && map.TryGetValue(o, out Object mapped) ? mapped : value;
    }
}
