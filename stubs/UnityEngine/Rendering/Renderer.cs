// Stand-in for the engine: Renderer and its kinds (mesh, skinned, trail, line, sprite) (state holders, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps whether it is enabled and which materials it would draw with.</summary>
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;
        [SerializeField]
        private Material[] m_Materials = new Material[0];
        [SerializeField]
        private bool m_CastShadows = true;
        [SerializeField]
        private bool m_ReceiveShadows = true;
        [SerializeField]
        private int m_SortingOrder;
        [SerializeField]
        private string m_SortingLayerName = "Default";

        // Which slots hold this renderer's own copy (made by .material/.materials).
        [NonSerialized]
        private bool[] m_Owned;

        protected Renderer()
        {
        }

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>Enabled on an active object (nothing checks whether a camera sees it).</summary>
        public bool isVisible
        {
            get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; }
        }

        public bool castShadows
        {
            get { return m_CastShadows; }
            set { m_CastShadows = value; }
        }

        public bool receiveShadows
        {
            get { return m_ReceiveShadows; }
            set { m_ReceiveShadows = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                else
                {
                    m_Materials = (Material[])m_Materials.Clone();
                }
                m_Materials[0] = value;
                Owned[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Owned = null;
            }
        }

        bool[] Owned
        {
            get
            {
                if (m_Owned == null || m_Owned.Length != m_Materials.Length)
                {
                    m_Owned = new bool[m_Materials.Length];
                }
                return m_Owned;
            }
        }

        Material OwnCopy(int i)
        {
            Material m = m_Materials[i];
            if (m != null && !Owned[i])
            {
                Material copy = new Material(m);
                copy.name = m.name + " (Instance)";
                m_Materials = (Material[])m_Materials.Clone();
                m_Materials[i] = copy;
                Owned[i] = true;
                return copy;
            }
            return m;
        }

        /// <summary>This renderer's own copy of its first material, made on first use as the engine does.</summary>
        public Material material
        {
            get { return m_Materials.Length > 0 ? OwnCopy(0) : null; }
            set
            {
                sharedMaterial = value;
                Owned[0] = true;
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    OwnCopy(i);
                }
                return (Material[])m_Materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < Owned.Length; i++)
                {
                    Owned[i] = true;
                }
            }
        }

        /// <summary>The world box of the mesh it draws (from a MeshFilter or a skinned mesh), or a point at its position.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh mesh = LocalMesh();
                if (mesh == null || transform == null)
                {
                    return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
                }
                Bounds local = mesh.bounds;
                Vector3 c = local.center;
                Vector3 e = local.extents;
                Bounds world = new Bounds(transform.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        c.x + ((i & 1) != 0 ? e.x : -e.x),
                        c.y + ((i & 2) != 0 ? e.y : -e.y),
                        c.z + ((i & 4) != 0 ? e.z : -e.z));
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        internal virtual Mesh LocalMesh()
        {
            MeshFilter mf = gameObject != null ? GetComponent<MeshFilter>() : null;
            return mf != null ? mf.sharedMesh : null;
        }
    }

    public class MeshRenderer : Renderer
    {
        protected MeshRenderer()
        {
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField]
        private Mesh m_Mesh;
        [SerializeField]
        private Transform[] m_Bones = new Transform[0];
        [SerializeField]
        private Transform m_RootBone;

        protected SkinnedMeshRenderer()
        {
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        public Transform[] bones
        {
            get { return (Transform[])m_Bones.Clone(); }
            set { m_Bones = value != null ? (Transform[])value.Clone() : new Transform[0]; }
        }

        public Transform rootBone
        {
            get { return m_RootBone; }
            set { m_RootBone = value; }
        }

        /// <summary>
        /// This stub gives only a getter that reads the mesh's own bounds, or an empty box without
        /// a mesh. Unity's localBounds can also be set to override the skinned box.
        /// </summary>
        public Bounds localBounds
        {
            get { return m_Mesh != null ? m_Mesh.bounds : new Bounds(); }
        }

        internal override Mesh LocalMesh()
        {
            return m_Mesh;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        [SerializeField]
        private float m_Time = 5.0f;
        [SerializeField]
        private float m_StartWidth = 1.0f;
        [SerializeField]
        private float m_EndWidth = 1.0f;
        [SerializeField]
        private bool m_Autodestruct;

        TrailRenderer()
        {
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float startWidth
        {
            get { return m_StartWidth; }
            set { m_StartWidth = value; }
        }

        public float endWidth
        {
            get { return m_EndWidth; }
            set { m_EndWidth = value; }
        }

        /// <summary>
        /// This is only a stored flag in this stub, and nothing acts on it. In Unity, when it is
        /// true, the game object is destroyed once the trail has not moved for the trail's time.
        /// </summary>
        public bool autodestruct
        {
            get { return m_Autodestruct; }
            set { m_Autodestruct = value; }
        }

        /// <summary>
        /// The body is empty in this stub, so nothing happens; Unity's Clear removes every point
        /// the trail has recorded so far.
        /// </summary>
        public void Clear()
        {
        }
    }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField]
        private Vector3[] m_Positions = new Vector3[0];
        [SerializeField]
        private bool m_UseWorldSpace = true;

        LineRenderer()
        {
        }

        public bool useWorldSpace
        {
            get { return m_UseWorldSpace; }
            set { m_UseWorldSpace = value; }
        }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set
            {
                Vector3[] p = new Vector3[Math.Max(0, value)];
                Array.Copy(m_Positions, p, Math.Min(p.Length, m_Positions.Length));
                m_Positions = p;
            }
        }

        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            Vector3[] p = (Vector3[])m_Positions.Clone();
            p[index] = position;
            m_Positions = p;
        }

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField]
        private Sprite m_Sprite;
        [SerializeField]
        private Color m_Color = Color.white;

        SpriteRenderer()
        {
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }
    }
}
