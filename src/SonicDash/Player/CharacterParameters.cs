/*
 * Serializable bundle of tuning values for the player character. It covers dash, power-up
 * durations, revive costs and counts, near-miss cooldown, the enerbeam tutorial page and rigidbody
 * interpolation. It is held inline by any component that serializes it, such as
 * CharacterParametersOverride.
 */
using System;
using UnityEngine;

namespace SonicDash.Player
{
    /// <summary>
    /// Serializable lets Unity store these fields inside the owning component. The initializers
    /// apply only until a serialized value replaces them.
    /// </summary>
    [Serializable]
    public class CharacterParameters
    {
        [SerializeField]
        public bool m_debugInvincible;
        
        [SerializeField]
        public UI.OverlayPageIdentifier m_enerbeamTutorialPage;
        [SerializeField]
        public bool m_fallUnderTrack;
        [SerializeField]
        public float m_cooldownTimeBetweenNearMisses;
        /// <summary>
        /// A proportion, so the default 0.75 means three quarters of the total jump distance.
        /// </summary>
        [SerializeField]
        public float m_variableGapProportionOfTotalJumpDistance = 0.75f;
        [SerializeField]
        public float m_dashingChargePerRing = 10.0f;
        [SerializeField]
        public float m_dashDuration = 5.0f;
        [SerializeField]
        public float m_dashingSpeedMultiplier = 1.3f;
        [SerializeField]
        public float m_dashEndClearDistance = 30.0f;
        [SerializeField]
        public float m_afterReviveClearDistance = 30.0f;
        [SerializeField]
        public float m_smashModeDuration = 10.0f;
        [SerializeField]
        public float m_magnetModeDuration = 10.0f;
        [SerializeField]
        public float m_shieldModeDuration = 10.0f;
        [SerializeField]
        public float m_shieldBreakTime = 0.25f;
        [SerializeField]
        public float m_scoreDoublerModeDuration = 10.0f;
        /// <summary>
        /// Defaults to three entries.
        /// </summary>
        [SerializeField]
        public int[] m_reviveCosts = new int[]{1, 2, 4};
        [SerializeField]
        public int m_numAdRevives = 1;
        /// <summary>
        /// Interpolate smooths the rendered rigidbody position between physics steps.
        /// </summary>
        [SerializeField]
        public RigidbodyInterpolation m_rigidbodyInterpolation = RigidbodyInterpolation.Interpolate;
    }
}
