// Reads a member the game or a stand-in keeps private, for the screen printout only.
using System;
using System.Reflection;

namespace Host
{
    internal static class Peek
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>The value of the named field or property (searched up the base types), or fallback.</summary>
        public static T Get<T>(object target, string member, T fallback = default)
        {
            for (Type type = target?.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(member, Flags | BindingFlags.DeclaredOnly);
                if (field != null && field.GetValue(target) is T fieldValue) return fieldValue;
                PropertyInfo property = type.GetProperty(member, Flags | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0 && property.GetValue(target) is T propertyValue)
                {
                    return propertyValue;
                }
            }
            return fallback;
        }
    }
}
