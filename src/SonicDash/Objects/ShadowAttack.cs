/*
 * Runs a shot fired from the current character that travels down the track in one lane until it
 * hits something or covers a set distance. Initialize must run first: it builds the visitor used
 * by OnTriggerEnter, picks lane and spline from the character's lane-change state, parents the
 * shot to the current segment and starts its TrackMovable. Update adds up the distance covered
 * each frame and fades the shot at the limit. On a trigger hit, enemies and mines are blasted
 * through ShadowMineSweepController, while other obstacles, splitters and boss mines make the shot
 * explode. DestroyAttack finally hands the shot back to that controller.
 */
using UnityEngine;
using System.Collections;
using SonicDash.Utils;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Rings;
using SonicDash.Gameplay;
using SonicDash.Boss;

namespace SonicDash.Objects
{
    public class ShadowAttack : TrackPlaceable
    {
        private TriggerEnterVisitor m_collisionVisitor;

        private TrackMovable m_attackMovable;

        private float m_maxDistance;
        private float m_currentDistance;

        [SerializeField] private GameObject m_attack = null;
        [SerializeField] private GameObject m_attackFade = null;
        /// <summary>
        /// Seconds that the fade and explosion effects stay visible in DestroyAttack before the
        /// shot is handed back.
        /// </summary>
        [SerializeField] private float m_attackFadeDuration = 0.0f;
        [SerializeField] private GameObject m_attackExplosion = null;
        [SerializeField] private float m_attackExplosionDuration = 0.0f;

        /// <summary>
        /// Visitor with a slot for the collider being handled, filled in by OnTriggerEnter before
        /// each dispatch.
        /// </summary>
        private class TriggerEnterVisitor : Visitor
        {
            public Collider Collider { get; set; }
        }

        public void Initialize(float distance)
        {
            m_collisionVisitor = new TriggerEnterVisitor();
            m_collisionVisitor.AddVisitor(typeof(Enemy), new Visitor.VisitDelegate(OnTriggerEnter_Enemy));
            m_collisionVisitor.AddVisitor(typeof(Splitter), new Visitor.VisitDelegate(OnTriggerEnter_Splitter));
            m_collisionVisitor.AddVisitor(typeof(ObstacleCollision), new Visitor.VisitDelegate(OnTriggerEnter_Obstacle));
            m_collisionVisitor.AddVisitor(typeof(BossInteractableMineController), new Visitor.VisitDelegate(OnTriggerEnter_InteractableBossMine));
            m_collisionVisitor.AddVisitor(typeof(BossPermanentMineController), new Visitor.VisitDelegate(OnTriggerEnter_PermanentBossMine));

            // Early in a lane change, or with none under way (progress 1), the shot keeps the
            // current lane.
            if(MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.ChangingLaneProgress < 0.4f
               || MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.ChangingLaneProgress >= 1.0f)
            {
                // CurrentLane is nullable, and GetValueOrDefault yields the lane enum's default
                // when it has no value.
                m_lane = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentLane.GetValueOrDefault();
                m_spline = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPiece.Spline;
            }
            else
            {
                // Past 0.4 of a lane change, the shot commits to the lane being moved into and to
                // that lane's piece in the current segment.
                m_lane = MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.GetTargetLane();
                m_spline = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentSegment.GetPiece(m_lane).Spline;
            }
            m_laneValid = true;

            m_maxDistance = distance;
            m_currentDistance = 0.0f;

            // The shot starts at the character's world position under the current segment, with no
            // rotation.
            transform.parent = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentSegment.transform;
            transform.position = MonoSingleton<Team>.Instance.CurrentCharacter.transform.position;
            transform.rotation = Quaternion.identity;

            m_attackMovable = GetComponent<TrackMovable>();
            m_attackMovable.Initialize(m_lane);
            m_attackMovable.ForceActivate();

            m_attack.SetActive(true);
            m_attackFade.SetActive(false);
            m_attackExplosion.SetActive(false);
        }

