// Stand-in for the engine: Camera, Light and Projector (state holders, nothing is rendered or lit).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        Color = 2,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    /// <summary>
    /// Keeps its view settings. Camera.main is the first enabled camera on an active object
    /// tagged "MainCamera", in the order the cameras were made.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        [SerializeField]
        private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField]
        private Color m_BackGroundColor = new Color(0.19f, 0.3f, 0.47f, 0.0f);
        [SerializeField]
        private float m_NearClipPlane = 0.3f;
        [SerializeField]
        private float m_FarClipPlane = 1000.0f;
        [SerializeField]
        private float m_FieldOfView = 60.0f;
        [SerializeField]
        private bool m_Orthographic;
        [SerializeField]
        private float m_OrthographicSize = 5.0f;
        [SerializeField]
        private float m_Depth;
        [SerializeField]
        private int m_CullingMask = -1;
        [SerializeField]
        private Rect m_NormalizedViewPortRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        [SerializeField]
        private float[] m_LayerCullDistances = new float[32];
        [SerializeField]
        private bool m_LayerCullSpherical;

        Camera()
        {
            s_Cameras.Add(this);
        }

        static List<Camera> Live()
        {
            s_Cameras.RemoveAll(c => ReferenceEquals(c, null) || c.m_destroyed);
            return s_Cameras;
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Live())
                {
                    if (c.gameObject != null && c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        /// <summary>The camera rendering right now; nothing renders, so none.</summary>
        public static Camera current
        {
            get { return null; }
        }

        public static Camera[] allCameras
        {
            get { return Live().FindAll(c => c.gameObject != null && c.isActiveAndEnabled).ToArray(); }
        }

        public static int allCamerasCount
        {
            get { return allCameras.Length; }
        }

        public CameraClearFlags clearFlags
        {
            get { return m_ClearFlags; }
            set { m_ClearFlags = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackGroundColor; }
            set { m_BackGroundColor = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public float depth
        {
            get { return m_Depth; }
            set { m_Depth = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }

        public Rect rect
        {
            get { return m_NormalizedViewPortRect; }
            set { m_NormalizedViewPortRect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                Rect r = m_NormalizedViewPortRect;
                // Always scaled by the screen size, whereas Unity uses the size of the camera's
                // render target, which is the screen only when the camera draws to it.
                return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
            }
        }

        /// <summary>
        /// Read-only and always derived from pixelRect here (1 when the height is 0), while Unity
        /// also lets the aspect ratio be set to override that.
        /// </summary>
        public float aspect
        {
            get
            {
                Rect p = pixelRect;
                return p.height > 0.0f ? p.width / p.height : 1.0f;
            }
        }

        /// <summary>Per-layer cull distances (32 entries, 0 meaning the far plane).</summary>
        public float[] layerCullDistances
        {
            get { return (float[])m_LayerCullDistances.Clone(); }
            set
            {
                if (value == null || value.Length != 32)
                {
                    throw new ArgumentException("Camera.layerCullDistances takes 32 entries.");
                }
                m_LayerCullDistances = (float[])value.Clone();
            }
        }

        public bool layerCullSpherical
        {
            get { return m_LayerCullSpherical; }
            set { m_LayerCullSpherical = value; }
        }
    }

    public sealed class Light : Behaviour
    {
        [SerializeField]
        private LightType m_Type = LightType.Point;
        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private float m_Intensity = 1.0f;
        [SerializeField]
        private float m_Range = 10.0f;
        [SerializeField]
        private float m_SpotAngle = 30.0f;
        [SerializeField]
        private LightShadows m_Shadows = LightShadows.None;
        [SerializeField]
        private int m_CullingMask = -1;

        Light()
        {
        }

        public LightType type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public float intensity
        {
            get { return m_Intensity; }
            set { m_Intensity = value; }
        }

        public float range
        {
            get { return m_Range; }
            set { m_Range = value; }
        }

        public float spotAngle
        {
            get { return m_SpotAngle; }
            set { m_SpotAngle = value; }
        }

        public LightShadows shadows
        {
            get { return m_Shadows; }
            set { m_Shadows = value; }
        }

        public int cullingMask
        {
            get { return m_CullingMask; }
            set { m_CullingMask = value; }
        }
    }

    public sealed class Projector : Behaviour
    {
        [SerializeField]
        private Material m_Material;
        [SerializeField]
        private float m_NearClipPlane = 0.1f;
        [SerializeField]
        private float m_FarClipPlane = 100.0f;
        [SerializeField]
        private float m_FieldOfView = 60.0f;
        [SerializeField]
        private float m_AspectRatio = 1.0f;
        [SerializeField]
        private bool m_Orthographic;
        [SerializeField]
        private float m_OrthographicSize = 10.0f;
        [SerializeField]
        private int m_IgnoreLayers;

        Projector()
        {
        }

        public Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public float nearClipPlane
        {
            get { return m_NearClipPlane; }
            set { m_NearClipPlane = value; }
        }

        public float farClipPlane
        {
            get { return m_FarClipPlane; }
            set { m_FarClipPlane = value; }
        }

        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        public int ignoreLayers
        {
            get { return m_IgnoreLayers; }
            set { m_IgnoreLayers = value; }
        }
    }
}
