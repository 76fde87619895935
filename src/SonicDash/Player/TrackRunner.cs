/*
 * Keeps a runner attached to a three-lane spline track. One Trackers object per lane follows that
 * lane's spline in the current segment, and TrackRunner derives Position, Orientation and the
 * basis vectors from them. Each Update reads the speed descriptor, advances the active lane's
 * tracker, and carries every tracker into the next or previous segment when one is crossed. It
 * then lines the other lanes up beside the active one and lets UpdateTransform follow the higher
 * of the active and target lanes. SwitchLanes only picks a target lane and sets a flag; a
 * CurveRunner inside UpdateTransform then drives the sideways move frame by frame and finishes the
 * switch. RecalculatePosition re-snaps all trackers to the nearest spline points of the whole
 * track, calling SetUpRunner first when the runner is not yet initialised.
 */
namespace SonicDash.Player
{
    using SonicDash.Utils;
    using UnityEngine;

    public class TrackRunner
    {
        /// <summary>
        /// Per-lane state: the lane's segment, piece and spline, a spline tracker positioned on it,
        /// and a cached world position and orientation that TrackRunner both reads and writes
        /// directly through the public fields.
        /// </summary>
        private class Trackers
        {
            /// <summary>
            /// World position of this lane's point; SetSegment also uses it as the seed for
            /// FindNearestPointOnSpline, so it must hold a sensible value before the segment
            /// changes.
            /// </summary>
            public Vector3 m_position = Vector3.zero;
            public Quaternion m_orientation = Quaternion.identity;
            /// <summary>
            /// Holds either the active tracker's last per-frame displacement or a unit direction;
            /// TrackRunner.Update dead-reckons along it while the lane has no valid spline.
            /// </summary>
            public Vector3 m_lastKnownDirection = Vector3.zero;
            
            /// <summary>
            /// Fixed at construction; selects which piece of each segment this tracker follows.
            /// </summary>
            private SonicDash.Track.TrackPiece.Lane m_lane = Track.TrackPiece.Lane.Middle;
            private Splines.Tracker m_tracker;
            private SonicDash.Track.TrackSegment m_segment;
            private SonicDash.Track.TrackPiece m_piece;
            private Splines.BaseSpline m_nextSpline;
            private Splines.BaseSpline m_spline;

            /// <summary>
            /// Segment held before the latest SetSegment; LastKnotTrackType compares it with
            /// m_segment to decide whether its cached knot type is stale.
            /// </summary>
            private SonicDash.Track.TrackSegment m_lastSegment;
            private Splines.KnotTrackType.Type m_lastKnotTrackType;
            private int m_lastKnotIndex;

            /// <summary>
            /// SetSegment runs before the spline tracker exists, so its early return on a null
            /// m_tracker skips positioning; the constructor then snaps onto the spline itself,
            /// starting from the given world position.
            /// </summary>
            public Trackers(Vector3 position, SonicDash.Track.TrackPiece.Lane lane, Track.Track track, Track.TrackSegment segment)
            {
                this.m_lane = lane;
                this.SetSegment(track, segment);

                this.m_tracker = new Splines.Tracker();
                if (this.CurrentSpline != null)
                {
                    this.SetPosition(this.CurrentSpline.FindNearestPointOnSpline(position));
                }
            }

            /// <summary>
            /// True only when the segment has a piece in this lane and that piece has a BaseSpline
            /// child; SetSegment clears all three before refilling them, so a missing link leaves
            /// the later ones null.
            /// </summary>
            public bool Valid
            {
                get
                {
                    return this.m_piece != null && this.m_segment != null && this.m_spline != null;
                }
            }

            /// <summary>
            /// Set on every Update from the sign of the speed; it decides whether the previous or
            /// the next segment is looked up.
            /// </summary>
            public bool GoingReverse { get; set; }

            public Splines.Tracker Tracker
            {
                get
                {
                    return this.m_tracker;
                }
            }

            public SonicDash.Track.TrackPiece.Lane Lane
            {
                get
                {
                    return this.m_lane;
                }
            }

            public SonicDash.Track.TrackSegment Segment
            {
                get
                {
                    return this.m_segment;
                }
            }

            public SonicDash.Track.TrackPiece Piece
            {
                get
                {
                    return this.m_piece;
                }
            }

            public Splines.BaseSpline NextSpline
            {
                get
                {
                    return this.m_nextSpline;
                }
            }

            public Splines.BaseSpline CurrentSpline
            {
                get
                {
                    return this.m_spline;
                }
            }

            /// <summary>
            /// The next spline is cleared along with the rest, so callers must fetch NextSpline
            /// again afterwards. The knot cache index restarts at 0, and the tracker is snapped to
            /// the point of the new spline nearest to m_position. A null segment, or a segment with
            /// no piece in this lane, leaves the tracker invalid.
            /// </summary>
            public void SetSegment(Track.Track track, Track.TrackSegment segment)
            {
                this.m_lastSegment = this.m_segment;

                this.m_spline = null;
                this.m_segment = null;
                this.m_piece = null;
                this.m_nextSpline = null;

                this.m_segment = segment;

                if (this.m_segment == null)
                    return;

                this.m_piece = this.m_segment.GetPiece(this.m_lane);

                if (this.m_piece == null)
                    return;

                this.m_spline = this.m_piece.GetComponentInChildren<Splines.BaseSpline>();

                this.m_lastKnotIndex = 0;

                if (this.m_tracker == null)
                    return;

                if (this.m_spline == null)
                    return;

                this.SetPosition(this.m_spline.FindNearestPointOnSpline(this.m_position));
            }

            /// <summary>
            /// Caches this lane's spline in the following segment, or the previous one when
            /// GoingReverse, which the tracker needs to carry an advance past the spline end; it
            /// stays null when there is no such segment or that segment has no piece in this lane.
            /// </summary>
            public void FindNextSpline(Track.Track track)
            {
                this.m_nextSpline = null;

                SonicDash.Track.TrackSegment segment;

                if (this.GoingReverse)
                {
                    segment = track.GetPreviousSegment(this.Segment);   
                }
                else
                {
                    segment = track.GetNextSegment(this.Segment);   
                }

                if (segment == null)
                    return;

                SonicDash.Track.TrackPiece nextPiece = segment.GetPiece(this.m_lane);

                if (nextPiece == null)
                    return;

                this.m_nextSpline = nextPiece.GetComponentInChildren<Splines.BaseSpline>();
            }

