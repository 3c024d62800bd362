// Stand-in for Unity's serializer, in the two places the game meets it: a new component's serialized fields that
// are null (events, arrays, lists, strings, [Serializable] classes) exist before Awake, and Instantiate copies the
// serialized fields, pointing references inside the copied hierarchy at the copies. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, FieldInfo[]> Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public or [SerializeField] instance fields of the type and its bases, as Unity serializes them.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (Fields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t.Assembly != typeof(object).Assembly && t != typeof(Object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized
                                && !typeof(Delegate).IsAssignableFrom(f.FieldType)));
            return Fields[type] = list.ToArray();
        }

        internal static void FillDefaults(object target)
        {
            foreach (var field in SerializedFields(target.GetType()))
                field.SetValue(target, Fill(field.FieldType, field.GetValue(target), 0));
        }

        private static object Fill(Type type, object value, int depth)
        {
            if (depth > MaxDepth || type.IsPrimitive || type.IsEnum || typeof(Object).IsAssignableFrom(type)) return value;
            if (type == typeof(string)) return value ?? "";
            if (type.IsArray)
            {
                var array = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
                for (int i = 0; i < array.Length; i++)
                    array.SetValue(Fill(type.GetElementType(), array.GetValue(i), depth + 1), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return value ?? Activator.CreateInstance(type);
            if (typeof(UnityEventBase).IsAssignableFrom(type)) return value ?? Activator.CreateInstance(type);
            if (type.Assembly == typeof(object).Assembly || !type.IsValueType && (!Serializable(type) || type.IsAbstract)) return value;
            value ??= New(type);
            foreach (var field in SerializedFields(type))
                field.SetValue(value, Fill(field.FieldType, field.GetValue(value), depth + 1));
            return value;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(from.GetType()))
                field.SetValue(to, Copy(field.GetValue(from), map, 0));
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var copied) ? copied : o;
                case string _:
                    return value;
                case UnityEventBase _:
                    // A copied UnityEvent comes out new and empty in this stub, so listeners set
                    // on the original in the inspector are lost. Unity's Instantiate copies an
                    // event's persistent listeners.
                    return Activator.CreateInstance(value.GetType());
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                    return arrayCopy;
            }
            var type = value.GetType();
            // Types from the core library, such as a Dictionary, and anything past the depth limit
            // are handed over by reference, so original and copy share one instance. Unity does
            // not serialize a Dictionary, so its Instantiate does not carry one across.
            if (depth > MaxDepth || type.Assembly == typeof(object).Assembly || !(type.IsValueType || Serializable(type))) return value;
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            var copy = New(type);
            foreach (var field in SerializedFields(type))
                field.SetValue(copy, Copy(field.GetValue(value), map, depth + 1));
            (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return copy;
        }

        private static bool Serializable(Type type) => type.IsDefined(typeof(SerializableAttribute), false);

        private static object New(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
    }
}
