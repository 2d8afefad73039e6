// Stand-in for UnityEngine.Object: Unity's null semantics, names, Instantiate, Destroy and finds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive
    {
        Exclude,
        Include,
    }

    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object
    {
        private static int s_nextId;

        [NonSerialized] internal int m_id;
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] internal string m_name;

        public Object()
        {
            EnsureId();
        }

        internal void EnsureId()
        {
            if (m_id == 0)
            {
                m_id = ++s_nextId;
            }
        }

        internal static void ResetIds() => s_nextId = 0;

        public virtual string name
        {
            // Reading the name of a destroyed object still gives the kept name here, while Unity
            // throws MissingReferenceException.
            get => m_name ?? string.Empty;
            set => m_name = value;
        }

        public int GetInstanceID()
        {
            EnsureId();
            return m_id;
        }

        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// The hash is the reference hash here, while Unity's GetHashCode returns the instance ID.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            return other == null && m_destroyed;
        }

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn)
            {
                return an && bn;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        // ---- Instantiate -------------------------------------------------------------------

        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, default, default);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, default, default);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        // ---- Destroy -----------------------------------------------------------------------

        /// <summary>Destroys at the end of the current frame (or after t seconds of scaled time).</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go))
            {
                return;
            }
            Engine.MarkDontDestroyOnLoad(go);
        }

        // ---- Finds -------------------------------------------------------------------------

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>The game finds components only.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            new List<T>(Engine.Components<T>(findObjectsInactive == FindObjectsInactive.Include)).ToArray();
    }
}
