using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsalio.UI
{
    /// <summary>
    /// Script that can shear UI elements.
    /// </summary>
    [AddComponentMenu("UI/Effects/Shear", 18)]
    public class Shear : BaseMeshEffect
    {
        /// <summary>
        /// Vertical shear of the element.
        /// </summary>
        [SerializeField]
        private float m_vertical;

        /// <summary>
        /// Horizontal shear of the element.
        /// </summary>
        [SerializeField]
        private float m_horizontal;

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

        public void ModifyVertices(List<UIVertex> verts)
        {
            // The centre is the mean of the stream vertices, and shared corners in the triangle
            // stream are counted once per triangle.
            Vector3 centre = Vector2.zero;

            for (int i = 0; i < verts.Count; i++)
            {
                centre += verts[i].position / verts.Count;
            }

            for (int i = 0; i < verts.Count; i++)
            {
                UIVertex vert = verts[i];
                // Both offsets are taken before either axis moves, so the horizontal shear does
                // not feed the vertical one.
                float xOffset = vert.position.x - centre.x;
                float yOffset = vert.position.y - centre.y;

                // Horizontal shear moves x in proportion to height from the centre: offset 10 and
                // shear 0.5 add 5.
                vert.position.x += yOffset * m_horizontal;
                vert.position.y += xOffset * m_vertical;
                verts[i] = vert;
            }
        }
    }
}