            /// <summary>
            /// Resets the tracker onto the given spline position and refreshes the cached world
            /// position and orientation from it, so both describe the same point after this call.
            /// </summary>
            public void SetPosition(Splines.BaseSpline.SplinePosition position)
            {
                this.m_tracker.Reset(position);
                this.Tracker.GetTransform(ref this.m_position, ref this.m_orientation);
            }

            /// <summary>
            /// Recomputes only when the tracker's knot index differs from the cached one or
            /// m_lastSegment differs from m_segment; otherwise the cached type is returned
            /// unchanged.
            /// </summary>
            public Splines.KnotTrackType.Type LastKnotTrackType()
            {
                Splines.BaseSpline.SplinePosition location = this.m_tracker.GetSplinePosition();

                if (this.m_lastSegment != this.m_segment || location.m_knotIndex != this.m_lastKnotIndex)
                {
                    int knotIndex = location.m_knotIndex;
                    // if the spline at a given knot is a a gap, but the next knot is a track spline)
                    // then we want to say the start of the next track spline is a track instead of a gap
                    // to allow the player to run across it
                    if (knotIndex < location.m_spline.KnotCount - 1)
                    {
                        if (location.m_spline.GetKnotTransform(knotIndex).Location == location.m_spline.GetKnotTransform(knotIndex + 1).Location)
                            ++knotIndex;
                    }

                    // Example: at knot 3 of a 6-knot spline where knots 3 and 4 share a location,
                    // knot 4's type is returned, while the stored index stays 3 so the cache still
                    // matches the tracker's own knot. The bound check keeps knotIndex + 1 in
                    // range, so the last knot is read as it is.
                    this.m_lastKnotTrackType = location.m_spline.GetKnotType(knotIndex);
                    this.m_lastKnotIndex = location.m_knotIndex;
                }

                return this.m_lastKnotTrackType;
            }
        }

        /// <summary>
        /// Bit flags held in m_flags. Initialised lasts until Reset. SwitchingLanes runs from an
        /// accepted SwitchLanes until the lane-change curve finishes. SwitchingLanesComplete is set
        /// only for the Update in which that happens. RepeatLaneSwitch records a same-direction
        /// request made mid-switch. TrackValid, LaneValid and Gap are rebuilt on every Update.
        /// </summary>
        [System.Flags]
        public enum Flags
        {
            Initialised = 0x001,
            SwitchingLanes = 0x002,
            SwitchingLanesComplete = 0x004,
            RepeatLaneSwitch = 0x008,
            TrackValid = 0x010,
            LaneValid = 0x020,
            Gap = 0x040,
        }

        /// <summary>
        /// Left steps toward Left from the target lane and Right toward Right, one lane per
        /// accepted switch.
        /// </summary>
        public enum Direction
        {
            Left,
            Right
        }

        /// <summary>
        /// Sphere radii and axis-line offset and length, used only by DrawGizmos and
        /// DrawDirections.
        /// </summary>
        private const float DebugAdjacentTrackerSize = 0.2f;
        private const float DebugCurrentTrackerSize = 0.3f;
        private const float DebugTrackerPositionSize = 0.5f;
        private const float DebugAxisOffset = 0.25f;
        private const float DebugAxisLength = 0.7f;

        /// <summary>
        /// One tracker per lane, indexed by the lane's int value; the entries stay null until
        /// SetUpRunner finds a segment near Position.
        /// </summary>
        private Trackers[] m_splineTrackers = new Trackers[3];
        private Track.Track m_parentTrack;

        /// <summary>
        /// Current is the lane being left, or the lane the runner is on; target is the lane it is
        /// heading for. They are equal whenever no switch is in progress, so ActiveTracker and
        /// TargetTracker are then the same object.
        /// </summary>
        private Track.TrackPiece.Lane m_currentLane = Track.TrackPiece.Lane.Middle;
        private Track.TrackPiece.Lane m_targetLane = Track.TrackPiece.Lane.Middle;
        /// <summary>
        /// Lane-change curves for ordinary pieces and for rails; m_currentLaneChangingPattern
        /// points at one of them, and SwitchLanes and CancelSwitch reset or invert both together so
        /// either can drive the move. Each stays null when its curve argument is null.
        /// </summary>
        private CurveRunner m_laneChangeRatio;
        private CurveRunner m_laneChangeRatioRails;
        private SpeedDescriptor m_movementSpeedDescriptor;

        private Direction m_lastSwitchDirection;
        private Flags m_flags;
        private CurveRunner m_currentLaneChangingPattern;
        /// <summary>
        /// Set by a forced SwitchLanes and cleared when the switch completes or on Reset; while it
        /// is set, no further switch is accepted.
        /// </summary>
        private bool m_doingForcedChange;
        /// <summary>
        /// Base height above the runner that a target lane may have and still be reachable;
        /// IsTargetLaneValid adds the caller's delta to it.
        /// </summary>
        private float m_laneChangeAcceptableHightLimit = 0.2f;
        /// <summary>
        /// Extra margin added to the caller's delta when deciding whether the runner may drop under
        /// a higher target lane.
        /// </summary>
        private float m_laneChangeUnderneathHeightValue = 1f;

        /// <summary>
        /// Position must be assigned before SetUpRunner, which picks the starting segment nearest
        /// to it; the trackers then snap Position onto the start lane's spline.
        /// </summary>
        public TrackRunner(Track.Track trackToRun, Track.TrackPiece.Lane lane, Vector3 position, SpeedDescriptor speedDescriptor, AnimationCurve laneChangeRatio, AnimationCurve laneChangeRatioRails, float laneChangeAcceptableHightLimit)
        {
            this.m_parentTrack = trackToRun;

            this.Position = position;
            this.Orientation = Quaternion.identity;
            this.IncreaseSpeed = true;

            this.Up = Vector3.up;
            this.Forward = Vector3.forward;
            this.Right = Vector3.right;

            if (laneChangeRatio != null)
            {
                this.m_laneChangeRatio = new CurveRunner(laneChangeRatio, 1f);
            }

            if (laneChangeRatioRails != null)
            {
                this.m_laneChangeRatioRails = new CurveRunner(laneChangeRatioRails, 1f);
            }

            this.m_movementSpeedDescriptor = speedDescriptor;

            this.m_laneChangeAcceptableHightLimit = laneChangeAcceptableHightLimit;

            this.SetUpRunner(lane);
        }

        public Vector3 Position { get; private set; }

        public Quaternion Orientation { get; private set; }

        public Vector3 Up { get; private set; }

        public Vector3 Forward { get; private set; }

