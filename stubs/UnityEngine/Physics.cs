/*
 * Part of the stand-in for the Unity engine: colliders (box, sphere, capsule, mesh) and the
 * physics queries the game runs against them (Raycast, CapsuleCast, CheckCapsule,
 * OverlapBoxNonAlloc). Plain geometry in world space, exact or slightly conservative; no
 * rigidbodies and no dynamics. Every collider is kept in a registry and caches its world shape
 * until its transform's world matrix changes.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    /// <summary>
    /// Unity's RaycastHit also has transform, rigidbody, triangleIndex and barycentricCoordinate,
    /// which this stub lacks, so the collider is the only link from a hit to its object.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        /// <summary>The uv of a MeshCollider hit, interpolated over the triangle; zero for other colliders.</summary>
        public Vector2 textureCoord { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Convex> pieces = new List<Convex>();

        static Physics()
        {
            Engine.Cleared += () =>
            {
                foreach (var c in colliders) c.slot = -1;
                colliders.Clear();
            };
        }

        internal static void Add(Collider c)
        {
            if (c.slot >= 0) return;
            c.slot = colliders.Count;
            colliders.Add(c);
        }

        internal static void Remove(Collider c)
        {
            if (c.slot < 0) return;
            var last = colliders[colliders.Count - 1];
            colliders[c.slot] = last;
            last.slot = c.slot;
            colliders.RemoveAt(colliders.Count - 1);
            c.slot = -1;
        }

        /// <summary>No collider here is a trigger, so the queries' trigger setting changes nothing.</summary>
        static bool Eligible(Collider c, int layerMask)
        {
            return c.enabled && !c.destroyed && ((1 << c.gameObject.layer) & layerMask) != 0 && c.gameObject.activeInHierarchy;
        }

        /// <summary>World data is derived from the transforms at query time, so there is nothing to push.</summary>
        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var found = false;
            var best = maxDistance;
            foreach (var c in colliders)
            {
                if (!Eligible(c, layerMask)) continue;
                c.Sync();
                if (!Shapes.RayBox(ray.origin, ray.direction, c.min, c.max, best)) continue;
                if (c.RayHit(ray.origin, ray.direction, best, out var hit)) { hitInfo = hit; best = hit.distance; found = true; }
            }
            return found;
        }

        /// <summary>
        /// Sweeps the capsule along the direction and reports the first collider it touches.
        /// Colliders the capsule already overlaps at the start are not reported, as in Unity.
        /// </summary>
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var length = direction.magnitude;
            if (length <= 0 || maxDistance < 0) return false;
            var dir = direction / length;
            var reach = dir * Mathf.Min(maxDistance, 1e6f);
            var pad = new Vector3(radius, radius, radius);
            Vector3 min = Vector3.Min(point1, point2) - pad, max = Vector3.Max(point1, point2) + pad;
            min = Vector3.Min(min, min + reach);
            max = Vector3.Max(max, max + reach);
            var found = false;
            var best = maxDistance;
            foreach (var c in colliders)
            {
                if (!Eligible(c, layerMask)) continue;
                c.Sync();
                if (!Shapes.Overlap(c.min, c.max, min, max)) continue;
                pieces.Clear();
                c.Pieces(min, max, pieces);
                var nearest = best;
                Vector3 point = default, normal = default;
                bool touched = false, overlapping = false;
                foreach (var piece in pieces)
                {
                    var t = Shapes.Sweep(piece, point1, point2, radius, dir, nearest, out var p, out var n);
                    if (t < 0) { overlapping = true; break; }
                    if (t <= nearest) { nearest = t; point = p; normal = n; touched = true; }
                }
                if (overlapping || !touched) continue;
                best = nearest;
                found = true;
                hitInfo = new RaycastHit { point = point, normal = normal, distance = nearest, collider = c };
            }
            return found;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var pad = new Vector3(radius, radius, radius);
            Vector3 min = Vector3.Min(start, end) - pad, max = Vector3.Max(start, end) + pad;
            foreach (var c in colliders)
            {
                if (!Eligible(c, layerMask)) continue;
                c.Sync();
                if (!Shapes.Overlap(c.min, c.max, min, max)) continue;
                pieces.Clear();
                c.Pieces(min, max, pieces);
                foreach (var piece in pieces)
                    if (Shapes.SegmentDistance(piece, start, end, out _, out _) <= radius) return true;
            }
            return false;
        }

        /// <summary>Fills results with the colliders the oriented box touches and returns how many.</summary>
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = Convex.Box(center, orientation, new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z)));
            box.Bounds(out var min, out var max);
            var count = 0;
            foreach (var c in colliders)
            {
                if (count >= results.Length) break;
                if (!Eligible(c, mask)) continue;
                c.Sync();
                if (!Shapes.Overlap(c.min, c.max, min, max)) continue;
                pieces.Clear();
                c.Pieces(min, max, pieces);
                foreach (var piece in pieces)
                {
                    if (!Shapes.BoxOverlaps(box, piece)) continue;
                    results[count++] = c;
                    break;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Unity's Collider also has isTrigger, bounds, attachedRigidbody and ClosestPoint. This stub
    /// has none of them, and every collider acts as a solid one.
    /// </summary>
    public class Collider : Component
    {
        bool isEnabled = true, attached;
        /// <summary>Index in the physics registry, -1 when not registered.</summary>
        internal int slot = -1;
        bool stale = true;
        uint syncedVersion;
        /// <summary>The world-space bounding box of the current world shape (valid after Sync).</summary>
        internal Vector3 min, max;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        /// <summary>A ray against this collider alone (whatever its layer); false while disabled or inactive.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!isEnabled || destroyed || !gameObject.activeInHierarchy) return false;
            Sync();
            if (!Shapes.RayBox(ray.origin, ray.direction, min, max, maxDistance)) return false;
            return RayHit(ray.origin, ray.direction, maxDistance, out hitInfo);
        }

        /// <summary>
        /// Registers the collider; the first time it joins an object with a MeshFilter mesh it is
        /// fitted to that mesh, as Unity does when the component is added.
        /// </summary>
        internal override void OnAttached()
        {
            if (!attached)
            {
                attached = true;
                var filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null) Fit(filter.sharedMesh);
            }
            Physics.Add(this);
        }
        internal override void OnDestroyed() { Physics.Remove(this); }
        internal override void CopyState() { slot = -1; stale = true; }

        /// <summary>Marks the world shape for recomputation after a parameter changed.</summary>
        internal void Changed() { stale = true; }

        internal void Sync()
        {
            var matrix = transform.localToWorldMatrix;
            if (!stale && syncedVersion == transform.version) return;
            Refresh(matrix);
            syncedVersion = transform.version;
            stale = false;
        }

        internal virtual void Fit(Mesh mesh) { }
        internal virtual void Refresh(Matrix4x4 matrix) { min = max = matrix.MultiplyPoint3x4(Vector3.zero); }
        internal virtual bool RayHit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) { hit = default; return false; }
        /// <summary>Adds the world-space convex pieces of this collider that may touch the box.</summary>
        internal virtual void Pieces(Vector3 boxMin, Vector3 boxMax, List<Convex> into) { }

        internal static float MaxAbs(float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }
    }

    public class BoxCollider : Collider
    {
        /// <summary>
        /// Unity's BoxCollider has a public center. Here the centre is set only when the collider
        /// is fitted to a mesh, and otherwise stays at zero.
        /// </summary>
        Vector3 centerValue, sizeValue = Vector3.one;
        Convex box;

        public Vector3 size { get { return sizeValue; } set { sizeValue = value; Changed(); } }

        internal override void Fit(Mesh mesh) { centerValue = mesh.bounds.center; sizeValue = mesh.bounds.size; }

        /// <summary>The box turns with the transform and is scaled by its lossyScale.</summary>
        internal override void Refresh(Matrix4x4 matrix)
        {
            var s = Vector3.Scale(transform.lossyScale, sizeValue) * .5f;
            box = Convex.Box(matrix.MultiplyPoint3x4(centerValue), transform.rotation, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
            box.Bounds(out min, out max);
        }

        internal override bool RayHit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!Shapes.RayOrientedBox(box, origin, direction, maxDistance, out var t, out var normal)) return false;
            hit = new RaycastHit { point = origin + direction * t, normal = normal, distance = t, collider = this };
            return true;
        }

        internal override void Pieces(Vector3 boxMin, Vector3 boxMax, List<Convex> into) { into.Add(box); }
    }

    public class SphereCollider : Collider
    {
        Convex shape;
        /// <summary>
        /// As with the box, Unity's public center is missing here. Only Fit sets the centre, which
        /// is zero otherwise.
        /// </summary>
        Vector3 centerValue;
        float radiusValue = .5f;

        public float radius { get { return radiusValue; } set { radiusValue = value; Changed(); } }

        internal override void Fit(Mesh mesh)
        {
            var e = mesh.bounds.extents;
            centerValue = mesh.bounds.center;
            radiusValue = Mathf.Max(e.x, Mathf.Max(e.y, e.z));
        }

        /// <summary>The radius is scaled by the largest absolute component of lossyScale.</summary>
        internal override void Refresh(Matrix4x4 matrix)
        {
            var s = transform.lossyScale;
            var c = matrix.MultiplyPoint3x4(centerValue);
            shape = Convex.Capsule(c, c, Mathf.Abs(radiusValue) * MaxAbs(s.x, MaxAbs(s.y, s.z)));
            shape.Bounds(out min, out max);
        }

        internal override bool RayHit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) { return Shapes.RoundHit(this, shape, origin, direction, maxDistance, out hit); }
        internal override void Pieces(Vector3 boxMin, Vector3 boxMax, List<Convex> into) { into.Add(shape); }
    }

    public class CapsuleCollider : Collider
    {
        Convex shape;
        Vector3 centerValue;
        float radiusValue = .5f, heightValue = 2f;
        /// <summary>The axis of the capsule: 0 x, 1 y, 2 z.</summary>
        int directionValue = 1;

        /// <summary>
        /// Unity's CapsuleCollider also exposes direction. In this stub the axis changes only when
        /// Fit picks the mesh's longest side, and otherwise it is y.
        /// </summary>
        public Vector3 center { get { return centerValue; } set { centerValue = value; Changed(); } }
        public float radius { get { return radiusValue; } set { radiusValue = value; Changed(); } }
        public float height { get { return heightValue; } set { heightValue = value; Changed(); } }

        /// <summary>Along the mesh's longest side, as wide as the larger of the other two.</summary>
        internal override void Fit(Mesh mesh)
        {
            var size = mesh.bounds.size;
            var axis = 1;
            if (size.x > size[axis]) axis = 0;
            if (size.z > size[axis]) axis = 2;
            centerValue = mesh.bounds.center;
            directionValue = axis;
            heightValue = size[axis];
            radiusValue = Mathf.Max(size[(axis + 1) % 3], size[(axis + 2) % 3]) * .5f;
        }

        /// <summary>
        /// The radius is scaled by the larger of the two scales across the axis, the height by the
        /// scale along it.
        /// </summary>
        internal override void Refresh(Matrix4x4 matrix)
        {
            var s = transform.lossyScale;
            var axis = directionValue == 0 ? Vector3.right : directionValue == 2 ? Vector3.forward : Vector3.up;
            var r = Mathf.Abs(radiusValue) * MaxAbs(s[(directionValue + 1) % 3], s[(directionValue + 2) % 3]);
            var half = Mathf.Max(0, Mathf.Abs(heightValue * s[directionValue]) * .5f - r);
            var c = matrix.MultiplyPoint3x4(centerValue);
            var along = transform.rotation * axis * half;
            shape = Convex.Capsule(c - along, c + along, r);
            shape.Bounds(out min, out max);
        }

        internal override bool RayHit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) { return Shapes.RoundHit(this, shape, origin, direction, maxDistance, out hit); }
        internal override void Pieces(Vector3 boxMin, Vector3 boxMax, List<Convex> into) { into.Add(shape); }
    }

    /// <summary>
    /// A collider on the triangles of a mesh. As in Unity, it takes a snapshot of the mesh when
    /// sharedMesh is assigned; rays hit front faces only.
    /// </summary>
    public class MeshCollider : Collider
    {
        /// <summary>
        /// Unity's convex option is absent. The mesh always collides as its separate triangles, for
        /// rays as well as for the capsule and box queries.
        /// </summary>
        Mesh meshValue;
        MeshShape data;
        Matrix4x4 toWorld, toLocal;
        static readonly List<int> found = new List<int>();

        public Mesh sharedMesh
        {
            get { return meshValue; }
            set { meshValue = value; data = value != null ? value.CollisionShape() : null; Changed(); }
        }

        internal override void Fit(Mesh mesh) { sharedMesh = mesh; }

        internal override void Refresh(Matrix4x4 matrix)
        {
            toWorld = matrix;
            toLocal = transform.worldToLocalMatrix;
            if (data == null || data.t.Length == 0) { base.Refresh(matrix); return; }
            Shapes.TransformBox(data.min, data.max, matrix, out min, out max);
        }

        internal override bool RayHit(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (data == null) return false;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = toLocal.MultiplyVector(direction);
            if (!data.Raycast(o, d, maxDistance, out var t, out var triangle, out var u, out var v)) return false;
            int i0 = data.t[triangle], i1 = data.t[triangle + 1], i2 = data.t[triangle + 2];
            var local = Vector3.Cross(data.v[i1] - data.v[i0], data.v[i2] - data.v[i0]);
            var normal = toLocal.transpose.MultiplyVector(local);
            var uv = data.uv != null && data.uv.Length == data.v.Length ? data.uv[i0] * (1 - u - v) + data.uv[i1] * u + data.uv[i2] * v : Vector2.zero;
            hit = new RaycastHit { point = origin + direction * t, normal = normal / normal.magnitude, distance = t, collider = this, textureCoord = uv };
            return true;
        }

        internal override void Pieces(Vector3 boxMin, Vector3 boxMax, List<Convex> into)
        {
            if (data == null) return;
            Shapes.TransformBox(boxMin, boxMax, toLocal, out var localMin, out var localMax);
            found.Clear();
            data.Query(localMin, localMax, found);
            foreach (var i in found)
                into.Add(Convex.Triangle(toWorld.MultiplyPoint3x4(data.v[data.t[i]]), toWorld.MultiplyPoint3x4(data.v[data.t[i + 1]]), toWorld.MultiplyPoint3x4(data.v[data.t[i + 2]])));
        }
    }

    /// <summary>
    /// The collision snapshot of a mesh: its vertices, triangles and first uv channel in local
    /// space, with a bounding volume hierarchy over the triangles built on first use.
    /// </summary>
    internal sealed class MeshShape
    {
        internal readonly Vector3[] v;
        internal readonly int[] t;
        internal readonly Vector2[] uv;
        internal readonly int revision;
        internal readonly Vector3 min, max;
        Node[] nodes;
        /// <summary>Triangle starts (index into t) in leaf order.</summary>
        int[] order;
        readonly int[] stack = new int[128];

        struct Node
        {
            internal Vector3 min, max;
            /// <summary>A leaf holds count triangles from start in order; an inner node has its
            /// first child right after it and its second at right.</summary>
            internal int start, count, right;
        }

        internal MeshShape(Vector3[] vertices, int[] triangles, Vector2[] uvs, int revision)
        {
            v = vertices;
            t = triangles.Length % 3 == 0 ? triangles : triangles[..(triangles.Length - triangles.Length % 3)];
            uv = uvs;
            this.revision = revision;
            if (t.Length == 0) return;
            min = max = v[t[0]];
            foreach (var i in t) { min = Vector3.Min(min, v[i]); max = Vector3.Max(max, v[i]); }
        }

        void Build()
        {
            var count = t.Length / 3;
            order = new int[count];
            var boxes = new float[count * 6];
            var centres = new float[count * 3];
            for (var i = 0; i < count; i++)
            {
                order[i] = i * 3;
                Vector3 a = v[t[i * 3]], b = v[t[i * 3 + 1]], c = v[t[i * 3 + 2]];
                for (var axis = 0; axis < 3; axis++)
                {
                    float pa = a[axis], pb = b[axis], pc = c[axis];
                    boxes[i * 6 + axis] = Math.Min(pa, Math.Min(pb, pc));
                    boxes[i * 6 + 3 + axis] = Math.Max(pa, Math.Max(pb, pc));
                    centres[i * 3 + axis] = (pa + pb + pc) / 3f;
                }
            }
            var list = new List<Node>(count / 2 + 1);
            BuildNode(list, boxes, centres, 0, count);
            nodes = list.ToArray();
        }

        /// <summary>Splits at the middle of the centres' extent along its longest axis.</summary>
        int BuildNode(List<Node> list, float[] boxes, float[] centres, int start, int count)
        {
            var bounds = new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MinValue, float.MinValue, float.MinValue };
            var spread = new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MinValue, float.MinValue, float.MinValue };
            for (var k = start; k < start + count; k++)
            {
                int b = order[k] * 2, c = order[k];
                for (var axis = 0; axis < 3; axis++)
                {
                    bounds[axis] = Math.Min(bounds[axis], boxes[b + axis]);
                    bounds[axis + 3] = Math.Max(bounds[axis + 3], boxes[b + 3 + axis]);
                    spread[axis] = Math.Min(spread[axis], centres[c + axis]);
                    spread[axis + 3] = Math.Max(spread[axis + 3], centres[c + axis]);
                }
            }
            var node = new Node
            {
                start = start, count = count,
                min = new Vector3(bounds[0], bounds[1], bounds[2]), max = new Vector3(bounds[3], bounds[4], bounds[5])
            };
            var index = list.Count;
            list.Add(node);
            if (count <= 4) return index;
            float ex = spread[3] - spread[0], ey = spread[4] - spread[1], ez = spread[5] - spread[2];
            var split = ex >= ey && ex >= ez ? 0 : ey >= ez ? 1 : 2;
            var middle = (spread[split] + spread[split + 3]) * .5f;
            int low = start, high = start + count - 1;
            while (low <= high)
            {
                if (centres[order[low] + split] < middle) low++;
                else { var s = order[low]; order[low] = order[high]; order[high] = s; high--; }
            }
            var left = low - start;
            if (left == 0 || left == count) left = count / 2;
            BuildNode(list, boxes, centres, start, left);
            node.count = 0;
            node.right = BuildNode(list, boxes, centres, start + left, count - left);
            list[index] = node;
            return index;
        }

        /// <summary>
        /// Möller–Trumbore against the front faces (Cross(b-a, c-a) against the ray), nearest hit
        /// within maxDistance. t is in units of the given direction's length.
        /// </summary>
        internal bool Raycast(Vector3 o, Vector3 d, float maxDistance, out float best, out int triangle, out float bu, out float bv)
        {
            best = maxDistance; triangle = -1; bu = bv = 0;
            if (t.Length == 0) return false;
            if (nodes == null) Build();
            const float Edge = 1e-5f;
            var top = 0;
            stack[top++] = 0;
            while (top > 0)
            {
                var index = stack[--top];
                var node = nodes[index];
                if (!Shapes.RayBox(o, d, node.min, node.max, best)) continue;
                if (node.count == 0)
                {
                    stack[top++] = node.right;
                    stack[top++] = index + 1;
                    continue;
                }
                for (var k = node.start; k < node.start + node.count; k++)
                {
                    var i = order[k];
                    Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                    var p = Vector3.Cross(d, e2);
                    var det = Vector3.Dot(e1, p);
                    if (det <= 1e-20f) continue;
                    var inv = 1f / det;
                    var s = o - a;
                    var u = Vector3.Dot(s, p) * inv;
                    if (u < -Edge || u > 1 + Edge) continue;
                    var q = Vector3.Cross(s, e1);
                    var w = Vector3.Dot(d, q) * inv;
                    if (w < -Edge || u + w > 1 + Edge) continue;
                    var distance = Vector3.Dot(e2, q) * inv;
                    if (distance < 0 || distance > best) continue;
                    best = distance; triangle = i; bu = u; bv = w;
                }
            }
            return triangle >= 0;
        }

        /// <summary>Collects the triangles (starts into t) whose bounds touch the box.</summary>
        internal void Query(Vector3 boxMin, Vector3 boxMax, List<int> into)
        {
            if (t.Length == 0) return;
            if (nodes == null) Build();
            var top = 0;
            stack[top++] = 0;
            while (top > 0)
            {
                var index = stack[--top];
                var node = nodes[index];
                if (!Shapes.Overlap(node.min, node.max, boxMin, boxMax)) continue;
                if (node.count == 0)
                {
                    stack[top++] = node.right;
                    stack[top++] = index + 1;
                    continue;
                }
                for (var k = node.start; k < node.start + node.count; k++) into.Add(order[k]);
            }
        }
    }

    /// <summary>A world-space convex piece: an oriented box, a capsule (a sphere when a == b) or a triangle.</summary>
    internal struct Convex
    {
        internal const int BoxKind = 0, CapsuleKind = 1, TriangleKind = 2;
        internal int kind;
        /// <summary>Box: centre in a. Capsule: segment a-b. Triangle: corners a, b, c.</summary>
        internal Vector3 a, b, c;
        /// <summary>Box: unit axes and half extents.</summary>
        internal Vector3 x, y, z, h;
        internal float r;

        internal static Convex Box(Vector3 centre, Quaternion rotation, Vector3 half)
        {
            return new Convex { kind = BoxKind, a = centre, x = rotation * Vector3.right, y = rotation * Vector3.up, z = rotation * Vector3.forward, h = half };
        }
        internal static Convex Capsule(Vector3 a, Vector3 b, float r) { return new Convex { kind = CapsuleKind, a = a, b = b, r = r }; }
        internal static Convex Triangle(Vector3 a, Vector3 b, Vector3 c) { return new Convex { kind = TriangleKind, a = a, b = b, c = c }; }

        internal Vector3 Axis(int i) { return i == 0 ? x : i == 1 ? y : z; }

        internal void Bounds(out Vector3 min, out Vector3 max)
        {
            if (kind == BoxKind)
            {
                var e = new Vector3(
                    Mathf.Abs(x.x) * h.x + Mathf.Abs(y.x) * h.y + Mathf.Abs(z.x) * h.z,
                    Mathf.Abs(x.y) * h.x + Mathf.Abs(y.y) * h.y + Mathf.Abs(z.y) * h.z,
                    Mathf.Abs(x.z) * h.x + Mathf.Abs(y.z) * h.y + Mathf.Abs(z.z) * h.z);
                min = a - e; max = a + e;
            }
            else if (kind == CapsuleKind)
            {
                var e = new Vector3(r, r, r);
                min = Vector3.Min(a, b) - e; max = Vector3.Max(a, b) + e;
            }
            else
            {
                min = Vector3.Min(a, Vector3.Min(b, c)); max = Vector3.Max(a, Vector3.Max(b, c));
            }
        }
    }

    /// <summary>The geometry behind the queries.</summary>
    internal static class Shapes
    {
        internal static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax)
        {
            return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y && aMin.z <= bMax.z && aMax.z >= bMin.z;
        }

        /// <summary>The axis-aligned box around a box moved by the matrix.</summary>
        internal static void TransformBox(Vector3 min, Vector3 max, Matrix4x4 m, out Vector3 outMin, out Vector3 outMax)
        {
            outMin = outMax = m.MultiplyPoint3x4(min);
            for (var i = 1; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z));
                outMin = Vector3.Min(outMin, p);
                outMax = Vector3.Max(outMax, p);
            }
        }

        /// <summary>Whether the ray meets the axis-aligned box within maxDistance (slab test).</summary>
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, float maxDistance)
        {
            float near = 0, far = maxDistance;
            for (var i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > near) near = t1;
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            return true;
        }

        /// <summary>Entry into an oriented box from outside; a ray starting inside does not hit.</summary>
        internal static bool RayOrientedBox(in Convex box, Vector3 o, Vector3 d, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0; normal = default;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            var inside = true;
            for (var i = 0; i < 3; i++)
            {
                var axis = box.Axis(i);
                float lo = Vector3.Dot(o - box.a, axis), ld = Vector3.Dot(d, axis), h = box.h[i];
                if (Mathf.Abs(lo) > h) inside = false;
                if (Mathf.Abs(ld) < 1e-12f)
                {
                    if (Mathf.Abs(lo) > h) return false;
                    continue;
                }
                float t1 = (-h - lo) / ld, t2 = (h - lo) / ld;
                var n = -axis;
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; n = axis; }
                if (t1 > near) { near = t1; normal = n; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (inside || near < 0 || near > maxDistance) return false;
            distance = near;
            return true;
        }

        /// <summary>Entry into a capsule (a sphere when a == b) from outside.</summary>
        internal static bool RayCapsule(Vector3 a, Vector3 b, float r, Vector3 o, Vector3 d, float maxDistance, out float distance)
        {
            distance = float.PositiveInfinity;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            RaySphere(a, r, o, d, ref distance);
            RaySphere(b, r, o, d, ref distance);
            var axis = b - a;
            var length = axis.magnitude;
            if (length > 1e-9f)
            {
                var u = axis / length;
                Vector3 m = o - a, mp = m - u * Vector3.Dot(m, u), dp = d - u * Vector3.Dot(d, u);
                float qa = Vector3.Dot(dp, dp), qb = Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - r * r;
                var disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0)
                {
                    var t = (-qb - Mathf.Sqrt(disc)) / qa;
                    var along = Vector3.Dot(m + d * t, u);
                    if (t >= 0 && along >= 0 && along <= length && t < distance) distance = t;
                }
            }
            return distance <= maxDistance;
        }

        /// <summary>A ray hit on a sphere or capsule piece, with the normal away from its axis.</summary>
        internal static bool RoundHit(Collider collider, in Convex shape, Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!RayCapsule(shape.a, shape.b, shape.r, origin, direction, maxDistance, out var t)) return false;
            var point = origin + direction * t;
            var normal = point - ClosestOnSegment(point, shape.a, shape.b);
            hit = new RaycastHit { point = point, normal = normal / normal.magnitude, distance = t, collider = collider };
            return true;
        }

        static void RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, ref float distance)
        {
            var m = o - c;
            float b = Vector3.Dot(m, d), q = Vector3.Dot(m, m) - r * r;
            var disc = b * b - q;
            if (disc < 0) return;
            var t = -b - Mathf.Sqrt(disc);
            if (t >= 0 && t < distance) distance = t;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            var l = Vector3.Dot(ab, ab);
            return l <= 0 ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        /// <summary>Closest points p on segment p1-q1 and q on segment p2-q2.</summary>
        static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 p, out Vector3 q)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { p = p1; q = p2; return; }
            if (a <= 1e-12f) { s = 0; t = Mathf.Clamp01(f / e); }
            else
            {
                var c = Vector3.Dot(d1, r);
                if (e <= 1e-12f) { t = 0; s = Mathf.Clamp01(-c / a); }
                else
                {
                    var b = Vector3.Dot(d1, d2);
                    var denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0;
                    t = (b * s + f) / e;
                    if (t < 0) { t = 0; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1) { t = 1; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            p = p1 + d1 * s;
            q = p2 + d2 * t;
        }

        static Vector3 ClosestOnBox(Vector3 p, in Convex box)
        {
            var d = p - box.a;
            var result = box.a;
            for (var i = 0; i < 3; i++)
            {
                var axis = box.Axis(i);
                result += axis * Mathf.Clamp(Vector3.Dot(d, axis), -box.h[i], box.h[i]);
            }
            return result;
        }

        static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            var bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            var vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            var cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            var vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            var va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / (d4 - d3 + d5 - d6));
            var sum = va + vb + vc;
            if (sum <= 0) return a;
            return a + ab * (vb / sum) + ac * (vc / sum);
        }

        static Vector3 Closest(in Convex k, Vector3 p) { return k.kind == Convex.BoxKind ? ClosestOnBox(p, k) : ClosestOnTriangle(p, k.a, k.b, k.c); }

        /// <summary>
        /// Distance from the segment s0-s1 to the piece (negative inside a capsule piece), with the
        /// nearest point of the piece and the unit normal from the piece toward the segment. For
        /// boxes and triangles the distance along the segment is convex, found by golden-section search.
        /// </summary>
        internal static float SegmentDistance(in Convex k, Vector3 s0, Vector3 s1, out Vector3 onShape, out Vector3 normal)
        {
            Vector3 p, q;
            if (k.kind == Convex.CapsuleKind)
            {
                SegmentSegment(s0, s1, k.a, k.b, out p, out q);
                var apart = p - q;
                var length = apart.magnitude;
                normal = length > 1e-9f ? apart / length : Vector3.up;
                onShape = q + normal * k.r;
                return length - k.r;
            }
            float lo = 0, hi = 1;
            if ((s1 - s0).sqrMagnitude > 1e-14f)
            {
                const float G = 0.618034f;
                float m1 = hi - G, m2 = G;
                float f1 = Gap(k, Vector3.LerpUnclamped(s0, s1, m1)), f2 = Gap(k, Vector3.LerpUnclamped(s0, s1, m2));
                for (var i = 0; i < 40; i++)
                {
                    if (f1 <= f2) { hi = m2; m2 = m1; f2 = f1; m1 = hi - G * (hi - lo); f1 = Gap(k, Vector3.LerpUnclamped(s0, s1, m1)); }
                    else { lo = m1; m1 = m2; f1 = f2; m2 = lo + G * (hi - lo); f2 = Gap(k, Vector3.LerpUnclamped(s0, s1, m2)); }
                }
            }
            p = Vector3.LerpUnclamped(s0, s1, (lo + hi) * .5f);
            q = Closest(k, p);
            onShape = q;
            var offset = p - q;
            var distance = offset.magnitude;
            normal = distance > 1e-9f ? offset / distance : Vector3.up;
            return distance;
        }

        static float Gap(in Convex k, Vector3 p) { return (p - Closest(k, p)).sqrMagnitude; }

        /// <summary>
        /// The distance the capsule (segment a-b, radius) travels along dir before it touches the
        /// piece: Newton steps on the convex gap function, which never pass the first contact.
        /// -1 when it already overlaps, infinity when it misses within maxDistance.
        /// </summary>
        internal static float Sweep(in Convex k, Vector3 a, Vector3 b, float radius, Vector3 dir, float maxDistance, out Vector3 point, out Vector3 normal)
        {
            const float Touch = 1e-4f;
            float t = 0;
            for (var i = 0; i < 64; i++)
            {
                var gap = SegmentDistance(k, a + dir * t, b + dir * t, out point, out normal) - radius;
                if (i == 0 && gap <= 0) return -1;
                if (gap < Touch) return t;
                var approach = -Vector3.Dot(dir, normal);
                if (approach <= 1e-6f) break;
                t += gap / approach;
                if (t > maxDistance) break;
            }
            point = normal = default;
            return float.PositiveInfinity;
        }

        /// <summary>Whether the oriented box touches the piece (separating axes for boxes and triangles).</summary>
        internal static bool BoxOverlaps(in Convex box, in Convex k)
        {
            if (k.kind == Convex.CapsuleKind) return SegmentDistance(box, k.a, k.b, out _, out _) <= k.r;
            if (k.kind == Convex.BoxKind)
            {
                var d = k.a - box.a;
                for (var i = 0; i < 3; i++)
                {
                    if (Separates(box.Axis(i), box, k, d)) return false;
                    if (Separates(k.Axis(i), box, k, d)) return false;
                    for (var j = 0; j < 3; j++)
                    {
                        var axis = Vector3.Cross(box.Axis(i), k.Axis(j));
                        if (axis.sqrMagnitude > 1e-10f && Separates(axis, box, k, d)) return false;
                    }
                }
                return true;
            }
            Vector3 a = k.a - box.a, b = k.b - box.a, c = k.c - box.a;
            if (TriangleSeparates(Vector3.Cross(b - a, c - a), box, a, b, c)) return false;
            var edges = new[] { b - a, c - b, a - c };
            for (var i = 0; i < 3; i++)
            {
                if (TriangleSeparates(box.Axis(i), box, a, b, c)) return false;
                foreach (var edge in edges)
                {
                    var axis = Vector3.Cross(box.Axis(i), edge);
                    if (axis.sqrMagnitude > 1e-12f && TriangleSeparates(axis, box, a, b, c)) return false;
                }
            }
            return true;
        }

        static float Radius(in Convex box, Vector3 axis)
        {
            return box.h.x * Mathf.Abs(Vector3.Dot(box.x, axis)) + box.h.y * Mathf.Abs(Vector3.Dot(box.y, axis)) + box.h.z * Mathf.Abs(Vector3.Dot(box.z, axis));
        }

        static bool Separates(Vector3 axis, in Convex one, in Convex other, Vector3 between)
        {
            return Mathf.Abs(Vector3.Dot(between, axis)) > Radius(one, axis) + Radius(other, axis);
        }

        /// <summary>The triangle's corners are relative to the box centre.</summary>
        static bool TriangleSeparates(Vector3 axis, in Convex box, Vector3 a, Vector3 b, Vector3 c)
        {
            float pa = Vector3.Dot(a, axis), pb = Vector3.Dot(b, axis), pc = Vector3.Dot(c, axis);
            var r = Radius(box, axis);
            return Mathf.Min(pa, Mathf.Min(pb, pc)) > r || Mathf.Max(pa, Mathf.Max(pb, pc)) < -r;
        }
    }
}
