// Part of the plain stand-in for the Unity engine: Instantiate's deep copy of an object tree, by reflection over serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private static readonly object Skip = new object();

        /// <summary>
        /// Clones the GameObject tree of original (a GameObject or a component of one): same component types,
        /// serialized fields copied, references into the tree remapped to the clone. Returns the counterpart of original.
        /// </summary>
        internal static Object Clone(Object original, Transform parent)
        {
            // Only GameObjects and components are accepted here; any other Object, such as a
            // ScriptableObject, throws, whereas Unity's Instantiate can clone those too.
            GameObject source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or component.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component, Component)> pairs = new List<(Component, Component)>();
            GameObject clone = Build(source, map, pairs);
            clone.name = source.name + "(Clone)";
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, map, 0);
            }
            clone.transform.Attach(parent);
            clone.RefreshTree();
            return (Object)map[original];
        }

        private static GameObject Build(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject copy = new GameObject(source.name);
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            // Only local position and scale are carried over to the copy; Unity's clone also keeps
            // the local rotation.
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component component = (Component)Activator.CreateInstance(c.GetType(), nonPublic: true);
                copy.Attach(component);
                map[c] = component;
                pairs.Add((c, component));
            }
            foreach (Transform child in source.transform.children)
            {
                Build(child.gameObject, map, pairs).transform.Attach(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Unity's rule: public or [SerializeField], not static, readonly or [NonSerialized].
        /// </summary>
        private static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        object value = Copy(f.GetValue(from), map, depth);
                        if (value != Skip)
                        {
                            f.SetValue(to, value);
                        }
                    }
                }
            }
        }

        private static object Copy(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case UnityEventBase e:
                    // The clone gets every listener in the list, including ones added with
                    // AddListener; Unity copies only persistent listeners, so runtime listeners on
                    // the original are not on its clone.
                    return e.Copy();
                case string _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (depth >= MaxDepth)
            {
                return Skip;
            }
            if (value is Array array && array.Rank == 1)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    object item = Copy(array.GetValue(i), map, depth + 1);
                    if (item == Skip)
                    {
                        return Skip;
                    }
                    copy.SetValue(item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object itemCopy = Copy(item, map, depth + 1);
                    if (itemCopy == Skip)
                    {
                        return Skip;
                    }
                    copy.Add(itemCopy);
                }
                return copy;
            }
            if (type.IsValueType)
            {
                CopyFields(value, value, map, depth + 1);
                return value;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(type, nonPublic: true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
