using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsalio.UI
{
	/// <summary>
	/// Better outline within a UI panel, based on Unity's UI.Outline.
	/// Applies a configurable number of shadow passes arranged around the element.
	/// </summary>
	[AddComponentMenu("UI/Effects/Better Outline", 16)]
    public class BetterOutline : Shadow
    {
        /// <summary>
        /// The multiple of the current vertices allocated - higher values incur a performance hit.
        /// </summary>
        [Tooltip("Higher values incur a performance hit, use sparingly")]
        [SerializeField]
        private int m_vertexMultiplier = 4;
        protected BetterOutline()
        {
        }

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

            ModifyVertices(verts);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

        /// <summary>
        /// Each pass shadows only the range added by the previous pass, so the stream grows to
        /// (m_vertexMultiplier + 1) times its original size; with 4, a 6-vertex quad ends as 30.
        /// </summary>
        public void ModifyVertices(List<UIVertex> verts)
        {
            int start = 0;
            int end = 0;

            //Create a rotationally symmetric outline, use the effect distance as a radius
            float angle = Mathf.PI * 2 / m_vertexMultiplier;
            // Offsetting by half a step keeps points off the axes; with 4 passes the angles are
            // 45, 135, 225 and 315 degrees.
            float halfAngle = Mathf.PI / m_vertexMultiplier;
            for (int i = 0; i < m_vertexMultiplier; i++)
            {
                float rad = i * angle + halfAngle;
                // Sine drives x and cosine drives y, so the first pass sits up and right of the
                // element.
                float x = Mathf.Sin(rad) * effectDistance.x;
                float y = Mathf.Cos(rad) * effectDistance.y;

                // The first pass copies the original vertices; later passes copy the copies from
                // the previous pass.
                start = end;
                end = verts.Count;
                ApplyShadow(verts, effectColor, start, end, x, y);
            }
        }
    }
}
