/*
 * Tracks mine spots placed along the track ahead of the character and turns them into fired mines
 * once the character is close enough. Spots wait in m_minePositions, sorted by ascending z. On
 * every frame with a current character, spots within a speed-scaled firing distance move into
 * m_primedMines, spots already passed are dropped, and the animation controller is told whether
 * one or more mines can be fired. FirePrimedMine spawns a BossMineController for the first primed
 * spot, stores the pair in m_activeMines and appends the controller to a per-lane staging queue. A
 * controller's index in that queue gives its hover offset. RemoveMinePosition and
 * DestroyMineController clear a spot or a controller out of these lists and destroy the spawned
 * objects.
 */
using UnityEngine;
using System.Collections.Generic;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Objects;
using SonicDash.Utils;

namespace SonicDash.Boss
{
    public class BossEggmanWeaponController : MonoBehaviour
    {
        private BossMovementController m_movementController;
        private BossEggmanEffectsController m_effectController;
        private BossEggmanBehaviour m_bossBehaviour;
        private BossEggmanAnimationController m_animationController;

        // List of mine state
        private List<BossMine> m_minePositions = new List<BossMine>();
        /// <summary>
        /// Spots already within firing distance, kept in the order they left m_minePositions, so
        /// index 0 is always the one FirePrimedMine fires next.
        /// </summary>
        private List<BossMine> m_primedMines = new List<BossMine>();
        /// <summary>
        /// Each fired mine: First is the track spot it lands on and Second is the spawned
        /// controller; readers null-check Second before destroying it.
        /// </summary>
        private List<Pair<BossMine, BossMineController>> m_activeMines = new List<Pair<BossMine, BossMineController>>();

        /// <summary>
        /// Starts true and Update sets it from the character's actual speed; while it is false,
        /// both ready checks report false.
        /// </summary>
        private bool m_characterIsMoving = true;
        /// <summary>
        /// One list of waiting controllers per lane, indexed by (int)lane and filled in Awake. A
        /// controller's index in its lane's list is its queue position.
        /// </summary>
        private List<BossMineController>[] m_mineStagingQueue = new List<BossMineController>[3];

        // Checking mine state
        public void PrimeFirstForFiring()
        {
            // Moves the nearest unprimed spot to the end of the primed list and does nothing when
            // no unprimed spots remain.
            if (m_minePositions.Count > 0)
            {
                m_primedMines.Add(m_minePositions[0]);
                m_minePositions.RemoveAt(0);
            }
        }

        /// <summary>
        /// Discards the nearest unprimed spot without firing it; on an empty list it does nothing.
        /// </summary>
        public void KillFirstMine()
        {
            if (m_minePositions.Count > 0)
            {
                m_minePositions.RemoveAt(0);
            }
        }

        /// <summary>
        /// Peeks at the nearest unprimed spot and returns null when none are left, which is what
        /// ends the loop in PrimeMines.
        /// </summary>
        public BossMine GetFirstUnprimedMine()
        {
            if (m_minePositions.Count > 0)
            {
                return m_minePositions[0];
            }

            return null;
        }

        // Mine effects values
        [SerializeField]
        private BossMineController m_permanentMineObjectPrefab;
        [SerializeField]
        private BossMineController m_interactableMineObjectPrefab;
        [SerializeField]
        private GameObject m_mineEmittingBone;
        [SerializeField]
        private Vector3 m_mineEmittingOffset = Vector3.zero;
        /// <summary>
        /// Seconds a mine takes to fly from the boss to its hover point. The minimum stays above
        /// zero because BossMineController divides by this value.
        /// </summary>
        [SerializeField]
        [Range(0.0001f, 5f)]
        private float m_firingDuration = 1f;
        [SerializeField]
        [Range(0f, 5f)]
        private float m_fallToGroundDuration = 0.5f;
        [SerializeField]
        [Range(0f, 5f)]
        private float m_stagingPauseDuration = 1f;
        /// <summary>
        /// Height added above the landing spot's y while the mine hovers before dropping.
        /// </summary>
        [SerializeField]
        [Range(-1f, 5f)]
        private float m_stagingYOffset = 1f;
        [SerializeField]
        [Range(0f, 5f)]
        private float m_timeToDodgeMine = 1f;
        /// <summary>
        /// Seconds, turned into a distance by multiplying by character speed and then subtracted
        /// from the firing distance; primed spots nearer than the result leave the primed list.
        /// </summary>
        [SerializeField]
        [Range(0f, 2f)]
        private float m_invalidTimeToDodgeMine = 1f;
        /// <summary>
        /// Euler angles the mine mesh starts at when fired; BossMineController rotates it from
        /// these back to the mesh's original rotation.
        /// </summary>
        [SerializeField]
        private Vector3 m_firingRotations = Vector3.up;
        [SerializeField]
        [Range(0f, 10f)]
        private float m_rotationTime = 1f;
        [SerializeField]
        private AnimationCurve m_rotationCurve;
        [SerializeField]
        private AnimationCurve m_rotationCurve2;
        /// <summary>
        /// Offset per queue place: a mine at position n in its lane's staging queue is shifted by n
        /// times this vector while it hovers.
        /// </summary>
        [SerializeField]
        private Vector3 m_queueOffset = Vector3.zero;
        [SerializeField]
        [Range(0f, 1f)]
        private float m_queueOffsetSmoothing;