        public Vector3 Right { get; private set; }

        public bool ChangingLanes
        {
            get
            {
                return (this.m_flags & Flags.SwitchingLanes) != 0;
            }
        }

        public bool ChangingLanesComplete
        {
            get
            {
                return (this.m_flags & Flags.SwitchingLanesComplete) != 0;
            }
        }

        /// <summary>
        /// Follows the curve's progress while switching and reads 1 otherwise.
        /// </summary>
        public float ChangingLaneProgress
        {
            get
            {
                return this.ChangingLanes ? this.m_currentLaneChangingPattern.Progress : 1f;
            }
        }

        public Direction ChangingLanesDirection
        {
            get
            {
                return this.m_lastSwitchDirection;
            }
        }

        public float CurrentSpeed { get; private set; }

        public float CurrentModifiedSpeed { get; private set; }

        public Track.Track.Type TrackType
        {
            get
            {
                return this.m_parentTrack.TrackType;
            }
        }

        public bool TrackValid
        {
            get { return (this.m_flags & TrackRunner.Flags.TrackValid) != 0; }
        }

        public bool LaneValid
        {
            get { return (this.m_flags & TrackRunner.Flags.LaneValid) != 0; }
        }

        public bool IsGap
        {
            get { return (this.m_flags & TrackRunner.Flags.Gap) != 0; }
        }

        /// <summary>
        /// Tracker of m_currentLane; during a switch this is the lane being left, and its spline is
        /// the one advanced by speed.
        /// </summary>
        private Trackers ActiveTracker
        {
            get
            {
                return this.m_splineTrackers[(int)this.m_currentLane];
            }
        }

        /// <summary>
        /// Tracker of m_targetLane; the same object as ActiveTracker when no switch is running.
        /// </summary>
        private Trackers TargetTracker
        {
            get
            {
                return this.m_splineTrackers[(int)this.m_targetLane];
            }
        }

        public bool IncreaseSpeed { get; set; }

        public bool ForceNextSegmentMiddle { get; set; }

        public float SplineProgress
        {
            get
            {
                Trackers activeTracker = this.ActiveTracker;
                return activeTracker.Tracker.SplineRatio;
            }
        }
        
        /// <summary>
        /// Checked in Update only on a frame where the spline advance crossed a segment; the runner
        /// is then snapped to the middle lane in place of UpdateTransform, and the property clears
        /// itself.
        /// </summary>
        public bool SetToMiddleLaneOnNextSegment { get; set; }
        
        public bool isOverGap()
        {
            return this.IsGap;
        }
        
        /// <summary>
        /// Builds a transform from the lane's cached position and orientation as of the last Update
        /// or snap.
        /// </summary>
        public LightweightTransform getLaneTransform(Track.TrackPiece.Lane lane)
        {
            Trackers tracker = this.m_splineTrackers[(int)lane];
            return new LightweightTransform(tracker.m_position, tracker.m_orientation);
        }

        public void Update(Vector3 runnersPosition)
        {
            this.Update(runnersPosition, 1f);
        }

