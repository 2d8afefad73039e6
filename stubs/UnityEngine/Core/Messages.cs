// Stand-in for Unity's message dispatch: finds Awake, Update etc. by name by reflection, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        internal sealed class TypeInfo
        {
            public MethodInfo Awake;
            public MethodInfo OnEnable;
            public MethodInfo Start;
            public MethodInfo FixedUpdate;
            public MethodInfo Update;
            public MethodInfo LateUpdate;
            public MethodInfo OnDisable;
            public MethodInfo OnDestroy;
            public int Order;
        }

        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, TypeInfo> s_types = new Dictionary<Type, TypeInfo>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        public static TypeInfo For(Type type)
        {
            if (!s_types.TryGetValue(type, out TypeInfo info))
            {
                info = new TypeInfo
                {
                    Awake = FindMethod(type, "Awake", 0),
                    OnEnable = FindMethod(type, "OnEnable", 0),
                    Start = FindMethod(type, "Start", 0),
                    FixedUpdate = FindMethod(type, "FixedUpdate", 0),
                    Update = FindMethod(type, "Update", 0),
                    LateUpdate = FindMethod(type, "LateUpdate", 0),
                    OnDisable = FindMethod(type, "OnDisable", 0),
                    OnDestroy = FindMethod(type, "OnDestroy", 0),
                    Order = type.GetCustomAttribute<DefaultExecutionOrder>(false)?.order ?? 0,
                };
                s_types[type] = info;
            }
            return info;
        }

        /// <summary>A method by name on the type or its bases (below the engine's own classes), any access.</summary>
        public static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (s_methods.TryGetValue(key, out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount)
                    {
                        found = m;
                        break;
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_methods[key] = found;
            return found;
        }

        /// <summary>Calls a message; exceptions are logged like Unity does and do not stop the frame.</summary>
        public static object Call(object target, MethodInfo method, object[] args = null)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>Makes a fast no-argument delegate for a per-frame message.</summary>
        public static Action Bind(object target, MethodInfo method)
        {
            if (method == null)
            {
                return null;
            }
            if (method.ReturnType == typeof(void))
            {
                return (Action)Delegate.CreateDelegate(typeof(Action), target, method);
            }
            return () => method.Invoke(target, null);
        }

        /// <summary>SendMessage: a one-parameter method taking the value, else a parameterless one.</summary>
        public static bool SendTo(MonoBehaviour mb, string name, object value)
        {
            Type type = mb.GetType();
            MethodInfo one = FindMethod(type, name, 1);
            if (one != null)
            {
                Type p = one.GetParameters()[0].ParameterType;
                if (value == null ? !p.IsValueType : p.IsInstanceOfType(value))
                {
                    Call(mb, one, new[] { value });
                    return true;
                }
            }
            MethodInfo none = FindMethod(type, name, 0);
            if (none != null)
            {
                Call(mb, none);
                return true;
            }
            return false;
        }
    }
}
