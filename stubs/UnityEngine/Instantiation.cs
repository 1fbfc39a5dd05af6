// Part of the Unity engine stand-in: how Object.Instantiate copies an object, its children and the
// serialized fields of its components (public or [SerializeField]); references inside the copied
// hierarchy point to the copies. Like Unity's serializer, a new component's serialized fields are never
// null: strings are "", arrays and lists empty, serializable classes new instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Instantiation
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Builds the copy without sending any message; the copy starts outside any parent.</summary>
        internal static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.SetActiveQuietly(source.activeSelf);
            copy.placeholder = source.placeholder;
            copy.tag = source.tag;
            map[source] = copy;
            if (source.transform is RectTransform)
            {
                copy.transform.ReplaceWith(new RectTransform());
            }
            copy.transform.CopyLocal(source.transform);
            map[source.transform] = copy.transform;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                {
                    continue;
                }
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                InitSerialized(clone, 0);
                var behaviour = c as Behaviour;
                if (behaviour != null)
                {
                    ((Behaviour)clone).enabledField = behaviour.enabledField;
                }
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static void InitSerialized(object target, int depth)
        {
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (IsSerialized(f) && f.GetValue(target) == null)
                    {
                        object value = DefaultFor(f.FieldType, depth);
                        if (value != null)
                        {
                            f.SetValue(target, value);
                        }
                    }
                }
            }
        }

        static object DefaultFor(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) ? Activator.CreateInstance(type) : null;
            }
            if (depth < 7 && type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object value = Activator.CreateInstance(type);
                InitSerialized(value, depth + 1);
                return value;
            }
            return null;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    bool engineType = pair.Key.GetType().Assembly == typeof(Object).Assembly;
                    for (Type t = pair.Key.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    {
                        foreach (FieldInfo f in t.GetFields(Fields))
                        {
                            if (engineType || IsSerialized(f))
                            {
                                f.SetValue(pair.Value, CopyValue(f.GetValue(pair.Key), map));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>A prefab is an engine asset, not part of this build: asked for by one of the project's
        /// components, it is a blank placeholder outside every scene, an object with that component whose unset
        /// component fields hold blank components on child objects. No message is sent before it is instantiated.</summary>
        internal static Component Placeholder(Type type, string name)
        {
            var prefab = new GameObject(name);
            prefab.SetActiveQuietly(false);
            Component main = prefab.AddComponent(type);
            for (Type t = type; t.IsSubclassOf(typeof(MonoBehaviour)); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (IsSerialized(f) && typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && f.GetValue(main) == null)
                    {
                        var part = new GameObject(f.Name);
                        part.transform.SetParent(prefab.transform, false);
                        f.SetValue(main, part.AddComponent(f.FieldType));
                    }
                }
            }
            var parts = new HashSet<Object>(prefab.GetComponentsInChildren<Component>(true));
            foreach (Component c in parts.ToArray())
            {
                parts.Add(c.gameObject);
            }
            EngineLoop.liveObjects.RemoveAll(parts.Contains);
            prefab.SetActiveQuietly(true);
            return main;
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            var array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(Fields))
                    {
                        if (IsSerialized(f))
                        {
                            f.SetValue(copy, CopyValue(f.GetValue(value), map));
                        }
                    }
                }
                return copy;
            }
            return value;
        }
    }
}
