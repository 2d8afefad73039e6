// Sets serialized fields by name, the way Unity's loader fills them from a scene or asset file.
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public static class Wire
    {
        private const BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Sets a field (private, inherited, or the backing field of a [field: SerializeField]
        /// property) to value. Arrays are converted element by element and ints become LayerMasks.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            FieldInfo info = Find(target.GetType(), field);
            info.SetValue(target, Convert(value, info.FieldType));
        }

        /// <summary>Sets several fields: name, value, name, value...</summary>
        public static T Fill<T>(T target, params object[] pairs)
        {
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                Set(target, (string)pairs[i], pairs[i + 1]);
            }
            return target;
        }

        /// <summary>Makes a [Serializable] class or struct (private nested ones too) and fills it.</summary>
        public static object Make(Type type, params object[] pairs)
        {
            object obj = Activator.CreateInstance(type, true);
            return Fill(obj, pairs);
        }

        /// <summary>Fills an array field with new elements of its element type, one per pairs list.</summary>
        public static void Items(object target, string field, params object[][] items)
        {
            FieldInfo info = Find(target.GetType(), field);
            Type element = info.FieldType.GetElementType();
            Array array = Array.CreateInstance(element, items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                array.SetValue(Make(element, items[i]), i);
            }
            info.SetValue(target, array);
        }

        public static object Get(object target, string field) => Find(target.GetType(), field).GetValue(target);

        private static FieldInfo Find(Type type, string field)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo info = t.GetField(field, Flags) ?? t.GetField($"<{field}>k__BackingField", Flags);
                if (info != null)
                {
                    return info;
                }
            }
            throw new MissingFieldException(type.FullName, field);
        }

        private static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(LayerMask))
            {
                return (LayerMask)System.Convert.ToInt32(value);
            }
            if (type.IsArray && value is IEnumerable items)
            {
                Type element = type.GetElementType();
                var list = new ArrayList();
                foreach (object item in items)
                {
                    list.Add(Convert(item, element));
                }
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array);
                return array;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, value);
            }
            return System.Convert.ChangeType(value, type);
        }
    }
}