        /// <summary>
        /// The order of steps matters: the active tracker moves first, the other lanes are placed
        /// beside it, and only then does UpdateTransform read them. Clearing the per-frame flags
        /// first means TrackValid, LaneValid, Gap and SwitchingLanesComplete describe only this
        /// frame.
        /// </summary>
        public void Update(Vector3 runnersPosition, float speedMultiplier)
        {
            this.m_flags &= ~TrackRunner.Flags.TrackValid;
            this.m_flags &= ~TrackRunner.Flags.Gap;
            this.m_flags &= ~TrackRunner.Flags.LaneValid;
            this.m_flags &= ~TrackRunner.Flags.SwitchingLanesComplete;
            
            bool nextSegment = false;

            // update speed
            this.CurrentSpeed = this.m_movementSpeedDescriptor.GetSpeed();
            this.CurrentModifiedSpeed = this.CurrentSpeed * speedMultiplier;
            float speed = this.CurrentModifiedSpeed;

            for (int i = 0; i < this.m_splineTrackers.Length; i++)
            {
                // A negative speed reverses every tracker, so segment lookups go to the previous
                // segment; only the magnitude is used from here on.
                this.m_splineTrackers[i].GoingReverse = (speed < 0f);
                this.m_splineTrackers[i].Tracker.IsReverse = (speed < 0f);
            }

            // Sets speed to positive, next moveDelta is calculated to be negative if it is reverseRunning
            speed = Mathf.Abs(speed);

            // Stays true when the active lane has no valid spline this frame, which selects the
            // dead-reckoning path below.
            bool pointSet = true;

            if (this.ActiveTracker.NextSpline == null)
            {
                // the currently attached tracker is reset to allow the next to be cached
                this.ActiveTracker.FindNextSpline(this.m_parentTrack);
            }

            // The advance's result is treated as having crossed from the current spline into
            // NextSpline.
            if (this.ActiveTracker.Valid)
            {
                // Advance along the spline based on the current speed
                nextSegment = this.ActiveTracker.Tracker.AdvanceAlongSpline(speed, this.ActiveTracker.NextSpline);

                // If we have moved over to the next segment, then we need to update all of the splines in the segment
                // to ensure they are all up to date
                if (nextSegment)
                {
                    // Each lane moves by its own GoingReverse, and SetSegment re-snaps each
                    // tracker to the nearest point of its new spline from its last cached
                    // position; a lane with no segment beyond becomes invalid.
                    for (int i = 0; i < this.m_splineTrackers.Length; i++)
                    {
                        this.MoveOntoNextSegment(this.m_splineTrackers[i]);
                    }
                }

                // Update our position and calculate our forward based on the previous position
                if (this.ActiveTracker.Valid)
                {
                    // Validity is checked again because moving onto the next segment can leave the
                    // active lane without a piece or spline. The stored direction here is the raw
                    // displacement since last frame; the else branch turns it into a unit vector
                    // so the dead-reckoning step is scaled by speed alone.
                    Vector3 oldPosition = this.ActiveTracker.m_position;
                    this.ActiveTracker.Tracker.GetTransform(ref this.ActiveTracker.m_position, ref this.ActiveTracker.m_orientation);
                    this.ActiveTracker.m_lastKnownDirection = this.ActiveTracker.m_position - oldPosition;
                    pointSet = false;
                }
                else
                {
                    // BIQ-4013
                    this.ActiveTracker.m_lastKnownDirection.Normalize();
                }
            }

            if (pointSet)
            {
                // Dead reckoning: the lane point moves straight along the last direction at the
                // current speed. Example: speed 10 with a frame time of 0.02 moves it 0.2 units.
                float distance = speed * TimeDelta.Independent;
                this.ActiveTracker.m_position += (this.ActiveTracker.m_lastKnownDirection * distance);
            }

            // Update unselected splines
            for (int i = 0; i < this.m_splineTrackers.Length; ++i)
            {
                // Only the lanes other than the active one are realigned here.
                if (this.ActiveTracker == this.m_splineTrackers[i])
                {
                    continue;
                }

                this.GetNoneActiveLanePosition(this.m_splineTrackers[i]);
            }

            if (this.SetToMiddleLaneOnNextSegment && nextSegment)
            {
                this.SetToMiddleLane();
                this.SetToMiddleLaneOnNextSegment = false;
            }
            else
            {
                this.UpdateTransform();
            }

            // While dead-reckoning there is no spline to carry the point into the next segment, so
            // it is compared with the next spline's origin along the axis of travel. This only
            // works when the direction matches one of the four horizontal world axes. Example:
            // heading Vector3.forward at z 105 with the next spline at z 100 counts as overlap;
            // every lane then moves on and the active one is snapped onto its new spline.
            if (pointSet && this.ActiveTracker.NextSpline != null)
            {
                bool overlapNextSegment = false;
                if (this.ActiveTracker.m_lastKnownDirection == Vector3.forward)
                {
                    if (this.ActiveTracker.m_position.z > this.ActiveTracker.NextSpline.transform.position.z)
                        overlapNextSegment = true;
                }
                else if (this.ActiveTracker.m_lastKnownDirection == Vector3.back)
                {
                    if (this.ActiveTracker.m_position.z < this.ActiveTracker.NextSpline.transform.position.z)
                        overlapNextSegment = true;
                }
                else if (this.ActiveTracker.m_lastKnownDirection == Vector3.left)
                {
                    if (this.ActiveTracker.m_position.x < this.ActiveTracker.NextSpline.transform.position.x)
                        overlapNextSegment = true;
                }
                else if (this.ActiveTracker.m_lastKnownDirection == Vector3.right)
                {
                    if (this.ActiveTracker.m_position.x > this.ActiveTracker.NextSpline.transform.position.x)
                        overlapNextSegment = true;
                }

                if (overlapNextSegment)
                {
                    for (int i = 0; i < this.m_splineTrackers.Length; i++)
                    {
                        this.MoveOntoNextSegment(this.m_splineTrackers[i]);
                    }

                    this.ActiveTracker.SetPosition(this.ActiveTracker.CurrentSpline.FindNearestPointOnSpline(this.ActiveTracker.m_position));
                }
            }

            // With the active lane valid the track counts as valid; without it, the runner is on
            // valid track only while strictly above the lowest lane point. Example: lane heights
            // 2, 3 and 5 with the runner at y 2 leave TrackValid clear, and at y 2.5 set it.
            bool validTrack = true;
            if (!this.ActiveTracker.Valid)
            {
                float minTrackHeight = float.MaxValue;
                for (int i = 0; i < this.m_splineTrackers.Length; i++)
                {
                    if (this.m_splineTrackers[i].m_position.y < minTrackHeight)
                    {
                        minTrackHeight = this.m_splineTrackers[i].m_position.y;
                    }
                }

                if (this.Position.y <= minTrackHeight)
                {
                    validTrack = false;
                }
            }

            if (validTrack)
            {
                this.m_flags |= TrackRunner.Flags.TrackValid;
            }

            if (this.ActiveTracker.Valid)
            {
                this.m_flags |= TrackRunner.Flags.LaneValid;
            }

            // Gap comes from the active lane's knot type, through LastKnotTrackType's cache.
            Splines.KnotTrackType.Type trackType = this.ActiveTracker.LastKnotTrackType();
            if (trackType == Splines.KnotTrackType.Type.Gap)
            {
                this.m_flags |= TrackRunner.Flags.Gap;
            }
        }

        /// <summary>
        /// Keeps the current track and lane.
        /// </summary>
        public void RecalculatePosition(Vector3 newPosition)
        {
            this.RecalculatePosition(this.GetCurrentTrack(), newPosition, this.GetCurrentLane());
        }

        /// <summary>
        /// For each piece index, finds the nearest point on that piece's spline across every
        /// segment of the track, compared by squared distance. Lane Any picks the index with the
        /// smallest distance, with ties going to the lower index; any other lane is taken as given.
        /// Current and target lane are both set to the result, so any switch target is dropped.
        /// </summary>
        public void RecalculatePosition(Track.Track parentTrack, Vector3 newPosition, Track.TrackPiece.Lane lane)
        {
            // set up the trackers if they are not already
            if ((this.m_flags & Flags.Initialised) == 0)
            {
                this.SetUpRunner(SonicDash.Track.TrackPiece.Lane.Middle);
            }

            this.m_parentTrack = parentTrack;

            Splines.BaseSpline.SplinePosition[] splineLocations = new Splines.BaseSpline.SplinePosition[]
            {
                new Splines.BaseSpline.SplinePosition(),
                new Splines.BaseSpline.SplinePosition(),
                new Splines.BaseSpline.SplinePosition(),
            };

            // calculate all the spline locations and the distances to them
            float[] distances = new float[] 
            {
                float.MaxValue, float.MaxValue, float.MaxValue
            };

            // Segment index of each lane's best point; stays 0 for a lane with no spline anywhere
            // on the track.
            int[] segmentIndex = new int[3];

            for (int segmentCounter = 0; segmentCounter < m_parentTrack.m_segments.Count; ++segmentCounter)
            {
                SonicDash.Track.TrackSegment segment = m_parentTrack.m_segments[segmentCounter];
                if (segment == null)
                {
                    continue;
                }

                for (int pieceCounter = 0; pieceCounter < segment.Pieces.Length; pieceCounter++)
                {
                    SonicDash.Track.TrackPiece piece = segment.Pieces[pieceCounter];

                    if (piece == null)
                    {
                        continue;
                    }

                    if (piece.Spline == null)
                    {
                        continue;
                    }

                    Splines.BaseSpline.SplinePosition location = piece.Spline.FindNearestPointOnSpline(newPosition);

                    Vector3 direction = location.m_position - newPosition;
                    float sqrMagnitude = direction.sqrMagnitude;

                    // The piece's index within its segment serves as the lane index, as
                    // GetCurrentPiece also assumes.
                    if (sqrMagnitude < distances[pieceCounter])
                    {
                        splineLocations[pieceCounter] = location;
                        distances[pieceCounter] = sqrMagnitude;
                        segmentIndex[pieceCounter] = segmentCounter;
                    }
                }
            }

            // of the 3 find which is the closest
            int newDesiredLane = 0;
            float minDistance = float.MaxValue;
            if (lane == Track.TrackPiece.Lane.Any)
            {
                for (int i = 0; i < distances.Length; i++)
                {
                    if (distances[i] < minDistance)
                    {
                        minDistance = distances[i];
                        newDesiredLane = i;
                    }
                }
            }
            else
            {
                minDistance = distances[(int)lane];
                newDesiredLane = (int)lane;
            }

            this.m_targetLane = this.m_currentLane = (Track.TrackPiece.Lane)newDesiredLane;

            // set all trackers to this location as all are on the same segment
            for (int i = 0; i < this.m_splineTrackers.Length; i++)
            {
                // Every tracker moves to the segment holding the chosen lane's best point, and
                // each valid tracker then takes the nearest point found for its own lane in the
                // scan.
                SonicDash.Track.TrackSegment segment = this.m_parentTrack.m_segments[segmentIndex[(int)this.m_currentLane]];
                this.m_splineTrackers[i].SetSegment(this.m_parentTrack, segment);

                if (this.m_splineTrackers[i].Valid)
                {
                    this.m_splineTrackers[i].SetPosition(splineLocations[i]);
                }
            }

            // Position and Orientation jump straight to the chosen lane, with no smoothing.
            this.Position = m_splineTrackers[(int)m_currentLane].m_position;
            this.Orientation = m_splineTrackers[(int)m_currentLane].m_orientation;
        }

