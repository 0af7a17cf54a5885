// Stand-in for the Unity engine's player loop, Time, Debug, Application, Resources and scenes. PlayerLoop is the host's handle on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly HashSet<Behaviour> awoken = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        private static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedAccumulator;

        internal static void Register(GameObject go) { if (!gameObjects.Contains(go)) gameObjects.Add(go); }
        internal static void Unregister(GameObject go) => gameObjects.RemoveAll(g => ReferenceEquals(g, go));
        internal static List<GameObject> LiveGameObjects() => gameObjects.Where(g => !g.destroyed).ToList();

        /// <summary>Runs one frame of dt seconds: Start, FixedUpdate and physics, Update, LateUpdate, OnGUI, then destruction.</summary>
        public static void Frame(float dt)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += dt * Time.timeScale;
            int steps = 0;
            // At most 8 fixed steps run in one frame, and any time left over stays in
            // fixedAccumulator for later frames. Unity instead limits catch-up through
            // Time.maximumDeltaTime, which this stub does not have.
            while (fixedAccumulator >= Time.fixedDeltaTime && steps < 8)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.inFixedStep = true;
                Broadcast("FixedUpdate");
                PhysicsWorld.Step(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            Broadcast("Update");
            Broadcast("LateUpdate");
            GUIFrame.Run(LiveBehaviours().OfType<MonoBehaviour>().Where(b => HasMessage(b.GetType(), "OnGUI")).ToList(),
                b => Call(b, "OnGUI"));
            Input.EndFrame();
            ProcessDestroyQueue(false);
        }

        /// <summary>Runs frames of dt until the given number of seconds of game time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / dt));
            for (int i = 0; i < n; i++) Frame(dt);
        }

        /// <summary>Quits: OnApplicationQuit on every behaviour, then every object is destroyed.</summary>
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            foreach (GameObject go in LiveGameObjects()) if (go.transform.parent == null) DestroyNow(go);
        }

        /// <summary>Unloads the open scenes (but DontDestroyOnLoad objects and loaded assets), opens a new one by name and lets build fill it.</summary>
        public static void LoadScene(string name, Action build)
        {
            foreach (GameObject go in LiveGameObjects())
                if (go.transform.parent == null && go.sceneHandle.IsScene && go.sceneHandle != SceneManager.DontDestroyOnLoadHandle) DestroyNow(go);
            SceneManager.Open(name);
            build?.Invoke();
        }

        /// <summary>
        /// Lets build make objects outside any scene, as the game's loaded assets are: the player loop runs none of their
        /// messages, only Resources.FindObjectsOfTypeAll finds them, and Instantiate puts a copy into the active scene.
        /// </summary>
        public static T LoadAsset<T>(Func<T> build)
        {
            SceneHandle active = SceneManager.ActiveHandle;
            SceneManager.ActiveHandle = default;
            try
            {
                return build();
            }
            finally
            {
                SceneManager.ActiveHandle = active;
            }
        }

        private static void RunStarts()
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (started.Contains(b) || !(b is MonoBehaviour)) continue;
                started.Add(b);
                Call(b, "Start");
            }
        }

        private static List<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || !go.scene.IsValid()) continue;
                foreach (Component c in go.ComponentsInternal.ToArray())
                    if (c is Behaviour b && !b.destroyed && b.enabled) list.Add(b);
            }
            return list;
        }

        private static void Broadcast(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (!(b is MonoBehaviour) || !b.isActiveAndEnabled) continue;
                if (message == "Update" || message == "LateUpdate" || message == "FixedUpdate")
                {
                    if (!started.Contains(b)) { started.Add(b); Call(b, "Start"); }
                }
                Call(b, message);
            }
        }

        internal static bool HasMessage(Type t, string name) => FindMessage(t, name, 0) != null;

        private static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            var key = (type, name + "/" + argCount);
            if (messageCache.TryGetValue(key, out MethodInfo mi)) return mi;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
                if (mi != null) break;
            }
            messageCache[key] = mi;
            return mi;
        }

        internal static void Call(Behaviour b, string message, object arg = null, bool hasArg = false)
        {
            MethodInfo mi = FindMessage(b.GetType(), message, hasArg ? 1 : 0) ?? (hasArg ? FindMessage(b.GetType(), message, 0) : null);
            if (mi == null) return;
            try
            {
                mi.Invoke(b, mi.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Sends a message with one argument (trigger and collision messages, SendMessage).</summary>
        internal static void Invoke(MonoBehaviour b, string message, object arg)
        {
            if (b == null) return;
            Call(b, message, arg, arg != null);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b)) return;
            if (!b.gameObject.activeInHierarchy || !b.gameObject.scene.IsValid()) return;
            awoken.Add(b);
            if (b is MonoBehaviour) Call(b, "Awake");
            if (b.isActiveAndEnabled && b is MonoBehaviour) Call(b, "OnEnable");
        }

        internal static void ActivationChanged(List<(Behaviour, bool)> before)
        {
            foreach (var (b, was) in before)
            {
                if (b.destroyed || !(b is MonoBehaviour) || !b.gameObject.scene.IsValid()) continue;
                if (!awoken.Contains(b) && b.gameObject.activeInHierarchy) { awoken.Add(b); Call(b, "Awake"); }
                bool now = b.isActiveAndEnabled;
                if (!was && now) Call(b, "OnEnable");
                else if (was && !now) Call(b, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (destroyQueue.Any(e => ReferenceEquals(e.obj, obj))) return;
            destroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        private static void ProcessDestroyQueue(bool all)
        {
            var due = destroyQueue.Where(e => all || e.due <= Time.time).ToList();
            destroyQueue.RemoveAll(e => all || e.due <= Time.time);
            foreach (var e in due) DestroyNow(e.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.OnDestroyedByEngine();
                return;
            }
            if (obj is Transform) { DestroyNow(((Component)obj).gameObject); return; }
            if (obj is Component c) { DestroyComponent(c); return; }
            obj.OnDestroyedByEngine();
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b && b is MonoBehaviour)
            {
                if (b.isActiveAndEnabled) Call(b, "OnDisable");
                if (awoken.Contains(b)) Call(b, "OnDestroy");
                awoken.Remove(b);
                started.Remove(b);
            }
            c.OnDestroyedByEngine();
            if (!(c is Transform)) c.gameObject?.RemoveComponent(c);
        }
    }

    public static class Time
    {
        private static float frameDelta, frameUnscaledDelta;
        internal static bool inFixedStep;

        internal static void BeginFrame(float dt)
        {
            frameUnscaledDelta = dt;
            frameDelta = dt * timeScale;
            unscaledTime += dt;
            time += frameDelta;
        }

        /// <summary>
        /// This value stays at the frame's time during fixed steps. Unity, when read inside
        /// FixedUpdate, returns Time.fixedTime instead.
        /// </summary>
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime => inFixedStep ? fixedDeltaTime : frameDelta;
        public static float unscaledDeltaTime => frameUnscaledDelta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        // Real time here is the host's simulated time, so scripted frames behave as real frames would.
        public static float realtimeSinceStartup => unscaledTime;
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Application.Emit(message?.ToString() ?? "Null", LogType.Log);
        public static void LogWarning(object message) => Application.Emit(message?.ToString() ?? "Null", LogType.Warning);
        public static void LogError(object message) => Application.Emit(message?.ToString() ?? "Null", LogType.Error);
        /// <summary>
        /// The exception's stack trace is appended to the message text here, whereas Unity passes
        /// it to logMessageReceived as the separate stackTrace argument.
        /// </summary>
        public static void LogException(Exception e) => Application.Emit(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace, LogType.Exception);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Emit(string text, LogType type)
        {
            // Subscribers always get an empty stack trace here, where Unity passes the captured
            // one. With no subscriber, the text goes to standard output rather than to any log
            // file.
            if (logMessageReceived != null) logMessageReceived(text, "", type);
            else Console.WriteLine(text);
        }

        private static string dataDir;

        /// <summary>The folder the host chose (HOST_DATA_DIR), else a temporary one.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (dataDir == null)
                {
                    dataDir = Environment.GetEnvironmentVariable("HOST_DATA_DIR");
                    if (string.IsNullOrEmpty(dataDir)) dataDir = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
                    Directory.CreateDirectory(dataDir);
                }
                return dataDir;
            }
        }

        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This is always the fixed string "1.0". Unity returns the application version set in the
        /// project's Player Settings.
        /// </summary>
        public static string version => "1.0";

        /// <summary>URLs are not opened here; the request is logged.</summary>
        public static void OpenURL(string url) => Emit("[Application] OpenURL " + url, LogType.Log);

        public static void Quit()
        {
            PlayerLoop.Quit();
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.AllLiveObjects(typeof(T)).Cast<T>().ToArray();
    }
}

