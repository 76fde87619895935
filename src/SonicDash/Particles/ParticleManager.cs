/*
 * Singleton that drives particle activations and cleans up finished effects each frame. Registered
 * ParticleActivation objects get Evaluate called on every update, in registration order. Systems
 * queued through RegisterParticlesToDestroy are checked on the same update. Any that have stopped
 * being alive have their whole GameObject destroyed, and entries whose system is already gone are
 * simply dropped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Particles
{
    class ParticleManager : MonoSingleton<ParticleManager>
    {
        private List<ParticleActivation> m_particleActivationList = new List<ParticleActivation>();
        private List<ParticleSystem> m_particlesToDestroyList = new List<ParticleSystem>();
    
        public void RegisterParticleSystem(ParticleActivation activation)
        {
            // The check guards against double registration, so Evaluate runs at most once per
            // frame for each activation.
            if (!m_particleActivationList.Exists(e => e == activation))
            {
                // only add activations that are not already in the list
                m_particleActivationList.Add(activation);
            }
        }
    
        public void UnregisterParticleSystem(ParticleActivation activation)
        {
            m_particleActivationList.Remove(activation);
        }
    
        public void RegisterParticlesToDestroy(ParticleSystem systemToDestroy)
        {
            // There is no duplicate check here, so a system queued twice stays queued until both
            // entries are removed by the sweep below.
            m_particlesToDestroyList.Add(systemToDestroy);
        }
    
        // Update is called once per frame
        void Update()
        {
            for (int particleIndex = 0; particleIndex < m_particleActivationList.Count; ++particleIndex)
            {
                m_particleActivationList[particleIndex].Evaluate();
            }
        
            //Iterate in reverse order so that removing entries from the list is safe
            for (int activeIndex = m_particlesToDestroyList.Count - 1; activeIndex >= 0; --activeIndex)
            {
                // Unity's overloaded equality reports a destroyed ParticleSystem as null, so
                // systems destroyed elsewhere are removed from the list without being touched.
                if (m_particlesToDestroyList[activeIndex] == null)
                {
                    m_particlesToDestroyList.RemoveAt(activeIndex);
                }
                else if (!m_particlesToDestroyList[activeIndex].IsAlive())
                {
                    // IsAlive is false once the system and its children have stopped emitting and
                    // have no live particles. Only then is it safe to destroy the GameObject
                    // without cutting the effect short.
                    if(m_particlesToDestroyList[activeIndex].gameObject != null)
                    {
                        // also cleanup the *actual* gameobject
                        Destroy(m_particlesToDestroyList[activeIndex].gameObject);
                    }
                    m_particlesToDestroyList.RemoveAt(activeIndex);
                }
            }
        }
    }
}
