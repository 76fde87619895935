/*
 * Builds and tears down a track at runtime as an ordered list of pooled segments, grouped into
 * pooled sections. StartSection spawns a section, and CreateNextSegmentLike then spawns segments
 * into the newest section. Each segment is placed at the chosen lane's end point of the current
 * last segment, reshaped from a template, appended, and on Main tracks given decorations where
 * lanes change. Removal works from the front (DespawnSegmentAtIndex, Clear,
 * DespawnEverythingBeforeTunnel) or from the back for tunnel runs, and a section goes back to its
 * pool once its last segment is gone. Proximity queries look only at a given segment and its
 * immediate neighbours. Start clones the decorator prefabs and registers the handlers used to hide
 * pickups while dashing.
 */
using UnityEngine;
using SonicDash.Utils;
using System.Collections;
using SonicDash.Objects;
using SonicDash.Templates;
using System.Collections.Generic;

namespace SonicDash.Track
{
	/// <summary>
	/// Owns the lists of live sections and segments, and keeps the start and end decorators on the
	/// first and newest segment.
	/// </summary>
	public class Track : MonoBehaviour
	{
		/// <summary>
		/// Set per track in the inspector; only Main tracks get lane-change decorations in
		/// CreateNextSegmentLike.
		/// </summary>
		public enum Type
		{
			Main,
			Rails,
			Enerbeam
		}
		
	    /// <summary>
	    /// Ordered oldest to newest; the last entry is the section that newly spawned segments
	    /// join, so it must exist before any segment is created.
	    /// </summary>
	    public List<TrackSection> m_sections = new List<TrackSection>();
	    /// <summary>
	    /// Ordered front to back along the track; list order alone defines next and previous for
	    /// every query here.
	    /// </summary>
	    public List<TrackSegment> m_segments = new List<TrackSegment>();
	    
		/// <summary>
		/// Counts segments created since the last Clear and is not lowered by despawning. For
		/// example, after 5 creations and 2 despawns the list holds 3 but this is 5. It supplies
		/// each new segment's number and name prefix.
		/// </summary>
		private int m_trackLength;
		
		/// <summary>
		/// Only Main gets decorations; Rails and Enerbeam skip them.
		/// </summary>
		[SerializeField] private Type m_trackType;
		/// <summary>
		/// Assigned as a prefab, then replaced by a parented instance in LoadDecorators; after that
		/// it moves to the first segment.
		/// </summary>
		[SerializeField] private GameObject m_startDecorator;
		/// <summary>
		/// Replaced by an instance in LoadDecorators, then moved to the far end point of each newly
		/// created segment.
		/// </summary>
		[SerializeField] private GameObject m_endDecorator;
		
		/// <summary>
		/// Created in Start, so HideObjectsWhenDashing depends on Start having run first.
		/// </summary>
		private HideVisitor m_hideVisitor;
		
		public Type TrackType
		{
			get { return m_trackType; }
		}
		
	    public int TrackLength
	    {
	        get { return m_trackLength; }
	        // Lets callers overwrite the creation counter, which changes the numbers and names
	        // that SpawnSegment gives later segments.
	        set { m_trackLength = value; }
	    }
	    
	    /// <summary>
	    /// Finds the segment by linear search, and returns null when it is the last one.
	    /// </summary>
	    public TrackSegment GetNextSegment( TrackSegment currentSegment )
	    {
	        int i = m_segments.IndexOf( currentSegment );
	        TrackSegment nextSegment = ( i == m_segments.Count - 1 ) ? null : m_segments[ i + 1 ];
	        return nextSegment;
	    }
	    
	    /// <summary>
	    /// Returns null for the first segment and also when the segment is not in the list, since
	    /// IndexOf then gives -1.
	    /// </summary>
	    public TrackSegment GetPreviousSegment( TrackSegment currentSegment )
	    {
	        int i = m_segments.IndexOf( currentSegment );
	        TrackSegment previousSegment = ( i <= 0 ) ? null : m_segments[ i - 1 ];
	        return previousSegment;
	    }
	    
	    /// <summary>
	    /// Returns null on an empty track.
	    /// </summary>
	    public TrackSegment GetLastSegment()
	    {
	        return ( m_segments.Count == 0 ) ? null : m_segments[ m_segments.Count - 1 ];
	    }
	    
	    /// <summary>
	    /// Compares squared distances to each segment's transform origin, avoiding square roots. On
	    /// a tie the earlier segment wins because the comparison is strict, and an empty track
	    /// gives null.
	    /// </summary>
	    public TrackSegment FindNearestSegment( Vector3 position )
	    {
	        TrackSegment nearest = null;
	        float distance = float.MaxValue;
	        for ( int i = 0; i < m_segments.Count; ++i )
	        {
	            Vector3 segmentPosition = m_segments[ i ].transform.position;
	            
	            Vector3 diff = segmentPosition - position;
	            float sqrDist = diff.sqrMagnitude;
	            if ( nearest == null )
	            {
	                nearest = m_segments[ i ];
	                distance = sqrDist;
	            }
	            else if ( sqrDist < distance )
	            {
	                nearest = m_segments[ i ];
	                distance = sqrDist;
	            }
	        }
	        return nearest;
	    }

