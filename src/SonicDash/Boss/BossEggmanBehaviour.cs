/*
 * Runs the boss encounter as one long coroutine. Once a character exists, an intro shows the boss
 * at an offset, moves it to a taunt spot and plays the taunt. After that it enables firing and
 * calls MoveTo every frame for as long as the coroutine runs. Movement, animation, weapon and
 * effects live in sibling components found in Start; movement and weapon stay disabled and the
 * model hidden until the intro turns them on. A run starts from the StartRunning event or from
 * BossController.Initialise, and a mine hit plays reactions and adds stats and score.
 */
using System.Collections;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.SpriteBehaviour;
using SonicDash.Sprites;
using SonicDash;
using UnityEngine;

namespace SonicDash.Boss {
    public class BossEggmanBehaviour : MonoBehaviour {
        private BossMovementController m_movementController = null;
        private BossEggmanAnimationController m_animationController = null;
        private BossEggmanWeaponController m_weaponController = null;
        private BossEggmanEffectsController m_effectsController = null;

        [SerializeField]
        private GameObject m_eggManRenderable = null;
        [SerializeField]
        private Vector3 m_offsetFromTrack = Vector3.zero;
        /// <summary>
        /// Passed to MoveTo as the spline offset during the follow loop; the intro uses 0 instead.
        /// </summary>
        [SerializeField]
        [Range( 0f, 200f )]
        private float m_splineOffsetFromCharacter = 5.0f;
        [SerializeField]
        private float m_movementSpeed = 10f;

        [SerializeField]
        private Vector3 m_introStartOffset = new Vector3( -10f, 0, -10f );
        [SerializeField]
        private Vector3 m_introTauntOffset = new Vector3( -10f, 0, -10f );
        [SerializeField]
        private float m_introInitialPause = 2f;

        public BossEggmanWeaponController WeaponController
        {
            get
            {
                return m_weaponController;
            }
        }

        public BossMovementController MovementController
        {
            get
            {
                return m_movementController;
            }
        }

        public BossEggmanEffectsController EffectsController
        {
            get
            {
                return m_effectsController;
            }
        }

        private class FiredMineData {
            public BossMine m_mineObject = null;
            public Vector3 m_mineStartPosition = Vector3.zero;
            public float m_mineFlightTime = 0.0f;
        }

        void Awake() {
            HLEventDispatch.RegisterInterest( "ResetToOrigin", this );
            HLEventDispatch.RegisterInterest( "CutsceneFinished", this );
            HLEventDispatch.RegisterInterest( "StartRunning", this );
        }

        /// <summary>
        /// Disables movement and weapon and hides the model, so nothing acts or shows until
        /// PerformIntro turns each one on.
        /// </summary>
        void Start() {
            m_movementController = GetComponent<BossMovementController>();
            m_movementController.enabled = false;

            m_animationController = GetComponent<BossEggmanAnimationController>();

            m_weaponController = GetComponent<BossEggmanWeaponController>();
            m_weaponController.enabled = false;

            m_effectsController = GetComponent<BossEggmanEffectsController>();

            this.SetRenderableEnabled( false );
        }

        void OnDestroy() {
            HLEventDispatch.UnregisterAllInterests( this );
        }

        /// <summary>
        /// Each call starts a separate PerformBehaviour coroutine.
        /// </summary>
        public void StartBehaviour() {
            StartCoroutine(PerformBehaviour());
        }

        private IEnumerator PerformBehaviour() {
            // wait until Sonic is spawned
            while (Team.Instance == null) {
                yield return null;
            }
            while (Team.Instance.CurrentCharacter == null) {
                yield return null;
            }

            yield return StartCoroutine(this.PerformIntro());

            m_weaponController.enabled = true;
            m_movementController.LookAtCharacter();

            // maintain distance from player
            while (true) {
                m_movementController.MoveTo(m_splineOffsetFromCharacter, m_offsetFromTrack, m_movementSpeed);
                yield return null;
            }
        }

        private IEnumerator PerformIntro() {        
            // Raised at the start of the intro; this object's own CutsceneFinished handler does
            // nothing.
            HLEventDispatch.GenerateEvent( "CutsceneFinished" );

            yield return new WaitForSeconds(m_introInitialPause);

            // Placed at once at spline offset 0 plus m_introStartOffset while still hidden, and
            // shown just after.
            m_movementController.MoveToImmediate(0f, m_introStartOffset);
            m_movementController.LookAtCharacter();

            m_movementController.enabled = true;

            this.SetRenderableEnabled(true);

            // wait 1-frame to ensure the position does not end-up on spline after intro start effects triggered
            yield return null;

            m_effectsController.TriggerIntroStartEffects();

            // No need for separate intro position, startpos can be pos - offset if desired
            do {
                // The do-while calls MoveTo at least once before the first IsAtDestination check.
                // It then keeps moving each frame until the boss is within 0.1 of the taunt spot.
                m_movementController.MoveTo(0f, m_introTauntOffset, m_movementSpeed);
                yield return null;
            } while(m_movementController.IsAtDestination(0.1f) == false);

            m_movementController.LookAtCharacter();

            // The taunt animation plays only after the boss has arrived and faced the character
            // again.
            m_animationController.TriggerIntro();
        }

        
        private void SetRenderableEnabled( bool enabled ) {
            if ( m_eggManRenderable != null ) {
                m_eggManRenderable.SetActive( enabled );
            }
        }

        void Event_ResetToOrigin( Matrix4x4 resetTransform ) {
        }

        void Event_CutsceneFinished() {
        }

        void Event_StartRunning() {
            StartBehaviour();
        }

        private void OnMineHit() {
            // Random.Range with ints excludes the upper bound, so a value from 0 to 9998 is
            // passed, and the animation controller reduces it to a variant.
            m_animationController.TriggerTakeHit(Random.Range(0, 9999));
            m_effectsController.TriggerTakeHit();

            // The base hit count is 1, scaled by an equipped BossDamageMultiplier if there is one.
            // A multiplier of 3 adds 3 to both hit stats, while the BossMine score is added only
            // once.
            int value = 1;
            SpriteInstance spriteInstance = null;
            BossDamageMultiplier spriteBehaviour = MonoSingleton<SpriteInventory>.Instance.GetEquippedBehaviour<BossDamageMultiplier>(out spriteInstance);

            if ( spriteBehaviour != null ) {
                value *= spriteBehaviour.GetMultiplier( spriteInstance );
            }

            MonoSingleton<PlayerStats>.Instance.IncreaseStatBy( PlayerStats.GenericStat.EggmanHit, value );
            MonoSingleton<PlayerStats>.Instance.IncreaseStatBy( PlayerStats.GenericStat.BossHit, value );

            MonoSingleton<Scoring>.Instance.AddScore( Scoring.ScoreCriteria.BossMine, 1 );
        }
    }
}