namespace UnityEngine.SceneManagement
{
    internal struct SceneHandle : IEquatable<SceneHandle>
    {
        internal int Id;
        internal SceneHandle(int id) { Id = id; }
        internal bool IsScene => Id != 0;
        public bool Equals(SceneHandle o) => o.Id == Id;
        public override bool Equals(object o) => o is SceneHandle h && h.Id == Id;
        public override int GetHashCode() => Id;
        public static bool operator ==(SceneHandle a, SceneHandle b) => a.Id == b.Id;
        public static bool operator !=(SceneHandle a, SceneHandle b) => a.Id != b.Id;
    }

    public struct Scene
    {
        internal SceneHandle Handle;
        internal Scene(SceneHandle h) { Handle = h; }
        public string name => SceneManager.NameOf(Handle);
        public bool isLoaded => SceneManager.IsOpen(Handle);
        public bool IsValid() => Handle.Id != 0;

        public override bool Equals(object o) => o is Scene s && s.Handle == Handle;
        public override int GetHashCode() => Handle.Id;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<int, string> open = new Dictionary<int, string> { { 1, "" } };
        private static int nextId = 2;
        internal static readonly SceneHandle DontDestroyOnLoadHandle = new SceneHandle(-1);
        internal static SceneHandle ActiveHandle = new SceneHandle(1);

        internal static string NameOf(SceneHandle h) => h == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : open.TryGetValue(h.Id, out string n) ? n : "";
        internal static bool IsOpen(SceneHandle h) => h == DontDestroyOnLoadHandle || open.ContainsKey(h.Id);

        internal static void Open(string name)
        {
            open.Clear();
            int id = nextId++;
            open[id] = name;
            ActiveHandle = new SceneHandle(id);
        }

        public static Scene GetActiveScene() => new Scene(ActiveHandle);
        public static int sceneCount => open.Count;
        public static Scene GetSceneAt(int index) => new Scene(new SceneHandle(open.Keys.ElementAt(index)));
    }
}
