using UnityEngine;

namespace SonicDash.Splines
{
    /// <summary>
    /// Put on a knot of a spline to say what the stretch from that knot to the next one is. A knot
    /// without one is track.
    /// </summary>
    public class KnotTrackType : MonoBehaviour
    {
        public enum Type
        {
            Track,
            Gap
        }

        [SerializeField]
        public Type m_type = Type.Track;
    }
}
