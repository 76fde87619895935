/*
 * Keeps a run of collectible rings laid along the track and drives them at run time. Spawn clones
 * an authored streak out of a prefab pool, copies its fields, section references and ring data,
 * parents it, and adds it to a static list that every static method walks. FixUp then swaps each
 * copied reference for its spawned counterpart in the same track section. UpdateRingPositions lays
 * rings out per section, either lifting them in a jump arc over blocking obstacles and gaps or
 * hanging them from the track spline for enerbeam streaks. Each frame Update pulls magnetized
 * rings toward the character, tests collection and queues nearby rings for drawing.
 */
using UnityEngine;
using System.Collections.Generic;
using SonicDash.Rings;
using SonicDash.Track;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.Utils;
using SonicDash.Templates;
using SonicDash.Splines;

namespace SonicDash.Objects
{
    /// <summary>
    /// Under this attribute Update also runs in edit mode, which is why it returns at once unless
    /// the application is playing.
    /// </summary>
    [ExecuteInEditMode]
	public class RingStreak : MonoBehaviour, SonicDash.Utils.Visitable
	{
        /// <summary>
        /// When set, rings are placed from the streak's position plus this object's local position.
        /// If the character is moving, their offsets also stretch with its speed and its spring
        /// jump height.
        /// </summary>
        public GameObject m_ownerSpring = null;
        /// <summary>
        /// Marks a streak whose rings are snapped to the track spline and fanned out around it by
        /// the beam angles, instead of being lifted along their up vector.
        /// </summary>
        public bool m_isEnerbeamStreak = false;
        [Range(0.2f, 1f)]
        public float m_visualJumpDuration = 0.4f;
        [Range(10f, 40f)]
        public float m_visualPlayerSpeed = 20f;
        [Range(1, 5)]
        public float m_visualJumpHeight = 2f;
		/// <summary>
		/// Start and end fan angles in degrees for enerbeam streaks; SetRingPositions eases between
		/// them across the rings and clamps both to the current character's EnerbeamMaxAngle.
		/// </summary>
		[Range( -60, 60 )]
		public float m_beamStartAngle = 0f;
        [Range( -60, 60 )]
        public float m_beamEndAngle = 0f;

        /// <summary>
        /// Pool lookup shared by every streak, fetched by name on the first Spawn and reused
        /// afterwards.
        /// </summary>
        private static nwPrefabPool.PoolIdentifier s_streakPool = null;
        /// <summary>
        /// Every spawned streak that has not been despawned; FixUp, UpdateRingPositions and
        /// MagnetizeRingsAtDistanceFromCharacter walk this list rather than individual instances.
        /// The 20 is only the starting capacity.
        /// </summary>
        private static List<RingStreak> s_streakList = new List<RingStreak>(20);
        
        /// <summary>
        /// Set in Spawn. Its Section decides which pending track objects FixUp matches, which call
        /// of UpdateRingPositions handles this streak, and which segments the obstacle and spline
        /// searches walk.
        /// </summary>
        private TrackObject m_trackObject = null;

        /// <summary>
        /// Set once SetRingPositions has run, so UpdateRingPositions leaves this streak alone
        /// unless asked to force an update.
        /// </summary>
        private bool m_ringsPositioned = false;
        /// <summary>
        /// True after InitialiseRings when there is at least one ring. Update clears it on a frame
        /// that finds no active ring, and from then on returns early without touching the rings.
        /// </summary>
        private bool m_ringsActive = false;
        /// <summary>
        /// Per-ring data serialized on the authored streak. Spawned streaks get their own array
        /// from InitialiseRings, and the positions held here are world-space values written by
        /// SetRingPositions and the magnet code.
        /// </summary>
        [SerializeField, UnityEngine.HideInInspector]
        private Ring[] m_ringPoints = new Ring[0];

        /// <summary>
        /// Reference objects marking the streak's path. The first is the base point for ring
        /// offsets when there is no owner spring, and the first two bound the stretch in which an
        /// obstacle lifts the rings.
        /// </summary>
        [SerializeField] private List<Reference> m_streakSections = null;

        //Used when placing objects on the track so they don't get collected before
        //they get fixed up
        public List<Reference> StreakSections { get { return m_streakSections; } set { m_streakSections = value; } }