        #region *** Unity Messages ***
        
        /// <summary>
        /// Caches sibling components from this GameObject and creates the three lane queues before
        /// any other method indexes them.
        /// </summary>
        private void Awake()
        {
            m_movementController = GetComponent<BossMovementController>();
            m_effectController = GetComponent<BossEggmanEffectsController>();
			m_bossBehaviour = GetComponent<BossEggmanBehaviour>();
            m_animationController = GetComponent<BossEggmanAnimationController>();
            m_mineStagingQueue[0] = new List<BossMineController>();
            m_mineStagingQueue[1] = new List<BossMineController>();
            m_mineStagingQueue[2] = new List<BossMineController>();
        }
        /// <summary>
        /// Fired mines are parented under the projectiles holder, not under this object, so they
        /// are destroyed here explicitly.
        /// </summary>
        private void OnDestroy()
        {
            for (int a = 0; a < m_activeMines.Count; a++)
            {
                if (m_activeMines[a].Second != null)
                {
                    Destroy(m_activeMines[a].Second.gameObject);
                }
            }
        }
        /// <summary>
        /// Runs only while a current character exists. PrimeMines runs before
        /// CheckForInvalidPrimedMines, so spots primed this frame are checked straight away.
        /// </summary>
        private void Update()
        {
            if(MonoSingleton<Team>.Instance != null && MonoSingleton<Team>.Instance.CurrentCharacter != null)
            {
                Character mainChar = MonoSingleton<Team>.Instance.CurrentCharacter;

                // Calculate the required firing time
                float characterSpeed = mainChar.CurrentBaseSpeed;
                // Named a time but holds a distance: the seconds from firing to landing plus dodge
                // time, multiplied by speed. For example, 1 + 0.5 + 1 + 1 = 3.5 s at speed 20
                // gives 70 units.
                float requiredTime = (RequiredFiringTime() * characterSpeed);

                // Prime the mines
                PrimeMines(requiredTime);

                // With the numbers above and an invalid time of 1 s, 70 − 1 × 20 = 50, so primed
                // spots less than 50 units ahead are removed.
                float timeToKill = requiredTime - (m_invalidTimeToDodgeMine * characterSpeed);

                CheckForInvalidPrimedMines(timeToKill);

                // Updated after priming, so the ready checks below use this frame's speed while
                // the priming above ignores whether the character is moving.
                m_characterIsMoving = mainChar.CurrentActualSpeed > 0.001f;

                // Update animations
                bool hasReadyMine = HasPrimedMineReady();
                // Each frame the animator learns whether at least one, and whether two or more,
                // primed mines are ready.
                m_animationController.SetCanFire(hasReadyMine);

                bool multipleReadyMines = HasMultiplePrimedMineReady();
                m_animationController.SetCanFireMultiple(multipleReadyMines);
            }
            
        }

        /// <summary>
        /// Sum of the seconds for every phase a fired mine goes through.
        /// </summary>
        private float RequiredFiringTime()
        {
            return m_firingDuration + m_fallToGroundDuration + m_timeToDodgeMine + m_stagingPauseDuration;
        }

        /// <summary>
        /// Takes a distance along z and walks the sorted unprimed spots from the nearest,
        /// discarding spots behind the character and priming those closer than the distance.
        /// </summary>
        private void PrimeMines(float distance)
        {
            Transform characterTransform = MonoSingleton<Team>.Instance.CurrentCharacter.transform;
            Vector3 characterLocation = characterTransform.position;

            BossMine currentMine;
            while ((currentMine = GetFirstUnprimedMine()) != null)
            {
                float minePositionZ = (currentMine.transform.position.z - characterLocation.z);
                // A negative difference means the character has already passed the spot, so it is
                // discarded without firing.
                if (minePositionZ < 0f)
                {
                    KillFirstMine();
                }
                else if (minePositionZ < distance)
                {
                    PrimeFirstForFiring();
                }
                else
                {
                    // Since any other mines added to the collection will be further on track, we can exit as soon as our first one is further than the required time
                    break;
                }
            }
        }

