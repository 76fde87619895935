/*
 * Pins the selected world axes of this object while any of its child particle systems plays, so
 * the effect stays put on those axes instead of following the moving parent. PlayingEffect fixes
 * the world position to hold. With snap-to-last-attacked enabled, each OnEnemyAttacked event moves
 * the object to the enemy and holds it there instead. When nothing plays and the limiter isn't
 * active, the object returns to the local offset it had in Awake.
 */
using SonicDash.Objects;
using UnityEngine;

namespace SonicDash.Particles
{
    [RequireComponent(typeof(ParticleActivation))]
    public class ParticleMovementLimiter : MonoBehaviour
    {
        private ParticleSystem[] m_particleSystems;
        private bool m_isActive;
        [SerializeField]
        private bool m_lockX;
        [SerializeField]
        private bool m_lockY;
        [SerializeField]
        private bool m_lockZ;
        [SerializeField]
        private bool m_snapToLastAttacked;
        private Vector3 m_cachedWorldPosition = Vector3.zero;
        private Vector3 m_cachedLocalPosition = Vector3.zero;
    
        // Use this for initialization
        private void Awake()
        {
            // Inactive children are included so that systems on disabled children are still
            // tracked. The array is filled once, so children added later are never checked.
            m_particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>(true);
            // This is the home offset the object is returned to when it isn't pinned.
            m_cachedLocalPosition = transform.localPosition;
            HLEventDispatch.RegisterInterest("OnEnemyAttacked", this);
        }

        private void OnDestroy()
        {
            // Removes every interest registered by this object, including OnEnemyAttacked, so the
            // dispatcher stops calling it once it is destroyed.
            HLEventDispatch.UnregisterAllInterests(this);
        }
    
        // Update is called once per frame
        private void Update()
        {
            // Example: with only m_lockY set and a cached y of 2, a parent move to (4, 5, 9)
            // leaves the object at (4, 2, 9).
            if (IsParticlePlaying())
            {
                Vector3 newPosition = transform.position;
                if (m_lockX)
                {
                    newPosition.x = m_cachedWorldPosition.x;
                }
                if (m_lockY)
                {
                    newPosition.y = m_cachedWorldPosition.y;
                }
                if (m_lockZ)
                {
                    newPosition.z = m_cachedWorldPosition.z;
                }
                transform.position = newPosition;
            }
            else if(!m_isActive)
            {
                transform.localPosition = m_cachedLocalPosition;
            }
            
        }
        private bool IsParticlePlaying()
        {
            for (int i = 0; i < m_particleSystems.Length; i++)
            {
                // A destroyed system compares as null and is skipped rather than throwing.
                if(m_particleSystems[i] != null && m_particleSystems[i].isPlaying)
                {
                    return true;
                }
            }
            return false;
        }
        private void PlayingEffect()
        {
            // Without snapping, the object goes back to its home offset before its world position
            // is cached. With snapping, it keeps the position set by the last attack.
            if (!m_snapToLastAttacked)
            {
                transform.localPosition = m_cachedLocalPosition;
            }
            m_cachedWorldPosition = transform.position;
            m_isActive = true;
        }
        private void Event_OnEnemyAttacked(Enemy enemy)
        {
            if (m_snapToLastAttacked)
            {
                // Both the transform and the cache are set, so the locked axes hold at the enemy's
                // position on later updates.
                transform.position = enemy.transform.position;
                m_cachedWorldPosition = enemy.transform.position;
            }
        }
        private void OnActivatorDestroyed()
        {
            Destroy(this);
        }
    }
}