        /// <summary>
        /// Clears every flag, including Initialised and any switch in progress, so the next
        /// RecalculatePosition rebuilds the trackers through SetUpRunner; both curves restart at 0.
        /// Position, lanes and trackers keep their values.
        /// </summary>
        public void Reset()
        {
            this.m_laneChangeRatio.Reset(0f);
            this.m_laneChangeRatioRails.Reset(0f);

            this.IncreaseSpeed = true;

            this.m_flags = 0;

            this.m_doingForcedChange = false;
        }

        /// <summary>
        /// Get the parent track that is currently being ran on
        /// </summary>
        public Track.Track GetCurrentTrack()
        {
            return this.m_parentTrack;
        }
        /// <summary>
        /// Get the current segment the splines are attached to
        /// </summary>
        public Track.TrackSegment GetCurrentSegment()
        {
            Track.TrackSegment segment = this.ActiveTracker.Segment;
            return segment;
        }
        /// <summary>
        /// Get the current piece the splines are attached to
        /// </summary>
        public Track.TrackPiece GetCurrentPiece()
        {
            // Reads the current lane's piece from the active tracker's segment.
            Track.TrackSegment segment = this.GetCurrentSegment();
            if (segment == null)
            {
                return null;
            }

            Track.TrackPiece piece = segment.Pieces[(int)m_currentLane];
            return piece;
        }

        /// <summary>
        /// Uses the active tracker's segment, so during a switch it returns the target lane's piece
        /// in the segment the runner is on.
        /// </summary>
        public Track.TrackPiece GetTargetPiece()
        {
            Track.TrackSegment segment = this.GetCurrentSegment();
            if (segment == null)
            {
                return null;
            }

            Track.TrackPiece piece = segment.Pieces[(int)m_targetLane];
            return piece;
        }

        public Track.TrackPiece.Lane GetCurrentLane()
        {
            return this.m_currentLane;
        }

        public Track.TrackPiece.Lane GetTargetLane()
        {
            return this.m_targetLane;
        }

        /// <summary>
        /// True when that lane's tracker has a segment, a piece and a spline.
        /// </summary>
        public bool IsLaneValid(Track.TrackPiece.Lane lane)
        {
            return this.m_splineTrackers[(int)lane].Valid;
        }

        /// <summary>
        /// Get The position of a given lane
        /// </summary>
        public void GetLanePosition(Track.TrackPiece.Lane lane, out Vector3 position, out Quaternion orientation)
        {
            position = this.m_splineTrackers[(int)lane].m_position;
            orientation = this.m_splineTrackers[(int)lane].m_orientation;
        }

        /// <summary>
        /// Current lane shows as a larger blue sphere and the others as yellow; the runner's sphere
        /// is green when idle and red while switching.
        /// </summary>
        public void DrawGizmos()
        {
            for (int i = 0; i < this.m_splineTrackers.Length; i++)
            {
                Gizmos.color = (i == (int)m_currentLane ? Color.blue : Color.yellow);
                float size = (i == (int)m_currentLane ? DebugCurrentTrackerSize : DebugAdjacentTrackerSize);
                Gizmos.DrawWireSphere(this.m_splineTrackers[i].m_position, size);
            }

            Gizmos.color = (this.m_flags & Flags.SwitchingLanes) == 0 ? Color.green : Color.red;
            Gizmos.DrawWireSphere(this.Position, DebugTrackerPositionSize);

            this.DrawDirections();
        }

        /// <summary>
        /// Attempt to switch the lanes in the given direction
        /// </summary>
        /// <param name="direction">Lane direction to move</param>
        /// <param name="forced">if it is forced if fails on current switch will reset to the target lane before going the way</param>
        /// <returns>if successful</returns>
        public bool SwitchLanes(Direction direction, bool forced)
        {
            // Uses no extra height allowance, leaving only m_laneChangeAcceptableHightLimit.
            return this.SwitchLanes(direction, forced, 0f);
        }

