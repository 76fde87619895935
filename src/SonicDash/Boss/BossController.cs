/*
 * Gives access to the boss object's BossEggmanBehaviour and its controllers, and forwards mine
 * registration to the weapon controller. It also looks up the track templates and speed settings
 * kept on the same object.
 */
using SonicDash.Objects;
using SonicDash.SpriteBehaviour;
using SonicDash.Track;
using SonicDash.Sprites;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Boss {
    public class BossController : MonoBehaviour {
        BossEggmanBehaviour m_eggmanBoss = null;

        public BossEggmanBehaviour EggmanBehaviour {
            get {
                return m_eggmanBoss;
            }
        }

        public BossEggmanWeaponController EggmanWeaponController {
            get {
                return m_eggmanBoss.WeaponController;
            }
        }

        public BossMovementController MovementController {
            get {
                return m_eggmanBoss.MovementController;
            }
        }

        public BossEggmanEffectsController EffectsController {
            get {
                return m_eggmanBoss.EffectsController;
            }
        }

        /// <summary>
        /// Must run before the controller properties are read, since they dereference m_eggmanBoss
        /// without a check; the mine methods instead do nothing until then. Passing false only
        /// caches the behaviour and leaves it to start later, for example from its StartRunning
        /// event.
        /// </summary>
        public void Initialise( bool startBehaviour ) {
            m_eggmanBoss = GetComponent<BossEggmanBehaviour>();
            if ( startBehaviour ) {
                m_eggmanBoss.StartBehaviour();
            }
        }

        /// <summary>
        /// Looked up with GetComponent on every call rather than cached.
        /// </summary>
        public TrackGeneratorTemplates GetBossTemplates() {
            return GetComponent<TrackGeneratorTemplates>();
        }

        public SpeedDescriptor GetSpeedDescriptor() {
            return GetComponent<SpeedDescriptor>();
        }

        public void RemoveMinePosition( BossMine mine ) {
            if ( m_eggmanBoss != null ) {
                m_eggmanBoss.WeaponController.RemoveMinePosition( mine );
            }
        }

        public void AddMinePosition( BossMine mine ) {
            if ( m_eggmanBoss != null ) {
                m_eggmanBoss.WeaponController.AddMinePosition( mine );
            }
        }
    }
}
