// Stand-in for UnityEngine.Component and Behaviour (Unity engine): a part of a GameObject, and a part
// that can be enabled and disabled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner == null ? null : owner.transform; } }

        internal override string GetName() { return owner == null ? "" : owner.name; }
        internal override void SetName(string value) { owner.name = value; }

        /// <summary>
        /// A plain string comparison: a tag that is not defined simply gives false here, whereas
        /// Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return owner.CompareTag(tag); }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void GetComponents(Type type, List<Component> results)
        {
            results.Clear();
            results.AddRange(owner.components.FindAll(type.IsInstanceOfType));
        }

        internal virtual void OnActivated() { }
        internal virtual void OnDeactivated() { }
    }

    public partial class Behaviour : Component
    {
        internal bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (value == enabledField)
                {
                    return;
                }
                enabledField = value;
                if (owner != null && owner.activeInHierarchy)
                {
                    if (value)
                    {
                        OnActivated();
                    }
                    else
                    {
                        OnBehaviourDisabled();
                    }
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabledField && owner != null && owner.activeInHierarchy; } }

        internal virtual void OnBehaviourDisabled() { }
    }
}
