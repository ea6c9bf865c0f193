// Stand-in only (no Unity counterpart): the frame loop, scene registry and message dispatch that the host drives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        public enum Phase { Fixed, Update, EndOfFrame }

        /// <summary>Simulated seconds per frame before Time.timeScale.</summary>
        public const float FrameStep = 1f / 30f;

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float time)> _destroyQueue = new List<(Object, float)>();
        static readonly List<Component> _pendingAwake = new List<Component>();
        static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
        static readonly List<(string name, bool additive, AsyncOperation op)> _pendingLoads = new List<(string, bool, AsyncOperation)>();
        static int _suspend;
        static int _loadingAssets;

        public static int FrameCount { get; private set; }
        public static string CurrentScene { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static List<string> Errors { get; } = new List<string>();

        internal static bool LoadingAssets { get { return _loadingAssets > 0; } }

        #region Host API

        public static void RegisterScene(string name, Action builder) { _sceneBuilders[name] = builder; }

        /// <summary>Loads a level now, as if the frame that asked for it had ended.</summary>
        public static void LoadLevelNow(string name, bool additive = false)
        {
            Application.LoadLevelInternal(name, additive, null);
            DoPendingLoads();
        }

        /// <summary>Runs one frame: fixed step, Start, Update, coroutines, LateUpdate, end of frame, loads, destroys.</summary>
        public static void Step()
        {
            // A load asked for between frames (by a host command) ends the frame that asked for it, so a
            // coroutine that then waits one frame finds the level loaded, as in Unity.
            DoPendingLoads();
            FrameCount++;
            // Time advances by a fixed FrameStep each frame, so deltaTime is 1/30 s at timeScale
            // 1, whereas Unity measures the real time between frames.
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledDeltaTime = FrameStep;
            // This is simulated time, one FrameStep per frame whatever the wall clock does, unlike
            // Unity's real-time clock.
            Time.realtimeSinceStartup += FrameStep;

            // The Fixed phase only resumes coroutines and no FixedUpdate method is ever called,
            // whereas Unity calls FixedUpdate on enabled behaviours at each fixed step.
            RunCoroutines(Phase.Fixed);
            foreach (var mb in Behaviours().Where(b => !b._started && b._awoken).ToList())
            {
                if (!mb.isActiveAndEnabled || mb._started) continue;
                mb._started = true;
                Messages.Invoke(mb, "Start");
            }
            CallAll("Update");
            RunCoroutines(Phase.Update);
            CallAll("LateUpdate");
            RunCoroutines(Phase.EndOfFrame);
            DoPendingLoads();
            DoDestroys();
            Input.EndFrame();
        }

        public static void RunSeconds(float seconds)
        {
            float end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end - 1e-4f && !QuitRequested) Step();
        }

        /// <summary>Runs frames until the condition holds or maxSeconds of simulated time pass; tells which.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60f)
        {
            float end = Time.realtimeSinceStartup + maxSeconds;
            while (!condition())
            {
                if (Time.realtimeSinceStartup >= end || QuitRequested) return false;
                Step();
            }
            return true;
        }

        /// <summary>Every root object in the scenes, grouped by the scene that made it ("DontDestroyOnLoad" for kept ones).</summary>
        public static IEnumerable<IGrouping<string, GameObject>> Scenes()
        {
            return SceneObjects().Where(g => g.transform.parent == null)
                .GroupBy(g => g._keepOnLoad ? "DontDestroyOnLoad" : (g._scene ?? "(none)"));
        }

        /// <summary>Destroys every object, resets time, input, prefs and random state: a fresh engine for a test.</summary>
        public static void Reset()
        {
            foreach (var go in _objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            _objects.Clear();
            _coroutines.Clear();
            _destroyQueue.Clear();
            _pendingAwake.Clear();
            _pendingLoads.Clear();
            _sceneBuilders.Clear();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            Random.InitState(Random.DefaultSeed);
            Time.Reset();
            Input.EndFrame();
            Errors.Clear();
            _suspend = 0;
            _loadingAssets = 0;
            FrameCount = 0;
            CurrentScene = null;
            Application.loadedLevelName = null;
            QuitRequested = false;
        }

        #endregion

        #region Registry and lifecycle

        internal static void Register(GameObject go) { _objects.Add(go); }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            _objects.RemoveAll(g => g._destroyed);
            return _objects.ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (var go in SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go._components.ToList())
                    if (c is MonoBehaviour mb && !mb._destroyed) yield return mb;
            }
        }

        static void CallAll(string message)
        {
            foreach (var mb in Behaviours().ToList())
                if (mb._started && mb.isActiveAndEnabled && Messages.Has(mb, message)) Messages.Invoke(mb, message);
        }

        internal static void AddCoroutine(Coroutine co) { _coroutines.Add(co); }

        static void RunCoroutines(Phase phase)
        {
            foreach (var co in _coroutines.ToList())
                if (!co.Done && co.Ready(phase)) co.Step();
            _coroutines.RemoveAll(c => c.Done);
        }

        internal sealed class Suspension : IDisposable
        {
            public void Dispose()
            {
                if (--_suspend > 0) return;
                var pending = _pendingAwake.ToList();
                _pendingAwake.Clear();
                foreach (var c in pending) if (c.gameObject.activeInHierarchy) Activate(c);
            }
        }

        internal static IDisposable SuspendAwake()
        {
            _suspend++;
            return new Suspension();
        }

        internal sealed class AssetLoading : IDisposable
        {
            public void Dispose() { _loadingAssets--; }
        }

        internal static IDisposable LoadAssets()
        {
            _loadingAssets++;
            return new AssetLoading();
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c.gameObject._isAsset) return;
            if (_suspend > 0) { _pendingAwake.Add(c); return; }
            if (c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            if (c._destroyed) return;
            if (!c._awoken)
            {
                c._awoken = true;
                Messages.Invoke(c, "Awake");
            }
            if (c is Behaviour b && b._enabled && c.gameObject.activeInHierarchy && !c._destroyed) Messages.Invoke(c, "OnEnable");
        }

        internal static void OnActiveChanged(GameObject go, bool active)
        {
            if (go._isAsset) return;
            if (active && _suspend > 0)
            {
                foreach (var c in go._components.ToList()) if (!_pendingAwake.Contains(c)) _pendingAwake.Add(c);
            }
            else
            {
                foreach (var c in go._components.ToList())
                {
                    if (active) Activate(c);
                    else if (c._awoken && c is Behaviour b && b._enabled)
                    {
                        Messages.Invoke(c, "OnDisable");
                        if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                    }
                    else if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
            foreach (var child in go.transform.Children.ToList())
                if (child.gameObject._activeSelf) OnActiveChanged(child.gameObject, active);
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject._isAsset || !b.gameObject.activeInHierarchy || b._destroyed) return;
            if (b._enabled) Activate(b);
            else if (b._awoken) Messages.Invoke(b, "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroyQueue.Add((obj, Time.time + delay));
        }

        static void DoDestroys()
        {
            var due = _destroyQueue.Where(d => d.time <= Time.time + 1e-5f).ToList();
            _destroyQueue.RemoveAll(d => d.time <= Time.time + 1e-5f);
            foreach (var d in due) if (d.obj) DestroyNow(d.obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            if (obj is GameObject go)
            {
                bool active = go.activeInHierarchy;
                foreach (var child in go.transform.Children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go._components.ToList()) DestroyComponent(c, active);
                go.transform.SetParentRaw(null);
                go._destroyed = true;
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject._components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c._destroyed) return;
            if (c._awoken && active && c is Behaviour b && b._enabled) Messages.Invoke(c, "OnDisable");
            if (c._awoken) Messages.Invoke(c, "OnDestroy");
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            c._destroyed = true;
        }

        #endregion

        #region Level loading

        internal static void QueueLoad(string name, bool additive, AsyncOperation op) { _pendingLoads.Add((name, additive, op)); }

        static void DoPendingLoads()
        {
            while (_pendingLoads.Count > 0)
            {
                var (name, additive, op) = _pendingLoads[0];
                _pendingLoads.RemoveAt(0);
                if (!_sceneBuilders.TryGetValue(name, out var builder))
                {
                    Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                    continue;
                }
                if (!additive)
                {
                    foreach (var go in SceneObjects())
                        if (go.transform.parent == null && !go._keepOnLoad) DestroyNow(go);
                    Application.loadedLevelName = name;
                }
                string previous = CurrentScene;
                CurrentScene = name;
                using (SuspendAwake()) builder();
                if (additive && previous != null) CurrentScene = previous;
                // An async load is marked done as soon as its builder returns, inside a single
                // Step, whereas Unity may spread a load over several frames.
                if (op != null) op.isDone = true;
            }
        }

        #endregion
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get { return Engine.FrameCount; } }

        internal static void Reset()
        {
            deltaTime = time = realtimeSinceStartup = unscaledDeltaTime = 0f;
            timeScale = 1f;
        }
    }
}
