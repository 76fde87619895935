// Stand-in for the engine: Mesh and MeshFilter (the mesh data is kept as given; nothing is uploaded or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Vertex data and triangle lists. As in the engine, the array properties hand out copies
    /// and take copies, and an attribute never set reads as an empty array.
    /// </summary>
    public sealed class Mesh : Object
    {
        [SerializeField]
        private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField]
        private Vector3[] m_Normals = new Vector3[0];
        [SerializeField]
        private Vector4[] m_Tangents = new Vector4[0];
        [SerializeField]
        private Vector2[] m_UV = new Vector2[0];
        [SerializeField]
        private Vector2[] m_UV2 = new Vector2[0];
        [SerializeField]
        private Color[] m_Colors = new Color[0];
        [SerializeField]
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        [SerializeField]
        private Bounds m_Bounds;

        public Mesh()
        {
        }

        static T[] Copy<T>(T[] a)
        {
            return a == null ? new T[0] : (T[])a.Clone();
        }

        public bool isReadable
        {
            // Fixed true in this stub, even after UploadMeshData(true); in Unity, a mesh whose
            // CPU-side copy has been released reads as not readable.
            get { return true; }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set { m_Vertices = Copy(value); }
        }

        public Vector3[] normals
        {
            get { return Copy(m_Normals); }
            set { m_Normals = Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return Copy(m_Tangents); }
            set { m_Tangents = Copy(value); }
        }

        public Vector2[] uv
        {
            get { return Copy(m_UV); }
            set { m_UV = Copy(value); }
        }

        public Vector2[] uv2
        {
            get { return Copy(m_UV2); }
            set { m_UV2 = Copy(value); }
        }

        public Color[] colors
        {
            get { return Copy(m_Colors); }
            set { m_Colors = Copy(value); }
        }

        /// <summary>The same colours as colors, as bytes.</summary>
        public Color32[] colors32
        {
            get
            {
                Color32[] result = new Color32[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_Colors[i];
                }
                return result;
            }
            set
            {
                if (value == null)
                {
                    m_Colors = new Color[0];
                    return;
                }
                m_Colors = new Color[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    m_Colors[i] = value[i];
                }
            }
        }

        /// <summary>Every sub-mesh's triangles one after another; setting makes a single sub-mesh and recalculates the bounds.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] sub in m_SubMeshes)
                {
                    all.AddRange(sub);
                }
                return all.ToArray();
            }
            set
            {
                // Indices are stored without any check, here and in SetTriangles; Unity refuses a
                // triangle list that names a vertex beyond the vertex count.
                m_SubMeshes = new List<int[]> { Copy(value) };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                // A fresh list each change, so a copy of this mesh never shares it.
                m_SubMeshes = new List<int[]>(m_SubMeshes);
                while (m_SubMeshes.Count > value)
                {
                    m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                }
                while (m_SubMeshes.Count < value)
                {
                    m_SubMeshes.Add(new int[0]);
                }
            }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            return Copy(m_SubMeshes[submesh]);
        }

        public int[] GetIndices(int submesh)
        {
            return GetTriangles(submesh);
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            SetTriangles(triangles, submesh, true);
        }

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            CheckSubMesh(submesh);
            m_SubMeshes = new List<int[]>(m_SubMeshes);
            m_SubMeshes[submesh] = Copy(triangles);
            if (calculateBounds)
            {
                RecalculateBounds();
            }
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            SetTriangles(triangles != null ? triangles.ToArray() : null, submesh, true);
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices != null ? inVertices.ToArray() : null;
        }

        public void SetNormals(List<Vector3> inNormals)
        {
            normals = inNormals != null ? inNormals.ToArray() : null;
        }

        /// <summary>
        /// Only channels 0 and 1 are kept in this stub, and any other channel is dropped without
        /// error; Unity stores it in a further UV set.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0)
            {
                uv = uvs != null ? uvs.ToArray() : null;
            }
            else if (channel == 1)
            {
                uv2 = uvs != null ? uvs.ToArray() : null;
            }
        }

        public void SetColors(List<Color> inColors)
        {
            colors = inColors != null ? inColors.ToArray() : null;
        }

        void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                throw new IndexOutOfRangeException("Mesh: sub-mesh index " + submesh + " is out of range (" + m_SubMeshes.Count + " sub-meshes).");
            }
        }

        /// <summary>The box around the vertices.</summary>
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0];
            Vector3 max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex's normal is the normalised sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            foreach (int[] sub in m_SubMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    Vector3 a = m_Vertices[sub[i]];
                    Vector3 b = m_Vertices[sub[i + 1]];
                    Vector3 c = m_Vertices[sub[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a);
                    n[sub[i]] += face;
                    n[sub[i + 1]] += face;
                    n[sub[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            m_Normals = n;
        }

        public void MarkDynamic()
        {
        }

        /// <summary>
        /// Empty in this stub: the data stays and isReadable stays true. In Unity, passing true
        /// frees the system-memory copy of the mesh.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        /// <summary>Removes the vertex data and triangles (the sub-mesh count stays).</summary>
        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// keepVertexLayout is ignored in this stub, and the same arrays are emptied either way;
        /// Unity uses it to decide whether the vertex attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_Colors = new Color[0];
            List<int[]> subs = new List<int[]>();
            for (int i = 0; i < m_SubMeshes.Count; i++)
            {
                subs.Add(new int[0]);
            }
            m_SubMeshes = subs;
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_Mesh;

        MeshFilter()
        {
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        /// <summary>The filter's own copy of the mesh, made on first use as the engine does.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_OwnsMesh)
                {
                    Mesh copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_OwnsMesh = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_OwnsMesh = value != null;
            }
        }

        [NonSerialized]
        private bool m_OwnsMesh;
    }
}
