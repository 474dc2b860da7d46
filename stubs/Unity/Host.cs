// Part of the Unity stand-in (Unity can't be had here): the player loop. It runs the scripts'
// messages frame by frame in real time, the coroutines, destruction and scene loads. Scenes are
// registered by name with the code that builds them, as the editor's scene files would be.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        private static int _handles;
        public readonly string Name;
        public readonly int Handle = ++_handles;
        public readonly List<GameObject> Roots = new List<GameObject>();
        public bool Loaded;
        public SceneData(string name) { Name = name; }
    }

    public static class Host
    {
        private static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly List<Routine> _routines = new List<Routine>();
        private static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private static SceneData _active = new SceneData("");
        private static SceneData _loading;
        private static string _pendingScene;
        private static AsyncOperation _pendingOperation;
        private static double _lastFrame;
        private static int _wakeBlocked;

        /// <summary>Tags and layers as the project's settings would define them.</summary>
        public static readonly HashSet<string> Tags = new HashSet<string> { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        public static readonly string[] Layers = new string[32];
        /// <summary>Frames a second the loop aims at.</summary>
        public static int FrameRate = 60;
        public static bool QuitRequested { get; internal set; }
        /// <summary>What Debug printed, for whoever drives the host from code.</summary>
        public static readonly List<string> Log = new List<string>();
        public static bool EchoLog = true;

        internal static bool BuildingPrefab;
        internal static SceneData SceneForNewObjects => _loading ?? _active;
        internal static SceneData ActiveScene => _active;
        internal static double Now => _clock.Elapsed.TotalSeconds;

        static Host()
        {
            Layers[0] = "Default"; Layers[1] = "TransparentFX"; Layers[2] = "Ignore Raycast"; Layers[4] = "Water"; Layers[5] = "UI";
        }

        public static void RegisterScene(string name, Action build) => _scenes[name] = build;
        public static bool HasScene(string name) => _scenes.ContainsKey(name);

        /// <summary>Builds an asset: objects made inside build belong to no scene and get no messages.</summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            bool before = BuildingPrefab;
            BuildingPrefab = true;
            try
            {
                var go = new GameObject(name);
                build(go);
                return go;
            }
            finally { BuildingPrefab = before; }
        }

        /// <summary>Runs the start-up methods and loads the first scene, as pressing Play does.</summary>
        public static void Start(string firstScene)
        {
            QuitRequested = false;
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            LoadNow(firstScene, null);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        private static void RunInitializers(RuntimeInitializeLoadType when)
        {
            var seen = new HashSet<Assembly>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                if (!seen.Add(a) || a.IsDynamic) continue;
                AssemblyName[] refs = a.GetReferencedAssemblies();
                if (!refs.Any(r => r.Name == typeof(Host).Assembly.GetName().Name)) continue;
                foreach (AssemblyName r in refs)
                {
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
                foreach (Type t in a.GetTypes())
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } attr && attr.loadType == when)
                            Invoke(null, m, Array.Empty<object>());
            }
        }

        /// <summary>One frame: starts, fixed steps, updates, coroutines, late updates, rendering, then destruction and scene loads.</summary>
        public static void Frame()
        {
            double frame = 1.0 / Math.Max(1, FrameRate);
            double wait = _lastFrame + frame - Now;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = Now;
            Time.Advance((float)Math.Min(now - _lastFrame, Time.maximumDeltaTime));
            _lastFrame = now;

            foreach (MonoBehaviour b in _behaviours.ToList())
            {
                if (b._started || !b._awoken || b._destroyed || !b.isActiveAndEnabled) continue;
                b._started = true;
                Call(b, "Start");
            }
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixedStep();
                Each("FixedUpdate");
                if (Physics.simulationMode == SimulationMode.FixedUpdate) Physics.Simulate(Time.fixedDeltaTime);
                Time.EndFixedStep();
            }
            Each("Update");
            RunRoutines();
            Each("LateUpdate");
            Camera.RenderAll();
            EndOfFrame();
            Input.EndFrame();
            Time.frameCount++;
        }

        /// <summary>Runs frames for this many seconds of real time.</summary>
        public static void Wait(float seconds)
        {
            double until = Now + seconds;
            do Frame(); while (Now < until && !QuitRequested);
        }

        /// <summary>Runs frames until the condition holds or the time runs out; tells which.</summary>
        public static bool WaitUntil(Func<bool> condition, float seconds)
        {
            double until = Now + seconds;
            while (!condition())
            {
                if (Now >= until || QuitRequested) return false;
                Frame();
            }
            return true;
        }

        private static void Each(string message)
        {
            foreach (MonoBehaviour b in _behaviours.ToList())
                if (b._started && !b._destroyed && b.isActiveAndEnabled) Call(b, message);
        }

        private static void EndOfFrame()
        {
            while (_toDestroy.Count > 0)
            {
                Object[] batch = _toDestroy.ToArray();
                _toDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (_pendingScene != null)
            {
                string name = _pendingScene;
                AsyncOperation op = _pendingOperation;
                _pendingScene = null;
                _pendingOperation = null;
                LoadNow(name, op);
            }
        }

        // ---- messages --------------------------------------------------------------------------

        internal static MethodInfo Message(Type type, string name, int args = 0)
        {
            if (_messages.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            return _messages[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour b, string name, params object[] args)
        {
            MethodInfo m = Message(b.GetType(), name, args.Length);
            if (m != null) Invoke(b, m, args);
        }

        private static void Invoke(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---- lifecycle -------------------------------------------------------------------------

        internal static void Track(MonoBehaviour b) => _behaviours.Add(b);

        internal static void Register(MonoBehaviour b)
        {
            if (_wakeBlocked == 0 && !b.gameObject._asset && b.gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(MonoBehaviour b)
        {
            if (b._destroyed) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b._onEnabled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour b)
        {
            if (!b._onEnabled) return;
            b._onEnabled = false;
            Call(b, "OnDisable");
        }

        private static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform)
                foreach (GameObject go in Hierarchy(child.gameObject)) yield return go;
        }

        internal static void WakeHierarchy(GameObject root)
        {
            if (_wakeBlocked > 0 || root._asset) return;
            foreach (GameObject go in Hierarchy(root).ToList())
                if (!go._destroyed && go.activeInHierarchy)
                    foreach (MonoBehaviour b in go._components.OfType<MonoBehaviour>().ToList()) Wake(b);
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (go._asset) return;
            if (active) WakeHierarchy(go);
            else
                foreach (GameObject g in Hierarchy(go).ToList())
                    foreach (MonoBehaviour b in g._components.OfType<MonoBehaviour>().ToList()) Sleep(b);
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (b.gameObject._asset) return;
            if (!b.enabled) Sleep(b);
            else if (_wakeBlocked == 0 && b.gameObject.activeInHierarchy) Wake(b);
        }

        internal static void QueueDestroy(Object o)
        {
            if (!_toDestroy.Contains(o)) _toDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o._destroyed) return;
            switch (o)
            {
                case GameObject go:
                    foreach (GameObject g in Hierarchy(go).ToList())
                        foreach (MonoBehaviour b in g._components.OfType<MonoBehaviour>().ToList()) Sleep(b);
                    foreach (GameObject g in Hierarchy(go).Reverse().ToList())
                    {
                        foreach (Component c in g._components.ToList()) DestroyComponent(c);
                        g._destroyed = true;
                    }
                    go.transform.SetParent(null, false);
                    go._scene?.Roots.Remove(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead: " + t.name);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObject._components.Remove(c);
                    break;
                default:
                    o._destroyed = true;
                    break;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Sleep(b);
                if (b._awoken) Call(b, "OnDestroy");
                _routines.RemoveAll(r => r.Owner == b);
                _behaviours.Remove(b);
            }
            c.OnRemoved();
            c._destroyed = true;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            var scenes = new List<SceneData> { _active, SceneManager.DontDestroyScene };
            if (_loading != null) scenes.Add(_loading);
            return scenes.SelectMany(s => s.Roots.ToList()).SelectMany(Hierarchy).Where(g => !g._destroyed);
        }

        // ---- scenes ----------------------------------------------------------------------------

        internal static void RequestLoad(string name, AsyncOperation op)
        {
            _pendingScene = name;
            _pendingOperation = op;
        }

        private static void LoadNow(string name, AsyncOperation op)
        {
            if (!_scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            SceneData old = _active;
            for (int i = 0; i < 5 && old.Roots.Count > 0; i++)
                foreach (GameObject root in old.Roots.ToList()) DestroyNow(root);
            old.Loaded = false;
            var scene = new SceneData(name);
            _active = scene;
            _loading = scene;
            _wakeBlocked++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                _wakeBlocked--;
                _loading = null;
            }
            scene.Loaded = true;
            foreach (GameObject root in scene.Roots.ToList()) WakeHierarchy(root);
            if (op != null) op.isDone = true;
            SceneManager.RaiseLoaded(new Scene(scene));
        }

        // ---- coroutines ------------------------------------------------------------------------

        private sealed class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Body;
            public Coroutine Handle;
            public object Waiting;
            public float Until;
            public int Frame;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { Owner = owner, Body = body, Handle = new Coroutine() };
            if (Step(r)) _routines.Add(r);
            return r.Handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine handle, IEnumerator body)
        {
            foreach (Routine r in _routines.Where(r => r.Owner == owner && (handle != null && r.Handle == handle || body != null && ReferenceEquals(r.Body, body))).ToList())
            {
                r.Handle.done = true;
                _routines.Remove(r);
            }
        }

        /// <summary>Runs the routine to its next yield; false once it has ended.</summary>
        private static bool Step(Routine r)
        {
            r.Frame = Time.frameCount;
            try
            {
                if (!r.Body.MoveNext())
                {
                    r.Handle.done = true;
                    return false;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                r.Handle.done = true;
                return false;
            }
            r.Waiting = r.Body.Current;
            if (r.Waiting is WaitForSeconds w) r.Until = Time.time + w.seconds;
            return true;
        }

        private static void RunRoutines()
        {
            foreach (Routine r in _routines.ToList())
            {
                if (!_routines.Contains(r) || r.Frame == Time.frameCount) continue;
                if (r.Owner._destroyed || !r.Owner.gameObject.activeInHierarchy)
                {
                    _routines.Remove(r);
                    continue;
                }
                // Any other yielded value, null included, resumes on the next frame, so a yielded
                // IEnumerator is not run as a nested coroutine the way Unity runs it.
                bool ready = r.Waiting switch
                {
                    WaitForSeconds _ => Time.time >= r.Until,
                    AsyncOperation op => op.isDone,
                    Coroutine c => c.done,
                    _ => true,
                };
                if (ready && !Step(r)) _routines.Remove(r);
            }
        }

        /// <summary>Ends a quit as Unity does: every object still alive is destroyed, its OnDisable and OnDestroy run.</summary>
        public static void DestroyAll()
        {
            foreach (GameObject root in _active.Roots.Concat(SceneManager.DontDestroyScene.Roots).ToList()) DestroyNow(root);
        }

        /// <summary>
        /// Forgets every object, scene and routine, so a test can start the game again in the same
        /// process. The project's own static state is the project's.
        /// </summary>
        public static void Reset()
        {
            DestroyAll();
            _toDestroy.Clear();
            _routines.Clear();
            _behaviours.Clear();
            // A load that will never happen counts as over, so nothing waits on it.
            if (_pendingOperation != null) _pendingOperation.isDone = true;
            _pendingOperation = null;
            _pendingScene = null;
            _active = new SceneData("");
            QuitRequested = false;
            Input.Reset();
            Log.Clear();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { internal bool done; }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Only isDone is kept, with no progress or allowSceneActivation as in Unity; it turns true
        /// once the requested scene has been built at the end of a frame, or when Reset drops a
        /// pending load.
        /// </summary>
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// This returns the scaled time, so with timeScale at 0.5 it grows half as fast as real
        /// time, whereas Unity's unscaledTime ignores timeScale.
        /// </summary>
        public static float unscaledTime => time;
        public static float realtimeSinceStartup => (float)Host.Now;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        private static float _frameDelta;

        internal static void Advance(float dt)
        {
            _frameDelta = deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedStep() => deltaTime = _frameDelta;
    }

    public static class Application
    {
        /// <summary>The player's version, a setting of the stand-in (the project settings in Unity).</summary>
        public static string version { get; set; } = "1.0";
        public static bool isPlaying => true;
        /// <summary>
        /// This only raises a flag that Wait and WaitUntil stop on, and nothing is destroyed or
        /// closed here, whereas a Unity player shuts down.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
    }

    public static class Debug
    {
        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);

        private static void Write(string kind, object message)
        {
            string line = kind + (message ?? "Null");
            lock (Host.Log) Host.Log.Add(line);
            // The log goes to standard error, the console screen (show) to standard output.
            if (Host.EchoLog) Console.Error.WriteLine(line);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size stays at 1920 by 1080 unless code sets it, whereas Unity's Screen.width and
        /// height are read-only and follow the real window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    /// <summary>
    /// Only None and Escape exist here, a small part of Unity's KeyCode set.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    /// <summary>Input as the console gives it: held axes, keys and mouse presses that last one frame.</summary>
    public static class Input
    {
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<int> _buttonsDown = new HashSet<int>();

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        /// <summary>
        /// An axis never set reads 0 here, whereas Unity throws an ArgumentException for an axis
        /// not set up in the input settings.
        /// </summary>
        public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);
        public static bool GetMouseButtonDown(int button) => _buttonsDown.Contains(button);

        /// <summary>Holds an axis at a value from -1 to 1; 0 lets go.</summary>
        public static void SetAxis(string axisName, float value) => _axes[axisName] = Mathf.Clamp(value, -1f, 1f);
        public static void PressKey(KeyCode key) => _keysDown.Add(key);

        public static void Click(Vector2 screenPosition, int button = 0)
        {
            mousePosition = new Vector3(screenPosition.x, screenPosition.y, 0f);
            _buttonsDown.Add(button);
        }

        /// <summary>A press made between frames is seen through the next frame only.</summary>
        internal static void EndFrame()
        {
            _keysDown.Clear();
            _buttonsDown.Clear();
        }

        internal static void Reset()
        {
            _axes.Clear();
            _keysDown.Clear();
            _buttonsDown.Clear();
        }
    }

    /// <summary>Loads what the example registered under a path, or a data file of the project's Resources folder.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> _registered = new Dictionary<string, Object>();
        /// <summary>The folder whose files Load reads (001_Renredor/Resources).</summary>
        public static string Folder;

        public static void Register(string path, Object asset) => _registered[path] = asset;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (path == null) return null;
            if (_registered.TryGetValue(path, out Object found))
            {
                if (type.IsInstanceOfType(found)) return found;
                if (found is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
                return null;
            }
            string file = Folder == null ? null : System.IO.Path.Combine(Folder, path + ".json");
            // Files are read only for ScriptableObject types, from JSON text, so any other type
            // that was not registered gives null, where Unity would load the imported asset of
            // that type.
            if (file == null || !System.IO.File.Exists(file) || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(file), asset);
            asset.name = System.IO.Path.GetFileName(path);
            _registered[path] = asset;
            return asset;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    using UnityEngine.Events;

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.Name;
        public int handle => data?.Handle ?? 0;
        public bool isLoaded => data != null && data.Loaded;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data?.Roots.Where(g => !g._destroyed).ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad") { Loaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Host.ActiveScene);
        public static void LoadScene(string sceneName) => Host.RequestLoad(sceneName, null);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // An unknown name gives null as in Unity, but its error is only logged when the frame
            // ends and LoadNow fails to find the scene, not at the call.
            if (!Host.HasScene(sceneName))
            {
                Host.RequestLoad(sceneName, null);
                return null;
            }
            var op = new AsyncOperation();
            Host.RequestLoad(sceneName, op);
            return op;
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.MoveToScene(scene.data);
        }

        internal static void RaiseLoaded(Scene scene)
        {
            // The mode passed is always Single, since no additive load exists here, whereas Unity
            // passes the mode the load used.
            try { sceneLoaded?.Invoke(scene, LoadSceneMode.Single); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