        /// <summary>
        /// Double dispatch: hands this streak to the visitor so it can run whichever handler it
        /// registered for RingStreak.
        /// </summary>
        public void Accept (Visitor vistior)
        {
            vistior.Visit(this);
        }

        private void Awake()
        {
            // OnDestroy drops every interest registered here, so a destroyed streak gets no
            // further ResetToOrigin events.
            HLEventDispatch.RegisterInterest("ResetToOrigin", this);
        }
        
        private void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        /// <summary>
        /// Spawned streaks start with references pointing at the authored objects. FixUp must run
        /// afterwards to redirect them, and UpdateRingPositions after that to place the rings.
        /// </summary>
        public static RingStreak Spawn(RingStreak source, nwPrefabPool prefabPool, Transform parent, TrackSection trackSection)
        {
            if (s_streakPool == null)
            {
                s_streakPool = prefabPool.GetPool("Ring Streak");
            }

            RingStreak newStreak = prefabPool.Spawn(s_streakPool).GetComponent<RingStreak>();

            Utilities.ShallowCopy(source, newStreak);
            // A fresh list is built because FixUp overwrites entries in place; this way it changes
            // only this streak's references and leaves the authored streak's list as it was.
            List<Reference> newSections = new List<Reference>(source.m_streakSections);
            newStreak.m_streakSections = newSections;
            // InitialiseRings sizes the new ring array from this streak's current m_ringPoints
            // length, so it runs after the field copy above.
            newStreak.InitialiseRings(source.m_ringPoints);

            newStreak.transform.parent = parent.transform;
            // Zero local position and identity rotation put the streak exactly at the parent's
            // origin; ring offsets are later rotated by this transform's rotation.
            newStreak.transform.localPosition = Vector3.zero;
            newStreak.transform.localRotation = Quaternion.identity;

            newStreak.m_trackObject = newStreak.GetComponent<TrackObject>();
            // The source object is passed on so FixUp can match spawned track objects back to the
            // authored references through their Source.
            newStreak.m_trackObject.OnSpawned(source.gameObject, trackSection);

            s_streakList.Add(newStreak);

            return newStreak;
        }

        public static void Despawn(RingStreak streak, nwPrefabPool prefabPool)
        {
            // Once removed, the streak is skipped by fix-up, positioning and magnetizing.
            s_streakList.Remove(streak);
        }

        /// <summary>
        /// For every listed streak, each reference not yet fixed up is looked for among the pending
        /// track objects of the streak's own section, matched by the Source it was spawned from. A
        /// match replaces the reference, is reparented under the streak, is handed to trackSection
        /// flagged false and is removed from the pending list.
        /// </summary>
        public static void FixUp(List<TrackObject> trackObjects, TrackSection trackSection)
        {
            for (int streak = 0; streak < s_streakList.Count; streak++)
            {
                RingStreak streakToFix = s_streakList[streak];

                for (int section = 0; section < streakToFix.m_streakSections.Count; section++)
                {
                    Reference sectionRef = streakToFix.m_streakSections[section];

                    if (sectionRef == null)
                    {
                        continue;
                    }

                    // A reference already owned by a fixed-up track object needs no match, so a
                    // later FixUp call does not match it again.
                    if (sectionRef.TrackObject != null && sectionRef.TrackObject.FixedUp)
                    {
                        continue;
                    }

                    // Walks backwards so that RemoveAt(j) on a match cannot skip the element after
                    // it.
                    for (int j = trackObjects.Count - 1; j >= 0; j--)
                    {
                        if (trackObjects[j].Section != streakToFix.m_trackObject.Section)
                        {
                            continue;
                        }

                        if (sectionRef.gameObject == trackObjects[j].Source)
                        {
                            Reference sectionToAdd = trackObjects[j].GetComponent<Reference>();

                            if (sectionToAdd == null)
                            {
                                // A match without a Reference component leaves the authored
                                // reference in place and the object in the pending list.
                                break;
                            }

                            streakToFix.m_streakSections[section] = sectionToAdd;

                            //We need to mark the ring streak reference trackobject as fixed so it doesn't get added to the track section.
                            //It's fixed up within the track segment (so the section doesn't need to know)
                            sectionToAdd.TrackObject.FixedUp = true;
                            // Setting parent keeps the world position. The old local position is
                            // therefore saved and restored, giving the reference the same offset
                            // from the streak as it had from its spawn parent.
                            Vector3 localPos = sectionToAdd.transform.localPosition;
                            sectionToAdd.transform.parent = streakToFix.transform;
                            sectionToAdd.transform.localPosition = localPos;

                            trackSection.AddObject(trackObjects[j], false);
                            trackObjects.RemoveAt(j);

                            break;
                        }
                    }

                    // The streak's own track object then leaves the pending list and goes into the
                    // section flagged true; List.Remove does nothing when the object is already
                    // gone.
                    trackObjects.Remove(streakToFix.m_trackObject);
                    trackSection.AddObject(streakToFix.m_trackObject, true);
                }
            }
        }

