// Stand-in for the Unity engine: Physics raycasts against the colliders of active objects (box, capsule and sphere by their box or ball, mesh by its triangles).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }

        public float distance { get; internal set; }

        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 2;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            bool any = false;
            foreach (var g in Host.LiveObjects())
            {
                if (!g.activeInHierarchy || g.layer == IgnoreRaycastLayer) continue;
                foreach (var c in g.components.ToArray())
                    if (c is Collider collider && !c.destroyed && collider.Raycast(ray, out var hit, maxDistance) && (!any || hit.distance < hitInfo.distance))
                    {
                        hitInfo = hit;
                        any = true;
                    }
            }
            return any;
        }
    }

    public class Collider : Component
    {
        // The nearest hit along the ray within maxDistance; the test runs in the collider's own space, where the ray keeps its parameter.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            var direction = ray.direction;
            var origin = transform.InverseTransformPoint(ray.origin);
            var step = transform.InverseTransformPoint(ray.origin + direction) - origin;
            float t;
            if (!LocalHit(origin, step, out t) || t < 0 || t > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, distance = t, point = ray.origin + direction * t };
            return true;
        }

        internal virtual bool LocalHit(Vector3 origin, Vector3 step, out float t)
        {
            t = 0;
            return false;
        }

        internal static bool BoxHit(Vector3 min, Vector3 max, Vector3 origin, Vector3 step, out float t)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            t = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = axis == 0 ? origin.x : axis == 1 ? origin.y : origin.z;
                float d = axis == 0 ? step.x : axis == 1 ? step.y : step.z;
                float lo = axis == 0 ? min.x : axis == 1 ? min.y : min.z;
                float hi = axis == 0 ? max.x : axis == 1 ? max.y : max.z;
                if (Mathf.Abs(d) < 1e-12f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float a = (lo - o) / d, b = (hi - o) / d;
                if (a > b) { float swap = a; a = b; b = swap; }
                near = Mathf.Max(near, a);
                far = Mathf.Min(far, b);
                if (near > far) return false;
            }
            if (far < 0) return false;
            // A ray that starts inside the box hits at its exit point here, and the sphere test
            // below does the same. Unity reports no hit on a collider that holds the ray's origin.
            t = near >= 0 ? near : far;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override bool LocalHit(Vector3 origin, Vector3 step, out float t)
        {
            var half = size * .5f;
            return BoxHit(center - half, center + half, origin, step, out t);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = .5f;

        public float height { get; set; } = 2;

        internal override bool LocalHit(Vector3 origin, Vector3 step, out float t)
        {
            var half = new Vector3(radius, Mathf.Max(height * .5f, radius), radius);
            return BoxHit(center - half, center + half, origin, step, out t);
        }
    }

    // The collider a sphere primitive comes with.
    internal sealed class SphereCollider : Collider
    {
        internal override bool LocalHit(Vector3 origin, Vector3 step, out float t)
        {
            // The sphere always has radius 0.5 around the local origin here, where Unity's
            // SphereCollider has a settable center and radius.
            const float r = .5f;
            float a = Vector3.Dot(step, step), b = 2 * Vector3.Dot(origin, step), c = Vector3.Dot(origin, origin) - r * r;
            float disc = b * b - 4 * a * c;
            t = 0;
            if (a <= 0 || disc < 0) return false;
            float root = Mathf.Sqrt(disc);
            float near = (-b - root) / (2 * a), far = (-b + root) / (2 * a);
            if (far < 0) return false;
            t = near >= 0 ? near : far;
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override bool LocalHit(Vector3 origin, Vector3 step, out float t)
        {
            t = float.PositiveInfinity;
            if (sharedMesh == null) return false;
            var v = sharedMesh.VerticesShared;
            var tri = sharedMesh.TrianglesShared;
            bool any = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                float hit;
                if (Triangle(v[tri[i]], v[tri[i + 1]], v[tri[i + 2]], origin, step, out hit) && hit < t) { t = hit; any = true; }
            }
            return any;
        }

        static bool Triangle(Vector3 a, Vector3 b, Vector3 c, Vector3 origin, Vector3 step, out float t)
        {
            t = 0;
            var e1 = b - a;
            var e2 = c - a;
            var p = Vector3.Cross(step, e2);
            float det = Vector3.Dot(e1, p);
            // The determinant test accepts both windings, so a triangle is hit from either side.
            // By default Unity's raycasts miss the back faces of a mesh collider.
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1 / det;
            var s = origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0 || u > 1) return false;
            var q = Vector3.Cross(s, e1);
            float w = Vector3.Dot(step, q) * inv;
            if (w < 0 || u + w > 1) return false;
            t = Vector3.Dot(e2, q) * inv;
            return t >= 0;
        }
    }
}
