// Stand-in for UnityEngine.Transform (Unity engine): position, rotation and scale of an object in a
// parent/child hierarchy with sibling order.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Transform : Component, System.Collections.IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotationValue = Quaternion.Euler(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        internal Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScaleValue;
                if (parentTransform != null)
                {
                    s.Scale(parentTransform.lossyScale);
                }
                return s;
            }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            point.Scale(localScaleValue);
            point = localRotationValue * point + localPositionValue;
            return parentTransform == null ? point : parentTransform.TransformPoint(point);
        }

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            if (parentTransform != null)
            {
                point = parentTransform.InverseTransformPoint(point);
            }
            point = Quaternion.Inverse(localRotationValue) * (point - localPositionValue);
            return new Vector3(Divide(point.x, localScaleValue.x), Divide(point.y, localScaleValue.y), Divide(point.z, localScaleValue.z));
        }

        static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

        internal System.Numerics.Matrix4x4 LocalToWorld()
        {
            var q = new System.Numerics.Quaternion(localRotationValue.x, localRotationValue.y, localRotationValue.z, localRotationValue.w);
            System.Numerics.Matrix4x4 m = System.Numerics.Matrix4x4.CreateScale(localScaleValue.x, localScaleValue.y, localScaleValue.z)
                * System.Numerics.Matrix4x4.CreateFromQuaternion(q)
                * System.Numerics.Matrix4x4.CreateTranslation(localPositionValue.x, localPositionValue.y, localPositionValue.z);
            return parentTransform == null ? m : m * parentTransform.LocalToWorld();
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                System.Numerics.Matrix4x4 inverse;
                System.Numerics.Matrix4x4.Invert(LocalToWorld(), out inverse);
                return new Matrix4x4(inverse);
            }
        }

        /// <summary>Rotates by angle degrees about an axis given in local space.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localRotationValue = localRotationValue * Quaternion.AngleAxis(angle, axis);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 forward = worldPosition - position;
            if (forward.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(forward, worldUp);
            }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        internal Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null)
                {
                    t = t.parentTransform;
                }
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public System.Collections.IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentTransform)
            {
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
            }
            parentTransform = parent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScaleValue = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (wasActive != gameObject.activeInHierarchy)
            {
                gameObject.Activate(!wasActive);
            }
        }

        /// <summary>
        /// A transform with no parent always reads as index 0 here, and SetSiblingIndex leaves it
        /// where it is. Unity differs: root transforms keep an order among the scene's root
        /// objects.
        /// </summary>
        internal int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

        internal void SetSiblingIndex(int index)
        {
            if (parentTransform != null)
            {
                parentTransform.children.Remove(this);
                parentTransform.children.Insert(System.Math.Min(System.Math.Max(index, 0), parentTransform.children.Count), this);
            }
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>A child by name, or by a path of names ("a/b"); inactive children are found too.</summary>
        public Transform FindChild(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        /// <summary>Puts another transform in this one's place in the hierarchy and on the object.</summary>
        internal void ReplaceWith(Transform other)
        {
            other.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = other;
            }
            other.children = children;
            foreach (Transform child in children)
            {
                child.parentTransform = other;
            }
            other.CopyLocal(this);
            GameObject go = gameObject;
            go.components[go.components.IndexOf(this)] = other;
            other.owner = go;
            go.transformComponent = other;
            destroyed = true;
            EngineLoop.liveObjects.Remove(this);
        }

        internal virtual void CopyLocal(Transform source)
        {
            localPositionValue = source.localPositionValue;
            localRotationValue = source.localRotationValue;
            localScaleValue = source.localScaleValue;
        }
    }
}