        /// <summary>
        /// Attempt to switch the lanes in the given direction
        /// </summary>
        /// <param name="direction">Lane direction to move</param>
        /// <param name="forced">if it is forced if fails on current switch will reset to the target lane before going the way</param>
        /// <returns>if successful</returns>
        public bool SwitchLanes(Direction direction, bool forced, float acceptableHeightDelta)
        {
            // Only a same-direction request made during this call sets it again, so any other call
            // drops a pending repeat.
            this.m_flags &= ~Flags.RepeatLaneSwitch;

            // Can not change lane by force
            Track.TrackPiece activePiece = this.ActiveTracker.Piece;
            if (activePiece != null)
            {
                if (activePiece.PieceType == Track.TrackPiece.Type.TurnLeft || activePiece.PieceType == Track.TrackPiece.Type.TurnRight)
                {
                    return false;
                }
            }

            // A second press in the same direction mid-switch is queued; UpdateTransform replays
            // it when the switch ends.
            if ((this.m_flags & Flags.SwitchingLanes) != 0 && direction == this.m_lastSwitchDirection)
            {
                // we are already switching in the same direction
                this.m_flags |= Flags.RepeatLaneSwitch;
                return false;
            }

            // A forced switch cannot be interrupted or reversed.
            if ((this.m_flags & Flags.SwitchingLanes) != 0 && this.m_doingForcedChange)
            {
                return false;
            }
            // The rails curve replaces the default one when the current lane's piece is a rail.
            this.m_currentLaneChangingPattern = this.m_laneChangeRatio;
            
            Track.TrackPiece.Lane newTarget = Track.TrackPiece.Lane.Any;

            SonicDash.Track.TrackPiece currentPiece = this.GetCurrentPiece();
            if (currentPiece != null && currentPiece.IsRail)
            {
                this.m_currentLaneChangingPattern = this.m_laneChangeRatioRails;
            }


            // The new target steps one lane from the target lane, not the current lane, so a press
            // against a running switch heads back. Example: target Right with Left gives Middle;
            // target Left with Left gives Any, which is rejected.
            if (direction == Direction.Left)
            {
                if (this.m_targetLane == Track.TrackPiece.Lane.Middle)
                {
                    newTarget = Track.TrackPiece.Lane.Left;
                }
                else if (this.m_targetLane == Track.TrackPiece.Lane.Right)
                {
                    newTarget = Track.TrackPiece.Lane.Middle;
                }
            }
            else
            {
                if (this.m_targetLane == Track.TrackPiece.Lane.Middle)
                {
                    newTarget = Track.TrackPiece.Lane.Right;
                }
                else if (this.m_targetLane == Track.TrackPiece.Lane.Left)
                {
                    newTarget = Track.TrackPiece.Lane.Middle;
                }
            }

            if (newTarget == Track.TrackPiece.Lane.Any)
            {
                return false;
            }

            // Can not change lane by force
            Track.TrackPiece newTargetPiece = this.m_splineTrackers[(int)newTarget].Piece;
            if (newTargetPiece != null)
            {
                if (newTargetPiece.PieceType == Track.TrackPiece.Type.TurnLeft ||
                    newTargetPiece.PieceType == Track.TrackPiece.Type.TurnRight)
                {
                    return false;
                }
            }

            // this will raise a wee eye brow as hey yo what youre denying the lane change because you cant get to that lane?
            // well no chum bucket the target lane could be overruning into the future but an oddly placed and freaky crap puddocking
            // eh lane floating over yerrr head is just too damn high for you to get too. There will be a point were the target lane is to high
            // to bother checking (because as soon as i started making shit up for this game im sure it might happen)
            // there should also be one were it is so low that its not worth doing either, it will need its own rejection criteria
            if (!this.IsTargetLaneValid(newTarget, acceptableHeightDelta))
            {
                return false;
            }

            // Reaching here while switching means the direction was reversed. The old target
            // becomes the current lane and both curves are inverted, so the runner turns back from
            // where it is. Example: moving Middle to Right, then pressing Left, gives current
            // Right and target Middle.
            if ((this.m_flags & Flags.SwitchingLanes) != 0)
            {
                // invert and continue movement
                this.m_currentLane = this.m_targetLane;
                this.m_laneChangeRatio.Invert();
                this.m_laneChangeRatioRails.Invert();

            }
            else
            {
                // take new movement
                this.m_laneChangeRatio.Reset(0f);
                this.m_laneChangeRatioRails.Reset(0f);
            }

            if (forced)
            {
                this.m_doingForcedChange = true;
            }

            this.m_targetLane = newTarget;
            this.m_flags |= Flags.SwitchingLanes;
            this.m_lastSwitchDirection = direction;

            // Every accepted switch adds 1 to the lane-change stat.
            MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.ChangedLane, 1L);
            return true;
        }

        /// <summary>
        /// Moves one lane toward the requested lane as a forced switch: Right is chosen for Right,
        /// or for Middle when on Left, and Left otherwise. Going from Left to Right only reaches
        /// Middle, since SwitchLanes steps one lane from the target lane; the SwitchLanes result is
        /// discarded.
        /// </summary>
        public void ForceMoveToLane(SonicDash.Track.TrackPiece.Lane lane)
        {
            if (this.m_currentLane == lane)
            {
                return;
            }

            Direction dir = Direction.Left;

            if (lane == Track.TrackPiece.Lane.Right || (lane == Track.TrackPiece.Lane.Middle && this.m_currentLane == Track.TrackPiece.Lane.Left))
            {
                dir = Direction.Right;
            }

            this.SwitchLanes(dir, true);
        }


        /// <summary>
        /// Cancel the current switch, to go back to the previous lane
        /// </summary>
        public void CancelSwitch()
        {
            // Swapping the lanes and inverting both curves runs the same curve back toward the
            // lane being left; the last switch direction and any queued repeat stay as they were.
            if ((this.m_flags & Flags.SwitchingLanes) != 0)
            {
                Track.TrackPiece.Lane currentLane = this.m_targetLane;
                this.m_targetLane = this.m_currentLane;
                this.m_currentLane = currentLane;
                this.m_laneChangeRatio.Invert();
                this.m_laneChangeRatioRails.Invert();
            }
        }

        /// <summary>
        /// Find next spline on track supplied.
        /// Assumes track.NextSegment and CurrentSegment are up to date
        /// </summary>
        public void FindNextSpline(Track.Track track)
        {
            // Only the active lane's next spline is fetched.
            this.ActiveTracker.FindNextSpline(track);
        }

        /// <summary>
        /// Return if the position of a selected target spline is at a gap
        /// </summary>
        public bool IsTargetLaneCurrentPositionGap(Track.TrackPiece.Lane target)
        {
            // Calling this also refreshes the target lane's cached knot type.
            Splines.KnotTrackType.Type trackType = this.m_splineTrackers[(int)target].LastKnotTrackType();
            return (trackType == Splines.KnotTrackType.Type.Gap);
        }