		/// <summary>
		/// Takes a section from the "PooledSection" pool and parents it to this track. It places
		/// the section at the given lane's end point of the last segment, or at the track's own
		/// transform when there are no segments. It is then appended as the newest section, so the
		/// segments created next join it.
		/// </summary>
		public void StartSection(string name, TrackPiece.Lane lane)
		{
			GameObject go = TrackResourcesManager.TrackPools.Spawn( TrackResourcesManager.TrackPools.GetPool( "PooledSection" ) );
			TrackSection section = go.GetComponent<TrackSection>();
			
			Transform t = section.transform;
			t.parent = transform;
			
			TrackSegment last = GetLastSegment();
			if ( last != null )
			{
				PlaceSectionAfterSegment( section, GetLastSegment(), lane );
			}
			else
			{
				// No segments yet, so the section sits at the track origin, the same spot the
				// first segment will use.
				PlaceSection( section.transform, new LightweightTransform( transform ) );
			}
			
			section.name = string.Format( "Section: {0}", name );
			
			section.OnSpawn();
			m_sections.Add( section );
		}
		
		/// <summary>
		/// Coroutine; callers must yield on it or start it. The order matters: place the segment,
		/// reshape it, then append it, and only then add decorations. AddDecorations finds the
		/// previous segment through the list, so before the append that lookup would return null
		/// and add nothing. Throws if StartSection has never been called, because SpawnSegment
		/// indexes the last section.
		/// </summary>
		public IEnumerator CreateNextSegmentLike(TemplateSection section, TemplateSegment template, TrackPiece.Lane lane, bool restrictGaps, bool blocking)
		{
			TrackSegment newSegment = SpawnSegment( section, template );
			
			// The first segment goes at the track origin, and the start decorator is shown there.
			if ( m_segments.Count == 0 )
			{
				PlaceSegment( newSegment.transform, new LightweightTransform( transform ) );
				if (m_startDecorator != null)
				{
					m_startDecorator.transform.position = newSegment.transform.position;
					m_startDecorator.SetActive( true );
				}
			}
			else
			{
				// This runs before the append, while GetLastSegment still returns the old tail
				// rather than the new segment.
				PlaceSegmentAfter( newSegment, GetLastSegment(), lane );
			}
			
			//Retrieve the track from the pool and replace its shape.
			yield return StartCoroutine( newSegment.SetSegmentLike( template, restrictGaps, blocking ) );
			
	        // The end decorator always follows the newest segment, using its end point at index 1.
	        if (m_endDecorator != null)
	        {
	            m_endDecorator.transform.position = newSegment.EndPoints[1].Location;
	            m_endDecorator.SetActive( true );
	        }
			
			// The append gives the segment its index, which next/previous lookups and decorations
			// rely on.
			m_segments.Add( newSegment );
			// Increments after SpawnSegment used the old value, so segment numbers run 0, 1, 2 and
			// so on.
			m_trackLength++;
			
			//Decorations are trackObstacles, can only be added after all the pieces are set, and both segments
			//are placed where they belong
			if (m_trackType == Type.Main)
			{
				// This check scans the same cases AddDecorations acts on, so the coroutine is only
				// started when at least one lane needs a decoration.
				if (AreDecorationsNeeded( newSegment ) )
				{
					yield return StartCoroutine( AddDecorations( newSegment, blocking ) );
				}
			}
			
			// Runs after placement and decoration, on the new segment's objects; the ring streak
			// fixup also receives the newest section.
			SonicDash.Objects.Spring.FixUp( newSegment.TrackObjects );
			SonicDash.Objects.RingStreak.FixUp( newSegment.TrackObjects, m_sections[ m_sections.Count - 1 ] );
			m_sections[ m_sections.Count - 1 ].OnSegmentsMoved(); //Any newly added Segments could have added objects and requires a new update
		}
		
		/// <summary>
		/// The index must be within the list, or the list indexer throws. Unlinks the segment from
		/// its section and pools the section once it is empty. It then despawns the segment and
		/// hides decorators whose anchor is gone. m_trackLength is left unchanged.
		/// </summary>
		public void DespawnSegmentAtIndex(int index)
		{
			//Make sure we aren't releasing the last part of a section
			TrackSection section = m_segments[ index ].Section;
			// When this empties the section, the section goes back to its pool and leaves
			// m_sections, so later segments never join a despawned section.
			section.Segments.Remove( m_segments[ index ] );
			if ( section.Segments.Count == 0 )
			{
				TrackResourcesManager.TrackPools.Despawn( section.gameObject );
				section.OnDespawn();
				m_sections.Remove( section );
			}
			
			// Read before RemoveAt, because the slot then holds the following segment.
			m_segments[ index ].Despawn();
			m_segments.RemoveAt( index );
	        
			//Hide or ensure that the decorations are in their appropriate states.
			if (index == 0)
			{
				if (m_startDecorator != null) m_startDecorator.SetActive( false );
			}
	        // The end decorator is hidden only when no segments remain, because it tracks the
	        // newest segment, not the front.
	        if (m_segments.Count == 0)
	        {
	            if (m_endDecorator != null) m_endDecorator.SetActive( false );
	        }
		}
		
