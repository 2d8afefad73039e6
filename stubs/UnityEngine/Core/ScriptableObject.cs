// Stand-in for UnityEngine.ScriptableObject: data assets made in code (CreateInstance), with Awake/OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_name = string.Empty;
            so.SendCreated();
            return so;
        }

        internal void SendCreated()
        {
            Messages.Call(this, Messages.FindMethod(GetType(), "Awake", 0));
            Messages.Call(this, Messages.FindMethod(GetType(), "OnEnable", 0));
        }
    }
}
