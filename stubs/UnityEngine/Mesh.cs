// Stand-in for the Unity engine's meshes and mesh renderers (UnityEngine), written for this
// program: meshes hold their vertices, triangles, bind poses and bone weights; a skinned mesh
// renderer bakes its mesh in the current pose of its bones (linear blend skinning).
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine
{
    /// <summary>One bone's influence on a vertex.</summary>
    public struct BoneWeight1
    {
        public int boneIndex { get; set; }
        public float weight { get; set; }
    }

    /// <summary>Up to four bone influences on a vertex (a weight of 0 means no influence).</summary>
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

    /// <summary>A triangle mesh; its arrays are copied in and out, as Unity does.</summary>
    public sealed partial class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private int[] m_triangles = new int[0];
        private Matrix4x4[] m_bindposes = new Matrix4x4[0];
        private BoneWeight[] m_boneWeights = new BoneWeight[0];

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_vertices.Clone();
            set => m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        /// <summary>Vertex indices, three per triangle.</summary>
        public int[] triangles
        {
            get => (int[])m_triangles.Clone();
            set
            {
                int[] t = value ?? new int[0];
                if (t.Length % 3 != 0)
                    throw new ArgumentException("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                foreach (int index in t)
                {
                    if (index < 0 || index >= m_vertices.Length)
                        throw new ArgumentException("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                }
                m_triangles = (int[])t.Clone();
            }
        }

        public int vertexCount => m_vertices.Length;

        /// <summary>The data stays on the CPU side, so it can always be read.</summary>
        public bool isReadable => true;

        /// <summary>The local-space box around the vertices.</summary>
        public Bounds bounds => BoundsOf(m_vertices);

        /// <summary>Per bone, the inverse of its local-to-mesh matrix in the bind pose.</summary>
        public Matrix4x4[] bindposes
        {
            get => (Matrix4x4[])m_bindposes.Clone();
            set => m_bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone();
        }

        /// <summary>One entry per vertex, or none for a mesh without skinning.</summary>
        public BoneWeight[] boneWeights
        {
            get => (BoneWeight[])m_boneWeights.Clone();
            set => m_boneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone();
        }

        /// <summary>The influences of every vertex, in vertex order, each vertex's by descending weight.</summary>
        public NativeArray<BoneWeight1> GetAllBoneWeights()
        {
            var all = new List<BoneWeight1>();
            foreach (BoneWeight w in m_boneWeights)
            {
                all.AddRange(Influences(w));
            }
            return new NativeArray<BoneWeight1>(all.ToArray(), Allocator.Temp);
        }

        /// <summary>How many influences each vertex has in GetAllBoneWeights.</summary>
        public NativeArray<byte> GetBonesPerVertex()
        {
            byte[] counts = new byte[m_boneWeights.Length];
            for (int i = 0; i < m_boneWeights.Length; i++)
            {
                counts[i] = (byte)Influences(m_boneWeights[i]).Count;
            }
            return new NativeArray<byte>(counts, Allocator.Temp);
        }

        internal static List<BoneWeight1> Influences(BoneWeight w)
        {
            var list = new List<BoneWeight1>();
            void Add(int bone, float weight)
            {
                if (weight > 0f)
                    list.Add(new BoneWeight1 { boneIndex = bone, weight = weight });
            }
            Add(w.boneIndex0, w.weight0);
            Add(w.boneIndex1, w.weight1);
            Add(w.boneIndex2, w.weight2);
            Add(w.boneIndex3, w.weight3);
            list.Sort((a, b) => b.weight.CompareTo(a.weight));
            return list;
        }

        internal static Bounds BoundsOf(IList<Vector3> points)
        {
            if (points.Count == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    /// <summary>Holds the mesh that the GameObject's MeshRenderer draws.</summary>
    public sealed partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Draws the mesh of the GameObject's MeshFilter.</summary>
    public partial class MeshRenderer : Renderer
    {
    }

    /// <summary>Draws a mesh deformed by a set of bone Transforms.</summary>
    public partial class SkinnedMeshRenderer : Renderer
    {
        private Transform[] m_bones = new Transform[0];

        /// <summary>The bones that BoneWeight.boneIndex values refer to.</summary>
        public Transform[] bones
        {
            get => (Transform[])m_bones.Clone();
            set => m_bones = value == null ? new Transform[0] : (Transform[])value.Clone();
        }

        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Writes the shared mesh, posed by the bones' current world matrices, into mesh: each
        /// vertex is the weighted sum of bone * bindpose * vertex, expressed in the renderer's
        /// position and rotation (unscaled). Vertices without weights stay where they are.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            if (sharedMesh == null)
            {
                mesh.triangles = new int[0];
                mesh.vertices = new Vector3[0];
                return;
            }

            Vector3[] source = sharedMesh.vertices;
            BoneWeight[] weights = sharedMesh.boneWeights;
            Matrix4x4[] bindposes = sharedMesh.bindposes;
            Matrix4x4 toRenderer = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
            var skin = new Dictionary<int, Matrix4x4>();
            Vector3[] baked = new Vector3[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                baked[i] = source[i];
                if (i >= weights.Length)
                    continue;

                Vector3 sum = Vector3.zero;
                float total = 0f;
                foreach (BoneWeight1 influence in Mesh.Influences(weights[i]))
                {
                    int b = influence.boneIndex;
                    if (b < 0 || b >= m_bones.Length || b >= bindposes.Length || m_bones[b] == null)
                        continue;
                    if (!skin.TryGetValue(b, out Matrix4x4 m))
                    {
                        Transform bone = m_bones[b];
                        m = toRenderer * Matrix4x4.TRS(bone.position, bone.rotation, bone.lossyScale) * bindposes[b];
                        skin[b] = m;
                    }
                    sum += m.MultiplyPoint3x4(source[i]) * influence.weight;
                    total += influence.weight;
                }
                if (total > 0f)
                    baked[i] = sum / total;
            }

            mesh.triangles = new int[0];
            mesh.vertices = baked;
            mesh.triangles = sharedMesh.triangles;
        }

        internal Bounds WorldBounds()
        {
            var baked = new Mesh();
            BakeMesh(baked);
            Matrix4x4 toWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            var points = new List<Vector3>();
            foreach (Vector3 v in baked.vertices)
            {
                points.Add(toWorld.MultiplyPoint3x4(v));
            }
            if (points.Count == 0)
                points.Add(transform.position);
            return Mesh.BoundsOf(points);
        }
    }
}