        /// <summary>
        /// Walks the primed list and advances the index only for spots at or beyond the distance;
        /// for a nearer or passed spot an entry is removed and the same index is checked again.
        /// </summary>
        private void CheckForInvalidPrimedMines(float distance)
        {
            Transform characterTransform = MonoSingleton<Team>.Instance.CurrentCharacter.transform;
            Vector3 characterLocation = characterTransform.position;

            int a = 0;
            while (a < m_primedMines.Count)
            {

                float minePositionZ = (m_primedMines[a].transform.position.z - characterLocation.z);
                if (minePositionZ < 0f)
                {
                    m_primedMines.RemoveAt(0);
                }
                else if (minePositionZ < distance)
                {
                    m_primedMines.RemoveAt(0);
                }
                else
                {
                    a++;
                }
            }
        }

        #endregion

        /// <summary>
        /// Inserts the spot so m_minePositions stays sorted by ascending z, which PrimeMines relies
        /// on to stop at the first spot out of range.
        /// </summary>
        public void AddMinePosition(BossMine mine)
        {
            Transform mineTransform = mine.transform;
            // If we don't have any mines, just add it
            if(m_minePositions.Count == 0)
            {
                m_minePositions.Add(mine);
            }
            // If it's further in front than the last one, just add it
            else if (mineTransform.position.z > m_minePositions[m_minePositions.Count - 1].transform.position.z)
            {
                m_minePositions.Add(mine);
            }
            else
            {
                // If it's below that add it at that index
                for(int a = m_minePositions.Count - 2; a >= 0; a--)
                {
                    // Scans back from the second-to-last entry. Example: for list z [10, 20, 30],
                    // a new z of 25 is not beyond 30, so the scan stops at 20 (index 1) and
                    // inserts at 2, giving [10, 20, 25, 30]. A spot with equal z goes in front of
                    // its equal.
                    if(mineTransform.position.z > m_minePositions[a].transform.position.z)
                    {
                        m_minePositions.Insert(a + 1, mine);
                        return;
                    }
                }

                // Otherwise the position is before the first one, so add it to the start
                m_minePositions.Insert(0, mine);
            }
        }

        /// <summary>
        /// Forgets a spot wherever it is held and destroys each fired controller that targets it;
        /// List.Remove leaves a list unchanged when the spot is absent.
        /// </summary>
        public void RemoveMinePosition(BossMine mine)
        {
            // Remove references to the mine
            m_minePositions.Remove(mine);
            m_primedMines.Remove(mine);
            int a = 0;
            // The index advances only when nothing was removed, so adjacent matches are not
            // skipped.
            while (a < m_activeMines.Count)
            {
                if(m_activeMines[a].First == mine)
                {
                    if (m_activeMines[a].Second != null)
                    {
                        Destroy(m_activeMines[a].Second.gameObject);
                    }
                    m_activeMines.RemoveAt(a);
                }
                else
                {
                    a++;
                }
            }
        }



        /// <summary>
        /// Zero delay: the object is destroyed at the end of the current frame.
        /// </summary>
        public void DestroyMineController(BossMineController mine)
        {
            DestroyMineController(mine, 0f);
        }

        /// <summary>
        /// Drops every pair holding this controller and its staging entry, then destroys the object
        /// after timer seconds. The mine classes pass 3 or 5 seconds here.
        /// </summary>
        public void DestroyMineController(BossMineController mine, float timer)
        {
            int a = 0;
            while (a < m_activeMines.Count)
            {
                if (m_activeMines[a].Second == mine)
                {
                    m_activeMines.RemoveAt(a);
                }
                else
                {
                    a++;
                }
            }

            RemoveFromStagingQueue(mine);

            Destroy(mine.gameObject, timer);
        }

        /// <summary>
        /// Returns false while the character is stopped, even if mines are primed.
        /// </summary>
        public bool HasPrimedMineReady()
        {
            if (m_characterIsMoving == false)
            {
                return false;
            }

            return m_primedMines.Count > 0;
        }

        /// <summary>
        /// Same as HasPrimedMineReady, but needs at least two primed spots.
        /// </summary>
        public bool HasMultiplePrimedMineReady()
        {
            if(m_characterIsMoving == false)
            {
                return false;
            }

            return m_primedMines.Count > 1;
        }

