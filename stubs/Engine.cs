// Stand-in for the Unity engine, written for this project from its callers: the host's side of the
// engine (the frame loop, messages, Invoke, coroutines, destroys and scene loads). Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.AI;

namespace UnityEngine
{
    /// <summary>
    /// What Unity's player does for a game: whoever runs the game (example/ or a test) loads a
    /// scene through SceneManager and calls Frame once per frame with the keys held in it.
    /// </summary>
    public static class Engine
    {
        /// <summary>Game seconds in one frame at timeScale 1.</summary>
        public const float FrameStep = 0.05f;
        const double Epsilon = 1e-4;

        class Scheduled
        {
            public Object target;
            public string method;
            public double due;
        }

        static readonly List<GameObject> scene = new List<GameObject>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Scheduled> delayedDestroys = new List<Scheduled>();
        static readonly List<Scheduled> invokes = new List<Scheduled>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene = "";
        static string pendingLoad;
        static bool loading, inFrame;
        static int frameCount;

        /// <summary>Runs one frame: Start, the host's input events (button clicks), Update, the
        /// navigation agents, due Invokes and coroutines, LateUpdate, then destroys and scene loads.</summary>
        public static void Frame(IEnumerable<KeyCode> held = null, Action events = null)
        {
            inFrame = true;
            frameCount++;
            Time.Advance(FrameStep);
            Input.Hold(held);
            foreach (MonoBehaviour b in Behaviours())
            {
                if (!Ready(b) || b.started) continue;
                b.started = true;
                Send(b, "Start");
            }
            events?.Invoke();
            foreach (MonoBehaviour b in Behaviours())
                if (Ready(b) && b.started) Send(b, "Update");
            foreach (NavMeshAgent agent in Object.FindObjectsOfType<NavMeshAgent>())
                if (agent.enabled) agent.Move(Time.deltaTime);
            RunInvokes();
            RunCoroutines();
            foreach (MonoBehaviour b in Behaviours())
                if (Ready(b) && b.started) Send(b, "LateUpdate");
            foreach (Scheduled d in delayedDestroys.ToList())
            {
                if (!Due(d.due)) continue;
                delayedDestroys.Remove(d);
                destroyQueue.Add(d.target);
            }
            FlushDestroys();
            inFrame = false;
            if (pendingLoad != null)
            {
                string name = pendingLoad;
                pendingLoad = null;
                Load(name);
            }
        }

        /// <summary>Takes a scene object out of the scene, children too, as a prefab: it gets no
        /// messages and no Find finds it. Call it while a scene is being built.</summary>
        public static void MakePrefab(GameObject prefab)
        {
            foreach (GameObject go in prefab.transform.Hierarchy())
            {
                go.isAsset = true;
                scene.Remove(go);
            }
        }

        /// <summary>Destroys every object, kept ones too, and sets the clock back, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject root in Roots()) DestroyNow(root);
            destroyQueue.Clear();
            delayedDestroys.Clear();
            invokes.Clear();
            coroutines.Clear();
            pendingLoad = null;
            activeScene = "";
            frameCount = 0;
            Time.Reset();
            Input.Hold(null);
        }

        internal static List<GameObject> SceneObjects() => scene.ToList();

        static List<GameObject> Roots() => scene.Where(go => go.transform.parent == null).ToList();

        static List<MonoBehaviour> Behaviours() =>
            scene.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();

        static bool Ready(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        static bool Due(double due) => Time.now + Epsilon >= due;

        internal static bool InScene(GameObject go) => !go.isAsset && scene.Contains(go);

        internal static void Register(GameObject root)
        {
            if (root.transform.parent != null && root.transform.parent.gameObject.isAsset)
            {
                MakePrefab(root);
                return;
            }
            scene.AddRange(root.transform.Hierarchy());
            Activated(root);
        }

        /// <summary>Awake for the behaviours below go that are now alive; during a scene load they
        /// wait until the whole scene is built.</summary>
        internal static void Activated(GameObject go)
        {
            if (loading || !InScene(go)) return;
            foreach (GameObject o in go.transform.Hierarchy())
                if (o.activeInHierarchy)
                    foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToList()) Awake(b);
        }

        internal static void Wake(Component component)
        {
            if (component is MonoBehaviour b && !loading && component.gameObject.activeInHierarchy && InScene(component.gameObject)) Awake(b);
        }

        static void Awake(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Send(b, "Awake");
        }

        /// <summary>Calls a message method, private ones too, as the engine does; an exception is
        /// printed and the frame goes on.</summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            if (method == null) return;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine($"[Exception] {e.InnerException}");
            }
        }

        static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            if (messages.TryGetValue((type, name, parameters), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            return messages[(type, name, parameters)] = found;
        }

        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                if (Ready(b)) Send(b, message, arg);
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            if (FindMethod(target.GetType(), method, 0) == null)
                Debug.LogError($"Trying to Invoke method: {target.GetType().Name}.{method} couldn't be called.");
            else
                invokes.Add(new Scheduled { target = target, method = method, due = Time.now + delay });
        }

        internal static void CancelInvokes(MonoBehaviour target, string method = null) =>
            invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (Scheduled call in invokes.ToList())
            {
                if (!invokes.Contains(call) || !Due(call.due)) continue;
                invokes.Remove(call);
                if (!call.target.destroyed) Send((MonoBehaviour)call.target, call.method);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => coroutines.RemoveAll(c => ReferenceEquals(c.owner, owner));

        /// <summary>Runs a coroutine to its next yield: null waits a frame, WaitForSeconds game time.</summary>
        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Exception] {e}");
                more = false;
            }
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            c.resumeFrame = frameCount + 1;
            c.resumeAt = c.routine.Current is WaitForSeconds wait ? Time.now + wait.seconds : 0;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!coroutines.Contains(c)) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy)
                    coroutines.Remove(c);
                else if (frameCount >= c.resumeFrame && Due(c.resumeAt))
                    Step(c);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null) return;
            if (delay > 0) delayedDestroys.Add(new Scheduled { target = obj, due = Time.now + delay });
            else destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        /// <summary>Destroys at once; a GameObject takes its children and components with it, and
        /// each behaviour that woke gets OnDestroy.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed || obj is Transform) return;
            if (obj is GameObject go)
            {
                List<GameObject> all = go.transform.Hierarchy().ToList();
                foreach (GameObject o in all)
                    foreach (MonoBehaviour b in o.components.OfType<MonoBehaviour>().ToList())
                        if (b.awoken && !b.destroyed) Send(b, "OnDestroy");
                go.transform.Attach(null);
                foreach (GameObject o in all)
                {
                    o.destroyed = true;
                    scene.Remove(o);
                    foreach (Component c in o.components) c.destroyed = true;
                }
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour b && b.awoken) Send(b, "OnDestroy");
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        internal static void RequestLoad(string name)
        {
            if (inFrame) pendingLoad = name;
            else Load(name);
        }

        /// <summary>Destroys the scene's objects but the kept ones, builds the named scene with all
        /// its fields set, then wakes it.</summary>
        static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            foreach (GameObject root in Roots())
                if (!root.persistent) DestroyNow(root);
            activeScene = name;
            loading = true;
            try
            {
                build();
            }
            finally
            {
                loading = false;
            }
            foreach (GameObject root in Roots()) Activated(root);
            FlushDestroys();
        }
    }
}
