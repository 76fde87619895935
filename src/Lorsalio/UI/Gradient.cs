using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsalio.UI
{
    /// <summary>
    /// Script that can manipulate UI elements to use a gradiant effect.
    /// </summary>
    [AddComponentMenu("UI/Effects/Gradient", 17)]
    public class Gradient : BaseMeshEffect
    {
        /// <summary>
        /// Offset from the beginning of the gradiant.
        /// </summary>
        [SerializeField]
        private float m_offset;

        /// <summary>
        /// Start colour of the gradient.
        /// </summary>
        [SerializeField]
        private Color m_start = Color.white;

        /// <summary>
        /// End colour of the gradient.
        /// </summary>
        [SerializeField]
        private Color m_end = Color.white;

        /// <summary>
        /// The direction the gradiant will face.
        /// </summary>
        [SerializeField]
        private Vector2 m_direction = Vector2.up;

        /// <summary>
        /// The scale of the gradient.
        /// </summary>
        [SerializeField]
        private float m_scale = 1.0f;

        /// <summary>
        /// Modify the provided VertexHelper.
        /// </summary>
        /// <param name="vh">Mesh modifier utility.</param>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            List<UIVertex> verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);

            ApplyGradient(verts);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

        /// <summary>
        /// Start of gradient (colour).
        /// </summary>
        public Color StartColour
        {
            get
            {
                return m_start;
            }
            set
            {
                m_start = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// End of gradient (colour).
        /// </summary>
        public Color EndColour
        {
            get
            {
                return m_end;
            }
            set
            {
                m_end = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }
        /// <summary>
        /// Offset from the beginning of the gradient.
        /// </summary>
        public float Offset
        {
            get
            {
                return m_offset;
            }
            set
            {
                m_offset = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// The scale of the gradient.
        /// </summary>
        public float Scale
        {
            get
            {
                return m_scale;
            }
            set
            {
                m_scale = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }

        /// <summary>
        /// The direction the gradient will face.
        /// </summary>
        public Vector2 Direction
        {
            get
            {
                return m_direction;
            }
            set
            {
                m_direction = value;
                if (graphic != null)
                    graphic.SetVerticesDirty();
            }
        }
        
		/// <summary>
		/// Called when the script is loaded.
		/// </summary>
		protected void Awake()
        {
            base.Awake();

            // A zero direction cannot be normalised, so it falls back to up; otherwise only the
            // unit vector is used.
            if (m_direction == Vector2.zero)
                m_direction = Vector2.up;
            else
                m_direction.Normalize();

            // Negative scale is clamped to zero here, though the Scale setter accepts any value.
            m_scale = Mathf.Max(m_scale, 0.0f);
        }

        /// <summary>
        /// Modification function.
        /// </summary>
        /// <param name="verts">List of UI vertex.</param>
        private void ApplyGradient(List<UIVertex> verts)
        {
            if (verts.Count == 0)
                return;

            // The first pass finds the extent of every vertex projected onto the direction.
            float minPos = Single.MaxValue;
            float maxPos = Single.MinValue;

            float[] distances = new float[verts.Count];

            for (int i = 0; i < verts.Count; i++)
            {
                Vector2 pos = new Vector2(verts[i].position.x, verts[i].position.y);
                distances[i] = Vector2.Dot(pos, m_direction);

                minPos = distances[i] < minPos ? distances[i] : minPos;
                maxPos = distances[i] > maxPos ? distances[i] : maxPos;
            }

            for (int i = 0; i < verts.Count; i++)
            {
                // This maps the projection to 0..1 across the element; with a direction of up and
                // y from -50 to 50, y = 0 gives 0.5.
                float ratio = (float)(distances[i] - minPos) / (maxPos - minPos);

                // Offset shifts the ratio, and scale stretches it about the middle: offset 0,
                // scale 2 and ratio 1 give 0.75.
                ratio += m_offset;
                ratio -= 0.5f;
                ratio /= m_scale;
                ratio += 0.5f;

                UIVertex vert = verts[i];
                // Color32.Lerp clamps the ratio, so vertices outside 0..1 keep the start or end
                // colour.
                vert.color = Color32.Lerp(m_start, m_end, ratio);
                verts[i] = vert;
            }
        }
    }
}
