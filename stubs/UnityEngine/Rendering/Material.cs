// Stand-in for the engine: Material and Shader (state holders: properties and keywords are kept, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader in name only; the global shader state (keywords, properties, LOD) is kept.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();
        static readonly Dictionary<int, object> s_GlobalProperties = new Dictionary<int, object>();
        static int s_GlobalMaximumLOD = int.MaxValue;

        [SerializeField]
        private int m_MaximumLOD = int.MaxValue;

        Shader()
        {
        }

        /// <summary>The shader of that name; every name is found (the same object each time).</summary>
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            Shader s;
            // Unlike Unity, whose Shader.Find gives null for a name it cannot find, this stub
            // makes and keeps a new shader for any name not yet stored (or whose stored entry
            // compares equal to null), so a misspelt name never comes back null here.
            if (!s_Shaders.TryGetValue(name, out s) || s == null)
            {
                s = new Shader();
                s.name = name;
                s_Shaders[name] = s;
            }
            return s;
        }

        internal static void ResetStatics()
        {
            s_GlobalKeywords.Clear();
            s_GlobalProperties.Clear();
            s_GlobalMaximumLOD = int.MaxValue;
        }

        public bool isSupported
        {
            // Fixed true in this stub; Unity answers whether the shader can run on the current
            // graphics hardware.
            get { return true; }
        }

        public int maximumLOD
        {
            get { return m_MaximumLOD; }
            set { m_MaximumLOD = value; }
        }

        public static int globalMaximumLOD
        {
            get { return s_GlobalMaximumLOD; }
            set { s_GlobalMaximumLOD = value; }
        }

        /// <summary>A stable id for a property name (the same hash Animator.StringToHash gives).</summary>
        public static int PropertyToID(string name)
        {
            return Animator.StringToHash(name);
        }

        public static void EnableKeyword(string keyword)
        {
            s_GlobalKeywords.Add(keyword);
        }

        public static void DisableKeyword(string keyword)
        {
            s_GlobalKeywords.Remove(keyword);
        }

        public static bool IsKeywordEnabled(string keyword)
        {
            return s_GlobalKeywords.Contains(keyword);
        }

        public static void SetGlobalFloat(string name, float value)
        {
            s_GlobalProperties[PropertyToID(name)] = value;
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            s_GlobalProperties[nameID] = value;
        }

        public static void SetGlobalInt(string name, int value)
        {
            s_GlobalProperties[PropertyToID(name)] = (float)value;
        }

        public static void SetGlobalColor(string name, Color value)
        {
            s_GlobalProperties[PropertyToID(name)] = (Vector4)value;
        }

        public static void SetGlobalColor(int nameID, Color value)
        {
            s_GlobalProperties[nameID] = (Vector4)value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            s_GlobalProperties[PropertyToID(name)] = value;
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            s_GlobalProperties[nameID] = value;
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            s_GlobalProperties[PropertyToID(name)] = value;
        }

        public static float GetGlobalFloat(string name)
        {
            object v;
            return s_GlobalProperties.TryGetValue(PropertyToID(name), out v) && v is float ? (float)v : 0.0f;
        }

        public static int GetGlobalInt(string name)
        {
            return (int)GetGlobalFloat(name);
        }

        public static Color GetGlobalColor(string name)
        {
            return (Color)GetGlobalVector(name);
        }

        public static Vector4 GetGlobalVector(string name)
        {
            object v;
            return s_GlobalProperties.TryGetValue(PropertyToID(name), out v) && v is Vector4 ? (Vector4)v : Vector4.zero;
        }

        public static Texture GetGlobalTexture(string name)
        {
            object v;
            return s_GlobalProperties.TryGetValue(PropertyToID(name), out v) ? v as Texture : null;
        }
    }

    /// <summary>A material: its shader, properties (floats, colours, vectors, textures) and keywords.</summary>
    public class Material : Object
    {
        /// <summary>The property values, owned by one material; a copy made by Instantiate takes its own on first use.</summary>
        sealed class Properties
        {
            internal readonly Material m_Owner;
            internal readonly Dictionary<int, object> m_Values;
            internal readonly List<string> m_Keywords;

            internal Properties(Material owner)
            {
                m_Owner = owner;
                m_Values = new Dictionary<int, object>();
                m_Keywords = new List<string>();
            }

            internal Properties(Material owner, Properties from)
            {
                m_Owner = owner;
                m_Values = new Dictionary<int, object>(from.m_Values);
                m_Keywords = new List<string>(from.m_Keywords);
            }
        }

        [SerializeField]
        private Shader m_Shader;
        [SerializeField]
        private int m_CustomRenderQueue = -1;

        private Properties m_Properties;

        public Material(Shader shader)
        {
            m_Shader = shader;
            m_Properties = new Properties(this);
        }

        /// <summary>A copy of the material with its shader, properties and keywords.</summary>
        public Material(Material source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            m_Shader = source.m_Shader;
            m_CustomRenderQueue = source.m_CustomRenderQueue;
            m_Properties = new Properties(this, source.Props);
            name = source.name;
        }

        Material()
        {
            m_Properties = new Properties(this);
        }

        Properties Props
        {
            get
            {
                if (m_Properties == null)
                {
                    m_Properties = new Properties(this);
                }
                else if (!ReferenceEquals(m_Properties.m_Owner, this))
                {
                    m_Properties = new Properties(this, m_Properties);
                }
                return m_Properties;
            }
        }

        public Shader shader
        {
            get { return m_Shader; }
            set { m_Shader = value; }
        }

        public int renderQueue
        {
            // When no queue has been set (any negative value, -1 by default), this stub gives 2000
            // whatever the shader; Unity then gives the shader's own render queue.
            get { return m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : 2000; }
            set { m_CustomRenderQueue = value; }
        }

        public int passCount
        {
            // Fixed at 1 in this stub; Unity gives the number of passes in the material's shader.
            get { return 1; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        public string[] shaderKeywords
        {
            get { return Props.m_Keywords.ToArray(); }
            set
            {
                Props.m_Keywords.Clear();
                if (value != null)
                {
                    Props.m_Keywords.AddRange(value);
                }
            }
        }

        public bool HasProperty(string propertyName)
        {
            return HasProperty(Shader.PropertyToID(propertyName));
        }

        /// <summary>True when the property has been set on this material.</summary>
        public bool HasProperty(int nameID)
        {
            // Here a property counts only once a Set call has stored it on this material, or it
            // came along in a copy, and the shader plays no part; Unity's HasProperty asks whether
            // the material's shader declares that property, set or not.
            return Props.m_Values.ContainsKey(nameID);
        }

        T Get<T>(int id, T fallback)
        {
            object v;
            if (Props.m_Values.TryGetValue(id, out v) && v is T)
            {
                return (T)v;
            }
            return fallback;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            Props.m_Values[nameID] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            return Get(nameID, 0.0f);
        }

        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public int GetInt(string name)
        {
            return (int)GetFloat(name);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            Props.m_Values[nameID] = (Vector4)value;
        }

        /// <summary>An unset colour reads as white, an unset vector as zero.</summary>
        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            object v;
            if (Props.m_Values.TryGetValue(nameID, out v) && v is Vector4)
            {
                return (Color)(Vector4)v;
            }
            return Color.white;
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            Props.m_Values[nameID] = value;
        }

        public Vector4 GetVector(string name)
        {
            return GetVector(Shader.PropertyToID(name));
        }

        public Vector4 GetVector(int nameID)
        {
            return Get(nameID, Vector4.zero);
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            Props.m_Values[nameID] = new TextureSlot(value);
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID)
        {
            TextureSlot slot = Get<TextureSlot>(nameID, null);
            return slot != null ? slot.m_Texture : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Props.m_Values[Shader.PropertyToID(name + "_ST.offset")] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero);
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            Props.m_Values[Shader.PropertyToID(name + "_ST.scale")] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one);
        }

        public void EnableKeyword(string keyword)
        {
            if (!Props.m_Keywords.Contains(keyword))
            {
                Props.m_Keywords.Add(keyword);
            }
        }

        public void DisableKeyword(string keyword)
        {
            Props.m_Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return Props.m_Keywords.Contains(keyword);
        }

        /// <summary>Nothing is drawn; the pass is always ready.</summary>
        public bool SetPass(int pass)
        {
            return true;
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                throw new ArgumentNullException("mat");
            }
            m_Properties = new Properties(this, mat.Props);
        }

        sealed class TextureSlot
        {
            internal readonly Texture m_Texture;

            internal TextureSlot(Texture texture)
            {
                m_Texture = texture;
            }
        }
    }
}
