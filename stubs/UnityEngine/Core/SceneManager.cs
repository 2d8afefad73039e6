// Stand-in for UnityEngine.SceneManagement: scenes built by the host's registered builders, loaded on the frame loop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Registers the host's builder for a build index; SceneManager.LoadScene* call it. The name is not used.</summary>
        public static void RegisterScene(int buildIndex, string name, Action build) =>
            SceneManagement.SceneManager.Register(buildIndex, build);
    }

    /// <summary>A running scene load (LoadSceneAsync): progress climbs over frames, then the scene is built.</summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_handle;

        internal Scene(int handle) => m_handle = handle;

        public int buildIndex => SceneManager.Data(m_handle)?.BuildIndex ?? -1;

        public bool Equals(Scene other) => m_handle == other.m_handle;

        public override bool Equals(object obj) => obj is Scene s && Equals(s);

        public override int GetHashCode() => m_handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public int BuildIndex;
        }

        private sealed class Request
        {
            public int BuildIndex;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private static readonly Dictionary<int, Action> s_registry = new Dictionary<int, Action>();
        private static readonly List<SceneData> s_loaded = new List<SceneData>();
        private static readonly List<Request> s_queue = new List<Request>();
        private static readonly SceneData s_dontDestroy = new SceneData
        {
            Handle = Engine.DontDestroySceneHandle,
            BuildIndex = -1,
        };
        private static int s_activeHandle;
        private static int s_nextHandle = 1;

        internal static void Register(int buildIndex, Action build) => s_registry[buildIndex] = build;

        /// <summary>Loaded scenes and pending loads are dropped; registered builders stay.</summary>
        internal static void Reset()
        {
            s_loaded.Clear();
            s_queue.Clear();
            s_activeHandle = 0;
            s_nextHandle = 1;
        }

        internal static SceneData Data(int handle)
        {
            if (handle == Engine.DontDestroySceneHandle)
            {
                return s_dontDestroy;
            }
            foreach (SceneData d in s_loaded)
            {
                if (d.Handle == handle)
                {
                    return d;
                }
            }
            return null;
        }

        /// <summary>The scene new root objects go to; an untitled one is made if nothing is loaded.</summary>
        internal static int ActiveHandleForNewObjects()
        {
            if (Data(s_activeHandle) == null)
            {
                var d = new SceneData { Handle = s_nextHandle++, BuildIndex = -1 };
                s_loaded.Add(d);
                s_activeHandle = d.Handle;
            }
            return s_activeHandle;
        }

        /// <summary>
        /// Before any load or new root object, s_activeHandle is 0, which matches no SceneData, so
        /// this returns a scene whose buildIndex is -1; in Unity a loaded scene is always active at
        /// runtime.
        /// </summary>
        public static Scene GetActiveScene() => new Scene(s_activeHandle);

        // ---- Loading -----------------------------------------------------------------------

        /// <summary>Loads on the next frame (as in Unity), before that frame's Start and Update.</summary>
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) =>
            s_queue.Add(new Request { BuildIndex = sceneBuildIndex, Mode = mode });

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (!s_registry.ContainsKey(sceneBuildIndex))
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            s_queue.Add(new Request { BuildIndex = sceneBuildIndex, Mode = mode, Operation = op });
            return op;
        }

        /// <summary>Called by Engine.Step at the start of each frame: advances or finishes the queued loads.</summary>
        internal static void ProcessFrame()
        {
            while (s_queue.Count > 0)
            {
                Request r = s_queue[0];
                AsyncOperation op = r.Operation;
                if (op != null && op.progress < 0.9f)
                {
                    // Progress moves in fixed steps of 0.3 per processed frame, capped at 0.9, and
                    // the scene is built on the frame after it reaches 0.9: from 0 that is 0.3,
                    // 0.6, 0.9, then the load on the fourth frame, while Unity's progress tracks
                    // the actual load. Returning here also holds every request queued behind this
                    // one.
                    op.progress = Math.Min(0.9f, op.progress + 0.3f);
                    return;
                }
                s_queue.RemoveAt(0);
                Load(r.BuildIndex, r.Mode);
                if (op != null)
                {
                    op.progress = 1f;
                    op.isDone = true;
                    return;
                }
            }
        }

        private static void Unload(SceneData d)
        {
            Engine.DestroySceneRoots(d.Handle);
            s_loaded.Remove(d);
            if (s_activeHandle == d.Handle)
            {
                s_activeHandle = s_loaded.Count > 0 ? s_loaded[0].Handle : 0;
            }
        }

        private static void Load(int buildIndex, LoadSceneMode mode)
        {
            if (!s_registry.TryGetValue(buildIndex, out Action build))
            {
                Debug.LogError($"Scene with build index {buildIndex} couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_loaded.ToArray())
                {
                    Unload(old);
                }
            }
            var d = new SceneData { Handle = s_nextHandle++, BuildIndex = buildIndex };
            s_loaded.Add(d);
            if (mode == LoadSceneMode.Single || Data(s_activeHandle) == null)
            {
                s_activeHandle = d.Handle;
            }
            Engine.BuildScene(d.Handle, build);
        }
    }
}