		/// <summary>
		/// Turns remaining into a count measured from startSegment. For example, with startSegment
		/// at index 4, remaining 2 and 10 segments, indexes 0 to 5 are kept and indexes 9 down to 6
		/// are despawned while they are tunnels. If startSegment is not found, remaining is used as
		/// an absolute count.
		/// </summary>
		public void RemoveTunnelSegmentsUntil(int remaining, TrackSegment startSegment)
		{
			for (int i = 0; i < m_segments.Count; ++i)
			{
				if (m_segments[ i ] == startSegment)
				{
					remaining += i; break;
				}
			}
			
			//Loop through all segments in the generated track, anything that is a tunnel after the player has passed
			//that sector is pointless, just remove it.
			for (int i = m_segments.Count; i > remaining; --i)
			{
				//Tunnels should exist in consecutive segments, so as soon as a segment is found that is not a tunnel, we can safely assume we
				//are no longer needing to despawn tracks
				if (m_segments[ i - 1 ].SegmentType != TrackSegment.Type.Tunnel)
				{
					// The first non-tunnel found from the back stops the whole pass.
					return;
				}
				
				// Removing from the back keeps all lower indexes valid, so i - 1 still names the
				// next candidate.
				DespawnSegmentAtIndex( i - 1 );
			}
		}
		
		/// <summary>
		/// The lane is cast to an index into the reference's EndPoints, which picks which lane's
		/// end the new segment starts from.
		/// </summary>
		public void PlaceSegmentAfter(TrackSegment segmentToPlace, TrackSegment reference, TrackPiece.Lane lane)
		{
			PlaceSegment( segmentToPlace.transform, reference.EndPoints[ (int)lane ] );
		}
		
		/// <summary>
		/// Same lane-indexed end point as PlaceSegmentAfter, used for a section instead of a
		/// segment.
		/// </summary>
		public void PlaceSectionAfterSegment( TrackSection sectionToPlace, TrackSegment reference, TrackPiece.Lane lane )
		{
			PlaceSection( sectionToPlace.transform, reference.EndPoints[ (int)lane ] );
		}
		
		/// <summary>
		/// Always removes index 0, letting each emptied section return to its pool, then resets the
		/// counter so new segments are numbered from 0 again.
		/// </summary>
		public void Clear()
		{
			while ( m_segments.Count > 0 )
			{
				DespawnSegmentAtIndex( 0 );
			}
			m_trackLength = 0;
		}
		
		/// <summary>
		/// Despawns from the front up to the first tunnel segment. Without any tunnel it empties
		/// the track, but unlike Clear it leaves m_trackLength as it is.
		/// </summary>
		public void DespawnEverythingBeforeTunnel()
		{
			while ( m_segments.Count > 0 && m_segments[ 0 ].SegmentType != TrackSegment.Type.Tunnel )
			{
				DespawnSegmentAtIndex( 0 );
			}
		}
	    
	    /// <summary>
	    /// Gathers objects and obstacles in any lane within the distance across the segment and its
	    /// neighbours, then banishes the hostile ones. An object carrying more than one of Enemy,
	    /// EnemyAttack or BossMine gets Banish called once per matching component.
	    /// </summary>
	    public void BanishPlaceablesAround( TrackSegment segment, Vector3 position, float distance, bool inFront, bool inBack )
	    {
	        List<TrackObject> objects = new List<TrackObject>();
	        List<TrackObstacle> obstacles = new List<TrackObstacle>();
	        
	        GetObjectsNear( segment, position, distance, TrackPiece.Lane.Any, inFront, inBack, ref objects );
	        GetObstaclesNear( segment, position, distance, TrackPiece.Lane.Any, inFront, inBack, ref obstacles );
	        for ( int i = 0; i < objects.Count; ++i )
	        {
	            Enemy e = objects[ i ].GetComponent<Enemy>();
	            // Unity's component truth test: true only when the component exists and has not
	            // been destroyed.
	            if ( e )
	            {
	                objects[ i ].Banish();
	            }

				//Banish enemy attacks as well
				EnemyAttack ea = objects[ i ].GetComponent<EnemyAttack>();
				if ( ea )
				{
					objects[ i ].Banish();
				}
                //Banish boss mines as well
                BossMine bm = objects[i].GetComponent<BossMine>();
                if ( bm )
                {
                    objects[ i ].Banish();
                }
	        }
	        
	        for ( int i = 0; i < obstacles.Count; ++i )
	        {
	            // Height gap blockers and the three decoration types that AddDecorations creates
	            // are kept; every other obstacle type is banished.
	            if ( obstacles[ i ].m_type != TrackObstacle.Type.HalfHeightGapBlocker && 
					obstacles[ i ].m_type != TrackObstacle.Type.HeightGapBlocker &&
					obstacles[ i ].m_type != TrackObstacle.Type.DecorationNormalEndFall &&
					obstacles [ i ].m_type != TrackObstacle.Type.DecorationNormalToRail &&
					obstacles[ i ].m_type != TrackObstacle.Type.DecorationRailToNormal )
	            {
	                obstacles[ i ].Banish();
	            }
	        }
	    }
	    
