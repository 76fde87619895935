/*
 * Turns boss events into Animator parameter changes. The hashes of the parameter names are
 * computed once per instance, and every setter does nothing when no Animator is assigned.
 */
using UnityEngine;

namespace SonicDash.Boss {
    public class BossEggmanAnimationController : MonoBehaviour {
        [SerializeField]
        private Animator m_animator = null;

        private int m_onOutroTaunt = Animator.StringToHash("OnOutroTaunt");
        private int m_onTakeHit = Animator.StringToHash("OnTakeHit");
        private int m_onTakeHitIndex = Animator.StringToHash("OnTakeHitIndex");
        private int m_onFire = Animator.StringToHash("OnFire");
        private int m_introTaunt = Animator.StringToHash("OnIntro");
        private int m_canFire = Animator.StringToHash("CanFire");
        private int m_canFireMultiple = Animator.StringToHash("CanFireMultiple");

        /// <summary>
        /// The number of take-hit animation variants. It must be above zero, since TriggerTakeHit
        /// takes a remainder by it.
        /// </summary>
        [SerializeField]
        private int m_maxTakeHitVariants = 4;

        public void TriggerOutro() {
            this.SetTrigger(m_onOutroTaunt);
        }

        public void TriggerTakeHit( int ramdomValue ) {
            // The index is set with the trigger so the take-hit animation can pick a variant; for
            // example, 9998 % 4 = 2 selects variant 2.
            this.SetInt(m_onTakeHitIndex, ramdomValue % m_maxTakeHitVariants);
            this.SetTrigger(m_onTakeHit);
        }

        public void TriggerFire() {
            this.SetTrigger(m_onFire);
        }

        public void TriggerIntro() {
            this.SetTrigger(m_introTaunt);
        }

        /// <summary>
        /// Unlike the one-shot triggers, these bools keep their value until set again.
        /// </summary>
        public void SetCanFire( bool canFire ) {
            this.SetBool(m_canFire, canFire);
        }

        public void SetCanFireMultiple( bool canFireMultiple ) {
            this.SetBool(m_canFireMultiple, canFireMultiple);
        }

        private void SetFloat( int hash, float val ) {
            if ( m_animator != null ) {
                m_animator.SetFloat(hash, val);
            }
        }

        private void SetInt( int hash, int val ) {
            if ( m_animator != null ) {
                m_animator.SetInteger(hash, val);
            }
        }

        private void SetBool( int hash, bool val ) {
            if ( m_animator != null ) {
                m_animator.SetBool(hash, val);
            }
        }

        private void SetTrigger( int hash ) {
            if ( m_animator != null ) {
                m_animator.SetTrigger(hash);
            }
        }
    }
}
