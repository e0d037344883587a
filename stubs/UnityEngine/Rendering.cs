// Stand-in for the Unity engine's rendering objects (UnityEngine), written for this program:
// materials, shaders, line renderers, the renderers' materials and world bounds, and primitive
// GameObjects. Nothing is drawn; what a renderer would draw is kept so it can be inspected.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader, found by name.</summary>
    public sealed partial class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();

        private Shader(string shaderName)
        {
            name = shaderName;
        }

        /// <summary>The shader with that name (one object per name).</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name with no shader; this stub makes and caches a shader
            // for any name, so a misspelt name never shows up as null.
            if (!s_shaders.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader(name);
                s_shaders[name] = shader;
            }
            return shader;
        }
    }

    /// <summary>A material: a shader with its color.</summary>
    public partial class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Shader shader { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public partial class Renderer
    {
        private Material m_material;

        /// <summary>This renderer's own material; a default one is made on first use.</summary>
        public Material material
        {
            get
            {
                if (m_material == null)
                {
                    // This stub has no shared material to copy, so first use gives a fresh
                    // "Standard" material; Unity instead returns an instance copied from the
                    // shared material.
                    m_material = new Material(Shader.Find("Standard"));
                }
                return m_material;
            }
            set => m_material = value;
        }

        /// <summary>The world-space box around what the renderer draws.</summary>
        public Bounds bounds => WorldBounds(this);

        private static Bounds WorldBounds(Renderer renderer)
        {
            switch (renderer)
            {
                case SkinnedMeshRenderer skinned:
                    return skinned.WorldBounds();
                case LineRenderer line:
                    return line.WorldBounds();
                default:
                    var points = new List<Vector3>();
                    Transform t = renderer.transform;
                    if (renderer.TryGetComponent<MeshFilter>(out MeshFilter filter) && filter.sharedMesh != null)
                    {
                        Matrix4x4 m = Matrix4x4.TRS(t.position, t.rotation, t.lossyScale);
                        Bounds local = filter.sharedMesh.bounds;
                        for (int i = 0; i < 8; i++)
                        {
                            Vector3 corner = local.center + new Vector3(
                                (i & 1) == 0 ? -local.extents.x : local.extents.x,
                                (i & 2) == 0 ? -local.extents.y : local.extents.y,
                                (i & 4) == 0 ? -local.extents.z : local.extents.z);
                            points.Add(m.MultiplyPoint3x4(corner));
                        }
                    }
                    else
                    {
                        points.Add(t.position);
                    }
                    return Mesh.BoundsOf(points);
            }
        }
    }

    /// <summary>A line through a list of points.</summary>
    public partial class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];

        public int positionCount
        {
            get => m_positions.Length;
            set => Array.Resize(ref m_positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length)
                throw new IndexOutOfRangeException("LineRenderer.SetPosition index " + index + " is out of bounds (" + m_positions.Length + " positions).");
            m_positions[index] = position;
        }

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float widthMultiplier { get; set; } = 1f;
        /// <summary>True: the positions are world positions; false: relative to the Transform.</summary>
        public bool useWorldSpace { get; set; } = true;

        internal Bounds WorldBounds()
        {
            var points = new List<Vector3>();
            foreach (Vector3 p in m_positions)
            {
                points.Add(useWorldSpace ? p : Matrix4x4.TRS(transform.position, transform.rotation, transform.lossyScale).MultiplyPoint3x4(p));
            }
            if (points.Count == 0)
                points.Add(transform.position);
            return Mesh.BoundsOf(points);
        }
    }

    public partial class GameObject
    {
        /// <summary>
        /// A GameObject named after the primitive, with its mesh in a MeshFilter, a MeshRenderer
        /// and a matching collider: a sphere of radius 0.5 or a unit cube, centred on the origin.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            Mesh mesh;
            switch (type)
            {
                case PrimitiveType.Sphere:
                    mesh = SphereMesh(0.5f, 12, 8);
                    break;
                case PrimitiveType.Cube:
                    mesh = CubeMesh();
                    break;
                default:
                    // Unity also creates capsules, cylinders, planes and quads; this stub throws
                    // for every type but Sphere and Cube.
                    throw new NotSupportedException("CreatePrimitive(" + type + ") is not available in this stand-in.");
            }
            var go = new GameObject(type.ToString());
            mesh.name = type.ToString();
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere)
                go.AddComponent<SphereCollider>();
            else
                go.AddComponent<BoxCollider>();
            return go;
        }

        private static Mesh SphereMesh(float radius, int segments, int rings)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            for (int r = 0; r <= rings; r++)
            {
                float polar = Mathf.PI * r / rings;
                for (int s = 0; s <= segments; s++)
                {
                    float azimuth = 2f * Mathf.PI * s / segments;
                    vertices.Add(new Vector3(
                        radius * Mathf.Sin(polar) * Mathf.Cos(azimuth),
                        radius * Mathf.Cos(polar),
                        radius * Mathf.Sin(polar) * Mathf.Sin(azimuth)));
                }
            }
            for (int r = 0; r < rings; r++)
            {
                for (int s = 0; s < segments; s++)
                {
                    int a = r * (segments + 1) + s;
                    int b = a + segments + 1;
                    triangles.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
                }
            }
            var mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.triangles = triangles.ToArray();
            return mesh;
        }

        private static Mesh CubeMesh()
        {
            var vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                vertices[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
            }
            var mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = new[]
            {
                0, 2, 1, 1, 2, 3,   4, 5, 6, 5, 7, 6,   // -z, +z
                0, 1, 4, 1, 5, 4,   2, 6, 3, 3, 6, 7,   // -y, +y
                0, 4, 2, 2, 4, 6,   1, 3, 5, 3, 7, 5    // -x, +x
            };
            return mesh;
        }
    }
}
