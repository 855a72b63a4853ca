// Stand-in for the Unity engine: Component and Behaviour, the parts attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }

        public Transform transform { get { return go.transform; } }

        public string tag { get { return go.tag; } set { go.tag = value; } }

        internal override string GetName() { return go != null ? go.name : base.GetName(); }

        internal override void SetName(string value) { if (go != null) go.name = value; else base.SetName(value); }

        public T GetComponent<T>() { return go.GetComponent<T>(); }

        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }
}
