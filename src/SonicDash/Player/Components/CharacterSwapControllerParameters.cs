using UnityEngine;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class CharacterSwapControllerParameters
    {
        /// <summary>
        /// Sampled 0 to 1 over the leave, from beside the leader back to the fall-back point.
        /// </summary>
        [SerializeField]
        public AnimationCurve m_leavingCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Sampled 0 to 1 over the arrival, from the fall-back point up beside the leader.
        /// </summary>
        [SerializeField]
        public AnimationCurve m_arrivingCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// How far behind its place beside the leader a team mate arrives from and leaves to.
        /// </summary>
        [SerializeField]
        public float m_fallBackDistance = 10.0f;

        [SerializeField]
        public float m_characterSwapTime = 0.5f;

        /// <summary>
        /// Offset from the middle lane for the right-hand team mate; the left one mirrors x.
        /// </summary>
        [SerializeField]
        public Vector3 m_swapOffsetFromCenterLane = new Vector3(1.6f, 0f, -1.0f);
    }

    /// <summary>
    /// Put this on a child of a character to replace the shared default swap parameters for that
    /// character only.
    /// </summary>
    public class CharacterSwapControllerParametersOverride : MonoBehaviour
    {
        [SerializeField]
        public CharacterSwapControllerParameters m_characterSwapParameters;
    }
}
