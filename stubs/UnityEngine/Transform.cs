// Stand-in for the Unity engine: Transform, a real hierarchy of local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;
        Transform p;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        internal void CopyLocal(Transform other) { lp = other.lp; lr = other.lr; ls = other.ls; }

        public Vector3 localPosition { get { return lp; } set { lp = value; } }

        public Quaternion localRotation { get { return lr; } set { lr = value; } }

        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Transform parent { get { return p; } set { SetParent(value); } }

        public int childCount { get { return children.Count; } }

        public Vector3 position
        {
            get { return p == null ? lp : p.TransformPoint(lp); }
            set { lp = p == null ? value : p.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return p == null ? lr : p.rotation * lr; }
            set { lr = p == null ? value : Quaternion.Inverse(p.rotation) * value; }
        }

        /// <summary>
        /// Multiplies the scales axis by axis and ignores any rotation. Under a rotated parent with
        /// non-uniform scale, this can differ from Unity's lossyScale, which is derived from the
        /// full world matrix.
        /// </summary>
        public Vector3 lossyScale { get { return p == null ? ls : Vector3.Scale(p.lossyScale, ls); } }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = lp + lr * Vector3.Scale(ls, point);
            return p == null ? inParent : p.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = p == null ? point : p.InverseTransformPoint(point);
            var d = Quaternion.Inverse(lr) * (inParent - lp);
            return new Vector3(Divide(d.x, ls.x), Divide(d.y, ls.y), Divide(d.z, ls.z));
        }

        static float Divide(float a, float b) { return b == 0 ? 0 : a / b; }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == p) return;
            for (var t = parent; t != null; t = t.p) if (t == this) return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            if (p != null) p.children.Remove(this);
            p = parent;
            if (p != null) p.children.Add(this);
            if (!worldPositionStays) return;
            position = worldPosition;
            rotation = worldRotation;
            var parentScale = p == null ? Vector3.one : p.lossyScale;
            ls = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
        }

        internal void Detach()
        {
            if (p != null) p.children.Remove(this);
            p = null;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string n)
        {
            var at = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in at.children) if (child.name == part) { next = child; break; }
                if (next == null) return null;
                at = next;
            }
            return at;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void Rotate(float xAngle, float yAngle, float zAngle) { lr = lr * Quaternion.Euler(xAngle, yAngle, zAngle); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(direction);
        }
    }
}
