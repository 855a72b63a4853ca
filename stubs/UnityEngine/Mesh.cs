// Stand-in for the Unity engine: Mesh and MeshFilter hold their data (bounds from the vertices) and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] v = new Vector3[0];
        int[] tri = new int[0];
        Color[] col = new Color[0];
        Vector2[] uvs = new Vector2[0];
        BoneWeight[] weights = new BoneWeight[0];

        public Mesh() { }

        internal Vector3[] VerticesShared { get { return v; } }

        internal int[] TrianglesShared { get { return tri; } }

        public Vector3[] vertices { get { return (Vector3[])v.Clone(); } set { v = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }

        public int[] triangles
        {
            get { return (int[])tri.Clone(); }
            // No index is checked against the vertex count in this stub; Unity rejects triangles
            // that point past the vertices and logs an error.
            set { tri = value == null ? new int[0] : (int[])value.Clone(); RecalculateBounds(); }
        }

        public Color[] colors { get { return (Color[])col.Clone(); } set { col = value == null ? new Color[0] : (Color[])value.Clone(); } }

        public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }

        public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone(); } }

        public Bounds bounds { get; set; }

        public IndexFormat indexFormat { get; set; }

        /// <summary>
        /// Always true in this stub; in Unity a mesh imported without read/write access reports
        /// false.
        /// </summary>
        public bool isReadable { get { return true; } }

        public void Clear()
        {
            v = new Vector3[0];
            tri = new int[0];
            col = new Color[0];
            uvs = new Vector2[0];
            weights = new BoneWeight[0];
        }

        public void MarkDynamic() { }

        /// <summary>
        /// Does nothing in this stub; Unity computes vertex normals from the triangles.
        /// </summary>
        public void RecalculateNormals() { }

        public void RecalculateBounds() { bounds = v.Length == 0 ? new Bounds(Vector3.zero, Vector3.zero) : Bounds.Around(v); }

        public void SetVertices(List<Vector3> inVertices) { v = inVertices.ToArray(); }

        public void SetColors(List<Color> inColors) { col = inColors.ToArray(); }

        /// <summary>
        /// The submesh argument is ignored in this stub, so every call replaces all triangles;
        /// Unity sets only the named submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            tri = inTriangles.ToArray();
            RecalculateBounds();
        }

        internal override Object CloneAsset()
        {
            var copy = (Mesh)NewIdCopy();
            copy.v = (Vector3[])v.Clone();
            copy.tri = (int[])tri.Clone();
            copy.col = (Color[])col.Clone();
            copy.uvs = (Vector2[])uvs.Clone();
            copy.weights = (BoneWeight[])weights.Clone();
            return copy;
        }

        // The built-in shapes: a cube, plane and quad as they are; sphere, capsule and cylinder as their box, which gives their bounds.
        internal static Mesh Primitive(PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString() };
            if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
            {
                float h = type == PrimitiveType.Plane ? 5 : .5f;
                mesh.v = type == PrimitiveType.Plane
                    ? new[] { new Vector3(-h, 0, -h), new Vector3(h, 0, -h), new Vector3(h, 0, h), new Vector3(-h, 0, h) }
                    : new[] { new Vector3(-h, -h, 0), new Vector3(h, -h, 0), new Vector3(h, h, 0), new Vector3(-h, h, 0) };
                mesh.tri = type == PrimitiveType.Plane ? new[] { 0, 2, 1, 0, 3, 2 } : new[] { 0, 3, 2, 0, 2, 1 };
            }
            else
            {
                float y = type == PrimitiveType.Cube || type == PrimitiveType.Sphere ? .5f : 1;
                var list = new List<Vector3>();
                for (int i = 0; i < 8; i++) list.Add(new Vector3((i & 1) == 0 ? -.5f : .5f, (i & 2) == 0 ? -y : y, (i & 4) == 0 ? -.5f : .5f));
                mesh.v = list.ToArray();
                mesh.tri = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            }
            mesh.RecalculateBounds();
            return mesh;
        }
    }

    public sealed class MeshFilter : Component
    {
        Mesh own;

        public Mesh sharedMesh { get; set; }

        // The filter's own copy of its mesh, made on first use, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (own == null || own != sharedMesh)
                {
                    own = sharedMesh == null ? new Mesh() : (Mesh)sharedMesh.CloneAsset();
                    sharedMesh = own;
                }
                return own;
            }
            set { own = value; sharedMesh = value; }
        }
    }
}
