/*
 * Drives one fired mine from spawn to landing. StartFiring runs two coroutines at once: one turns
 * the mesh from the firing angles back to its rest rotation. The other flies the mine to a hover
 * point ahead of the character, holds it there while moving with the boss's runner and easing
 * toward its lane queue place, then drops it onto its destination and enables the collider. The
 * collider is off from Awake until landing. If the character stops during the hover, the mine
 * expires and asks the weapon controller to destroy it.
 */
using System.Collections;
using UnityEngine;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Utils;

namespace SonicDash.Boss
{
    public class BossMineController : MonoBehaviour
    {
        private Collider m_collider;

        /// <summary>
        /// Assigned by the weapon controller before StartFiring; the firing coroutine reads them on
        /// its first frame.
        /// </summary>
        public Transform SourceBoss { get; set; }
        public Vector3 SourceBossOffset { get; set; }
        public LightweightTransform MineDestination { get; set; }
        public BossEggmanBehaviour BossBehaviour { get; set; }
        public TrackPiece.Lane Lane { get; set; }

        /// <summary>
        /// Optional sound and particle pair; TriggerEffects plays whichever of the two is assigned.
        /// </summary>
        [System.Serializable]
        protected class EffectsReferences
        {
            [SerializeField]
            public AudioSource m_soundEffect;
            [SerializeField]
            public ParticleSystem m_particleEffect;
        }

        [SerializeField]
        private EffectsReferences m_onCreate;
        [SerializeField]
        private EffectsReferences m_onLower;
        [SerializeField]
        private EffectsReferences m_onLand;
        [SerializeField]
        private EffectsReferences m_onExpire;

        [SerializeField]
        protected GameObject m_renderableGameObject;
        [SerializeField]
        protected MeshRenderer m_shadow;
        /// <summary>
        /// Distance along the destination's up vector at which the shadow is placed during the
        /// drop.
        /// </summary>
        [SerializeField]
        private float ShadowZOffset;
        [SerializeField]
        private AnimationCurve m_shadowScaleCurve;

        /// <summary>
        /// Current queue shift, eased toward the target place while hovering, so the mine slides
        /// forward as mines ahead leave the queue.
        /// </summary>
        private Vector3 m_currentQueueOffset = Vector3.zero;

        private void Awake()
        {
            m_collider = GetComponent<Collider>();
            // Off from creation; only the landing step turns it on.
            m_collider.enabled = false;

            // Registers interest in the ResetToOrigin event, the name the Event_ResetToOrigin
            // handler below carries; OnDestroy unregisters it.
            HLEventDispatch.RegisterInterest("ResetToOrigin", this);

            SetShadowEnabled(false);
        }

        private void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        public void EnableCollider()
        {
            m_collider.enabled = true;
        }

        public void DisableCollider()
        {
            m_collider.enabled = false;
        }

        /// <summary>
        /// Hides the mine and plays the player-hit effect through the loaded boss; the object
        /// itself is not destroyed here.
        /// </summary>
        public void OnHitCharacter()
        {
            gameObject.SetActive(false);
            MonoSingleton<BossLoader>.Instance.CurrentBoss.EffectsController.TriggerPlayerTakesHit();
        }

        public void StartFiring(float firingDuration, float stagingHeight, float fallToGroundDuration,
            float timeToDodgeMine, Vector3 firingRotations, float rotationTime, AnimationCurve rotationCurve1,
            AnimationCurve rotationCurve2, Vector3 stagingQueueOffset, float stagingQueueSmoothingTime)
        {
            // Both coroutines run side by side on this object.
            StartCoroutine(StartFiringCoroutine(firingDuration, stagingHeight, fallToGroundDuration, timeToDodgeMine, stagingQueueOffset, stagingQueueSmoothingTime));
            StartCoroutine(StartRotation(firingRotations, rotationTime, rotationCurve1, rotationCurve2));
        }

