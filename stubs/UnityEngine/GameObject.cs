// Stand-in for UnityEngine.GameObject (Unity engine): a named object holding components and a transform,
// with the activation rules Unity applies (Awake/OnEnable on activation, OnDisable on deactivation).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        bool active = true;
        internal string sceneName;
        /// <summary>The root of a prefab placeholder asked for as one of the project's components, or of an instance of
        /// one: it stands for what the code finds on it, so asked for a component it lacks, it gains a blank one.</summary>
        internal bool placeholder;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            sceneName = SceneManagement.SceneManager.activeSceneName;
            transformComponent = new Transform();
            Attach(transformComponent);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get { return transformComponent; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                {
                    return false;
                }
                for (Transform t = transformComponent; t != null; t = t.parentTransform)
                {
                    if (!t.gameObject.active)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public bool CompareTag(string tag) { return this.tag == tag; }

        internal void SetActiveQuietly(bool value) { active = value; }

        public void SetActive(bool value)
        {
            if (value == active || destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive != activeInHierarchy)
            {
                Activate(value);
            }
        }

        /// <summary>Runs the activation messages over this object and its active children.</summary>
        internal void Activate(bool value)
        {
            foreach (Component c in components.ToArray())
            {
                if (value)
                {
                    c.OnActivated();
                }
                else
                {
                    c.OnDeactivated();
                }
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                if (child.gameObject.active)
                {
                    child.gameObject.Activate(value);
                }
            }
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
            if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform))
            {
                transformComponent.ReplaceWith(new RectTransform());
                return transformComponent;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            Instantiation.InitSerialized(component, 0);
            Attach(component);
            if (activeInHierarchy)
            {
                component.OnActivated();
            }
            return component;
        }

        public T GetComponent<T>()
        {
            T found = components.OfType<T>().FirstOrDefault();
            if (found == null && placeholder && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
            {
                found = (T)(object)AddComponent(typeof(T));
            }
            return found;
        }

        internal Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>(false).FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transformComponent.children)
            {
                child.gameObject.CollectInChildren(found, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transformComponent; t != null; t = t.parentTransform)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return default(T);
        }

        /// <summary>The first active object with the name.</summary>
        public static GameObject Find(string name)
        {
            return EngineLoop.liveObjects.OfType<GameObject>().FirstOrDefault(go => !go.destroyed && go.activeInHierarchy && go.name == name);
        }
    }
}
