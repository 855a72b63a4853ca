// Stand-in for the Unity engine: GameObject, its components, active state, layer, tag, copies and primitives.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        // A prefab loaded from Resources lives outside the scene: no messages, not found by look-ups, copied by Instantiate.
        internal readonly bool isAsset;
        readonly Transform ownTransform;

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            ownTransform = new Transform();
            ownTransform.go = this;
            components.Add(ownTransform);
            if (!asset) Host.Register(this);
        }

        public Transform transform { get { return ownTransform; } }

        /// <summary>
        /// Any int is kept as the layer here, where Unity rejects a layer outside 0 to 31 with an
        /// error.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is kept as the tag here, where Unity throws for a tag that is not defined in
        /// the project's tag settings.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy); }
        }

        internal bool InScene { get { return !isAsset && !destroyed; } }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            if (value && activeInHierarchy && InScene) Host.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            var c = AddComponentUnawake(type);
            if (c is MonoBehaviour mb && InScene && activeInHierarchy) Host.Awake(mb);
            return c;
        }

        internal Component AddComponentUnawake(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb && InScene) Host.RegisterBehaviour(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        internal T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) found.Add(t);
            foreach (var child in g.transform.children.ToArray()) Collect(child.gameObject, includeInactive, found);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            switch (type)
            {
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: g.AddComponent<CapsuleCollider>(); break;
                default: g.AddComponent<MeshCollider>().sharedMesh = g.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return g;
        }

        // Instantiate: the whole hierarchy with copies of its components; references inside the copied hierarchy point at the copies.
        internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = CloneTree(parent, map);
            foreach (var pair in map) if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            copy.name = name + "(Clone)";
            if (copy.activeInHierarchy) Host.AwakeHierarchy(copy);
            return copy;
        }

        GameObject CloneTree(Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, false) { layer = layer, tag = tag, activeSelf = activeSelf };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.CopyLocal(transform);
            if (parent != null) copy.transform.SetParent(parent, false);
            foreach (var c in components)
            {
                if (c is Transform) continue;
                Component made;
                if (c is MonoBehaviour)
                {
                    made = copy.AddComponentUnawake(c.GetType());
                    // Only public fields are copied, and by reference, so a list or other object
                    // in such a field is shared with the original; Unity copies every serialized
                    // field, private ones marked SerializeField too, as a value of the copy's own.
                    for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                        foreach (var f in t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                            if (!f.IsInitOnly) f.SetValue(made, f.GetValue(c));
                    ((Behaviour)made).enabled = ((Behaviour)c).enabled;
                }
                else
                {
                    made = (Component)c.CloneAsset();
                    made.go = copy;
                    copy.components.Add(made);
                }
                map[c] = made;
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.CloneTree(copy.transform, map);
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (f.FieldType.IsValueType) continue;
                    var value = f.GetValue(c);
                    // Only a field holding an Object or an Object array is pointed at the copies;
                    // references inside a List stay on the originals, where Unity remaps those as
                    // well.
                    if (value is Object o && map.TryGetValue(o, out var replaced)) f.SetValue(c, replaced);
                    else if (value is Object[] array)
                    {
                        var copy = (Object[])array.Clone();
                        bool changed = false;
                        for (int i = 0; i < copy.Length; i++)
                            if (copy[i] != null && map.TryGetValue(copy[i], out var r)) { copy[i] = r; changed = true; }
                        if (changed) f.SetValue(c, copy);
                    }
                }
        }
    }
}
