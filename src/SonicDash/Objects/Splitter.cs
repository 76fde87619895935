/*
 * Provides a pooled track object that, on each spawn, is placed at its parent's origin and given a
 * random branch lane, left or right, which it exposes through LaneToGo.
 */
namespace SonicDash.Objects
{
    using SonicDash.Track;
    using System;
    using System.Runtime.CompilerServices;
    using SonicDash.Utils;
    using UnityEngine;

    public class Splitter : MonoBehaviour, Visitable
    {
        private static nwPrefabPool.PoolIdentifier s_splitterPool = null;

        public void Accept(SonicDash.Utils.Visitor vistior)
        {
            vistior.Visit<Splitter>(this);
        }

        public static Splitter Spawn(Splitter source, nwPrefabPool prefabPool, Transform parent)
        {
            if (s_splitterPool == null)
            {
                s_splitterPool = prefabPool.GetPool("Splitter");
            }
            Splitter component = prefabPool.Spawn(s_splitterPool).GetComponent<Splitter>();
            component.transform.parent = parent.transform;
            component.transform.localPosition = Vector3.zero;
            component.transform.localRotation = Quaternion.identity;
            // Random.Range with int bounds excludes the upper bound, so it returns 0 or 1 and each
            // lane has an even chance.
            component.LaneToGo = (UnityEngine.Random.Range(0, 2) == 0) ? TrackPiece.Lane.Left : TrackPiece.Lane.Right;
            return component;
        }

        public TrackPiece.Lane LaneToGo { get; private set; }
    }
}
