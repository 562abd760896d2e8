// Stand-in for UnityEngine (Unity 3.5/4.0): Transform, the hierarchy and its plain TRS maths; see README.md.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a tree of transforms that store only their local position, rotation and scale. World
    /// position, rotation and lossy scale are recomputed on every read by walking up the parent
    /// chain, with lossy scale as a plain per-axis product that ignores rotation. World setters
    /// convert back into the parent's space, and reparenting runs inside Host.Reactivate, rewriting
    /// the local values so the world pose stays.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp, ls = Vector3.one;
        internal Quaternion lr = Quaternion.identity;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 position
        {
            get { return _parent is null ? lp : _parent.TransformPoint(lp); }
            set { lp = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return _parent is null ? lr : _parent.rotation * lr; }
            set { lr = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale => _parent is null ? ls : Vector3.Scale(_parent.lossyScale, ls);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        // Setting the parent keeps the world position, rotation and scale, as in Unity 4.
        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (ReferenceEquals(value, _parent)) return;
                Host.Reactivate(gameObject, () =>
                {
                    Vector3 p = position, s = lossyScale;
                    Quaternion r = rotation;
                    _parent?.children.Remove(this);
                    _parent = value;
                    value?.children.Add(this);
                    rotation = r;
                    position = p;
                    Vector3 ps = value is null ? Vector3.one : value.lossyScale;
                    ls = new Vector3(ps.x == 0 ? ls.x : s.x / ps.x, ps.y == 0 ? ls.y : s.y / ps.y, ps.z == 0 ? ls.z : s.z / ps.z);
                });
            }
        }
        public Transform root { get { var t = this; while (t._parent is not null) t = t._parent; return t; } }

        // A child by name, or a path of names ("a/b/c"); inactive children too.
        public Transform Find(string name)
        {
            var t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.gameObject._name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            p = lp + lr * Vector3.Scale(ls, p);
            return _parent is null ? p : _parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent is not null) p = _parent.InverseTransformPoint(p);
            p = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(p.x / ls.x, p.y / ls.y, p.z / ls.z);
        }
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public void Rotate(Vector3 eulerAngles) { lr = lr * Quaternion.Euler(eulerAngles); }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up); }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }
}
