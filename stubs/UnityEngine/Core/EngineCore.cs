// Stand-in for Unity's object registry and player loop: lifecycle messages, frames, destroys, reset and boot.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal const int PrefabSceneHandle = -1;
        internal const int DontDestroySceneHandle = -2;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Component> s_components = new List<Component>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_pendingActivation = new List<MonoBehaviour>();
        private static readonly List<(Object obj, double time)> s_pendingDestroys = new List<(Object, double)>();
        private static readonly HashSet<Object> s_pendingDestroySet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        private static readonly Dictionary<Type, Component[]> s_typeCache = new Dictionary<Type, Component[]>();
        private static MonoBehaviour[] s_behaviourSnapshot = Array.Empty<MonoBehaviour>();
        private static bool s_behavioursDirty;
        private static int s_version;
        private static int s_typeCacheVersion = -1;
        private static int s_deferDepth;
        private static long s_seq;
        internal static int s_frameCount;
        internal static int s_buildingScene;

        /// <summary>Unscaled seconds of one frame (Engine.Step); default 1/60.</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Frames run since start or the last Reset.</summary>
        public static int FrameCount => s_frameCount;

        /// <summary>Raised for each exception the game logs or throws from a message (after it is printed).</summary>
        public static event Action<Exception> ExceptionLogged;

        internal static void RaiseExceptionLogged(Exception e) => ExceptionLogged?.Invoke(e);

        // ---- Frame loop --------------------------------------------------------------------

        /// <summary>Runs one frame of FrameTime unscaled seconds.</summary>
        public static void Step()
        {
            s_frameCount++;
            float dt = FrameTime;
            Time.s_unscaledDeltaTime = dt;
            Time.s_deltaTime = dt * Time.s_timeScale;
            Time.s_time += Time.s_deltaTime;

            RaiseFrameStarting();
            SceneManager.ProcessFrame();
            RunStarts();

            while (Time.s_fixedTime + Time.s_fixedDeltaTime <= Time.s_time + 1e-7)
            {
                Time.s_fixedTime += Time.s_fixedDeltaTime;
                Time.s_inFixedStep = true;
                try
                {
                    RunStarts();
                    Dispatch(0);
                    RaiseFixedStepped();
                }
                finally
                {
                    Time.s_inFixedStep = false;
                }
            }

            RunStarts();
            Dispatch(1);
            Coroutines.Tick();
            Invokes.Tick();
            RaiseUpdated();
            Dispatch(2);
            ProcessDestroys();
        }

        /// <summary>Drops every object, scene, clock, coroutine, invoke, layer name and cached pref; raises Resetting.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects)
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components)
                {
                    c.m_destroyed = true;
                }
            }
            s_objects.Clear();
            s_components.Clear();
            s_behaviours.Clear();
            s_behaviourSnapshot = Array.Empty<MonoBehaviour>();
            s_pendingStart.Clear();
            s_pendingActivation.Clear();
            s_pendingDestroys.Clear();
            s_pendingDestroySet.Clear();
            s_typeCache.Clear();
            s_version++;
            s_deferDepth = 0;
            s_buildingScene = 0;
            s_frameCount = 0;
            QuitRequested = false;
            Time.Reset();
            Coroutines.Reset();
            Invokes.Reset();
            SceneManager.Reset();
            PlayerPrefs.ResetCache();
            LayerMask.ResetLayers();
            UnityEngine.Random.InitState(0);
            Gizmos.Reset();
            Object.ResetIds();
            RaiseResetting();
        }

        /// <summary>Runs every [RuntimeInitializeOnLoadMethod] of the loaded game assemblies.</summary>
        public static void Boot()
        {
            var methods = new List<(string key, MethodInfo m)>();
            foreach (Assembly asm in GameAssemblies())
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null && m.GetParameters().Length == 0)
                        {
                            methods.Add((t.FullName + "." + m.Name, m));
                        }
                    }
                }
            }
            methods.Sort((a, b) => string.CompareOrdinal(a.key, b.key));
            foreach (var entry in methods)
            {
                Messages.Call(null, entry.m);
            }
        }

        /// <summary>Loaded assemblies that reference this one, after loading their references too.</summary>
        private static List<Assembly> GameAssemblies()
        {
            Assembly stubs = typeof(Engine).Assembly;
            string stubsName = stubs.GetName().Name;
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var result = new List<Assembly>();
            while (queue.Count > 0)
            {
                Assembly a = queue.Dequeue();
                string n = a.GetName().Name;
                if (a.IsDynamic || !seen.Add(n) || n.StartsWith("System") || n.StartsWith("Microsoft") || n == "netstandard")
                {
                    continue;
                }
                bool refsStubs = false;
                foreach (AssemblyName r in a.GetReferencedAssemblies())
                {
                    if (r.Name == stubsName)
                    {
                        refsStubs = true;
                    }
                    if (!seen.Contains(r.Name) && !r.Name.StartsWith("System") && !r.Name.StartsWith("Microsoft"))
                    {
                        try
                        {
                            queue.Enqueue(Assembly.Load(r));
                        }
                        catch (Exception)
                        {
                            // Not loadable here: nothing to boot from it.
                        }
                    }
                }
                if (refsStubs)
                {
                    result.Add(a);
                }
            }
            result.Sort((x, y) => string.CompareOrdinal(x.GetName().Name, y.GetName().Name));
            return result;
        }

        // ---- Layers ------------------------------------------------------------------------

        /// <summary>Fills the layer table (LayerMask.NameToLayer / LayerToName / GetMask).</summary>
        public static void SetLayerName(int layer, string name) => LayerMask.SetLayerName(layer, name);

        // ---- Registry ----------------------------------------------------------------------

        /// <summary>A root GameObject kept outside the scenes (a prefab asset): no messages, not found, survives loads.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, PrefabSceneHandle, false);

        /// <summary>Every live component of type T in the loaded scenes (and DontDestroyOnLoad); never prefab templates.</summary>
        public static IEnumerable<T> Components<T>(bool includeInactive = false) where T : class
        {
            Component[] arr = ComponentsOfType(typeof(T));
            foreach (Component c in arr)
            {
                if (c.m_destroyed || (!includeInactive && !c.m_gameObject.activeInHierarchy))
                {
                    continue;
                }
                yield return c as T;
            }
        }

        private static Component[] ComponentsOfType(Type type)
        {
            if (s_typeCacheVersion != s_version)
            {
                s_typeCache.Clear();
                s_components.RemoveAll(c => c.m_destroyed);
                s_typeCacheVersion = s_version;
            }
            if (!s_typeCache.TryGetValue(type, out Component[] arr))
            {
                var list = new List<Component>();
                foreach (Component c in s_components)
                {
                    if (type.IsInstanceOfType(c) && !c.m_destroyed && !IsTemplate(c.m_gameObject))
                    {
                        list.Add(c);
                    }
                }
                arr = list.ToArray();
                s_typeCache[type] = arr;
            }
            return arr;
        }

        internal static List<GameObject> RootsOfScene(int handle)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in s_objects)
            {
                if (!go.m_destroyed && go.m_transform.m_parent == null && go.m_sceneHandle == handle)
                {
                    list.Add(go);
                }
            }
            return list;
        }

        internal static int SceneForNewObjects => s_buildingScene != 0 ? s_buildingScene : SceneManager.ActiveHandleForNewObjects();

        internal static GameObject RootOf(GameObject go) => go.m_transform.root.m_gameObject;

        internal static bool IsTemplate(GameObject go) => go != null && RootOf(go).m_sceneHandle == PrefabSceneHandle;

        internal static void RegisterGameObject(GameObject go, int sceneHandle)
        {
            go.EnsureId();
            go.m_sceneHandle = sceneHandle;
            go.m_transform.EnsureId();
            go.m_transform.m_seq = ++s_seq;
            s_objects.Add(go);
            s_components.Add(go.m_transform);
            s_version++;
        }

        /// <summary>Adds a component; with hooks, calls OnEngineAttached and (if active) Awake/OnEnable.</summary>
        internal static void AttachComponent(GameObject go, Component c, bool runHooks)
        {
            c.m_gameObject = go;
            c.EnsureId();
            c.m_seq = ++s_seq;
            go.m_components.Add(c);
            s_components.Add(c);
            s_version++;
            if (c is MonoBehaviour mb)
            {
                s_behaviours.Add(mb);
                s_behavioursDirty = true;
            }
            if (!runHooks)
            {
                return;
            }
            try
            {
                c.OnEngineAttached();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (c is MonoBehaviour b && go.activeInHierarchy)
            {
                Activate(b);
            }
        }

        internal static void AddRequiredComponents(GameObject go, Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type t in rc.m_types)
                {
                    if (t != null && !t.IsAbstract && !t.IsInterface && go.GetComponent(t) == null)
                    {
                        go.AddComponent(t);
                    }
                }
            }
        }

        internal static bool IsSingleOnly(Type type) => type.IsDefined(typeof(DisallowMultipleComponent), true);

        internal static void Reparent(Transform t, Transform newParent)
        {
            GameObject go = t.m_gameObject;
            int rootScene = RootOf(go).m_sceneHandle;
            if (t.m_parent != null)
            {
                t.m_parent.m_children.Remove(t);
            }
            t.m_parent = newParent;
            if (newParent != null)
            {
                newParent.m_children.Add(t);
            }
            else
            {
                go.m_sceneHandle = rootScene;
            }
            s_version++;
        }

        internal static void MarkDontDestroyOnLoad(GameObject go)
        {
            GameObject root = RootOf(go);
            if (root.m_sceneHandle != PrefabSceneHandle)
            {
                root.m_sceneHandle = DontDestroySceneHandle;
            }
        }

        // ---- Lifecycle ---------------------------------------------------------------------

        internal static void BeginDefer() => s_deferDepth++;

        internal static void EndDefer()
        {
            if (--s_deferDepth > 0)
            {
                return;
            }
            s_deferDepth = 0;
            while (s_pendingActivation.Count > 0)
            {
                MonoBehaviour[] batch = s_pendingActivation.ToArray();
                s_pendingActivation.Clear();
                Array.Sort(batch, CompareOrder);
                foreach (MonoBehaviour mb in batch)
                {
                    if (!mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
                    {
                        DoActivate(mb);
                    }
                }
            }
        }

        private static int CompareOrder(MonoBehaviour a, MonoBehaviour b)
        {
            int oa = a.Info.Order, ob = b.Info.Order;
            return oa != ob ? oa.CompareTo(ob) : a.m_seq.CompareTo(b.m_seq);
        }

        /// <summary>The object became active (or the behaviour was added to an active one): Awake, then OnEnable if enabled.</summary>
        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.m_destroyed || IsTemplate(mb.m_gameObject))
            {
                return;
            }
            if (s_deferDepth > 0)
            {
                if (!s_pendingActivation.Contains(mb))
                {
                    s_pendingActivation.Add(mb);
                }
                return;
            }
            DoActivate(mb);
        }

        private static void DoActivate(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Call(mb, mb.Info.Awake);
            }
            if (mb.m_destroyed || !mb.m_gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.m_enabledFlag && !mb.m_onEnabled)
            {
                mb.m_onEnabled = true;
                Messages.Call(mb, mb.Info.OnEnable);
                QueueStart(mb);
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (!mb.m_started && !mb.m_startQueued)
            {
                mb.m_startQueued = true;
                s_pendingStart.Add(mb);
            }
        }

        internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines)
            {
                Coroutines.StopAll(mb);
            }
            if (mb.m_onEnabled)
            {
                mb.m_onEnabled = false;
                Messages.Call(mb, mb.Info.OnDisable);
            }
        }

        internal static void OnBehaviourEnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.m_awoken || mb.m_gameObject == null)
            {
                return;
            }
            if (mb.m_enabledFlag)
            {
                if (mb.m_gameObject.activeInHierarchy && !mb.m_onEnabled)
                {
                    mb.m_onEnabled = true;
                    Messages.Call(mb, mb.Info.OnEnable);
                    QueueStart(mb);
                }
            }
            else
            {
                Deactivate(mb, false);
            }
        }

        internal static List<(GameObject go, bool active)> CaptureActive(GameObject root)
        {
            var list = new List<(GameObject, bool)>();
            Collect(root.m_transform, list);
            return list;
        }

        private static void Collect(Transform t, List<(GameObject, bool)> list)
        {
            list.Add((t.m_gameObject, t.m_gameObject.activeInHierarchy));
            foreach (Transform c in t.m_children)
            {
                Collect(c, list);
            }
        }

        internal static void ApplyActivationChanges(List<(GameObject go, bool active)> before)
        {
            foreach (var (go, was) in before)
            {
                if (go.m_destroyed || IsTemplate(go))
                {
                    continue;
                }
                bool now = go.activeInHierarchy;
                if (now == was)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed)
                    {
                        if (now)
                        {
                            if (go.activeInHierarchy)
                            {
                                Activate(mb);
                            }
                        }
                        else
                        {
                            Deactivate(mb, true);
                        }
                    }
                }
            }
        }

        internal static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                Array.Sort(batch, CompareOrder);
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_startQueued = false;
                    if (mb.m_destroyed || mb.m_started || !mb.m_onEnabled || IsPendingDestroy(mb))
                    {
                        continue;
                    }
                    mb.m_started = true;
                    object result = Messages.Call(mb, mb.Info.Start);
                    if (result is System.Collections.IEnumerator routine && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
                    {
                        Coroutines.Start(mb, routine);
                    }
                }
            }
        }

        private static void Dispatch(int kind)
        {
            if (s_behavioursDirty)
            {
                s_behaviours.RemoveAll(b => b.m_destroyed);
                s_behaviours.Sort(CompareOrder);
                s_behaviourSnapshot = s_behaviours.ToArray();
                s_behavioursDirty = false;
            }
            foreach (MonoBehaviour mb in s_behaviourSnapshot)
            {
                if (mb.m_destroyed || !mb.m_started || !mb.m_onEnabled || IsPendingDestroy(mb))
                {
                    continue;
                }
                Action a;
                switch (kind)
                {
                    case 0:
                        if (mb.Info.FixedUpdate == null) continue;
                        a = mb.m_fixedUpdate ??= Messages.Bind(mb, mb.Info.FixedUpdate);
                        break;
                    case 1:
                        if (mb.Info.Update == null) continue;
                        a = mb.m_update ??= Messages.Bind(mb, mb.Info.Update);
                        break;
                    default:
                        if (mb.Info.LateUpdate == null) continue;
                        a = mb.m_lateUpdate ??= Messages.Bind(mb, mb.Info.LateUpdate);
                        break;
                }
                try
                {
                    a();
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // ---- Destroy -----------------------------------------------------------------------

        private static bool IsPendingDestroy(MonoBehaviour mb)
        {
            if (s_pendingDestroySet.Count == 0)
            {
                return false;
            }
            if (s_pendingDestroySet.Contains(mb))
            {
                return true;
            }
            for (Transform t = mb.m_gameObject.m_transform; t != null; t = t.m_parent)
            {
                if (s_pendingDestroySet.Contains(t.m_gameObject))
                {
                    return true;
                }
            }
            return false;
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            double at = Time.s_time + Math.Max(0f, t);
            s_pendingDestroys.Add((obj, at));
            if (t <= 0f)
            {
                s_pendingDestroySet.Add(obj);
            }
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_pendingDestroys.Count; i++)
                {
                    if (s_pendingDestroys[i].time <= Time.s_time + 1e-9)
                    {
                        due.Add(s_pendingDestroys[i].obj);
                        s_pendingDestroys.RemoveAt(i);
                        i--;
                    }
                }
                if (due.Count == 0)
                {
                    break;
                }
                foreach (Object o in due)
                {
                    s_pendingDestroySet.Remove(o);
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    DestroyGameObject(t.m_gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    if (obj is ScriptableObject)
                    {
                        Messages.Call(obj, Messages.FindMethod(obj.GetType(), "OnDisable", 0));
                        Messages.Call(obj, Messages.FindMethod(obj.GetType(), "OnDestroy", 0));
                    }
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_destroyed || go.m_destroying)
            {
                return;
            }
            var all = new List<(GameObject go, bool active)>();
            Collect(go.m_transform, all);
            foreach (var (g, _) in all)
            {
                g.m_destroying = true;
            }
            foreach (var (g, _) in all)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed)
                    {
                        Deactivate(mb, true);
                    }
                }
            }
            foreach (var (g, _) in all)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken)
                    {
                        Messages.Call(mb, mb.Info.OnDestroy);
                    }
                }
            }
            foreach (var (g, _) in all)
            {
                foreach (Component c in g.m_components.ToArray())
                {
                    try
                    {
                        c.OnEngineDestroyed();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            if (go.m_transform.m_parent != null)
            {
                go.m_transform.m_parent.m_children.Remove(go.m_transform);
                go.m_transform.m_parent = null;
            }
            foreach (var (g, _) in all)
            {
                g.m_destroyed = true;
                foreach (Component c in g.m_components)
                {
                    MarkComponentDestroyed(c);
                }
            }
            s_objects.RemoveAll(o => o.m_destroyed);
            s_version++;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_destroyed)
            {
                return;
            }
            if (c is MonoBehaviour mb)
            {
                Deactivate(mb, true);
                if (mb.m_awoken)
                {
                    Messages.Call(mb, mb.Info.OnDestroy);
                }
            }
            try
            {
                c.OnEngineDestroyed();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            c.m_gameObject?.m_components.Remove(c);
            MarkComponentDestroyed(c);
            s_version++;
        }

        private static void MarkComponentDestroyed(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb);
                s_behavioursDirty = true;
                mb.CancelDestroyToken();
            }
        }

        /// <summary>Destroys every root of the given scene now (scene unload).</summary>
        internal static void DestroySceneRoots(int handle)
        {
            foreach (GameObject root in RootsOfScene(handle))
            {
                DestroyGameObject(root);
            }
        }

        /// <summary>Runs a scene builder with Awake/OnEnable held back until it finishes, then sent in execution order.</summary>
        internal static void BuildScene(int handle, Action build)
        {
            int previous = s_buildingScene;
            s_buildingScene = handle;
            BeginDefer();
            try
            {
                build?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_buildingScene = previous;
                EndDefer();
            }
        }
    }
}
