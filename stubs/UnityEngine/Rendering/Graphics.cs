// Stand-in for the engine: Graphics, StaticBatchingUtility, MaterialPropertyBlock, RenderSettings, Gizmos and LayerMask (nothing is drawn; draw calls are counted).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Draw calls go nowhere; the count of meshes asked for is kept for whoever wants to check.</summary>
    public static class Graphics
    {
        /// <summary>How many DrawMesh/DrawMeshNow calls have been made.</summary>
        public static int drawMeshCalls { get; private set; }

        internal static void ResetStatics()
        {
            drawMeshCalls = 0;
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
            DrawMesh(mesh, matrix, material, layer, null, 0, null, true, true);
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera)
        {
            DrawMesh(mesh, matrix, material, layer, camera, 0, null, true, true);
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex)
        {
            DrawMesh(mesh, matrix, material, layer, camera, submeshIndex, null, true, true);
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows, bool receiveShadows)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException("mesh");
            }
            // Each call adds one to the count whatever the camera, submesh, material or property
            // block, since nothing is drawn.
            drawMeshCalls++;
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
            DrawMeshNow(mesh, matrix, 0);
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex)
        {
            if (mesh == null)
            {
                throw new ArgumentNullException("mesh");
            }
            drawMeshCalls++;
        }
    }

    /// <summary>Static batching merges meshes for drawing; nothing is drawn, so the objects are left as they are.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot)
        {
        }

        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
        }
    }

    /// <summary>Per-draw material property overrides; the values are kept.</summary>
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public bool isEmpty
        {
            get { return m_Values.Count == 0; }
        }

        public void Clear()
        {
            m_Values.Clear();
        }

        public void SetFloat(string name, float value)
        {
            m_Values[Shader.PropertyToID(name)] = value;
        }

        public void SetColor(string name, Color value)
        {
            m_Values[Shader.PropertyToID(name)] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Values[Shader.PropertyToID(name)] = value;
        }

        public float GetFloat(string name)
        {
            object v;
            return m_Values.TryGetValue(Shader.PropertyToID(name), out v) && v is float ? (float)v : 0.0f;
        }
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    /// <summary>The scene's render settings, kept as set.</summary>
    public static class RenderSettings
    {
        public static Material skybox { get; set; }

        public static bool fog { get; set; }

        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1.0f);

        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;

        public static float fogDensity { get; set; } = 0.01f;

        public static float fogStartDistance { get; set; }

        public static float fogEndDistance { get; set; } = 300.0f;

        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1.0f);

        internal static void ResetStatics()
        {
            skybox = null;
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
            fogMode = FogMode.ExponentialSquared;
            fogDensity = 0.01f;
            fogStartDistance = 0.0f;
            fogEndDistance = 300.0f;
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        }
    }

    /// <summary>Editor drawing aids: nothing is drawn; the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        internal static void ResetStatics()
        {
            color = Color.white;
            matrix = Matrix4x4.identity;
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }
    }

    /// <summary>
    /// A bit mask of layers, and the layer names: the engine's built-in layers, plus any the
    /// scene content names with SetLayerName (the project's own layer table is not here).
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_Names = NewNames();

        [SerializeField]
        private int m_Mask;

        static string[] NewNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        internal static void ResetStatics()
        {
            string[] fresh = NewNames();
            Array.Copy(fresh, s_Names, fresh.Length);
        }

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m = new LayerMask();
            m.m_Mask = intVal;
            return m;
        }

        /// <summary>Names a user layer (8 to 31), as the project's layer settings would.</summary>
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer < 8 || layer > 31)
            {
                throw new ArgumentOutOfRangeException("layer", "User layers are 8 to 31.");
            }
            s_Names[layer] = string.IsNullOrEmpty(layerName) ? null : layerName;
        }

        /// <summary>The layer's index, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (layerName == null)
            {
                return -1;
            }
            return Array.IndexOf(s_Names, layerName);
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer > 31)
            {
                return "";
            }
            return s_Names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null)
            {
                throw new ArgumentNullException("layerNames");
            }
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
