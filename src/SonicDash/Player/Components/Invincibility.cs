using UnityEngine;

namespace SonicDash.Player.Components
{
    /// <summary>
    /// Time after a stumble (or a revive) during which the runner can't be hurt. Setting
    /// Invincible starts the time; it runs out after the stumble duration, or the respawn duration
    /// when JustRespawned is set.
    /// </summary>
    [System.Serializable]
    public class Invincibility
    {
        private InvincibilityParameters m_parameters;
        private bool m_invincible;
        private float m_timer;

        public bool Invincible
        {
            get { return m_invincible; }
            set
            {
                m_invincible = value;
                m_timer = 0f;
            }
        }

        public bool JustRespawned { get; set; }

        /// <summary>
        /// Uses the override parameters on the character's children if there are any, otherwise
        /// the shared defaults.
        /// </summary>
        public void Initialise(Character character)
        {
            InvincibilityParametersOverride parametersOverride = character.GetComponentInChildren<InvincibilityParametersOverride>();
            m_parameters = (null == parametersOverride) ? CharacterDefaultParameters.Instance.m_invincibilityParameters : parametersOverride.m_invincibilityParameters;
            Reset();
        }

        public void Update(float deltaTime)
        {
            if (!m_invincible)
            {
                return;
            }

            m_timer += deltaTime;
            float duration = JustRespawned ? m_parameters.m_respawnInvincibleDuration : m_parameters.m_invincibleDuration;
            if (m_timer >= duration)
            {
                m_invincible = false;
                JustRespawned = false;
            }
        }

        public void Reset()
        {
            m_invincible = false;
            JustRespawned = false;
            m_timer = 0f;
        }
    }
}
