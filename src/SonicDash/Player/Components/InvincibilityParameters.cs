using UnityEngine;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class InvincibilityParameters
    {
        /// <summary>
        /// Seconds the runner cannot be hurt after a stumble.
        /// </summary>
        [SerializeField]
        public float m_invincibleDuration = 2.0f;

        /// <summary>
        /// Seconds the runner cannot be hurt after a revive.
        /// </summary>
        [SerializeField]
        public float m_respawnInvincibleDuration = 3.0f;
    }

    /// <summary>
    /// Put this on a child of a character to replace the shared default invincibility parameters
    /// for that character only.
    /// </summary>
    public class InvincibilityParametersOverride : MonoBehaviour
    {
        [SerializeField]
        public InvincibilityParameters m_invincibilityParameters;
    }
}