        /// <summary>
        /// Returns the position of the lowest of the lane trackers
        /// </summary>
        public Vector3 getLowestTrackerPosition()
        {
            Vector3 leftTrackPosition = this.m_splineTrackers[0].m_position;
            Vector3 middleTrackPosition = this.m_splineTrackers[1].m_position;
            Vector3 rightTrackPosition = this.m_splineTrackers[2].m_position;

            // Ties go to the later of entries 0, 1 and 2: heights 1, 1 and 2 return entry 1, and
            // three equal heights return entry 2.
            Vector3 minTrackPosition = leftTrackPosition.y < middleTrackPosition.y ? (leftTrackPosition.y < rightTrackPosition.y ? leftTrackPosition : rightTrackPosition) : (middleTrackPosition.y < rightTrackPosition.y ? middleTrackPosition : rightTrackPosition);

            return minTrackPosition;
        }

        /// <summary>
        /// Advance the current lane trackers until non gap is found
        /// </summary>
        public void AdvanceCurrentLaneToNearestNonGap(Vector3 startPosition)
        {
            // Snapping first puts every lane on the spline points nearest to the start position.
            this.RecalculatePosition(this.GetCurrentTrack(), startPosition, this.GetCurrentLane());

            bool movedTracker = false;

            Splines.KnotTrackType.Type trackType = this.ActiveTracker.LastKnotTrackType();
            // Steps the active lane one knot at a time while its knot is a gap, moving only that
            // tracker onto the next segment when a step crosses one; the loop ends only when a
            // non-gap knot is reached.
            while (trackType == Splines.KnotTrackType.Type.Gap)
            {
                bool changedSegment = this.ActiveTracker.Tracker.AdvanceToNextKnot(this.ActiveTracker.NextSpline);

                if (changedSegment)
                {
                    this.MoveOntoNextSegment(this.ActiveTracker);
                }

                trackType = this.ActiveTracker.LastKnotTrackType();
                movedTracker = true;
            }

            if (movedTracker)
            {
                // The final knot position goes back through RecalculatePosition so the other lanes
                // are moved to match.
                this.RecalculatePosition(this.GetCurrentTrack(), this.ActiveTracker.Tracker.GetSplinePosition().m_position, this.GetCurrentLane());
            }
        }

        /// <summary>
        /// The runner follows whichever of the active and target lane points is higher, and takes
        /// that lane's orientation for Up, Forward and Right. Example: an active lane at y 0 and a
        /// target lane at y 1.5 make the runner follow the target's height and orientation before
        /// it has moved sideways.
        /// </summary>
        private void UpdateTransform()
        {
            Vector3 targetPosition = this.TargetTracker.m_position;
            Vector3 activePosition = this.ActiveTracker.m_position;
            Quaternion targetRotation = this.TargetTracker.m_orientation;
            Quaternion activeRotation = this.ActiveTracker.m_orientation;

            Vector3 upperTransformPos = (targetPosition.y > activePosition.y ? targetPosition : activePosition);
            Quaternion upperTransformRotation = ((targetPosition.y > activePosition.y ? targetRotation : activeRotation));

            this.Up = upperTransformRotation * Vector3.up;
            this.Forward = upperTransformRotation * Vector3.forward;
            this.Right = upperTransformRotation * Vector3.right;

            Vector3 moveDelta = upperTransformPos - this.Position;

            // During a switch the sideways part is left to ApplyPatternBasedMovement.
            if ((this.m_flags & Flags.SwitchingLanes) != 0)
            {
                // Remove sideways component
                // (this is because it will be overriden by the CurveRunner's movement)
                moveDelta -= Vector3.Project(moveDelta, this.Right);
            }

            // apply the up and forward
            this.Position += moveDelta;
            this.Orientation = upperTransformRotation;

            // apply descriptor based movement
            if ((this.m_flags & Flags.SwitchingLanes) != 0)
            {
                this.ApplyPatternBasedMovement(activePosition, targetPosition, this.Right, this.m_currentLaneChangingPattern, Flags.SwitchingLanes);

                // ApplyPatternBasedMovement clears SwitchingLanes once the curve finishes, so this
                // frame completes the switch.
                if ((this.m_flags & Flags.SwitchingLanes) == 0)
                {
                    // Movement complete
                    this.m_currentLane = this.m_targetLane;
                    this.m_flags |= Flags.SwitchingLanesComplete;
                    this.m_doingForcedChange = false;

                    // correct any rounding errors
                    this.Position = targetPosition;
                    this.Orientation = targetRotation;

                    // A queued same-direction request starts the next switch at once, unforced.
                    if ((this.m_flags & Flags.RepeatLaneSwitch) != 0)
                    {
                        this.m_flags &= ~Flags.RepeatLaneSwitch;
                        this.SwitchLanes(this.m_lastSwitchDirection, false);
                    }
                }
            }
        }

        /// <summary>
        /// Each tracker uses its own GoingReverse; with no segment beyond, SetSegment leaves the
        /// tracker invalid.
        /// </summary>
        private void MoveOntoNextSegment(Trackers tracker)
        {
            Track.TrackSegment nextSegment;
            if (tracker.GoingReverse)
            {
                nextSegment = this.m_parentTrack.GetPreviousSegment(tracker.Segment);
            }
            else
            {
                nextSegment = this.m_parentTrack.GetNextSegment(tracker.Segment);
            }
            tracker.SetSegment(this.m_parentTrack, nextSegment);
        }

        /// <summary>
        /// Lane Any becomes Middle, and a call after initialisation changes nothing. When no
        /// segment lies near Position it returns false without setting Initialised, leaving the
        /// tracker array unfilled. Otherwise all three trackers start in the same segment, each
        /// snapped from Position onto its own lane's spline.
        /// </summary>
        private bool SetUpRunner(Track.TrackPiece.Lane startLane = Track.TrackPiece.Lane.Middle)
        {
            if (startLane == Track.TrackPiece.Lane.Any)
            {
                startLane = Track.TrackPiece.Lane.Middle;
            }

            if ((this.m_flags & Flags.Initialised) != 0)
            {
                return true;
            }

            Track.TrackSegment segment = this.m_parentTrack.FindNearestSegment(this.Position);

            if (segment == null)
            {
                return false;
            }

            for (int i = 0; i < this.m_splineTrackers.Length; i++)
            {
                this.m_splineTrackers[i] = new Trackers(this.Position, (Track.TrackPiece.Lane)i, this.m_parentTrack, segment);
            }

            this.m_currentLane = startLane;
            this.m_targetLane = startLane;

            this.m_flags |= Flags.Initialised;

            this.Position = this.m_splineTrackers[(int)startLane].m_position;
            this.Orientation = this.m_splineTrackers[(int)startLane].m_orientation;

            return true;
        }

