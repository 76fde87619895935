/*
 * A mine the character can strike back. When attacked, it flies along an arc toward the boss that
 * fired it. Close to the boss it explodes, hides its mesh, schedules its own destruction through
 * the weapon controller and sends an OnMineHit message up the boss hierarchy.
 */
using UnityEngine;
using System.Collections;
using SonicDash.Utils;

namespace SonicDash.Boss
{
    public class BossInteractableMineController : BossMineController, Visitable
    {
        [SerializeField]
        private EffectsReferences m_explosionEffects;
        [SerializeField]
        private float m_returnSpeed = 10f;
        [SerializeField]
        private float m_returnArcHeight = 1f;
        [SerializeField]
        private float m_distanceFromBossToExplode = 1f;

        public void Accept(Visitor vistior)
        {
            vistior.Visit(this);
        }

        /// <summary>
        /// Starts the return-flight coroutine.
        /// </summary>
        public void OnAttackedByCharacter()
        {
            StartCoroutine(ReturnToBoss());
        }

        private IEnumerator ReturnToBoss()
        {
            Transform myTransform = transform;

            // Shadow and collider are switched off so the mine cannot collide again while flying
            // back.
            SetShadowEnabled(false);
            DisableCollider();

            float startDistanceFromBoss = (myTransform.position - SourceBoss.position).magnitude;
            float startDistanceFromBossRecip = 1f / startDistanceFromBoss;
            Vector3 virtualPosition = myTransform.position;
            while (true)
            {
                // Figure out virtual position since we're calculating the arc as part of rendering
                virtualPosition = Vector3.MoveTowards(virtualPosition, SourceBoss.position, m_returnSpeed * Time.deltaTime);
                float length = (virtualPosition - SourceBoss.position).magnitude;
                // Fraction of the starting distance still left. Example: a start of 20 at speed 10
                // gives a length of 10 after 1 s, so 0.5, where the sine peaks at the full arc
                // height; the arc is 0 at both ends.
                float arcProgress = length * startDistanceFromBossRecip;
                Vector3 arc = Vector3.up * Mathf.Sin(arcProgress * Mathf.PI) * m_returnArcHeight;

                myTransform.position = virtualPosition + arc;

                if (length < m_distanceFromBossToExplode)
                {
                    // The object stays alive five more seconds while the mesh below is hidden at
                    // once.
                    BossBehaviour.WeaponController.DestroyMineController(this, 5f);

                    TriggerEffects(m_explosionEffects);

                    m_renderableGameObject.gameObject.SetActive(false);
                    SourceBoss.SendMessageUpwards("OnMineHit");

                    yield break;
                }

                yield return null;
            }
        }
    }
}