        /// <summary>
        /// Places rings for streaks whose track object lies in the given section; a streak already
        /// positioned is redone only when forceUpdate is true.
        /// </summary>
        public static void UpdateRingPositions(bool forceUpdate, TrackSection trackSection)
        {
            for (int i = 0; i < s_streakList.Count; i++)
            {
                if (s_streakList[i].m_ringsPositioned && !forceUpdate)
                {
                    continue;
                }

                if (s_streakList[i].m_trackObject.Section != trackSection)
                {
                    continue;
                }

                s_streakList[i].SetRingPositions();
            }
        }

        /// <summary>
        /// Moves each magnetized ring from where it was when caught toward the character, whose
        /// position is first raised in world y by Settings.Offset. Vector3.Lerp clamps its factor
        /// to 0..1. With an attraction time of 0.5 s (reciprocal 2), a ring is halfway after 0.25 s
        /// and sits on the target from 0.5 s on.
        /// </summary>
        public void UpdateMagnetizedRings(Vector3 charPosition)
        {
            charPosition.y += Settings.Offset;

            for (int ring = 0; ring < m_ringPoints.Length; ring++)
            {
                if (m_ringPoints[ring].Magnetized)
                {
                    m_ringPoints[ring].TimeMoving += Time.deltaTime;
                    m_ringPoints[ring].Position = Vector3.Lerp(m_ringPoints[ring].OriginalPosition, charPosition, m_ringPoints[ring].TimeMoving * m_ringPoints[ring].AttractionTimeReciprocal);
                }
            }
        }

        /// <summary>
        /// Counts the rings still flagged active; an empty ring array gives 0.
        /// </summary>
        public int GetNumOfActiveRings()
        {
            int numOfActiveRings = 0;

            for (int i = 0; i < m_ringPoints.Length; i++)
            {
                if (m_ringPoints[i].Active)
                {
                    ++numOfActiveRings;
                }
            }

            return numOfActiveRings;
        }