        private IEnumerator StartRotation(Vector3 firingRotations, float rotationTime, AnimationCurve animationRotationProgress1, AnimationCurve animationRotationProgress2)
        {
            Vector3 originalRotation = m_renderableGameObject.transform.localRotation.eulerAngles;

            // Progress grows by deltaTime / rotationTime, so it passes 1 after about rotationTime
            // seconds.
            float rotationTimeRecip = 1f / rotationTime;
            float progress = 0f;

            // Picked once per mine, so each mine blends the two curves in its own fixed ratio.
            float randomValue = Random.value;

            while (progress <= 1f)
            {
                // progress is between 0 and 1
                progress += Time.deltaTime * rotationTimeRecip;
                float curveValue1 = animationRotationProgress1.Evaluate(progress);
                float curveValue2 = animationRotationProgress2.Evaluate(progress);

                float lerpValue = Mathf.Lerp(curveValue1, curveValue2, randomValue);

                // A blended curve value of 0 gives the firing rotation and a value of 1 gives the
                // original rotation.
                Vector3 eulerRotation = Vector3.Lerp(firingRotations, originalRotation, lerpValue);
                m_renderableGameObject.transform.localRotation = Quaternion.Euler(eulerRotation);

                yield return null;
            }
        }

        private IEnumerator StartFiringCoroutine(float durationToStagingArea, float stagingHeight, float fallToGroundDuration, float timeToDodgeMine, Vector3 stagingQueueOffset, float stagingQueueSmoothingTime)
        {
            TriggerEffects(m_onCreate);

            var currentCharacter = MonoSingleton<Team>.Instance.CurrentCharacter;
            // Distance ahead of the character where the mine hovers; for example, speed 20 and a
            // dodge time of 1 give 20 units.
            float stagingZDistanceFromSonic = currentCharacter.CurrentBaseSpeed * timeToDodgeMine;

            // Calculate the staging offset as a difference between the drop point
            // and where we want to be left at, remembering to account for the distance covered during the drop
            Vector3 bossLocation = SourceBoss.transform.position + SourceBossOffset;
            Vector3 stagingOffsetFromBoss = Vector3.zero;
            stagingOffsetFromBoss.x = MineDestination.Location.x;
            // X and y are absolute, the spot's lane and the spot's height plus the staging height,
            // while z is an offset from the boss.
            stagingOffsetFromBoss.y = MineDestination.Location.y + stagingHeight;
            // z is stored relative to the boss. With the character at 100, the 20 above and the
            // boss at 150, this gives 100 + 20 − 150 = −30, and each later frame adds the runner's
            // z back.
            stagingOffsetFromBoss.z = (currentCharacter.transform.position.z + stagingZDistanceFromSonic) - bossLocation.z;

            // Move to the staging point
            float progress = 0f;
            float durationToStagingAreaRecip = 1f / durationToStagingArea;

            // Just to use with the spawn, to make sure that the distance is 0
            Vector3 startOffsetNoZ = bossLocation;
            // With z zeroed, the flight starts at a z offset of 0 from the runner, so the lerp
            // runs from 0 to the stored relative z.
            startOffsetNoZ.z = 0f;

            // For example, queue place 2 with an offset of (0, 0, 2) puts the mine at (0, 0, 4)
            // from its hover point.
            m_currentQueueOffset = (stagingQueueOffset) * (float)BossBehaviour.WeaponController.GetPositionInStagingQueue(this, Lane);

            // SmoothDamp velocity state, kept across the frames of the hover loop.
            Vector3 queueOffsetVelocity = Vector2.zero;

            // Captured before the drop scales the shadow by the curve.
            Vector3 originalShadowScale = m_shadow != null ? m_shadow.transform.localScale : Vector3.zero;

            Vector3 newLocation = transform.position;
            while (progress <= 1f)
            {
                // percentage is on range [0,1]
                progress += Time.deltaTime * durationToStagingAreaRecip;

                // Update the offset direction
                Vector3 bossSourcePosition = startOffsetNoZ;
                // The runner's z is read again each frame, so the mine travels with the boss while
                // flying out.
                bossSourcePosition.z = BossBehaviour.MovementController.Runner.Position.z;

                // lerp the position from the boss position
                float normalisedProgress = Mathf.Clamp01(progress);
                // Clamped so the scale below never exceeds 1 on the final step, when progress can
                // pass 1.
                newLocation = Vector3.Lerp(startOffsetNoZ, stagingOffsetFromBoss, normalisedProgress);
                newLocation.z += bossSourcePosition.z;
                newLocation += m_currentQueueOffset;
                transform.position = newLocation;

                // Add a scale effect on the mine
                transform.localScale = Vector3.one * normalisedProgress;

                // Then wait for a frame
                yield return null;
            }

            // Then wait until the right time to start dropping
            // the right time is when we have covered stagingZDistanceFromSonic units
            // and we are right in the middle of sonic

            float dropStartZPosition = 0f;
            // The loop yields first, so it always runs at least one frame and each check uses a
            // freshly moved position.
            do
            {
                // wait until next frame
                yield return null;

                // Update the queue offset
                Vector3 targetQueueOffset = (stagingQueueOffset) * (float)BossBehaviour.WeaponController.GetPositionInStagingQueue(this, Lane);

                // Slides toward the place the queue reports now, at the serialized smoothing time.
                m_currentQueueOffset = Vector3.SmoothDamp(m_currentQueueOffset, targetQueueOffset, ref queueOffsetVelocity, stagingQueueSmoothingTime);

                newLocation = (Vector3.forward * BossBehaviour.MovementController.Runner.Position.z) + stagingOffsetFromBoss;
                newLocation += m_currentQueueOffset;
                transform.position = newLocation;

                // The drop begins once the mine's z reaches the destination minus the distance the
                // character covers during the fall; for example, destination 200, speed 20 and a
                // 0.5 s fall give 190.
                dropStartZPosition = MineDestination.Location.z - (currentCharacter.CurrentBaseSpeed * fallToGroundDuration);

                // Check if we've stopped
                if (currentCharacter.CurrentActualSpeed < 0.001f)
                {
                    // A stopped character expires the hovering mine: the expire effects play, the
                    // object is destroyed after 3 s and the mesh hides immediately.
                    TriggerEffects(m_onExpire);
                    BossBehaviour.WeaponController.DestroyMineController(this, 3f);

                    m_renderableGameObject.gameObject.SetActive(false);
                    yield break;
                }
            } while (newLocation.z < dropStartZPosition);
            TriggerEffects(m_onLower);

            SetShadowEnabled(true);
            // Leaving the queue moves the mines behind this one in the same lane up one place.
            BossBehaviour.WeaponController.RemoveFromStagingQueue(this);

            // now drop all the way down
            progress = 0f;
            // The weapon controller's fall duration may be 0, which makes this reciprocal
            // infinite, so the drop loop ends after one frame.
            float fallDurationRecip = 1f / fallToGroundDuration;
            while (progress <= 1f)
            {
                // percentage is on range [0,1]
                progress += Time.deltaTime * fallDurationRecip;

                newLocation = (Vector3.forward * BossBehaviour.MovementController.Runner.Position.z) + stagingOffsetFromBoss;
                newLocation += m_currentQueueOffset;
                // Squared progress starts the drop slowly and then speeds it up; z is capped at
                // the destination so the mine never passes it.
                Vector3 actualPosition = Vector3.Lerp(newLocation, MineDestination.Location, progress * progress);
                actualPosition.z = Mathf.Min(MineDestination.Location.z, newLocation.z);
                transform.position = actualPosition;

                // Update the shadow
                if (m_shadow != null)
                {
                    float lerpValue = m_shadowScaleCurve.Evaluate(progress);
                    m_shadow.transform.localScale = originalShadowScale * lerpValue;
                    // The shadow sits on the destination, not under the falling mine, and grows by
                    // the curve as the mine descends.
                    m_shadow.transform.position = MineDestination.Location + (MineDestination.Up * ShadowZOffset);
                }

                yield return null;
            }
            // Snaps exactly onto the destination, since the last step can end short of it or past
            // it.
            transform.position = MineDestination.Location;
            TriggerEffects(m_onLand);

            // enable the collision so that the character can now hit the mine
            EnableCollider();
        }

        /// <summary>
        /// The shadow is optional; a null reference is skipped.
        /// </summary>
        protected void SetShadowEnabled(bool enabled)
        {
            if (m_shadow != null)
            {
                m_shadow.gameObject.SetActive(enabled);
            }
        }

        protected void TriggerEffects(EffectsReferences effects)
        {
            if (effects != null)
            {
                if (effects.m_soundEffect != null)
                {
                    effects.m_soundEffect.Play();
                }
                if (effects.m_particleEffect != null)
                {
                    effects.m_particleEffect.Play();
                }
            }
        }

        /// <summary>
        /// Shifts the mine and its destination by the same translation, keeping the mine's place
        /// relative to its destination; the destination is read, changed and assigned back through
        /// the property.
        /// </summary>
        protected void Event_ResetToOrigin(Matrix4x4 resetTransform)
        {
            Vector3 translation = Vector3Extensions.ExtractTranslationFromMatrix(ref resetTransform);
            transform.localPosition += translation;
            LightweightTransform destination = MineDestination;
            destination.Location = destination.Location + translation;
            MineDestination = destination;
        }
    }
}
