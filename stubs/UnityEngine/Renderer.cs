// Stand-in for the Unity engine: Renderer and its kinds hold their materials and shape (bounds in world space) and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LineAlignment { TransformZ = 1 }

    public class Renderer : Component
    {
        Material[] materials = new Material[0];
        Material instance;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set
            {
                if (materials.Length == 0) materials = new Material[1];
                else materials = (Material[])materials.Clone();
                materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])materials.Clone(); }
            set { materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // The renderer's own copy of its first material, made on first use.
        public Material material
        {
            get
            {
                if (instance == null || instance != sharedMaterial)
                {
                    instance = sharedMaterial == null ? new Material(Shader.Find("Standard")) : new Material(sharedMaterial);
                    sharedMaterial = instance;
                }
                return instance;
            }
            set { instance = value; sharedMaterial = value; }
        }

        // The world-space box around the renderer's shape.
        public Bounds bounds
        {
            get
            {
                var corners = new List<Vector3>();
                foreach (var local in LocalPoints()) corners.Add(WorldPoint(local));
                return corners.Count == 0 ? new Bounds(transform.position, Vector3.zero) : Bounds.Around(corners);
            }
        }

        internal virtual Vector3 WorldPoint(Vector3 local) { return transform.TransformPoint(local); }

        internal virtual IEnumerable<Vector3> LocalPoints()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? Corners(filter.sharedMesh.bounds) : new Vector3[0];
        }

        internal static IEnumerable<Vector3> Corners(Bounds b)
        {
            var min = b.min;
            var size = b.size;
            for (int i = 0; i < 8; i++)
                yield return min + new Vector3((i & 1) == 0 ? 0 : size.x, (i & 2) == 0 ? 0 : size.y, (i & 4) == 0 ? 0 : size.z);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];

        public Bounds localBounds { get; set; }

        public Mesh sharedMesh { get; set; }

        public bool updateWhenOffscreen { get; set; }

        // Nothing animates here, so the baked pose is the mesh as it is.
        public void BakeMesh(Mesh mesh)
        {
            // Only vertices, triangles, colors and uv are set on the target here, while Unity's
            // bake also fills in normals.
            if (sharedMesh == null) { mesh.Clear(); return; }
            mesh.vertices = sharedMesh.vertices;
            mesh.triangles = sharedMesh.triangles;
            mesh.colors = sharedMesh.colors;
            mesh.uv = sharedMesh.uv;
        }

        internal override IEnumerable<Vector3> LocalPoints()
        {
            var b = localBounds;
            if (b.size == Vector3.zero && sharedMesh != null) b = sharedMesh.bounds;
            return b.size == Vector3.zero && sharedMesh == null ? new Vector3[0] : Corners(b);
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public LineAlignment alignment { get; set; }

        public float startWidth { get; set; } = 1;

        public float endWidth { get; set; } = 1;

        public float widthMultiplier { get; set; } = 1;

        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get { return points.Length; }
            set { System.Array.Resize(ref points, value < 0 ? 0 : value); }
        }

        public void SetPosition(int index, Vector3 position) { points[index] = position; }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i];
        }

        internal override IEnumerable<Vector3> LocalPoints() { return points; }

        internal override Vector3 WorldPoint(Vector3 local) { return useWorldSpace ? local : transform.TransformPoint(local); }

        internal override Object CloneAsset()
        {
            var copy = (LineRenderer)base.CloneAsset();
            copy.points = (Vector3[])points.Clone();
            return copy;
        }
    }
}