        /// <summary>
        /// All attracts every ring type, Rings attracts only gold rings, and any other value
        /// attracts none.
        /// </summary>
        static bool IsRingTypeAttracted(Ring.Type type, Magnetizer.MagneticObject attractedTo)
        {
            if (attractedTo == Magnetizer.MagneticObject.All)
            {
                return true;
            }

            if (attractedTo == Magnetizer.MagneticObject.Rings && type == Ring.Type.Gold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Catches, across every listed streak, rings within distance of the character whose type
        /// attractedTo covers. Squared lengths are compared to avoid square roots, so a distance of
        /// 3 compares against 9. Rings already magnetized are skipped, so their start point and
        /// rate stay as first set. The ring's Active flag is not checked here.
        /// </summary>
        public static void MagnetizeRingsAtDistanceFromCharacter(Vector3 charPosition, float distance, float attractionTime, Magnetizer.MagneticObject attractedTo)
        {
            Vector3 diff;
            float distsq = distance * distance;

            for (int i = 0; i < s_streakList.Count; i++)
            {
                for (int j = 0; j < s_streakList[i].m_ringPoints.Length; j++)
                {
                    diff = charPosition - s_streakList[i].m_ringPoints[j].Position;

                    if (!s_streakList[i].m_ringPoints[j].Magnetized && 
                        diff.sqrMagnitude < distsq  &&
                        IsRingTypeAttracted(s_streakList[i].m_ringPoints[j].RingType, attractedTo))
                    {
                        s_streakList[i].m_ringPoints[j].Magnetized = true;

                        // The rate and start point set here are what UpdateMagnetizedRings lerps
                        // from on each later frame.
                        s_streakList[i].m_ringPoints[j].AttractionTimeReciprocal = 1f/attractionTime;

                        s_streakList[i].m_ringPoints[j].OriginalPosition = s_streakList[i].m_ringPoints[j].Position;
                    }
                }
            }
        }
        
        /// <summary>
        /// Per-frame work runs only in play mode, while rings remain, a character exists and a run
        /// is in progress. The streak-level distance test below then skips far streaks without
        /// visiting their rings.
        /// </summary>
        void Update()
        {
            if ( !Application.isPlaying )
            {
                return;
            }

            if ( !m_ringsActive )
            {
                return;
            }

            if ( MonoSingleton<Team>.Instance.CurrentCharacter == null )
            {
                return;
            }

            if ( !MonoSingleton<GameFlow>.Instance.RunInProgress )
            {
                return;
            }

            Vector3 charPosition = MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPosition;

            //if not close enough no need to loop through the rings.
            if ((charPosition - transform.position).sqrMagnitude > Settings.StreakCullDistance * Settings.StreakCullDistance)
            {
                return;
            }

            UpdateMagnetizedRings( MonoSingleton<Team>.Instance.CurrentCharacter.CurrentPosition );

            int numOfRingsActive = 0;

            // The active count is taken before collection is checked, so a ring collected this
            // frame still counts. m_ringsActive therefore clears on the next frame that starts
            // with no active ring. Rings beyond RingCullDistance count as active but are neither
            // tested nor drawn.
            for ( int i = 0; i < m_ringPoints.Length; ++i )
            {
                if ( !m_ringPoints[i].Active )
                { 
                    continue;
                }
                                
                ++numOfRingsActive;
                
                float distSq = ( m_ringPoints[i].Position - charPosition ).sqrMagnitude;

                if ( distSq > Settings.RingCullDistance * Settings.RingCullDistance )
                {
                    continue;
                }

                // Collection is tested along the character's move from its previous position to
                // its current one; a ring deactivated by this test is not drawn.
                m_ringPoints[i].CheckCollection( MonoSingleton<Team>.Instance.CurrentCharacter.PreviousPosition, charPosition );

                if ( !m_ringPoints[i].Active )
                {
                    continue;
                }

                // Rings are queued for drawing on each frame in which they are near and active.
                SonicDash.Rings.Render.AddRing( m_ringPoints[i] );
            }

            if ( numOfRingsActive == 0 )
            {
                m_ringsActive = false;
            }
        }

        /// <summary>
        /// Copies the first m_ringPoints.Length entries of sourceRings into a new array and marks
        /// each one active. sourceRings needs at least that many entries or Array.Copy throws. An
        /// empty array leaves m_ringsActive false, so Update does nothing.
        /// </summary>
        void InitialiseRings( Ring[] sourceRings )
        {
            Ring[] newRings = new Ring[m_ringPoints.Length];
            System.Array.Copy( sourceRings, newRings, m_ringPoints.Length );
            m_ringPoints = newRings;

            for ( int i = 0; i < m_ringPoints.Length; ++i )
            {
                m_ringPoints[i].Active = true;
            }

            m_ringsActive = m_ringPoints.Length != 0;
        }

        /// <summary>
        /// Projects the obstacle onto the line between the first two references; both dot products
        /// are positive only when the projection lies strictly between them. With start (0,0,0) and
        /// end (0,0,10), an obstacle at (1,0,4) gives 40 and 60, so true. An obstacle at (1,0,12)
        /// makes the second -20, so false.
        /// </summary>
        bool IsObstacleInStreak(Vector3 obstaclePos)
        {
            // Fewer than two references span nothing.
            if (m_streakSections.Count < 2)
            {
                return false;
            }

            Vector3 start = m_streakSections[0].transform.position;
            Vector3 end = m_streakSections[1].transform.position;
            float startDotProduct = Vector3.Dot((end - start), (obstaclePos - start));
            float endDotProduct = Vector3.Dot((start - end), (obstaclePos - end));

            if (startDotProduct > 0 && endDotProduct > 0)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns the first blocker in the streak's lane across all segments of its section.
        /// Within each segment, obstacles are tried before gap pieces, and a candidate counts only
        /// if it lies within the span tested by IsObstacleInStreak. When nothing is found,
        /// obstaclePosition ends up as the zero vector.
        /// </summary>
        bool FindObstacle(out Vector3 obstaclePosition)
        {
            // Store the lane when we are called
            TrackPiece.Lane lane = m_trackObject.m_lane;

            for (int j = 0; j < m_trackObject.Section.Segments.Count; j++)
            {
                TrackSegment trackSegment = m_trackObject.Section.Segments[j];

                // Loop though all the obstacles checking for an obstacle with a placement that will block the ring streak
                for (int k = 0; k < trackSegment.TrackObstacles.Count; k++)
                {
                    if (trackSegment.TrackObstacles[k] == null)
                    {
                        continue;
                    }

                    if (IsObstacleBlockingLane(trackSegment.TrackObstacles[k], lane))
                    {
                        obstaclePosition = trackSegment.TrackObstacles[k].transform.position;
                        if (IsObstacleInStreak(obstaclePosition))
                        {
                            return true;
                        }
                    }
                }

                //Loop through all the pieces checking for a gap in the lane
                for (int l = 0; l < trackSegment.Pieces.Length; l++)
                {
                    if (trackSegment.Pieces[l] != null)
                    {
                        // The 15 is added along world z whatever the piece's rotation, and only
                        // gap pieces in the streak's lane are accepted.
                        obstaclePosition = trackSegment.Pieces[l].transform.position + new Vector3(0, 0, 15.0f); //Add a bit extra block to the ring
                        if (trackSegment.Pieces[l].PieceLane == lane && trackSegment.Pieces[l].PieceType == TrackPiece.Type.Gap && IsObstacleInStreak(obstaclePosition))
                        {
                            return true;
                        }
                    }
                }
            }

            obstaclePosition = new Vector3 ();
            
            return false;
        }

        /// <summary>
        /// Editor counterpart of FindObstacle that reads template segments instead of spawned ones
        /// and takes the lane from local x. Above 1 is Right, below -1 is Left and anything else is
        /// Middle, so x = 2 gives Right and x = 0.5 gives Middle.
        /// </summary>
        bool FindObstacleEditor(out Vector3 obstaclePosition)
        {
            TemplateSegment thisSegment = GetComponentInParent<TemplateSegment>();
            TrackPiece.Lane lane = TrackPiece.Lane.Middle;
            if (transform.localPosition.x > 1.0f)
            {
                lane = TrackPiece.Lane.Right;
            }
            else if (transform.localPosition.x < -1.0f)
            {
                lane = TrackPiece.Lane.Left;
            }
            if (thisSegment != null)
            {
                TemplateSection thisSection = thisSegment.GetComponentInParent<TemplateSection>();
                foreach(TemplateSegment templateSegment in thisSection.m_templateSegments)
                {
                    // Loop though all the obstacles checking for an obstacle with a placement that will block the ring streak
                    for (int k = 0; k < templateSegment.Obstacles.Count; k++)
                    {
                        if (templateSegment.Obstacles[k] == null)
                        {
                            continue;
                        }

                        // Template obstacles are plain objects, so the TrackObstacle component is
                        // fetched here; a missing one makes IsObstacleBlockingLane return false.
                        TrackObstacle trackObstacle = templateSegment.Obstacles[k].GetComponent<TrackObstacle>();

                        if (IsObstacleBlockingLane(trackObstacle, lane))
                        {
                            obstaclePosition = templateSegment.Obstacles[k].transform.position;
                            if (IsObstacleInStreak(obstaclePosition))
                            {
                                return true;
                            }
                        }
                    }

                    //Loop through all the pieces checking for a gap in the lane
                    for (int l = 0; l < templateSegment.Pieces.Length; l++)
                    {
                        if (templateSegment.Pieces[l] != null)
                        {
                            obstaclePosition = templateSegment.Pieces[l].transform.position + new Vector3(0, 0, 15.0f); //Add a bit extra block to the ring
                            if (templateSegment.Pieces[l].PieceLane == lane && templateSegment.Pieces[l].PieceType == TrackPiece.Type.Gap && IsObstacleInStreak(obstaclePosition))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            obstaclePosition = new Vector3();

            return false;
        }

        /// <summary>
        /// A null obstacle never blocks. DoubleLeft blocks every lane but Right, DoubleRight every
        /// lane but Left, and DoubleSides every lane but Middle. Single blocks only its own lane,
        /// Triple blocks all, and any other placement falls back to matching the obstacle's lane.
        /// </summary>
        bool IsObstacleBlockingLane (TrackObstacle obstacle, TrackPiece.Lane lane)
        {
            if (obstacle != null)
            {
                // Medium and high obstacles do not block the ring streak
                switch (obstacle.m_type)
                {
                    case TrackObstacle.Type.Medium:
                    case TrackObstacle.Type.High:
                        return false;
                }

                // Check whether the placement of the obstacle blocks the lane
                switch (obstacle.m_placement)
                {
                    case TrackObstacle.Placement.DoubleLeft:
                        return !(lane == TrackPiece.Lane.Right);

                    case TrackObstacle.Placement.DoubleRight:
                        return !(lane == TrackPiece.Lane.Left);

                    case TrackObstacle.Placement.DoubleSides:
                        return !(lane == TrackPiece.Lane.Middle);

                    case TrackObstacle.Placement.Single:
                        return obstacle.m_lane == lane;

                    case TrackObstacle.Placement.Triple:
                        return true;

                    default:
                        // Default is that if we are anything else then we will check if we are on the same lane.
                        if (obstacle.m_lane == lane)
                        {
                            return true;
                        }

                        break;
                }
            }

            return false;
        }

        //Have the Arc changed to be proportional to the running speed..
        float RingArcOffset(float playerSpeed, float jumpTime, float distance, float jumpHeight)
        {
            // Gives the lift for a ring at a given distance from the obstacle, shaped as a
            // downward parabola over one jump's length. At speed 20 and jump time 0.5, jumpDist is
            // 10. A ring 5 away has progress 0.5 and gets 0.75 of jumpHeight, one 10 or more away
            // gets nothing, and one at the obstacle gets all of it. A zero jumpDist with a nonzero
            // distance gives infinite progress, clamped to 1, so no lift.
            float jumpDist = playerSpeed * jumpTime;
            float progress = distance / jumpDist;

            // We are clamping the progress because I want the speed to stay smoothly consistent for the adjustment of the ring below the player prevents
            // them be thrown into the air when jumping over the top.  This effectivly puts a non-parabolic cap on the jump height.
            progress = Mathf.Clamp(progress, 0.0f, 1.0f);
            
            return jumpHeight * (1.0f - Mathf.Pow(progress, 2));
        }

        /// <summary>
        /// Lays out every ring from its authored offset. Offsets are scaled and rotated by the
        /// streak and added to a base point. Ordinary rings are then lifted along their up vector,
        /// with an extra arc when FindObstacle finds a blocker; enerbeam rings are resnapped to the
        /// spline and fanned out instead. Needs m_trackObject set and, without an owner spring, at
        /// least one reference.
        /// </summary>
        void SetRingPositions()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Now we check if we are close enough to an obstacle that we should lift the height of the rings.
            Vector3 obstaclePos;
            bool foundObstacle = FindObstacle(out obstaclePos);

            Character character = MonoSingleton<Team>.Instance.CurrentCharacter;

            float heightOffsetMult = 1.0f;
            float distOffsetMult = 1.0f;

            // Spring streaks with a moving character stretch ring offsets along z by speed × 1.5
            // and along y by the spring jump height, so at speed 20 the z offsets are scaled by
            // 30.
            if (m_ownerSpring != null && character!=null && character.TrackRunner.CurrentSpeed > 0.0f)
            {
			    distOffsetMult = character.TrackRunner.CurrentSpeed * 1.5f;//Arc that matches the speed
			    heightOffsetMult = character.SpringJumpHeight;
            }

			float beamEndAngle = m_beamEndAngle;
			float beamStartAngle = m_beamStartAngle;

            // Without a current character, the inspector angles are used unclamped.
            if (MonoSingleton<Team>.Instance.CurrentCharacter != null)
            {
				beamEndAngle = Mathf.Clamp(beamEndAngle, -MonoSingleton<Team>.Instance.CurrentCharacter.EnerbeamMaxAngle, MonoSingleton<Team>.Instance.CurrentCharacter.EnerbeamMaxAngle);
				beamStartAngle = Mathf.Clamp(beamStartAngle, -MonoSingleton<Team>.Instance.CurrentCharacter.EnerbeamMaxAngle, MonoSingleton<Team>.Instance.CurrentCharacter.EnerbeamMaxAngle);
            }
            

            for ( int ring = 0; ring < m_ringPoints.Length; ++ring )
            {
                // Each axis of the ring's offset is scaled separately before the streak's rotation
                // turns it into world space; x is never scaled.
                Vector3 heightOffset = transform.rotation * Vector3.Scale(m_ringPoints[ring].Offset, new Vector3( 1.0f, heightOffsetMult, distOffsetMult));

                if ( m_ownerSpring == null )
                {
                    m_ringPoints[ring].Position = m_streakSections[0].transform.position + heightOffset;
                }
                else
                {
                    m_ringPoints[ring].Position = transform.position + m_ownerSpring.transform.localPosition + heightOffset;
                }

                float distOffset;

                if (foundObstacle)
                {
                    float playerSpeed = 0;
                    float heightMult = 0;
                    float jumpTime = 0;
                    // The lift uses the current character's speed, jump height and jump duration.
                    // Without a character, it falls back to the starting speed from the speed
                    // descriptor, the default jump height, and the time of the last key of the
                    // default jumping-height curve as the jump duration.
                    if (character != null)
                    {
                        playerSpeed = character.TrackRunner.CurrentSpeed;
                        heightMult = character.JumpHeight;
                        jumpTime = character.JumpTimeLength;
                    }
                    else
                    {
                        playerSpeed = TrackResourcesManager.Instance.GetSpeedDescriptor().GetSpeedAtProgress(0);
                        heightMult = CharacterDefaultParameters.Instance.m_mainTrackMovementControllerParameters.m_jumpHeight;
                        int numPoints = CharacterDefaultParameters.Instance.m_mainTrackMovementControllerParameters.m_jumpingHeight.keys.Length;
                        jumpTime = CharacterDefaultParameters.Instance.m_mainTrackMovementControllerParameters.m_jumpingHeight.keys[numPoints - 1].time;
                    }
					
					// Distance is measured from the ring's base position, before any lift, to the
					// obstacle.
					distOffset = RingArcOffset(playerSpeed, jumpTime, (m_ringPoints[ring].Position - obstaclePos).magnitude, heightMult);
                }
                else
                {
                    distOffset = 0;
                }

                if (m_isEnerbeamStreak)
                {
                    // Resnap to Spline
                    Vector3 ringPosOnSpline;
                    Vector3 splineTangent;
                    ResnapToSpline(m_ringPoints[ring].Position, out ringPosOnSpline, out splineTangent);

                    // Move to it's place using the fans angles
                    float percent = (float)(ring) / (m_ringPoints.Length - 1);
                    percent = (1.0f - Mathf.Cos(percent * Mathf.PI)) / 2.0f;
                    float beamAngle = Mathf.Lerp(beamStartAngle, beamEndAngle, percent);
                    
                    // The fan direction is the ring's down vector turned by the beam angle about
                    // the spline tangent. The ring hangs the enerbeam hanging distance from the
                    // snapped point along that direction, and the obstacle arc is not applied in
                    // this branch.
                    Vector3 directionInCircle = Quaternion.AngleAxis(beamAngle, splineTangent) * -m_ringPoints[ring].Up;

                    float enerbeamDistance = (MonoSingleton<Team>.Instance.CurrentCharacter != null) ? MonoSingleton<Team>.Instance.CurrentCharacter.EnerbeamHangingDistance
                        : CharacterDefaultParameters.Instance.m_enerbeamControllerParameters.m_enerbeamHangingDistance;
                    m_ringPoints[ring].Position = ringPosOnSpline + (directionInCircle * enerbeamDistance);
                }
                else
                {
                    // Ordinary rings rise along their up vector by the fixed offset plus any arc
                    // lift.
                    m_ringPoints[ring].Position += m_ringPoints[ring].Up * (Settings.Offset + distOffset);
                }
            }

            m_ringsPositioned = true;
        }

        /// <summary>
        /// For each pair of consecutive references, draws the part of their gap that runs along the
        /// streak's forward axis and then the remainder; pairs with a null end and orthographic
        /// views are skipped. With forward (0,0,1), a reference at the origin and the next at
        /// (3,0,4), the forward length is 5 × 0.8 = 4. A marker goes at (0,0,4), then a line runs
        /// on to (3,0,4).
        /// </summary>
        void OnDrawGizmos()
        {
            if (m_streakSections == null)
            {
                return;
            }

            // Don't draw in orthographic views
            if (UnityEngine.Camera.current.orthographic)
            {
                return;
            }

            Color curveLength = new Color(0.3f, 1.0f, 0.3f);
            Color extraLength = new Color(0.0f, 0.5f, 0.0f);

            // Loop through all the references in the streak
            for (int i = 0; i < m_streakSections.Count; i++)
            {
                if (m_streakSections[i] == null || (i != (m_streakSections.Count - 1) && m_streakSections[i + 1] == null))
                {
                    continue;
                }

                // If we are the last one draw a sphere
                if (i == (m_streakSections.Count - 1))
                {
                    Gizmos.color = extraLength;
                    Gizmos.DrawWireSphere(m_streakSections[i].transform.position, 0.075f);
                }
                else
                {
                    Gizmos.color = curveLength;
                    Gizmos.DrawWireSphere(m_streakSections[i].transform.position, 0.1f);
                    
                    // Calculate the length of the straight section of the curve and draw a small sphere
                    Vector3 forwardDirection = transform.rotation * Vector3.forward;
                    Vector3 directionToRef = m_streakSections[i+1].transform.position - m_streakSections[i].transform.position;
                    float angBetweenVectors = Vector3.Angle(forwardDirection, directionToRef.normalized);
                    float distance = directionToRef.magnitude * Mathf.Cos(angBetweenVectors * Mathf.PI / 180.0f);
                    Vector3 curveEnd = m_streakSections[i].transform.position + forwardDirection * distance;
                    Gizmos.color = extraLength;
                    Gizmos.DrawWireSphere(curveEnd, 0.075f);

                    // Point the gizmos at the two arcs
                    Gizmos.color = curveLength;
                    Gizmos.DrawLine(m_streakSections[i].transform.position, curveEnd);
                    Gizmos.color = extraLength;
                    Gizmos.DrawLine(curveEnd, m_streakSections[i + 1].transform.position);
                }
            }
        }


        /// <summary>
        /// Finds, over every non-null segment of the streak's section, the nearest point on the
        /// spline of the piece at index 1, and returns it with the spline tangent there. With no
        /// segment checked, the position returned is that of a default SplinePosition.
        /// </summary>
        public void ResnapToSpline(Vector3 ringPosition, out Vector3 newPosition, out Vector3 tangent)
        {
            newPosition = ringPosition;

            // Find min dist to segment pieces first
            BaseSpline.SplinePosition nearestPoint = new BaseSpline.SplinePosition();
            float distance = float.MaxValue;
            Vector3 splineTangent = new Vector3();
            for (int j = 0; j < m_trackObject.Section.Segments.Count; j++)
            {
                TrackSegment trackSegment = m_trackObject.Section.Segments[j];
                if (trackSegment == null)
                    continue;

                // Use the middle lane because setting the correct lane is done in SetRingPosition function.
                TrackPiece trackPiece = trackSegment.Pieces[1];

                BaseSpline.SplinePosition newNearPosition = trackPiece.Spline.FindNearestPointOnSpline(newPosition);

                Vector3 nearPoint = new Vector3();
                Vector3 nearTangent = new Vector3();
                // The tangent is computed for every segment but kept only with the nearest point.
                trackPiece.Spline.PointAndTangentAlongSpline(ref nearPoint, ref nearTangent, newNearPosition.m_knotIndex, newNearPosition.m_t);

                if (Vector3.Distance(newNearPosition.m_position, newPosition) < distance)
                {
                    nearestPoint = newNearPosition;
                    distance = Vector3.Distance(newNearPosition.m_position, newPosition);
                    splineTangent = nearTangent;
                }
            }
            // Resnap position to nearest spline point found above
            newPosition = nearestPoint.m_position;
            tangent = splineTangent;
        }
        
		/// <summary>
		/// Ring positions are stored in world space apart from any transform, so a reset moves them
		/// by its translation only; any rotation in the matrix is ignored.
		/// </summary>
		private void Event_ResetToOrigin(Matrix4x4 resetTransform)
		{
			// Translation only for rings
			Vector3 translation = Vector3Extensions.ExtractTranslationFromMatrix(ref resetTransform);
			
			for ( int ring = 0; ring < m_ringPoints.Length; ++ring )
			{
				m_ringPoints[ring].Position += translation;
			}
		}
	}
}
