// Stand-in for UnityEngine.Object (Unity engine): the base of every engine object, with Unity's
// "destroyed equals null" comparison, Destroy at the end of the frame, Instantiate and the object queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Object
    {
        string objectName = "";
        internal bool destroyed;
        internal bool dontDestroyOnLoad;

        public Object()
        {
            EngineLoop.liveObjects.Add(this);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>The object goes at the end of the frame in which t seconds of game time have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            EngineLoop.pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null)
            {
                // Here any object in a hierarchy marks its root to survive loads, while Unity
                // applies DontDestroyOnLoad only to root objects or their components and warns for
                // others.
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>Live objects of the type; components and game objects only while active in the hierarchy.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return EngineLoop.liveObjects.OfType<T>().Where(o => !o.destroyed && IsActiveForFind(o)).ToArray();
        }

        static bool IsActiveForFind(Object o)
        {
            GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
            return go == null || go.activeInHierarchy;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, new KeyValuePair<Vector3, Quaternion>(position, rotation));
        }

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, null);
        }

        static Object Clone(Object original, Transform parent, bool worldPositionStays, KeyValuePair<Vector3, Quaternion>? pose)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (sourceObject == null)
            {
                // A non-GameObject is copied with MemberwiseClone, a shallow copy of every field,
                // while Unity copies only serialized data into the new object.
                Object copy = (Object)original.MemberwiseClone();
                copy.objectName = original.name + "(Clone)";
                EngineLoop.liveObjects.Add(copy);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = Instantiation.CopyHierarchy(sourceObject, map);
            clone.name = sourceObject.name + "(Clone)";
            if (parent != null)
            {
                clone.transform.SetParent(parent, worldPositionStays);
            }
            if (pose.HasValue)
            {
                clone.transform.position = pose.Value.Key;
                clone.transform.rotation = pose.Value.Value;
            }
            Instantiation.CopyFields(map);
            if (clone.activeInHierarchy)
            {
                clone.Activate(true);
            }
            return map[original];
        }
    }
}