        /// <summary>
        /// Snaps the runner and both lane fields to the middle lane with no sideways motion;
        /// nothing happens when the active lane has no segment.
        /// </summary>
        private void SetToMiddleLane()
        {
            Track.TrackSegment segment = this.GetCurrentSegment();
            if (segment == null)
            {
                return;
            }

            this.m_currentLane = Track.TrackPiece.Lane.Middle;
            this.m_targetLane = Track.TrackPiece.Lane.Middle;
            this.Position = this.m_splineTrackers[(int)SonicDash.Track.TrackPiece.Lane.Middle].m_position;
            this.Orientation = this.m_splineTrackers[(int)SonicDash.Track.TrackPiece.Lane.Middle].m_orientation;
            this.ActiveTracker.m_position = this.Position;
            this.ActiveTracker.m_orientation = this.Orientation;
        }

        /// <summary>
        /// Places the runner at the curve's fraction of the way from source to destination,
        /// measured along absoluteDirection and applied only along Right, so UpdateTransform's
        /// forward and vertical motion stays. The curve advances once per call, and its value is
        /// not clamped. Example: lanes 2 units apart along Right with the curve at 0.25 put the
        /// runner 0.5 units from the source lane.
        /// </summary>
        private void ApplyPatternBasedMovement(Vector3 source, Vector3 destination, Vector3 absoluteDirection, CurveRunner pattern, Flags flag)
        {
            Vector3 moveDistance = destination - source;

            Vector3 moveDir = Vector3.Project(moveDistance, absoluteDirection);

            pattern.Update();

            float moveAmount = pattern.Evaluate();

            Vector3 trajectory = Vector3Extensions.LerpUnclamped(Vector3.zero, moveDir, moveAmount);

            Vector3 proposedMove = (source + trajectory) - this.Position;

            // Remove forward & upwards component
            Vector3 deltaMove = Vector3.Project(proposedMove, this.Right);

            // Update position
            this.Position += deltaMove;

            // Clears the flag passed in, here SwitchingLanes, once the curve has run out.
            if (pattern.Finished)
            {
                this.m_flags &= ~flag;
            }
        }

        /// <summary>
        /// Rejects at once only when neither the target nor the active lane is valid. Height is the
        /// target point's offset from the runner along Up. A target at or below the runner is
        /// accepted; one above is accepted within acceptableHeightDelta plus
        /// m_laneChangeAcceptableHightLimit. Beyond that it passes only with fall-under enabled and
        /// a height over acceptableHeightDelta plus m_laneChangeUnderneathHeightValue. Example:
        /// limit 0.2, margin 1 and delta 0 accept 0.1, reject 0.5, and accept 1.5 only with
        /// fall-under.
        /// </summary>
        private bool IsTargetLaneValid(Track.TrackPiece.Lane target, float acceptableHeightDelta)
        {
            if (!this.m_splineTrackers[(int)target].Valid && !this.ActiveTracker.Valid)
            {
                return false;
            }

            Vector3 targetPosition = this.m_splineTrackers[(int)target].m_position;
            Vector3 positionRelativeToCharacter = targetPosition - this.Position;
            Vector3 heightRelativeToCharacter = Vector3.Project(positionRelativeToCharacter, this.Up);
            float heightDot = Vector3.Dot(heightRelativeToCharacter, this.Up);

            // if the target lane is lower than the characters current position
            // allow them to turn into the next lane anyway
            if (heightDot <= 0f)
            {
                return true;
            }

            float maxAllowedHeight = acceptableHeightDelta + this.m_laneChangeAcceptableHightLimit;
            // actually a much quicker way of checking that the vector3 is within a certain length it avoids the sqr root calc
            if (heightRelativeToCharacter.sqrMagnitude <= (maxAllowedHeight * maxAllowedHeight))
            {
                return true;
            }


            // BIQ-4013: DEPLOYMENT - lane target unobtainable
            acceptableHeightDelta += m_laneChangeUnderneathHeightValue;

            // Find out if we can fall under tracks
            bool canFallUnderTrack = false;
            if (MonoSingleton<CharacterDefaultParameters>.Instance != null)
            {
                canFallUnderTrack = MonoSingleton<CharacterDefaultParameters>.Instance.m_characterParameters.m_fallUnderTrack;
            }

            // if track bellow, go for it.
            if (canFallUnderTrack && heightRelativeToCharacter.sqrMagnitude > (acceptableHeightDelta * acceptableHeightDelta))
            {
                return true;
            }

            // reject

            return false;
        }

        /// <summary>
        /// A valid lane is placed at the point on its own spline beside the active lane point,
        /// searched along the runner's Forward; an invalid search result leaves it where it was. An
        /// invalid lane next to the active one is put a fixed 1.6 units to that side along Right,
        /// lower index to the left; a lane two away is left untouched.
        /// </summary>
        private void GetNoneActiveLanePosition(Trackers tracker)
        {
            if (tracker.Valid)
            {
                Vector3 oldPosition = tracker.m_position;
                Splines.BaseSpline.SplinePosition nearestPosition = tracker.CurrentSpline.FindAdjacentPointOnSpline(
                    this.ActiveTracker.m_position, this.Forward);

                if (nearestPosition.m_valid)
                {
                    tracker.SetPosition(nearestPosition);
                    // Normalised here, unlike the active lane's raw displacement.
                    tracker.m_lastKnownDirection = (tracker.m_position - oldPosition).normalized;
                }
            }
            else if ((int)this.ActiveTracker.Lane - (int)tracker.Lane == 1)
            {
                tracker.m_position = this.ActiveTracker.m_position + (this.Right * -1) * 1.6f;
                tracker.m_orientation = this.ActiveTracker.m_orientation;
            }
            else if ((int)this.ActiveTracker.Lane - (int)tracker.Lane == -1)
            {
                tracker.m_position = this.ActiveTracker.m_position + this.Right * 1.6f;
                tracker.m_orientation = this.ActiveTracker.m_orientation;
            }
        }

        /// <summary>
        /// Draws the runner's basis for one frame, lifted slightly along Up, with depth testing:
        /// blue forward, green up, red right.
        /// </summary>
        private void DrawDirections()
        {
            Vector3 position = this.Position + (this.Up * DebugAxisOffset);
            Vector3 forward = position + this.Forward * DebugAxisLength;
            Debug.DrawLine(position, forward, Color.blue, 0, true);
            Vector3 up = position + this.Up * DebugAxisLength;
            Debug.DrawLine(position, up, Color.green, 0, true);
            Vector3 right = position + this.Right * DebugAxisLength;
            Debug.DrawLine(position, right, Color.red, 0, true);
        }
    }
}
