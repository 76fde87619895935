// Stand-in for the engine: UIVertex, VertexHelper and the mesh effects (BaseMeshEffect, Shadow, Outline) of UnityEngine.UI.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>One vertex of a UI mesh.</summary>
    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;
        public Vector2 uv2;
        public Vector2 uv3;

        /// <summary>A white vertex at the origin facing back, with the default tangent.</summary>
        public static UIVertex simpleVert
        {
            get
            {
                UIVertex v = new UIVertex();
                v.position = Vector3.zero;
                v.normal = new Vector3(0.0f, 0.0f, -1.0f);
                v.tangent = new Vector4(1.0f, 0.0f, 0.0f, -1.0f);
                v.color = new Color32(255, 255, 255, 255);
                return v;
            }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Builds a UI mesh: a list of vertices and a list of triangle indices into it.
    /// </summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public VertexHelper()
        {
        }

        /// <summary>Starts from the mesh's vertices (with their colours, uvs, normals and tangents where present) and triangles.</summary>
        public VertexHelper(Mesh m)
        {
            Vector3[] positions = m.vertices;
            Color32[] colors = m.colors32;
            Vector2[] uv0 = m.uv;
            Vector2[] uv1 = m.uv2;
            Vector3[] normals = m.normals;
            Vector4[] tangents = m.tangents;
            for (int i = 0; i < positions.Length; i++)
            {
                UIVertex v = UIVertex.simpleVert;
                v.position = positions[i];
                if (colors != null && i < colors.Length)
                {
                    v.color = colors[i];
                }
                if (uv0 != null && i < uv0.Length)
                {
                    v.uv0 = uv0[i];
                }
                if (uv1 != null && i < uv1.Length)
                {
                    v.uv1 = uv1[i];
                }
                if (normals != null && i < normals.Length)
                {
                    v.normal = normals[i];
                }
                if (tangents != null && i < tangents.Length)
                {
                    v.tangent = tangents[i];
                }
                m_Vertices.Add(v);
            }
            m_Indices.AddRange(m.triangles);
        }

        public int currentVertCount
        {
            get { return m_Vertices.Count; }
        }

        public int currentIndexCount
        {
            get { return m_Indices.Count; }
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void Dispose()
        {
            Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            UIVertex v = new UIVertex();
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            v.uv1 = uv1;
            v.normal = normal;
            v.tangent = tangent;
            m_Vertices.Add(v);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            UIVertex v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        public void AddVert(UIVertex v)
        {
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Adds four vertices as two triangles (0,1,2) and (2,3,0).</summary>
        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = m_Vertices.Count;
            for (int i = 0; i < 4; i++)
            {
                m_Vertices.Add(verts[i]);
            }
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        /// <summary>Adds vertices with indices that count from the first vertex added here.</summary>
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = m_Vertices.Count;
            if (verts != null)
            {
                m_Vertices.AddRange(verts);
            }
            if (indices != null)
            {
                foreach (int i in indices)
                {
                    m_Indices.Add(start + i);
                }
            }
        }

        /// <summary>Adds a flat triangle list: every three vertices make one triangle.</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null)
            {
                return;
            }
            int start = m_Vertices.Count;
            m_Vertices.AddRange(verts);
            int whole = verts.Count - verts.Count % 3;
            for (int i = 0; i < whole; i++)
            {
                m_Indices.Add(start + i);
            }
        }

        /// <summary>Fills the list with one vertex per index, a flat triangle list where shared corners repeat.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null)
            {
                return;
            }
            stream.Clear();
            foreach (int i in m_Indices)
            {
                stream.Add(m_Vertices[i]);
            }
        }

        public void FillMesh(Mesh mesh)
        {
            // No vertex count is checked here; Unity's FillMesh throws an ArgumentException when
            // the helper holds 65000 vertices or more.
            mesh.Clear();
            int n = m_Vertices.Count;
            Vector3[] positions = new Vector3[n];
            Color32[] colors = new Color32[n];
            Vector2[] uv0 = new Vector2[n];
            Vector2[] uv1 = new Vector2[n];
            Vector3[] normals = new Vector3[n];
            Vector4[] tangents = new Vector4[n];
            for (int i = 0; i < n; i++)
            {
                UIVertex v = m_Vertices[i];
                positions[i] = v.position;
                colors[i] = v.color;
                uv0[i] = v.uv0;
                uv1[i] = v.uv1;
                normals[i] = v.normal;
                tangents[i] = v.tangent;
            }
            mesh.vertices = positions;
            mesh.colors32 = colors;
            mesh.uv = uv0;
            mesh.uv2 = uv1;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.triangles = m_Indices.ToArray();
        }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);

        void ModifyMesh(VertexHelper verts);
    }

    /// <summary>Base of the effects that change a graphic's mesh as it is built.</summary>
    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        [NonSerialized]
        private Graphic m_Graphic;

        protected BaseMeshEffect()
        {
        }

        /// <summary>The Graphic on the same object.</summary>
        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null)
                {
                    m_Graphic = GetComponent<Graphic>();
                }
                return m_Graphic;
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected override void OnDisable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
            base.OnDisable();
        }

        public virtual void ModifyMesh(Mesh mesh)
        {
            using (VertexHelper vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>
    /// Drop shadow: each vertex gets an offset, recoloured copy drawn behind the original.
    /// </summary>
    [AddComponentMenu("UI/Effects/Shadow", 14)]
    public class Shadow : BaseMeshEffect
    {
        const float kMaxEffectDistance = 600.0f;

        [SerializeField]
        private Color m_EffectColor = new Color(0.0f, 0.0f, 0.0f, 0.5f);
        [SerializeField]
        private Vector2 m_EffectDistance = new Vector2(1.0f, -1.0f);
        [SerializeField]
        private bool m_UseGraphicAlpha = true;

        protected Shadow()
        {
        }

        public Color effectColor
        {
            get { return m_EffectColor; }
            set
            {
                m_EffectColor = value;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        /// <summary>The offset of the shadow, each axis kept within ±600.</summary>
        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                Vector2 v = value;
                v.x = Mathf.Clamp(v.x, -kMaxEffectDistance, kMaxEffectDistance);
                v.y = Mathf.Clamp(v.y, -kMaxEffectDistance, kMaxEffectDistance);
                if (m_EffectDistance == v)
                {
                    return;
                }
                m_EffectDistance = v;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        /// <summary>When set, the shadow's alpha is scaled by each original vertex's alpha.</summary>
        public bool useGraphicAlpha
        {
            get { return m_UseGraphicAlpha; }
            set
            {
                m_UseGraphicAlpha = value;
                if (graphic != null)
                {
                    graphic.SetVerticesDirty();
                }
            }
        }

        /// <summary>
        /// For the vertices in [start, end): a copy of each is appended unchanged at the end of
        /// the list, and the one in place becomes the shadow (moved by x, y and given the
        /// colour), so shadows come first in the stream and are drawn under the originals.
        /// </summary>
        protected void ApplyShadowZeroAlloc(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            int needed = verts.Count + end - start;
            if (verts.Capacity < needed)
            {
                verts.Capacity = needed;
            }
            for (int i = start; i < end; ++i)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);

                Vector3 p = vt.position;
                p.x += x;
                p.y += y;
                vt.position = p;
                Color32 c = color;
                if (m_UseGraphicAlpha)
                {
                    c.a = (byte)((c.a * verts[i].color.a) / 255);
                }
                vt.color = c;
                verts[i] = vt;
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            ApplyShadowZeroAlloc(verts, color, start, end, x, y);
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            List<UIVertex> output = new List<UIVertex>();
            vh.GetUIVertexStream(output);
            ApplyShadow(output, effectColor, 0, output.Count, effectDistance.x, effectDistance.y);
            vh.Clear();
            vh.AddUIVertexTriangleStream(output);
        }
    }

    /// <summary>Four shadows, one at each diagonal of the effect distance.</summary>
    [AddComponentMenu("UI/Effects/Outline", 15)]
    public class Outline : Shadow
    {
        protected Outline()
        {
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            List<UIVertex> verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            float dx = effectDistance.x;
            float dy = effectDistance.y;
            int start = 0;
            int end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, dx, dy);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, dx, -dy);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, -dx, dy);
            start = end;
            end = verts.Count;
            ApplyShadow(verts, effectColor, start, end, -dx, -dy);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }
    }
}
