/*
 * Bends a UI graphic's mesh around a circle. ModifyMesh pulls the triangle vertices out, passes
 * them to ModifyVertices, and writes them back. ModifyVertices measures the mesh's horizontal
 * extent and gets an angle and a radius from the mode. It then maps each vertex's x offset to a
 * share of that angle, and its y to a distance from the circle's centre.
 */
namespace Lorsalio.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Bends the vertices of a graphic along an arc.
    /// </summary>
    [AddComponentMenu("UI/Effects/Arc", 19)]
    public class Arc : BaseMeshEffect
    {
        /// <summary>
        /// Selects which of angle and radius come from the fields and which is derived from the
        /// mesh width.
        /// </summary>
        [SerializeField]
        private Mode m_mode;

        /// <summary>
        /// Degrees. It may be negative, because only its absolute value is tested; with the default
        /// of 0, ForceAngle and ForceBoth leave the mesh unchanged.
        /// </summary>
        [SerializeField]
        private float m_angle;

        [SerializeField]
        private float m_radius = 10f;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }

            // GetUIVertexStream expands the mesh into a flat triangle list, so it has to be
            // re-added as a triangle stream after Clear.
            var vertices = new List<UIVertex>();
            vh.GetUIVertexStream(vertices);
            ModifyVertices(vertices);
            vh.Clear();
            vh.AddUIVertexTriangleStream(vertices);
        }

        public void ModifyVertices(List<UIVertex> verts)
        {
            // Where the angle setting is used, angles under 1 degree count as flat, which also keeps
            // ForceAngle from dividing by a near-zero angle.
            if (graphic == null || (m_mode != Mode.ForceRadius && Mathf.Abs(m_angle) < 1f))
            {
                return;
            }

            float minX = float.MaxValue;
            float maxX = float.MinValue;
            for (int i = 0; i < verts.Count; i++)
            {
                float x = verts[i].position.x;
                minX = x < minX ? x : minX;
                maxX = x > maxX ? x : maxX;
            }

            float width = maxX - minX;
            Vector2 pivot = graphic.rectTransform.pivot;

            float angle;
            float radius;
            // ForceAngle sets the arc length to the width. For example, 90 degrees and width 100
            // give angle 1.571 rad and radius 63.66.
            if (m_mode == Mode.ForceAngle)
            {
                angle = m_angle * Mathf.Deg2Rad;
                radius = width / angle;
            }
            else if (m_mode == Mode.ForceRadius)
            {
                radius = m_radius;
                angle = width / radius;
            }
            else
            {
                angle = m_angle * Mathf.Deg2Rad;
                radius = m_radius;
            }

            for (int i = 0; i < verts.Count; i++)
            {
                UIVertex vertex = verts[i];
                float offsetX = vertex.position.x - pivot.x;
                // A vertex one full width from the pivot gets the whole angle; one at the pivot
                // stays at angle 0.
                float vertexAngle = angle * (offsetX / width);
                float vertexRadius = radius + vertex.position.y;
                vertex.position.x = vertexRadius * Mathf.Sin(vertexAngle);
                // Subtracting the radius keeps a vertex at angle 0 with y 0 in place. In the
                // 90-degree example, a vertex at offset 50 moves to (45.0, -18.6).
                vertex.position.y = vertexRadius * Mathf.Cos(vertexAngle) - radius;
                verts[i] = vertex;
            }
        }

        public enum Mode
        {
            ForceAngle,
            ForceRadius,
            ForceBoth
        }
    }
}