        void Update()
        {
            // The distance travelled builds up from the speed descriptor each frame, and then the
            // shot fades out at the limit, once, on the frame it is reached.
            float previousDistance = m_currentDistance;
            // At speed 30 and a 0.02 s frame, the shot covers 0.6 per frame, so a limit of 12 is
            // reached on the twentieth frame.
            m_currentDistance += GetComponent<SpeedDescriptor>().GetSpeed() * Time.deltaTime;

            if (previousDistance < m_maxDistance && m_currentDistance >= m_maxDistance)
            {
                StartCoroutine(DestroyAttack(explode: false, fade: true));
            }
        }

        /// <summary>
        /// Stops movement and hides the shot, then shows the explosion or, failing that, the fade
        /// effect for its duration; explode wins when both are set. With neither set, the coroutine
        /// runs to its end inside StartCoroutine, so the shot is handed back on the same frame.
        /// </summary>
        private IEnumerator DestroyAttack(bool explode, bool fade)
        {
            m_attackMovable.ForceStop();
            m_attack.SetActive(false);

            if (explode == true)
            {
                m_attackExplosion.SetActive(true);
                yield return new WaitForSeconds(m_attackExplosionDuration);
            }
            else if (fade == true)
            {
                m_attackFade.SetActive(true);
                yield return new WaitForSeconds(m_attackFadeDuration);
            }

            m_attackFade.SetActive(false);
            m_attackExplosion.SetActive(false);
            m_attackMovable.Clear();
            MonoSingleton<ShadowMineSweepController>.Instance.DestroyAttack(this);
        }

        //----------------
        // Key Methods
        //----------------

        void OnTriggerEnter(Collider collider)
        {
            // Colliders without a Visitable component are ignored.
            Visitable visitable = collider.gameObject.GetComponent(typeof(Visitable)) as Visitable;

            if (visitable != null)
            {
                m_collisionVisitor.Collider = collider;
                visitable.Accept(m_collisionVisitor);
            }
        }

        //----------------
        // Visitor Methods
        //----------------

        private void OnTriggerEnter_Enemy(Visitable element, Visitor visitor)
        {
            // Enemy hits are handed to the controller to blast, and the shot is removed with no
            // effect.
            Enemy enemy = (Enemy)element;

            MonoSingleton<ShadowMineSweepController>.Instance.BlastEnemy(enemy);

            StartCoroutine(DestroyAttack(explode: false, fade: false));
        }

        private void OnTriggerEnter_Splitter(Visitable element, Visitor visitor)
        {
            StartCoroutine(DestroyAttack(explode: true, fade: false));
        }

        private void OnTriggerEnter_Obstacle(Visitable element, Visitor visitor)
        {
            ObstacleCollision obstacle = (ObstacleCollision)element;

            // The TrackObstacle may sit on a parent of the collision object; when none is found,
            // the shot carries on.
            TrackObstacle trackObstacle = obstacle.gameObject.GetComponentInParent<TrackObstacle>();

            if (trackObstacle != null)
            {
                // Mines are blasted and the shot vanishes quietly; any other obstacle type makes
                // it explode.
                if (trackObstacle.m_type == TrackObstacle.Type.Mine)
                {
                    MonoSingleton<ShadowMineSweepController>.Instance.BlastMine(trackObstacle);

                    StartCoroutine(DestroyAttack(explode: false, fade: false));
                }
                else
                {
                    StartCoroutine(DestroyAttack(explode: true, fade: false));
                }
            }
        }

        private void OnTriggerEnter_InteractableBossMine(Visitable element, Visitor visitor)
        {
            StartCoroutine(DestroyAttack(explode: true, fade: false));
        }

        private void OnTriggerEnter_PermanentBossMine(Visitable element, Visitor visitor)
        {
            StartCoroutine(DestroyAttack(explode: true, fade: false));
        }
    }
}
