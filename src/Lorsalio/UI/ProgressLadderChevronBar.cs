using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsalio.UI
{
    /// <summary>
    /// Script that assigns horizontal UVs across UI elements for the chevron bar.
    /// </summary>
    [AddComponentMenu("UI/Effects/ProgressLadderChevronBar", 19)]
    public class ProgressLadderChevronBar : UnityEngine.UI.BaseMeshEffect
    {
        public override void ModifyMesh(UnityEngine.UI.VertexHelper vh)
        {
            if (!IsActive())
                return;

            List<UnityEngine.UIVertex> verts = new List<UnityEngine.UIVertex>();
            vh.GetUIVertexStream(verts);

            CalculateUVs(verts);

            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
        }

        /// <summary>
        /// The x extent of the whole mesh is mapped to uv1.x from 0 at the left to 1 at the right,
        /// with v fixed at 0.
        /// </summary>
        private void CalculateUVs(List<UnityEngine.UIVertex> verts)
        {
            if (verts.Count == 0)
                return;

            //get the min & max values of the object via a first pass
            float minPos = Single.MaxValue;
             float maxPos = Single.MinValue;

            for (int i = 0; i < verts.Count; i++)
            {
                Vector2 pos = new Vector2(verts[i].position.x, verts[i].position.y);
                minPos = Mathf.Min(minPos, pos.x);
                maxPos = Mathf.Max(maxPos, pos.x);
            }

            //Apply the new UV values
            for (int i = 0; i < verts.Count; i++)
            {
                UnityEngine.UIVertex vert = verts[i];
                // Only uv1 is written, so the main texture coordinates in uv0 are left unchanged.
                vert.uv1 = new Vector2((vert.position.x - minPos) / (maxPos - minPos), 0);
                verts[i] = vert;
            }
        }
    }
}
