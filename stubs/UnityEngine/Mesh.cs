/*
 * Part of the stand-in for the Unity engine: Mesh (vertex attributes and one triangle list, copied
 * on get and set as in Unity; bounds; RecalculateNormals/Bounds; CombineMeshes with transforms),
 * the shared built-in primitive meshes, MeshFilter, CombineInstance, BoneWeight and IndexFormat.
 * A mesh never changes its arrays in place, so the collision shape taken from it stays a snapshot.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        static readonly Vector3[] NoVectors = new Vector3[0];
        static readonly Dictionary<PrimitiveType, Mesh> primitives = new Dictionary<PrimitiveType, Mesh>();

        internal Vector3[] positions = NoVectors, normalData = NoVectors;
        internal Vector2[][] uvData = new Vector2[8][];
        internal Color[] colorData = new Color[0];
        internal int[] indices = new int[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] binds = new Matrix4x4[0];
        Bounds boundsValue;
        /// <summary>Changes with every change of the vertices, triangles or uvs (see MeshCollider).</summary>
        internal int revision;
        internal MeshShape shape;

        /// <summary>
        /// The format is only stored here: nothing limits vertex counts or index values to the
        /// 16-bit range, which Unity enforces when the format is UInt16.
        /// </summary>
        public IndexFormat indexFormat { get; set; }
        public int vertexCount { get { return positions.Length; } }
        public Bounds bounds { get { return boundsValue; } set { boundsValue = value; } }

        public Vector3[] vertices { get { return (Vector3[])positions.Clone(); } set { SetPositions((Vector3[])value.Clone()); } }
        /// <summary>
        /// Normals, uvs and colours are kept here whatever their length, even when it differs from
        /// the vertex count; Unity rejects such arrays with an error.
        /// </summary>
        public Vector3[] normals { get { return (Vector3[])normalData.Clone(); } set { normalData = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return UV(0); } set { uvData[0] = (Vector2[])value.Clone(); revision++; } }
        /// <summary>
        /// Colours can only be set in this stub, while Unity also lets them be read back.
        /// </summary>
        public Color[] colors { set { colorData = (Color[])value.Clone(); } }
        /// <summary>
        /// This stub does not check the indices, whereas Unity refuses a triangle list whose length
        /// is not a multiple of three or that refers to a vertex at or past vertexCount.
        /// </summary>
        public int[] triangles { get { return (int[])indices.Clone(); } set { SetIndices((int[])value.Clone()); } }
        public BoneWeight[] boneWeights { get { return (BoneWeight[])weights.Clone(); } set { weights = (BoneWeight[])value.Clone(); } }
        public Matrix4x4[] bindposes { get { return (Matrix4x4[])binds.Clone(); } set { binds = (Matrix4x4[])value.Clone(); } }
        /// <summary>Always 0: nothing in this stand-in adds blend shapes to a mesh.</summary>
        public int blendShapeCount { get { return 0; } }
        public string GetBlendShapeName(int shapeIndex) { throw new ArgumentOutOfRangeException(nameof(shapeIndex), "Index out of range."); }

        Vector2[] UV(int channel) { return uvData[channel] == null ? new Vector2[0] : (Vector2[])uvData[channel].Clone(); }

        public void SetVertices(List<Vector3> inVertices) { SetPositions(inVertices.ToArray()); }
        public void SetNormals(List<Vector3> inNormals) { normalData = inNormals.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs) { uvData[channel] = uvs.ToArray(); revision++; }
        public void SetColors(List<Color> inColors) { colorData = inColors.ToArray(); }
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            if (submesh != 0) throw new ArgumentOutOfRangeException(nameof(submesh), "Failed setting triangles. Submesh index is out of bounds.");
            SetIndices(inTriangles.ToArray());
        }

        /// <summary>
        /// As in Unity, a new vertex count resizes the other per-vertex arrays the mesh already has.
        /// </summary>
        void SetPositions(Vector3[] value)
        {
            if (value.Length != positions.Length)
            {
                if (normalData.Length > 0) Array.Resize(ref normalData, value.Length);
                if (colorData.Length > 0) Array.Resize(ref colorData, value.Length);
                for (var i = 0; i < uvData.Length; i++) if (uvData[i] != null && uvData[i].Length > 0) Array.Resize(ref uvData[i], value.Length);
                if (weights.Length > 0) Array.Resize(ref weights, value.Length);
            }
            positions = value;
            revision++;
        }

        /// <summary>Assigning triangles recalculates the bounds, as in Unity.</summary>
        void SetIndices(int[] value)
        {
            indices = value;
            revision++;
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (positions.Length == 0) { boundsValue = default; return; }
            Vector3 min = positions[0], max = positions[0];
            foreach (var p in positions) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            boundsValue = new Bounds((min + max) * .5f, max - min);
        }

        /// <summary>Each vertex gets the normalized sum of the (area-weighted) normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[positions.Length];
            for (var i = 0; i + 2 < indices.Length; i += 3)
            {
                int a = indices[i], b = indices[i + 1], c = indices[i + 2];
                var n = Vector3.Cross(positions[b] - positions[a], positions[c] - positions[a]);
                sums[a] += n; sums[b] += n; sums[c] += n;
            }
            for (var i = 0; i < sums.Length; i++)
            {
                var length = sums[i].magnitude;
                sums[i] = length > 0 ? sums[i] / length : Vector3.zero;
            }
            normalData = sums;
        }

        /// <summary>
        /// Joins the meshes into this one (one triangle list), their vertices moved by each
        /// instance's matrix and their normals by its inverse transpose. An attribute that only some
        /// of the meshes have is filled with zeros (white for colours) for the others.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // mergeSubMeshes is ignored here, so the result is always one triangle list; in Unity,
            // passing false gives each instance its own submesh.
            int vertexTotal = 0, indexTotal = 0;
            bool hasNormals = false, hasColors = false;
            var hasUV = new bool[uvData.Length];
            foreach (var item in combine)
            {
                if (item.mesh == null) continue;
                vertexTotal += item.mesh.positions.Length;
                indexTotal += item.mesh.indices.Length;
                hasNormals |= item.mesh.normalData.Length > 0;
                hasColors |= item.mesh.colorData.Length > 0;
                for (var c = 0; c < hasUV.Length; c++) hasUV[c] |= item.mesh.uvData[c] != null && item.mesh.uvData[c].Length > 0;
            }
            var v = new Vector3[vertexTotal];
            var n = new Vector3[hasNormals ? vertexTotal : 0];
            var colours = new Color[hasColors ? vertexTotal : 0];
            var uvs = new Vector2[uvData.Length][];
            for (var c = 0; c < uvs.Length; c++) if (hasUV[c]) uvs[c] = new Vector2[vertexTotal];
            var tris = new int[indexTotal];
            int vertexStart = 0, indexStart = 0;
            foreach (var item in combine)
            {
                var mesh = item.mesh;
                if (mesh == null) continue;
                var matrix = useMatrices ? item.transform : Matrix4x4.identity;
                var normalMatrix = matrix.inverse.transpose;
                var count = mesh.positions.Length;
                for (var i = 0; i < count; i++)
                {
                    v[vertexStart + i] = matrix.MultiplyPoint3x4(mesh.positions[i]);
                    if (hasNormals && mesh.normalData.Length > 0) n[vertexStart + i] = normalMatrix.MultiplyVector(mesh.normalData[i]).normalized;
                    if (hasColors) colours[vertexStart + i] = mesh.colorData.Length > 0 ? mesh.colorData[i] : Color.white;
                }
                for (var c = 0; c < uvs.Length; c++)
                    if (uvs[c] != null && mesh.uvData[c] != null && mesh.uvData[c].Length > 0) Array.Copy(mesh.uvData[c], 0, uvs[c], vertexStart, count);
                for (var i = 0; i < mesh.indices.Length; i++) tris[indexStart + i] = mesh.indices[i] + vertexStart;
                vertexStart += count;
                indexStart += mesh.indices.Length;
            }
            positions = v;
            normalData = n;
            colorData = colours;
            uvData = uvs;
            weights = new BoneWeight[0];
            binds = new Matrix4x4[0];
            SetIndices(tris);
        }

        internal override Object Copy()
        {
            var copy = (Mesh)base.Copy();
            copy.positions = (Vector3[])positions.Clone();
            copy.normalData = (Vector3[])normalData.Clone();
            copy.colorData = (Color[])colorData.Clone();
            copy.uvData = new Vector2[uvData.Length][];
            for (var i = 0; i < uvData.Length; i++) copy.uvData[i] = (Vector2[])uvData[i]?.Clone();
            copy.indices = (int[])indices.Clone();
            copy.weights = (BoneWeight[])weights.Clone();
            copy.binds = (Matrix4x4[])binds.Clone();
            copy.shape = null;
            return copy;
        }

        /// <summary>The collision snapshot of the current data, shared by every collider that takes it.</summary>
        internal MeshShape CollisionShape()
        {
            if (shape == null || shape.revision != revision) shape = new MeshShape(positions, indices, uvData[0], revision);
            return shape;
        }

        /// <summary>The built-in mesh of a primitive, one shared instance per type as in Unity.</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (primitives.TryGetValue(type, out var found) && found) return found;
            var builder = new PrimitiveBuilder();
            // The sphere, capsule and cylinder built here have the sizes of Unity's built-in
            // meshes but other vertex counts and uv layouts. A type with no case here gives a mesh
            // without vertices, while Unity's Plane and Quad have geometry.
            switch (type)
            {
                case PrimitiveType.Cube: builder.Cube(); break;
                case PrimitiveType.Sphere: builder.Rounded(0f); break;
                case PrimitiveType.Capsule: builder.Rounded(.5f); break;
                case PrimitiveType.Cylinder: builder.Cylinder(); break;
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.positions = builder.v.ToArray();
            mesh.normalData = builder.n.ToArray();
            mesh.uvData[0] = builder.uv.ToArray();
            mesh.SetIndices(builder.t.ToArray());
            primitives[type] = mesh;
            return mesh;
        }

        /// <summary>
        /// Builds the primitives. Triangles are wound so that Cross(b-a, c-a) points along the
        /// vertices' normals, which is Unity's front face (clockwise seen from the front).
        /// </summary>
        sealed class PrimitiveBuilder
        {
            internal readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            internal readonly List<Vector2> uv = new List<Vector2>();
            internal readonly List<int> t = new List<int>();

            int Vertex(Vector3 p, Vector3 normal, Vector2 coord)
            {
                v.Add(p); n.Add(normal); uv.Add(coord);
                return v.Count - 1;
            }

            void Triangle(int a, int b, int c)
            {
                var cross = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (cross.sqrMagnitude < 1e-12f) return;
                if (Vector3.Dot(cross, n[a] + n[b] + n[c]) < 0) { var s = b; b = c; c = s; }
                t.Add(a); t.Add(b); t.Add(c);
            }

            void Quad(int a, int b, int c, int d) { Triangle(a, b, d); Triangle(a, d, c); }

            /// <summary>1×1×1, four vertices per face with the whole 0..1 uv square on each.</summary>
            internal void Cube()
            {
                var axes = new[] { Vector3.right, Vector3.up, Vector3.forward };
                for (var axis = 0; axis < 3; axis++)
                {
                    foreach (var sign in new[] { 1f, -1f })
                    {
                        Vector3 normal = axes[axis] * sign, u = axes[(axis + 1) % 3] * sign, w = axes[(axis + 2) % 3];
                        var start = v.Count;
                        for (var j = 0; j < 2; j++)
                            for (var i = 0; i < 2; i++) Vertex(normal * .5f + u * (i - .5f) + w * (j - .5f), normal, new Vector2(i, j));
                        Quad(start, start + 1, start + 2, start + 3);
                    }
                }
            }

            /// <summary>
            /// A UV sphere of radius 0.5 (24 segments, 16 rings); with half > 0 the hemispheres move
            /// apart by ±half along y and a tube joins them (the capsule: height 2, radius 0.5).
            /// </summary>
            internal void Rounded(float half)
            {
                const int segments = 24, rings = 16;
                var rows = new List<int>();
                for (var ring = 0; ring <= rings; ring++)
                {
                    var phi = -Mathf.PI / 2 + ring * Mathf.PI / rings;
                    var passes = half > 0 && ring == rings / 2 ? 2 : 1;
                    for (var pass = 0; pass < passes; pass++)
                    {
                        var offset = ring < rings / 2 || ring == rings / 2 && pass == 0 && half > 0 ? -half : half;
                        rows.Add(v.Count);
                        for (var s = 0; s <= segments; s++)
                        {
                            var theta = s * 2 * Mathf.PI / segments;
                            var normal = new Vector3(Mathf.Cos(phi) * Mathf.Cos(theta), Mathf.Sin(phi), Mathf.Cos(phi) * Mathf.Sin(theta));
                            var p = normal * .5f + Vector3.up * offset;
                            Vertex(p, normal, new Vector2(s / (float)segments, (p.y + .5f + half) / (1f + 2 * half)));
                        }
                    }
                }
                for (var r = 0; r + 1 < rows.Count; r++)
                    for (var s = 0; s < segments; s++) Quad(rows[r] + s, rows[r] + s + 1, rows[r + 1] + s, rows[r + 1] + s + 1);
            }

            /// <summary>Height 2, radius 0.5 along y (24 segments), with flat caps.</summary>
            internal void Cylinder()
            {
                const int segments = 24;
                var start = v.Count;
                for (var s = 0; s <= segments; s++)
                {
                    var theta = s * 2 * Mathf.PI / segments;
                    var normal = new Vector3(Mathf.Cos(theta), 0, Mathf.Sin(theta));
                    Vertex(normal * .5f + Vector3.down, normal, new Vector2(s / (float)segments, 0));
                    Vertex(normal * .5f + Vector3.up, normal, new Vector2(s / (float)segments, 1));
                }
                for (var s = 0; s < segments; s++) Quad(start + 2 * s, start + 2 * s + 2, start + 2 * s + 1, start + 2 * s + 3);
                foreach (var y in new[] { -1f, 1f })
                {
                    var normal = new Vector3(0, y, 0);
                    var centre = Vertex(normal, normal, new Vector2(.5f, .5f));
                    for (var s = 0; s <= segments; s++)
                    {
                        var theta = s * 2 * Mathf.PI / segments;
                        Vertex(new Vector3(Mathf.Cos(theta) * .5f, y, Mathf.Sin(theta) * .5f), normal, new Vector2(.5f + Mathf.Cos(theta) * .5f, .5f + Mathf.Sin(theta) * .5f));
                    }
                    for (var s = 0; s < segments; s++) Triangle(centre, centre + 1 + s, centre + 2 + s);
                }
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