        /// <summary>
        /// Needs a runner on the movement controller and a ready mine; otherwise it returns without
        /// firing anything.
        /// </summary>
        public void FirePrimedMine()
        {
            if(m_movementController.Runner == null)
            {
                return;
            }

            // Take the first item on the list and fire it
            if (HasPrimedMineReady())
            {
                Pair<BossMine, BossMineController> fireMine = new Pair<BossMine, BossMineController>();
                fireMine.First = m_primedMines[0];
                fireMine.Second = null;

                // Create the mine controller for the specified mine
                if(m_primedMines[0].Type == BossMine.MineType.Permanent)
                {
                    // Permanent spots get the permanent prefab and every other type gets the
                    // interactable one; both spawn at the emitting bone with no rotation.
                    fireMine.Second = Instantiate(m_permanentMineObjectPrefab, m_mineEmittingBone.transform.position, Quaternion.identity) as BossMineController;
                }
                else
                {
                    fireMine.Second = Instantiate(m_interactableMineObjectPrefab, m_mineEmittingBone.transform.position, Quaternion.identity) as BossMineController;
                }

                var trackObject = fireMine.First.GetComponent<TrackObject>();
                // The controller joins the back of its lane's queue, so its place equals the
                // number of mines already waiting in that lane.
                AddToStagingQueue(fireMine.Second, trackObject.m_lane);
                
                // Parenting under the loader's projectiles holder lets BossLoader.UnLoadBoss clear
                // it.
                fireMine.Second.transform.parent = MonoSingleton<BossLoader>.Instance.ProjectilesHolder;
                // StartFiring starts coroutines that run up to their first yield immediately and
                // read these properties, so every property is assigned before that call.
                fireMine.Second.MineDestination = new LightweightTransform(fireMine.First.transform);
                fireMine.Second.SourceBoss = m_mineEmittingBone.transform;
                fireMine.Second.SourceBossOffset = m_mineEmittingOffset;
                fireMine.Second.BossBehaviour = m_bossBehaviour;
                fireMine.Second.Lane = trackObject.m_lane;
                fireMine.Second.StartFiring(m_firingDuration, m_stagingYOffset, m_fallToGroundDuration, m_timeToDodgeMine,
                    m_firingRotations, m_rotationTime, m_rotationCurve, m_rotationCurve2, m_queueOffset, m_queueOffsetSmoothing);

                m_activeMines.Add(fireMine);

                // The fired spot leaves the primed list only after its controller is tracked, so
                // the next call fires the following spot.
                m_primedMines.RemoveAt(0);

                // Trigger the blinking animation
                m_effectController.TriggerFiringEffects();
            }
        }

        /// <summary>
        /// Appends, so earlier mines in the same lane keep lower queue positions.
        /// </summary>
        public void AddToStagingQueue(BossMineController mineController, TrackPiece.Lane lane)
        {
            m_mineStagingQueue[(int)lane].Add(mineController);
        }

        /// <summary>
        /// Removes the controller from all three lanes, so callers need not know its lane; lists
        /// that lack it are left unchanged.
        /// </summary>
        public void RemoveFromStagingQueue(BossMineController mineController)
        {
            for (int a = 0; a < 3; a++)
            {
                m_mineStagingQueue[a].Remove(mineController);
            }
        }

        /// <summary>
        /// Returns the controller's index in the lane's list, which mines use as a multiplier for
        /// the queue offset; for example, third in line gives 2.
        /// </summary>
        public int GetPositionInStagingQueue(BossMineController mineController, TrackPiece.Lane lane)
        {
            for (int a = 0; a < m_mineStagingQueue[(int)lane].Count; a++)
            {
                if(m_mineStagingQueue[(int)lane][a] == mineController)
                {
                    return a;
                }
            }

            // If we didn't find ourself on the queue, just assume the front of the queue for now
            return 0;
        }

        /// <summary>
        /// Editor drawing: consecutive unprimed spots are joined by lines in alternating colours,
        /// and a green line runs from the boss to each primed spot.
        /// </summary>
        private void OnDrawGizmos()
        {
            // Draw all the mine positions
            for (int a = 0; a < m_minePositions.Count - 1; a++)
            {
                Gizmos.color = a % 2 == 1 ? Color.red : Color.blue;
                Gizmos.DrawLine(m_minePositions[a].transform.position, m_minePositions[a + 1].transform.position);
                Gizmos.DrawSphere(m_minePositions[a].transform.position, 1f);
            }

            // Draw all primed mines
            for (int a = 0; a < m_primedMines.Count; a++)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(transform.position, m_primedMines[a].transform.position);
            }
        }
    }
}
