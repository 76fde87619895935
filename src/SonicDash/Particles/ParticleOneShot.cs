using UnityEngine;

namespace SonicDash.Particles
{
    public class ParticleOneShot : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_particleSystemPrefab;
        [SerializeField]
        private bool m_triggerOnAwake = true;

        // Use this for initialization
        void Awake()
        {
            if (m_triggerOnAwake)
            {
                TriggerEffect();
            }
        }

        public void TriggerEffect()
        {
            // spawn the particle as a child of our object - our transform as a persistent link isn't guaranteed
            GameObject newSystem = (GameObject)Instantiate(m_particleSystemPrefab, Vector3.zero, Quaternion.identity);
            newSystem.transform.SetParent(gameObject.transform, false);
            // Activated explicitly in case the prefab is saved inactive.
            newSystem.SetActive(true);
            ParticleSystem particlesystem = newSystem.GetComponent<ParticleSystem>();
            System.Diagnostics.Debug.Assert((particlesystem), "Error - OneShot is not a particle system");
            particlesystem.Play();
      
            //Register particle for destruction
            ParticleManager.Instance.RegisterParticlesToDestroy(particlesystem);
        }
    }
}
