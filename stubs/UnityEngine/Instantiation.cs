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
            copy.tag = source.tag;
            copy.placeholder = source.placeholder;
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

        static readonly Dictionary<KeyValuePair<Type, string>, Object> assets = new Dictionary<KeyValuePair<Type, string>, Object>();

        /// <summary>Prefabs and art are engine assets, not part of this build: the asset at a path is a blank
        /// placeholder of the asked type, outside every scene, the same one on each load. A prefab (asked for as a
        /// GameObject, or as a component it carries) stands for whatever the code finds on it; other assets (sprites,
        /// textures, clips, materials) are blank ones of their type. Null for a type that can't be made blank.</summary>
        internal static T Asset<T>(string path) where T : Object
        {
            bool prefab = typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object) || typeof(Component).IsAssignableFrom(typeof(T));
            var key = new KeyValuePair<Type, string>(prefab ? typeof(GameObject) : typeof(T), path);
            Object asset;
            if (!assets.TryGetValue(key, out asset))
            {
                asset = prefab ? Placeholder(System.IO.Path.GetFileName(path)) : BlankAsset(typeof(T), System.IO.Path.GetFileName(path));
                assets[key] = asset;
            }
            var go = asset as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : asset as T;
        }

        internal static void ForgetAssets()
        {
            assets.Clear();
        }

        /// <summary>A blank prefab outside every scene; no message is sent before it is instantiated. Its transform,
        /// like its parts', is a RectTransform, which serves as a plain transform too.</summary>
        internal static GameObject Placeholder(string name)
        {
            var prefab = new GameObject(name);
            prefab.AddComponent<RectTransform>();
            prefab.placeholder = true;
            prefab.asset = true;
            EngineLoop.liveObjects.Remove(prefab);
            EngineLoop.liveObjects.Remove(prefab.transform);
            return prefab;
        }

        static Object BlankAsset(Type type, string name)
        {
            if (type.IsAbstract || typeof(ScriptableObject).IsAssignableFrom(type) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            EngineLoop.liveObjects.Remove(asset);
            return asset;
        }

        /// <summary>A placeholder lacks the component the code asks it for: it gains a blank one, whose unset
        /// serialized fields hold blank parts. Awake and OnEnable follow once it is filled, on a live object.</summary>
        internal static Component Gain(GameObject go, Type type)
        {
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            bool active = go.activeSelf;
            var existing = new List<Component>(go.components);
            go.SetActiveQuietly(false);
            Component main = go.AddComponent(type);
            List<GameObject> parts = Fill(main, 0);
            go.SetActiveQuietly(active);
            if (go.transform.root.gameObject.asset)
            {
                var all = new HashSet<Object>(go.GetComponentsInChildren<Component>(true));
                foreach (Component c in all.ToArray())
                {
                    all.Add(c.gameObject);
                }
                EngineLoop.liveObjects.RemoveAll(all.Contains);
            }
            else if (go.activeInHierarchy)
            {
                foreach (GameObject part in parts)
                {
                    part.Activate(true);
                }
                foreach (Component c in go.components.Except(existing).ToArray())
                {
                    c.OnActivated();
                }
            }
            return main;
        }

        /// <summary>The unset serialized object, component and asset fields of one of the project's components
        /// get blank parts: a child object (with the component) or a blank asset. Arrays stay empty, as their
        /// length is the prefab's.</summary>
        static List<GameObject> Fill(Component main, int depth)
        {
            var parts = new List<GameObject>();
            for (Type t = main.GetType(); t.IsSubclassOf(typeof(MonoBehaviour)) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type type = f.FieldType;
                    if (!IsSerialized(f) || !typeof(Object).IsAssignableFrom(type) || f.GetValue(main) != null)
                    {
                        continue;
                    }
                    if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                    {
                        if (type != typeof(Object) && type.Assembly == typeof(Object).Assembly)
                        {
                            f.SetValue(main, BlankAsset(type, f.Name));
                        }
                        continue;
                    }
                    if (type.IsAbstract)
                    {
                        continue;
                    }
                    var part = new GameObject(f.Name);
                    part.AddComponent<RectTransform>();
                    part.placeholder = true;
                    part.transform.SetParent(main.transform, false);
                    parts.Add(part);
                    if (type == typeof(GameObject))
                    {
                        f.SetValue(main, part);
                        continue;
                    }
                    Component c = type.IsInstanceOfType(part.transform) ? part.transform : part.AddComponent(type);
                    f.SetValue(main, c);
                    if (depth < 2)
                    {
                        Fill(c, depth + 1);
                    }
                }
            }
            return parts;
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
