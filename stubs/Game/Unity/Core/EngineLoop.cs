// Stand-in for Unity's player loop, Time, Application, Debug and the scene's root list. One loop drives
// everything: each step runs pending Starts, FixedUpdate at a 0.02 s step, Update, LateUpdate, then the
// destroys that are due. Game stand-ins report what happened through EngineLoop.Report.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<GameObject> roots = new List<GameObject>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        /// <summary>Kind and text of everything the game reports; with no listener it goes to the console.</summary>
        public static event Action<string, string> reported;

        public static void Report(string kind, string text)
        {
            if (reported != null) reported(kind, text);
            else Console.WriteLine("[" + kind + "] " + text);
        }

        public static void Run(float seconds)
        {
            int steps = Mathf.RoundToInt(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++) Step();
        }

        public static void Step()
        {
            Time.frameCount++;
            // Time advances by the fixed step every step whatever timeScale holds, unlike Unity,
            // where timeScale scales Time.time and deltaTime.
            Time.time += Time.fixedDeltaTime;
            RunStarts();
            // Exactly one FixedUpdate runs per Update here, whereas Unity runs as many fixed steps
            // per frame as the elapsed time calls for, possibly none.
            Send("FixedUpdate");
            RunStarts();
            Send("Update");
            Send("LateUpdate");
            for (int i = 0; i < pendingDestroys.Count; i++)
            {
                if (pendingDestroys[i].Value > Time.time + 1e-4f) continue;
                Object o = pendingDestroys[i].Key;
                pendingDestroys.RemoveAt(i--);
                DestroyNow(o);
            }
        }

        /// <summary>Destroys every scene object; objects with hide flags (prefab holders, managers, plug-ins) stay.</summary>
        public static void ResetScene()
        {
            foreach (GameObject root in roots.ToArray())
                if (root && root.hideFlags == HideFlags.None) DestroyNow(root);
            pendingDestroys.Clear();
        }

        internal static IEnumerable<Component> AllComponents() => components.ToArray();
        internal static IEnumerable<GameObject> Roots() => roots.ToArray();
        internal static void AddRoot(GameObject go) => roots.Add(go);
        internal static void RemoveRoot(GameObject go) => roots.Remove(go);
        internal static void Register(Component c) => components.Add(c);

        private static void RunStarts()
        {
            foreach (Component c in components.ToArray())
            {
                if (c.started || !Live(c)) continue;
                c.started = true;
                Call(c, "Start");
            }
        }

        private static void Send(string message)
        {
            foreach (Component c in components.ToArray())
                if (c.started && Live(c)) Call(c, message);
        }

        private static bool Live(Component c) =>
            !c.destroyed && c.awoken && c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);

        private static void Call(Component c, string message)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue(type, out var table))
            {
                table = new Dictionary<string, MethodInfo>();
                foreach (string m in new[] { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" })
                    for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                    {
                        MethodInfo info = t.GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, Type.EmptyTypes, null);
                        if (info != null) { table[m] = info; break; }
                    }
                messages[type] = table;
            }
            if (!table.TryGetValue(message, out MethodInfo method)) return;
            try
            {
                method.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Report("error", type.Name + "." + message + " on " + c.name + ": " + e.InnerException);
            }
        }

        internal static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (!c.destroyed && !c.enableCalled && (!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy)
            {
                c.enableCalled = true;
                Call(c, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (!c.enableCalled) return;
            c.enableCalled = false;
            Call(c, "OnDisable");
        }

        /// <summary>Runs the messages for an object whose activeInHierarchy changed, and for its children.</summary>
        internal static void Propagate(GameObject go, bool nowActive)
        {
            foreach (Component c in go.ComponentList().ToArray())
            {
                if (c.destroyed) continue;
                if (nowActive) Activate(c);
                else Deactivate(c);
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Propagate(child.gameObject, nowActive);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!obj) return;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + Mathf.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Propagate(go, false);
                Transform parent = go.transform.parent;
                if (parent != null) parent.RemoveChild(go.transform);
                else RemoveRoot(go);
                Tear(go);
            }
            else if (obj is Transform t)
            {
                Report("error", "Destroying the Transform of " + t.name + " is not permitted.");
            }
            else if (obj is Component c)
            {
                if (c.gameObject.activeInHierarchy) Deactivate(c);
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                c.gameObject.Detach(c);
                components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void Tear(GameObject go)
        {
            foreach (Transform child in go.transform) Tear(child.gameObject);
            foreach (Component c in go.ComponentList().ToArray())
            {
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                components.Remove(c);
            }
            go.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float fixedTime => time;
        public static float deltaTime => fixedDeltaTime;
        public static float unscaledDeltaTime => fixedDeltaTime;
        /// <summary>
        /// The step is fixed at 0.02 and cannot be set, unlike Unity, where 0.02 is only the
        /// default and fixedDeltaTime is writable.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        /// <summary>
        /// The value is stored, but nothing in this loop reads it.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// Both flags are constants here, unlike Unity, where they reflect how the player was
        /// launched.
        /// </summary>
        public static bool isBatchMode => false;
        public static bool isPlaying => true;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go through Report with kind "log" instead of Unity's log, and warnings and
        /// errors keep that kind, marked only by their text prefix.
        /// </summary>
        public static void Log(object message) => EngineLoop.Report("log", "[Info:Unity] " + message);
        public static void LogWarning(object message) => EngineLoop.Report("log", "[Warning:Unity] " + message);
        public static void LogError(object message) => EngineLoop.Report("log", "[Error:Unity] " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>
        /// Every scene is named "stage" here, unlike Unity, which gives the loaded scene's own
        /// name.
        /// </summary>
        public string name => "stage";

        public GameObject[] GetRootGameObjects()
        {
            var found = new System.Collections.Generic.List<GameObject>();
            foreach (GameObject go in EngineLoop.Roots())
                if (go && go.hideFlags == HideFlags.None) found.Add(go);
            return found.ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();
    }
}

namespace Unity.Profiling
{
    // Stand-in for Unity's profiler marker (src imports the namespace only).
    public struct ProfilerMarker
    {
        /// <summary>
        /// The name is ignored and the marker records nothing, unlike Unity's profiler marker.
        /// </summary>
        public ProfilerMarker(string name) { }
    }
}
