/*
 * Gives an object placed on the track the per-instance operations it needs while placed and when
 * removed. Awake caches optional TrackMovable, Spring, Enemy and PowerUp components, and the other
 * methods act only on whichever of these exist. Despawn clears those components and then hands the
 * object back to the pool that matches its kind. The remaining methods copy movement settings and
 * a lane from an original placeable, strip the visual model, or move the object by a hang offset
 * or onto its spline.
 */
using System;
using System.Collections;
using UnityEngine;
using SonicDash.Objects;
using SonicDash.Splines;
using SonicDash.Utils;

namespace SonicDash.Track
{	
	public class TrackPlaceable : MonoBehaviour
	{
		[SerializeField]
		public Vector3 m_enerbeamAnchorPoint	= Vector3.zero;
		
		[SerializeField]
		public TrackPiece.Lane m_lane;			
		
		[SerializeField]
		public bool m_laneValid;		
		
		[SerializeField]
		public float m_enerbeamAngle;	
		
		[SerializeField]
		public BaseSpline m_spline;
		
		private TrackMovable m_movable;		
		
		private Spring m_spring;	
		
		private Enemy m_enemy;	
		
		private PowerUp m_powerup;
		
		private void Awake()
		{	
			// Any of these four lookups can yield null; every later use in this class except
			// CopyMovability's original-present branch checks for null first.
			m_movable 	= GetComponent<TrackMovable>();
			m_spring 	= GetComponent<Spring>();
			m_enemy 	= GetComponent<Enemy>();
			m_powerup	= GetComponent<PowerUp>();
		}
				
		public void Banish()
		{
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Each optional component is cleared before the object goes back to its pool, so a reused
		/// instance does not carry over state from its previous placement.
		/// </summary>
		public void Despawn()
		{
			if (m_movable != null)
			{
				m_movable.Clear();
			}
			
			if (m_spring != null)
			{
				Spring.Despawn(m_spring, TrackResourcesManager.ObjectPools);
			}
			
			if (m_enemy != null)
			{
				m_enemy.Clear();
			}
			
			if (m_powerup != null && m_powerup.PowerUpType == PowerUp.Type.RedStarRing)
			{
				// A Red Star Ring that is still active when despawned was never collected, so it
				// is counted as missed; the manager is notified whether or not it was collected.
				if(m_powerup.gameObject.activeSelf == true)
				{
					MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RSRMissedAprox, 1L);
				}
				MonoSingleton<PowerUpManager>.Instance.RSRDespawned();
			}
			
			// Obstacle Pooling...
			if (this as TrackObstacle != null)
			{
				TrackResourcesManager.TrackPools.Despawn(gameObject);
			}
			else
			{
				TrackResourcesManager.ObjectPools.Despawn(gameObject);
			}
		}
		
		/// <summary>
		/// If either descriptor cannot be found on its object, this movable is disabled and nothing
		/// is copied. Otherwise the enabled flag, a deep copy of the speed settings and the
		/// activation distance are copied, and the movable is re-initialised for any lane.
		/// </summary>
		public void CopyMovability(TrackMovable originalMovable)
		{
			if(originalMovable != null)
			{
				originalMovable.SpeedDescriptor =  originalMovable.SpeedDescriptor ?? originalMovable.GetComponent<SpeedDescriptor>();
				m_movable.SpeedDescriptor = m_movable.SpeedDescriptor ?? m_movable.GetComponent<SpeedDescriptor>();
				if(originalMovable.SpeedDescriptor == null)
				{
					m_movable.enabled = false;
					return;
				}
				if(m_movable.SpeedDescriptor == null)
				{
					m_movable.enabled = false;
					return;
				}
				
				m_movable.enabled = originalMovable.enabled;
				Utilities.DeepCopy(originalMovable.SpeedDescriptor, m_movable.SpeedDescriptor);
				
				m_movable.ActivationDistance = originalMovable.ActivationDistance;
				
				m_movable.Initialize(TrackPiece.Lane.Any);
			}
			else if(m_movable != null)
			{
				m_movable.enabled = false;
			}
		}
		
		/// <summary>
		/// When the original can sit in any lane, the lane comes from the sign of this object's
		/// local x, so x = -1.5 gives Left, 2 gives Right and exactly 0 gives Middle.
		/// </summary>
		public void SetLaneLike(TrackPlaceable original)
		{
			if (original.m_lane == TrackPiece.Lane.Any)
			{
				if (transform.localPosition.x < 0f)
				{
					m_lane = TrackPiece.Lane.Left;
				}
				else if (transform.localPosition.x > 0f)
				{
					m_lane = TrackPiece.Lane.Right;
				}
				else
				{
					m_lane = TrackPiece.Lane.Middle;
				}			
			}
			else
			{
				m_lane = original.m_lane;
			}
		}
		
		public void RemoveModel()
		{
			// Children are removed from the last index down, so removing one does not shift the
			// indices still to be visited.
			for (int i = transform.childCount - 1; i >= 0; i--) 
			{
				DestroyImmediate(transform.GetChild(i).gameObject);
			}
			Collider[] cs = GetComponents<Collider>();
			for (int i = 0; i < cs.Length; i++) 
			{
				DestroyImmediate(cs[i]);
			}
			Rigidbody[] rbs = GetComponents<Rigidbody>();
			for (int i = 0; i < rbs.Length; i++) 
			{
				DestroyImmediate(rbs[i]);
			}
		}
		
		public void UpdateHangPosition(float hangDistance)
		{
			// The downward vector is rotated about the z axis by the beam angle, so with distance
			// 2 an angle of 0 gives an offset of (0, -2, 0) and 90 gives (2, 0, 0). The offset is
			// added, so repeated calls keep moving the object.
			Vector3 hangOffSet = Quaternion.AngleAxis(m_enerbeamAngle, Vector3.forward)*-(Vector3.up*hangDistance);
			transform.localPosition += hangOffSet;
		}
		
		public void RotateIfNeeded()
		{
			if(m_spline == null)
			{
				return;
			}
			BaseSpline.SplinePosition sp = m_spline.FindAdjacentPointOnSpline(transform.position, Vector3.forward);
			if(!sp.m_valid)
			{
				return;
			}
			TrackObstacle asTrackObstacle = this as TrackObstacle;
			TrackObject asTrackObject = this as TrackObject;
			// Only Trap and Low obstacles, and objects carrying a Dashpad or BossMine, are snapped
			// to the spline's position and rotation; all other placeables keep their transform.
			if((asTrackObstacle != null && (asTrackObstacle.m_type == TrackObstacle.Type.Trap || asTrackObstacle.m_type ==  TrackObstacle.Type.Low))
				|| (asTrackObject != null && ((asTrackObject.GetComponent<Objects.Dashpad>() != null) || (asTrackObject.GetComponent<Objects.BossMine>() != null))))
			{
				Vector3 position= Vector3.zero;
				Quaternion rotation = Quaternion.identity;
				BaseSpline.GetTransform(ref position, ref rotation, sp, false);
				transform.position = position;
				transform.rotation = rotation;
			}
		}
		
		/// <summary>
		/// Destroys this object after waiting one frame.
		/// </summary>
		private IEnumerator DelayedDestroy()
		{
			yield return null;
			DestroyImmediate(gameObject);
		}		
	}
}
