// Stand-in for UnityEngine.Transform: a hierarchy of local poses (position, rotation, scale).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition = Vector3.zero;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        /// <summary>Setting the parent keeps the world pose.</summary>
        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (ReferenceEquals(value, _parent))
                    return;
                bool was = gameObject.activeInHierarchy;
                Vector3 p = position;
                Quaternion r = rotation;
                Vector3 s = lossyScale;
                Detach();
                _parent = value;
                if (value != null)
                {
                    value.children.Add(this);
                    Vector3 ps = value.lossyScale;
                    s = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
                }
                _localScale = s;
                position = p;
                rotation = r;
                Engine.ActiveChanged(gameObject, was);
            }
        }

        internal void Detach()
        {
            if (!ReferenceEquals(_parent, null))
                _parent.children.Remove(this);
            _parent = null;
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws ArgumentOutOfRangeException from the list here, whereas
            // Unity throws a UnityException.
            return children[index];
        }

        public Transform FindChild(string name)
        {
            return children.Find(c => c.name == name);
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        /// <summary>
        /// Internal in this stub, while Unity exposes lossyScale publicly.
        /// </summary>
        internal Vector3 lossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        /// <summary>Turns about the local axes by Euler angles in degrees.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void LookAt(Transform target)
        {
            Vector3 direction = target.position - position;
            if (direction.sqrMagnitude > 0)
                rotation = Quaternion.LookRotation(direction);
        }
    }
}
