/*
 * Tuning data for AnimationController: curves for lane-change lean and gradient speed, plus two
 * revive animation lengths. Putting AnimationControllerParametersOverride on a character or its
 * children replaces the shared defaults for that character.
 */
using UnityEngine;

namespace SonicDash.Player.Components
{
    [System.Serializable]
    public class AnimationControllerParameters
    {
        [SerializeField] // lane animation
        public AnimationCurve m_leanCurve                   = null;
        [SerializeField] 
        public AnimationCurve m_gradientAnimationMultiplier = null;

        [SerializeField]
        public float m_reviveFromGapAnimationLength         = 3.8f;
        [SerializeField]
        public float m_reviveFromGroundAnimationLength      = 2.43f;
    }

    public class AnimationControllerParametersOverride : MonoBehaviour
    {
        [SerializeField]
        public AnimationControllerParameters m_animationParameters;
    }
}
