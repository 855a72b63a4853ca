// Stand-in for the Unity engine: Object, the base of everything the scripts create or load (names, ids, destruction, copies, look-ups).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None = 0 }

    public class Object
    {
        static int lastId;
        int id = --lastId;
        string objectName = "";
        internal bool destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }

        internal virtual string GetName() { return objectName; }
        internal virtual void SetName(string value) { objectName = value; }

        public int GetInstanceID() { return id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

        public override int GetHashCode() { return id; }

        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            Host.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Copy(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Copy(original, parent);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var copy = Copy(original, parent);
            Transform t = copy is GameObject g ? g.transform : copy is Component c ? c.transform : null;
            if (t != null) t.SetPositionAndRotation(position, rotation);
            return (T)copy;
        }

        static Object Copy(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject source = original is GameObject go ? go : original is Component component ? component.gameObject : null;
            if (source != null)
            {
                var copy = source.Clone(parent, map);
                if (parent == null && source.transform.parent != null) copy.transform.SetPositionAndRotation(source.transform.position, source.transform.rotation);
                return map[original];
            }
            var clone = original.CloneAsset();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        // A plain copy of an asset (mesh, material, texture) under a new id; types holding arrays copy them in their override.
        internal virtual Object CloneAsset() { return NewIdCopy(); }

        internal Object NewIdCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = --lastId;
            copy.destroyed = false;
            return copy;
        }

        /// <summary>
        /// Only components on objects that are active in the hierarchy are gathered, so asking for
        /// GameObject or for an asset type such as Mesh gives an empty array here, while Unity also
        /// finds those.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var g in Host.LiveObjects())
            {
                if (!g.activeInHierarchy) continue;
                foreach (var c in g.components) if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            var all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }
    }
}