	    /// <summary>
	    /// Clears the output list and then fills it in previous, current, next order. Distance is
	    /// compared squared, so a distance of 3 accepts squared offsets up to 9. The dot with world
	    /// forward equals the offset's z, so the front/back split uses world z, not the segment's
	    /// heading. An offset of exactly zero z counts as in front, and both flags false returns
	    /// nothing.
	    /// </summary>
	    public void GetObjectsNear(
			TrackSegment currentSegment, 
			Vector3 charPosition, 
			float distance, 
			TrackPiece.Lane lane, 
			bool inFront, 
			bool inBack, 
			ref List<TrackObject> objects)
	    {
	        objects.Clear();
	        float sqrDist = distance * distance;
	        
	        Vector3 diff;
	        TrackSegment previous = GetPreviousSegment(currentSegment);
	        TrackSegment next = GetNextSegment(currentSegment);
	        
	        //Check the segment prior if it exists
	        if (previous)
	        {
	            for (int i = 0; i < previous.TrackObjects.Count; ++i)
	            {
	                diff = previous.TrackObjects[ i ].transform.position - charPosition;
	                if (diff.sqrMagnitude <= sqrDist)
	                {
	                    float dot = Vector3.Dot(Vector3.forward, diff);
	                    if ((dot < 0 && inBack) || (dot >= 0 && inFront))
	                    {
	                        if (previous.TrackObjects[ i ].m_lane == lane || lane == TrackPiece.Lane.Any)
	                        {
	                            objects.Add(previous.TrackObjects[ i ]);
	                        }
	                    }
	                }
	                
	            }
	        }
	        
	        //Check the current segment
	        for (int i = 0; i < currentSegment.TrackObjects.Count; ++i)
	        {
	            diff = currentSegment.TrackObjects[i].transform.position - charPosition;
	            if (diff.sqrMagnitude <= sqrDist)
	            {
	                float dot = Vector3.Dot(Vector3.forward, diff);
	                if ((dot < 0 && inBack) || (dot >= 0 && inFront))
	                {
	                    if (currentSegment.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
	                    {
	                        objects.Add(currentSegment.TrackObjects[i]);
	                    }   
	                }
	            }
	        }
	        
	        //Check the next segment
	        if (next)
	        {
	            for (int i = 0; i < next.TrackObjects.Count; ++i)
	            {
	                diff = next.TrackObjects[i].transform.position - charPosition;
	                if (diff.sqrMagnitude <= sqrDist)
	                {
	                    float dot = Vector3.Dot(Vector3.forward, diff);
	                    if ((dot < 0 && inBack) || (dot >= 0 && inFront))
	                    {
	                        if (next.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
	                        {
	                            objects.Add(next.TrackObjects[i]);
	                        }
	                    }
	                }
	            }
	        }
	    }
	    
	    /// <summary>
	    /// Searches the same three-segment window, sharing one running best through the helper so
	    /// the result is the nearest across all three. Returns null when nothing qualifies, and on
	    /// ties the earlier segment in the window wins.
	    /// </summary>
	    public TrackObject GetNearestObject(TrackSegment currentSegment, Vector3 charPosition, float distance, TrackPiece.Lane lane, bool inFront, bool inBack)
	    {
	        float sqrDistance = distance * distance;
	        float closestDist = float.MaxValue;
	        TrackObject closestObject = null;
	        
	        //Check the previous segment
	        TrackSegment previousSegment = GetPreviousSegment(currentSegment);
	        TrackSegment nextSegment = GetNextSegment(currentSegment);
	        if (previousSegment)
	        {
	            GetNearestObjectSegmentHelper(previousSegment, charPosition, sqrDistance, lane, inFront, inBack, ref closestDist, ref closestObject);
	        }
	        
	        //Check the current segment
	        GetNearestObjectSegmentHelper(currentSegment, charPosition, sqrDistance, lane, inFront, inBack, ref closestDist, ref closestObject);
	        
	        //Check the next segment
	        if (nextSegment)
	        {
	            GetNearestObjectSegmentHelper(nextSegment, charPosition, sqrDistance, lane, inFront, inBack, ref closestDist, ref closestObject);
	        }        
	        
	        return closestObject;
	    }
	    
	    /// <summary>
	    /// The best is only replaced when the candidate is within range, strictly closer, on the
	    /// right side and in the right lane. closestDist therefore stays at the nearest full match
	    /// found so far.
	    /// </summary>
	    private void GetNearestObjectSegmentHelper(TrackSegment segment, Vector3 charPosition, float sqrDistance, TrackPiece.Lane lane, bool inFront, bool inBack, ref float closestDist, ref TrackObject closestObject)
	    {
            for (int i = 0; i < segment.TrackObjects.Count; ++i)
            {
                Vector3 diff = segment.TrackObjects[i].transform.position - charPosition;
                float curDist = diff.sqrMagnitude;
                if (diff.sqrMagnitude <= sqrDistance && curDist < closestDist)
                {
                    float dot = Vector3.Dot(Vector3.forward, diff);
                    if ((dot < 0 && inBack) || (dot >= 0 && inFront))
                    {
                        if (segment.TrackObjects[i].m_lane == lane || lane == TrackPiece.Lane.Any)
                        {
                            closestDist = curDist;
                            closestObject = segment.TrackObjects[i];
                        }
                    }
                }
            }
	    }
	    
	    /// <summary>
	    /// Mirrors GetObjectsNear over TrackObstacles, using full 3D distance. Unlike the
	    /// nearest-obstacle helper, it applies no active, type-flag or placement checks.
	    /// </summary>
	    public void GetObstaclesNear(
			TrackSegment currentSegment, 
			Vector3 charPosition, 
			float distance, 
			TrackPiece.Lane lane, 
			bool inFront, 
			bool inBack, 
			ref List<TrackObstacle> obstacles)
	    {
	        obstacles.Clear();
	        float sqrDist = distance * distance;
	        
	        Vector3 diff;
	        TrackSegment previous = GetPreviousSegment(currentSegment);
	        TrackSegment next = GetNextSegment(currentSegment);
	        
	        //Check the segment prior if it exists
	        if (previous)
	        {
	            for (int i = 0; i < previous.TrackObstacles.Count; ++i)
	            {
	                diff = previous.TrackObstacles[ i ].transform.position - charPosition;
	                if (diff.sqrMagnitude <= sqrDist)
	                {
	                    float dot = Vector3.Dot(Vector3.forward, diff);
	                    if ((dot < 0 && inBack) || (dot >= 0 && inFront))
	                    {
	                        if (previous.TrackObstacles[ i ].m_lane == lane || lane == TrackPiece.Lane.Any)
	                        {
	                            obstacles.Add(previous.TrackObstacles[ i ]);
	                        }
	                    }
	                }
	            }
	        }
	        
	        //Check the current segment
	        for (int i = 0; i < currentSegment.TrackObstacles.Count; ++i)
	        {
	            diff = currentSegment.TrackObstacles[i].transform.position - charPosition;
	            if (diff.sqrMagnitude <= sqrDist)
	            {
	                float dot = Vector3.Dot(Vector3.forward, diff);
	                if ((dot < 0 && inBack) || (dot >= 0 && inFront))
	                {
	                    if (currentSegment.TrackObstacles[i].m_lane == lane || lane == TrackPiece.Lane.Any)
	                    {
	                        obstacles.Add(currentSegment.TrackObstacles[i]);
	                    }
	                }
	            }
	        }
	        
	        //Check the next segment
	        if (next)
	        {
	            for (int i = 0; i < next.TrackObstacles.Count; ++i)
	            {
	                diff = next.TrackObstacles[i].transform.position - charPosition;
	                if (diff.sqrMagnitude <= sqrDist)
	                {
	                    float dot = Vector3.Dot(Vector3.forward, diff);
	                    if ((dot < 0 && inBack) || (dot >= 0 && inFront))
	                    {
	                        if (next.TrackObstacles[i].m_lane == lane || lane == TrackPiece.Lane.Any)
	                        {
	                            obstacles.Add(next.TrackObstacles[i]);
	                        }
	                    }
	                }
	            }
	        }
        }

        /// <summary>
        /// Passes a zero arc direction, which turns off the angle test. When nothing is found it
        /// returns null, and closestDistance becomes the square root of float.MaxValue, about
        /// 1.8e19.
        /// </summary>
        public TrackObstacle GetNearestObstacle(TrackSegment currentSegment, Vector3 charPosition, float distance, TrackPiece.Lane lane, BitFlags32 typeFlags, out float closestDistance)
        {
            float sqrDistance = distance * distance;
            float closestDist = float.MaxValue;
            TrackObstacle closest = null;
            
            //Check the previous segment
            TrackSegment previousSegment = GetPreviousSegment(currentSegment);
            TrackSegment nextSegment = GetNextSegment(currentSegment);
            if (previousSegment)
            {
                GetNearestObstacleSegmentHelper(previousSegment, charPosition, Vector3.zero, 0.0f, sqrDistance, lane, typeFlags, ref closestDist, ref closest);
            }
            
            //Check the current segment
            GetNearestObstacleSegmentHelper(currentSegment, charPosition, Vector3.zero, 0.0f, sqrDistance, lane, typeFlags, ref closestDist, ref closest);
            
            //Check the next segment
            if (nextSegment)
            {
                GetNearestObstacleSegmentHelper(nextSegment, charPosition, Vector3.zero, 0.0f, sqrDistance, lane, typeFlags, ref closestDist, ref closest);
            }
            
            closestDistance = Mathf.Sqrt(closestDist);
            return closest;
        }

        /// <summary>
        /// arcAngle is in degrees, matching Vector3.Angle's 0 to 180 range. With arcAngle 30, an
        /// obstacle 45 degrees off arcDir is skipped even when it is the closest. On no match the
        /// distance output is the same about 1.8e19 as in GetNearestObstacle.
        /// </summary>
        public TrackObstacle GetNearestObstacleInArc(TrackSegment currentSegment, Vector3 charPosition, Vector3 arcDir, float arcAngle, float distance, TrackPiece.Lane lane, BitFlags32 typeFlags, out float closestDistance)
        {
            float sqrDistance = distance * distance;
            float closestDist = float.MaxValue;
            TrackObstacle closest = null;
            
            //Check the previous segment
            TrackSegment previousSegment = GetPreviousSegment(currentSegment);
            TrackSegment nextSegment = GetNextSegment(currentSegment);
            if (previousSegment)
            {
                GetNearestObstacleSegmentHelper(previousSegment, charPosition, arcDir, arcAngle, sqrDistance, lane, typeFlags, ref closestDist, ref closest);
            }
            
            //Check the current segment
            GetNearestObstacleSegmentHelper(currentSegment, charPosition, arcDir, arcAngle, sqrDistance, lane, typeFlags, ref closestDist, ref closest);
            
            //Check the next segment
            if (nextSegment)
            {
                GetNearestObstacleSegmentHelper(nextSegment, charPosition, arcDir, arcAngle, sqrDistance, lane, typeFlags, ref closestDist, ref closest);
            }
            
            closestDistance = Mathf.Sqrt(closestDist);
            return closest;
        }

        /// <summary>
        /// Filters each obstacle in turn by active state, type bit, placement against lane,
        /// flattened distance, and finally the arc. A zero arcDir disables the arc test.
        /// </summary>
        private void GetNearestObstacleSegmentHelper(TrackSegment segment, Vector3 charPosition, Vector3 arcDir, float arcAngle, float sqrDistance, TrackPiece.Lane lane, BitFlags32 typeFlags, ref float closestDist, ref TrackObstacle closestObstacle)
        {
            if (arcDir != Vector3.zero)
            {
                arcDir.Normalize();
            }
            
            for (int i = 0; i < segment.TrackObstacles.Count; ++i)
            {
                if(!segment.TrackObstacles[i].isActiveAndEnabled)
                {
                    continue;
                }
                
                // The obstacle's type value is used as the bit index, so typeFlags must have that
                // bit set for the type to be considered.
                if(!typeFlags.isIndexSet((int)segment.TrackObstacles[i].m_type))
                {
                    continue;
                }
                
                // For the double placements only the obstacle's own lane is tested, not the
                // requested one; for example, DoubleLeft is dropped when it sits in the Right
                // lane. Single must match the requested lane exactly, while Triple and unlisted
                // placements always pass.
                if (lane != TrackPiece.Lane.Any)
                {
                    switch (segment.TrackObstacles[i].m_placement)
                    {
                        case TrackObstacle.Placement.DoubleLeft:
                            if (segment.TrackObstacles[i].m_lane == TrackPiece.Lane.Right)
                            {
                                continue;
                            }
                            break;
                        case TrackObstacle.Placement.DoubleRight:
                            if (segment.TrackObstacles[i].m_lane == TrackPiece.Lane.Left)
                            {
                                continue;
                            }
                            break;
                        case TrackObstacle.Placement.DoubleSides:
                            if (segment.TrackObstacles[i].m_lane == TrackPiece.Lane.Middle)
                            {
                                continue;
                            }
                            break;
                        case TrackObstacle.Placement.Single:
                            if (segment.TrackObstacles[i].m_lane != lane)
                            {
                                continue;
                            }
                            break;
                        
                        //Fall down to return triple if needed.
                        case TrackObstacle.Placement.Triple:
                        default:
                            break;
                    }
                }
                
                Vector3 diff = segment.TrackObstacles[i].transform.position - charPosition;
                // Height is dropped, so an obstacle above or below the character is measured only
                // by its ground distance.
                diff.y = 0.0f;
                float sqrMag = diff.sqrMagnitude;
                if (sqrMag <= sqrDistance && sqrMag < closestDist)
                {
                    if(arcDir != Vector3.zero)
                    {
                        // Unlike the distance above, the angle uses the unflattened offset, so
                        // height does affect the arc test.
                        Vector3 checkDir = segment.TrackObstacles[i].transform.position - charPosition;
                        float angle = Vector3.Angle(checkDir, arcDir);
                        if(angle > arcAngle)
                        {
                            continue;
                        }
                    }
                
                    closestObstacle = segment.TrackObstacles[i];
                    closestDist = sqrMag;
                }
            }
        }
	    
	    /// <summary>
	    /// Visits every object on every live segment. Each object with a Visitable component
	    /// receives the one shared visitor, whose handlers set it active exactly when revealing is
	    /// true. Passing false therefore hides springs, dashpads and dashpad-type power-ups.
	    /// </summary>
	    public void HideObjectsWhenDashing(bool revealing)
	    {
	        for (int j = 0; j < m_segments.Count; ++j)
	        {
	            for (int i = 0; i < m_segments[j].TrackObjects.Count; ++i)
	            {
	                GameObject go = m_segments[j].TrackObjects[i].gameObject;
	                Visitable v = go.GetComponent( typeof( Visitable ) ) as Visitable;
	                if ( v != null )
	                {
	                    m_hideVisitor.Revealing = revealing;
	                    v.Accept( m_hideVisitor );
	                }
	            }
	        }
	    }
	    
		/// <summary>
		/// Decorators are cloned before any segment exists, so CreateNextSegmentLike can position
		/// them from the first segment on.
		/// </summary>
		void Start() 
		{
	        LoadDecorators();

	        m_hideVisitor = new HideVisitor();
	        m_hideVisitor.AddVisitor( typeof( Spring ), HideSpring );
	        m_hideVisitor.AddVisitor( typeof( Dashpad ), HideDashpad );
	        m_hideVisitor.AddVisitor( typeof( PowerUp ), HidePowerup );
		}
		
		/// <summary>
		/// Each assigned prefab is replaced by a hidden instance parented to the track, and from
		/// then on the field refers to that instance. Unassigned decorators stay null and are
		/// skipped everywhere else.
		/// </summary>
		private void LoadDecorators()
		{
			if (m_startDecorator != null) 
			{
				m_startDecorator = GameObject.Instantiate( m_startDecorator ) as GameObject;
				m_startDecorator.transform.parent = transform;
				m_startDecorator.SetActive( false );
			}
			if (m_endDecorator != null)
			{
				m_endDecorator = GameObject.Instantiate( m_endDecorator ) as GameObject;
				m_endDecorator.transform.parent = transform;
				m_endDecorator.SetActive( false );
			}
		}
	    
	    /// <summary>
	    /// One instance is reused for every object; HideObjectsWhenDashing sets Revealing before
	    /// each Accept so the handlers can read it.
	    /// </summary>
	    private class HideVisitor : Visitor
	    {
	        public bool Revealing { get; set; }
	    }
	    
	    /// <summary>
	    /// Spring is shown when revealing and hidden otherwise.
	    /// </summary>
	    private void HideSpring( Visitable element, Visitor visitor ) 
	    { 
	        Spring spring = element as Spring;
	        spring.gameObject.SetActive( ( visitor as HideVisitor ).Revealing );
	    }
	    /// <summary>
	    /// Same rule for dashpads: active equals Revealing.
	    /// </summary>
	    private void HideDashpad( Visitable element, Visitor visitor ) 
	    { 
	        Dashpad pad = element as Dashpad;
	        pad.gameObject.SetActive( ( visitor as HideVisitor ).Revealing );
	    }
	    
	    /// <summary>
	    /// Only dashpad-type power-ups are toggled; other power-ups keep their current state.
	    /// </summary>
	    private void HidePowerup( Visitable element, Visitor visitor )
	    {
	        PowerUp powerup = element as PowerUp;
	        if ( powerup.PowerUpType == PowerUp.Type.Dashpad )
	        {
	            powerup.gameObject.SetActive( ( visitor as HideVisitor ).Revealing );
	        }
	    }
		
		/// <summary>
		/// Takes a segment from the "PooledSegment" pool, resets it, and parents it under the
		/// track. It is named "&lt;number&gt;-&lt;template prefix&gt;-&lt;section name&gt;"; for
		/// example, with counter 7 and template "Curve-02" it becomes "7-Curve-&lt;section&gt;".
		/// The template name must contain '-', otherwise Substring receives -1 and throws. It also
		/// requires at least one section.
		/// </summary>
		private TrackSegment SpawnSegment(TemplateSection section, TemplateSegment template)
		{
			GameObject go = TrackResourcesManager.TrackPools.Spawn( TrackResourcesManager.TrackPools.GetPool( "PooledSegment" ) );
			TrackSegment newSegment = go.GetComponent<TrackSegment>();
			
			//Reset the transform on the new segment, and ensure it is parented 
			Transform t = newSegment.transform;
			// Clears leftover pooled state; the later placement overwrites the position and
			// rotation anyway.
			t.position = Vector3.zero;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.parent = transform;
			newSegment.name = string.Format( "{0}-{1}-{2}", m_trackLength.ToString(), template.name.Substring(0, template.name.IndexOf('-') ), section.name );
			newSegment.SegmentNumber = m_trackLength;
			
			//add it to the section for ownership purposes
			m_sections[ m_sections.Count - 1 ].Segments.Add( newSegment );
			newSegment.Section = m_sections[ m_sections.Count - 1 ];
			
			return newSegment;
		}
		
		/// <summary>
		/// Takes the end point's position and rotation, but the height always comes from the
		/// track's own transform.
		/// </summary>
		private void PlaceSection(Transform section, LightweightTransform endPoint )
		{
			Vector3 pos = endPoint.Location;
			pos.y = transform.position.y;
			
			Transform section_t = section.transform;
			section_t.position = pos;
			section_t.rotation = endPoint.Orientation;
		}

		private void PlaceSegment(Transform segment, LightweightTransform endPoint)
		{
			Vector3 pos = endPoint.Location;
			pos.y = transform.position.y; //This helps the track objects to be in the middle of the track instead of floating along the endpoints
			segment.transform.position = pos;
			segment.transform.rotation = endPoint.Orientation;
		}
	    
	    /// <summary>
	    /// Handles each of the three lane indexes, doing nothing for the first segment, which has
	    /// no previous one. The first matching case wins for each lane. If the level rises from a
	    /// non-rail piece, an end-fall decoration is added to the previous segment at that lane's
	    /// end. Leaving a rail adds rail-to-normal, and entering one adds normal-to-rail, both on
	    /// the new segment. When not blocking, it waits one fixed update after each addition.
	    /// </summary>
	    private IEnumerator AddDecorations(TrackSegment segment, bool blocking)
	    {
	        //Find what is needed by comparing what the new segment has with the old segment
	        TrackSegment previous = GetPreviousSegment(segment);
	        for (int i = 0; i < 3; ++i)
	        {
	            int diff = 0;
	            if (previous != null)
	            {
	                diff = segment.DiffLevelWithPrevious(previous, i);
	            }
	            else
	            {
	                continue;
	            }
	            // This case takes precedence, so a level rise from a normal piece onto a rail adds
	            // only the end-fall decoration and not the normal-to-rail one.
	            if (diff > 0 && !previous.Pieces[i].IsRail)
	            {
	                // The offset is the lane's end point relative to the previous segment's
	                // origin, placing the decoration at that segment's far edge.
	                previous.AddObstacleByParametersOnRuntime            
	                (
	                    TrackObstacle.Type.DecorationNormalEndFall, 
	                    TrackObstacle.Placement.Single, 
	                    (TrackPiece.Lane)i, 
	                    previous.EndPoints[i].Location - previous.transform.position, 
	                    previous.Pieces[i]
	                );
	                if (!blocking) yield return new WaitForFixedUpdate();
	            }
				else if ( previous.Pieces[i].IsRail && !segment.Pieces[i].IsRail ) {
					segment.AddObstacleByParametersOnRuntime
					(
						TrackObstacle.Type.DecorationRailToNormal,
						TrackObstacle.Placement.Single,
						(TrackPiece.Lane)i,
						segment.Pieces[i].transform.localPosition,
						segment.Pieces[i]
					);
	                if (!blocking) yield return new WaitForFixedUpdate();
				}
				else if ( !previous.Pieces[i].IsRail && segment.Pieces[i].IsRail ) {
					segment.AddObstacleByParametersOnRuntime
						(
						 TrackObstacle.Type.DecorationNormalToRail,
						 TrackObstacle.Placement.Single,
						 (TrackPiece.Lane)i,
						 segment.Pieces[i].transform.localPosition,
						 segment.Pieces[i]
						 );
	                if (!blocking) yield return new WaitForFixedUpdate();
				}
	        }
	    }
	    
	    /// <summary>
	    /// Applies the same three conditions as AddDecorations without adding anything, so the two
	    /// must change together. Returns true at the first qualifying lane, and false when there is
	    /// no previous segment.
	    /// </summary>
	    private bool AreDecorationsNeeded(TrackSegment segment)
	    {
	        //Find what is needed by comparing what the new segment has with the old segment
	        TrackSegment previous = GetPreviousSegment(segment);
	        for (int i = 0; i < 3; ++i)
	        {
	            int diff = 0;
	            if (previous != null)
	            {
	                diff = segment.DiffLevelWithPrevious(previous, i);
	            }
	            else
	            {
	                continue;
	            }
	            if (
					( diff > 0 && !previous.Pieces[i].IsRail ) 
					|| 
					( previous.Pieces[i].IsRail && !segment.Pieces[i].IsRail ) || ( !previous.Pieces[i].IsRail && segment.Pieces[i].IsRail )
				)
				{
					return true;
	            }
	        }
			
			return false;
	    }
	}
}
