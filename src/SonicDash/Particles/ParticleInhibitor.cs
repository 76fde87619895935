/*
 * Removes this object's particle system when the device doesn't support a chosen feature (high-end
 * particles by default), so low-spec devices never run the effect.
 */
using UnityEngine;

namespace SonicDash.Particles
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleInhibitor : MonoBehaviour
    {
        [SerializeField]
        private SupportedFeatures.FeatureType m_feature = SupportedFeatures.FeatureType.HighEndParticles;
    
        // Use this for initialization
        private void Awake()
        {
            // destroy the particle system on low spec devices
            if (!SupportedFeatures.IsFeatureSupported(m_feature))
            {
                ParticleSystem pS = gameObject.GetComponent<ParticleSystem>();
            
                // Both the inhibitor and the particle system are removed, but the GameObject and
                // its other components stay.
                Destroy(this);
                Destroy(pS);
            }
        }
    }
}
