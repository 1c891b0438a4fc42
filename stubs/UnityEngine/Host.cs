// Stand-in for the Unity engine: the host's handle. The example and the tests do the engine's part
// through it: register scenes and prefabs, feed input, run frames, reset everything. Nothing in src/
// calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        static readonly List<GameObject> _live = new List<GameObject>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        static readonly List<Component> _pendingAwake = new List<Component>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, double>> _destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<KeyValuePair<string, AsyncOperation>> _loads = new List<KeyValuePair<string, AsyncOperation>>();
        static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();
        static int _buildDepth;
        static bool _buildingPrefab;
        static long _order;

        /// <summary>The length of one frame in seconds, before Time.timeScale.</summary>
        public static float FrameLength = 0.02f;

        /// <summary>Errors the engine logged: exceptions thrown by messages and coroutines, and the like.</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static IEnumerable<GameObject> LiveObjects { get { return _live.ToArray(); } }

        #region Scenes and prefabs

        public static void RegisterScene(string name, Action build) { _scenes[name] = build; }

        /// <summary>Builds a prefab outside any scene and registers it for Resources.Load by name.</summary>
        public static GameObject RegisterPrefab(string name, Func<GameObject> build)
        {
            bool wasBuildingPrefab = _buildingPrefab;
            _buildingPrefab = true;
            try
            {
                GameObject root = build();
                root.name = name;
                _prefabs[name] = root;
                return root;
            }
            finally
            {
                _buildingPrefab = wasBuildingPrefab;
            }
        }

        public static GameObject Prefab(string name)
        {
            GameObject prefab;
            return _prefabs.TryGetValue(name, out prefab) ? prefab : null;
        }

        /// <summary>Loads a scene at once, as the engine does with the first scene.</summary>
        public static void LoadScene(string name) { Load(name, false); }

        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            var operation = new AsyncOperation();
            if (!_scenes.ContainsKey(name))
            {
                LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                operation.isDone = true;
                return operation;
            }

            operation._additive = additive;
            _loads.Add(new KeyValuePair<string, AsyncOperation>(name, operation));
            return operation;
        }

        static void Load(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in _live.Where(g => g.transform._parent == null && !g._dontDestroyOnLoad).ToArray())
                {
                    Object.DestroyNow(go);
                }

                Application.loadedLevelName = name;
            }

            BeginBuild();
            try
            {
                _scenes[name]();
            }
            finally
            {
                EndBuild();
            }
        }

        internal static void BeginBuild()
        {
            _buildDepth++;
        }

        /// <summary>Runs the Awake and OnEnable messages that waited for the build, in creation order.</summary>
        internal static void EndBuild()
        {
            if (--_buildDepth > 0)
            {
                return;
            }

            while (_pendingAwake.Count > 0)
            {
                Component[] pending = _pendingAwake.ToArray();
                _pendingAwake.Clear();
                foreach (Component component in pending)
                {
                    Wake(component as MonoBehaviour);
                }
            }
        }

        #endregion

        #region Objects

        internal static void Register(GameObject go)
        {
            go._order = _order++;
            if (_buildingPrefab)
            {
                go._isPrefab = true;
                return;
            }

            _live.Add(go);
        }

        internal static void Unregister(GameObject go) { _live.Remove(go); }

        internal static void Added(Component component)
        {
            if (!(component is MonoBehaviour) || !component.gameObject.IsLive)
            {
                return;
            }

            if (_buildDepth > 0)
            {
                _pendingAwake.Add(component);
            }
            else
            {
                Wake((MonoBehaviour)component);
            }
        }

        static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour == null || behaviour._destroyed || !behaviour.gameObject.IsLive || !behaviour.gameObject.activeInHierarchy)
            {
                return;
            }

            if (!behaviour._awoken)
            {
                behaviour._awoken = true;
                Call(behaviour, "Awake");
            }

            if (behaviour.enabled && !behaviour._destroyed && behaviour.gameObject.activeInHierarchy)
            {
                Enable(behaviour);
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Transform t in go.transform.SelfAndDescendants(false))
            {
                foreach (MonoBehaviour behaviour in t.gameObject._components.OfType<MonoBehaviour>().ToArray())
                {
                    if (_buildDepth > 0)
                    {
                        _pendingAwake.Add(behaviour);
                    }
                    else
                    {
                        Wake(behaviour);
                    }
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (MonoBehaviour behaviour in go._components.OfType<MonoBehaviour>().ToArray())
            {
                Disable(behaviour);
                StopCoroutines(behaviour, null);
            }

            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void Enable(MonoBehaviour behaviour)
        {
            if (!behaviour._onEnableCalled)
            {
                behaviour._onEnableCalled = true;
                Call(behaviour, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour._onEnableCalled)
            {
                behaviour._onEnableCalled = false;
                Call(behaviour, "OnDisable");
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time._time + delay));
        }

        #endregion

        #region Messages

        /// <summary>
        /// The named method, at any access level, the most derived first: one taking the value where
        /// there is one, else one taking nothing.
        /// </summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            string key = type.FullName + ":" + name + ":" + (value == null ? "" : value.GetType().FullName);
            MethodInfo found;
            if (_messages.TryGetValue(key, out found))
            {
                return found;
            }

            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                MethodInfo[] methods = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name).ToArray();
                found = methods.FirstOrDefault(m => m.GetParameters().Length == 1 && value != null && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                    ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            }

            _messages[key] = found;
            return found;
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
                if (method != null)
                {
                    return method;
                }
            }

            return null;
        }

        internal static void Call(MonoBehaviour behaviour, string name)
        {
            MethodInfo method = FindMessage(behaviour.GetType(), name, null);
            if (method != null)
            {
                Invoke(behaviour, method, null);
            }
        }

        internal static object Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                LogError(e.InnerException.ToString());
                return null;
            }
        }

        public static void LogError(string message)
        {
            Errors.Add(message);
            Console.Error.WriteLine(message);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var coroutine = new Coroutine { _owner = owner, _routine = routine, _name = name };
            _coroutines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        static void Step(Coroutine coroutine)
        {
            coroutine._lastFrame = Time.frameCount;
            coroutine._waitFor = null;
            coroutine._resumeAt = 0;
            try
            {
                if (!coroutine._routine.MoveNext())
                {
                    coroutine.isDone = true;
                    return;
                }
            }
            catch (Exception e)
            {
                coroutine.isDone = true;
                LogError(e.ToString());
                return;
            }

            object current = coroutine._routine.Current;
            if (current is WaitForSeconds)
            {
                coroutine._resumeAt = Time._time + ((WaitForSeconds)current)._seconds;
            }
            else if (current is IEnumerator)
            {
                coroutine._waitFor = StartCoroutine(coroutine._owner, (IEnumerator)current, null);
            }
            else
            {
                coroutine._waitFor = current;
            }
        }

        static bool IsReady(Coroutine coroutine)
        {
            if (coroutine._lastFrame == Time.frameCount)
            {
                return false;
            }

            if (coroutine._waitFor is Coroutine)
            {
                return ((Coroutine)coroutine._waitFor).isDone;
            }

            if (coroutine._waitFor is AsyncOperation)
            {
                return ((AsyncOperation)coroutine._waitFor).isDone;
            }

            return Time._time >= coroutine._resumeAt;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine coroutine in _coroutines.ToArray())
            {
                if (coroutine.isDone)
                {
                    continue;
                }

                if (coroutine._owner._destroyed || !coroutine._owner.gameObject.activeInHierarchy)
                {
                    coroutine.isDone = true;
                }
                else if (IsReady(coroutine))
                {
                    Step(coroutine);
                }
            }

            _coroutines.RemoveAll(c => c.isDone);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine coroutine in _coroutines)
            {
                if (coroutine._owner == owner && (name == null || coroutine._name == name))
                {
                    coroutine.isDone = true;
                }
            }
        }

        #endregion

        #region Frames

        /// <summary>Runs the given number of frames.</summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Frame();
            }
        }

        /// <summary>Runs frames until the condition holds or the frame limit is reached; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }

                Frame();
            }

            return condition();
        }

        /// <summary>One frame: Start, FixedUpdate and physics, Update, coroutines, LateUpdate, rendering, then the end of the frame.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameLength;
            Time.deltaTime = FrameLength * Time.timeScale;
            Time._time += Time.deltaTime;
            Time._unscaledTime += FrameLength;
            Input.BeginFrame();

            RunStarts();
            // FixedUpdate and the physics step run once per frame here, using the whole frame's
            // scaled delta. Unity instead steps them at Time.fixedDeltaTime, zero or more times
            // per frame. So with FrameLength 0.02 and a time scale of 2, this stub makes one
            // 0.04-second step where Unity makes two steps of its fixed length. At a time scale of
            // 0, deltaTime is 0 and both are skipped.
            if (Time.deltaTime > 0f)
            {
                Broadcast("FixedUpdate");
                Physics.Step(Time.deltaTime);
            }

            Broadcast("Update");
            RunCoroutines();
            Broadcast("LateUpdate");
            Camera.RenderAll();
            EndOfFrame();
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return _live.ToArray().Where(go => go.IsLive && go.activeInHierarchy).SelectMany(go => go._components.OfType<MonoBehaviour>().ToArray());
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                MonoBehaviour[] due = Behaviours().Where(b => b._awoken && !b._started && b.enabled).ToArray();
                if (due.Length == 0)
                {
                    return;
                }

                foreach (MonoBehaviour behaviour in due)
                {
                    if (!behaviour._destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy && !behaviour._started)
                    {
                        behaviour._started = true;
                        Call(behaviour, "Start");
                    }
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours().ToArray())
            {
                if (behaviour._started && !behaviour._destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, message);
                }
            }
        }

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, double> entry in _destroyQueue.ToArray())
            {
                if (entry.Value <= Time._time)
                {
                    _destroyQueue.Remove(entry);
                    Object.DestroyNow(entry.Key);
                }
            }

            while (_loads.Count > 0)
            {
                KeyValuePair<string, AsyncOperation> load = _loads[0];
                _loads.RemoveAt(0);
                Load(load.Key, load.Value._additive);
                load.Value.isDone = true;
            }
        }

        #endregion

        #region Input

        public static void SetKey(string key, bool held) { Input.SetKey(key, held); }
        public static void SetAxis(string axis, float value) { Input._axes[axis] = value; }
        public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }

        #endregion

        /// <summary>Ends every object (with its OnDisable and OnDestroy) and puts the engine back as at start.</summary>
        public static void Reset()
        {
            _loads.Clear();
            _destroyQueue.Clear();
            foreach (GameObject go in _live.Where(g => g.transform._parent == null).ToArray())
            {
                Object.DestroyNow(go);
            }

            _live.Clear();
            _scenes.Clear();
            _prefabs.Clear();
            _pendingAwake.Clear();
            _coroutines.Clear();
            _buildDepth = 0;
            _buildingPrefab = false;
            Errors.Clear();
            QuitRequested = false;
            FrameLength = 0.02f;
            Time.Reset();
            Input.Reset();
            Screen.Reset();
            PlayerPrefs.Reset();
            QualitySettings.Reset();
            Physics.Reset();
            AudioListener.volume = 1f;
            Application.loadedLevelName = string.Empty;
            Random.Reset();
            UnityEngine.EventSystems.EventSystem.current = null;
        }
    }
}
