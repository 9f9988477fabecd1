// Stand-in for the Unity engine's Transform and RectTransform (UnityEngine): a parent/child hierarchy with full TRS. Unity itself is not rebuilt; just what this project's code calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        /// <summary>
        /// Read-only here; Unity's parent property also has a setter.
        /// </summary>
        public Transform parent => _parent;
        public int childCount => children.Count;

        public Vector3 position
        {
            get { return _parent is null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent is null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>World Euler angles, each in [0, 360).</summary>
        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public Transform GetChild(int index) => children[index];

        /// <summary>Direct child with that name, inactive included, else null.</summary>
        public Transform Find(string n) => children.Find(c => c.gameObject._name == n);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var local = localPosition + localRotation * Vector3.Scale(localScale, position);
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(localRotation) * ((_parent is null ? position : _parent.InverseTransformPoint(position)) - localPosition);
            var s = localScale;
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        /// <summary>Null parent means the scene root; worldPositionStays keeps the world pose, false keeps the local values.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = LossyScale();
            // Nothing here refuses a new parent that is this transform or one of its descendants,
            // which Unity rejects with an error.
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                var s = parent is null ? Vector3.one : parent.LossyScale();
                localScale = new Vector3(worldScale.x / s.x, worldScale.y / s.y, worldScale.z / s.z);
            }

            Engine.SyncTree(gameObject);
        }

        private Vector3 LossyScale()
        {
            return _parent is null ? localScale : Vector3.Scale(_parent.LossyScale(), localScale);
        }
    }

    /// <summary>Plain storage: the UI is not laid out.</summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// Stored apart from offsetMin and offsetMax here, whereas in Unity sizeDelta always equals
        /// offsetMax minus offsetMin.
        /// </summary>
        public Vector2 sizeDelta { get; set; }
    }
}
