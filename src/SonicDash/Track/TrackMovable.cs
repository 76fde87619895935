/*
 * Moves an object along the track toward or past the running character once the character comes
 * within an activation distance. Initialize builds a TrackRunner from the track two parents up and
 * the placeable's lane, and FixedUpdate then steps it each physics tick. Enemies also need
 * HaveConfirmation set before they start moving. While the object moves, it hands its placeable
 * from segment to segment as it crosses them. It also reports whether the gap to the character is
 * growing. Clear drops the runner, so Initialize must run again before reuse.
 */
using SonicDash.Objects;
using SonicDash.Player;
using SonicDash.Utils;
using UnityEngine;

namespace SonicDash.Track
{
	public class TrackMovable : MonoBehaviour
	{
		[SerializeField]
		SpeedDescriptor m_speedDescriptor;
		[SerializeField]
		float m_activationDistance = -1.0f;

		public SpeedDescriptor SpeedDescriptor
		{
			get { return m_speedDescriptor; }
			set { m_speedDescriptor = value; }
		}
		public float ActivationDistance
		{
			get { return m_activationDistance; }
			set { m_activationDistance = value; }
		}
		public bool IsMovingAwayFromCharacter { get; set; }
		public bool HaveConfirmation { get; set; }

		TrackPlaceable m_placeable;
		bool m_active = false;
		TrackRunner m_trackRunner;
		Track m_track;
		float m_squaredDistanceToActivate = 0;
		float m_squaredPreviousDistance = float.PositiveInfinity;
		TrackSegment m_previousSegment = null;

		Enemy m_enemy;
		
		bool m_forceStop = false;

		Rigidbody m_rigidBody;

		private void Awake()
		{
			m_enemy = GetComponent<Enemy>();
			m_speedDescriptor = GetComponent<SpeedDescriptor>();
			m_placeable = GetComponent<TrackPlaceable>();
		}

		/// <summary>
		/// Initialize must be called after the object is parented under the track's hierarchy,
		/// since it reads transform.parent.parent. It resets activation so a reused object waits
		/// for the character again.
		/// </summary>
		public void Initialize(TrackPiece.Lane lane)
		{
			m_active = false;
			m_previousSegment = null;
			m_rigidBody = GetComponent<Rigidbody>();
			m_track = transform.parent.parent.GetComponent<Track>();

			// Distances are compared squared to avoid square roots: an activation distance of 10
			// becomes 100. The default of -1 squares to 1.
			m_squaredDistanceToActivate = Mathf.Pow(m_activationDistance, 2);
			m_trackRunner = new TrackRunner(m_track, m_placeable.m_lane, transform.position, m_speedDescriptor, null, null, 0f);

			m_trackRunner.RecalculatePosition(m_track, transform.position, lane);
		}

		public void ForceActivate()
		{
			m_active = true;
		}

		public void Clear()
		{
			m_trackRunner = null;
			m_active = false;
			m_speedDescriptor.ResetProgress();
		}

		/// <summary>
		/// Only lowers the distance, so calling it with a larger value than the current one has no
		/// effect.
		/// </summary>
		public void EnforceMaxActivationDistance(float maxDistance)
		{
			if(m_activationDistance > maxDistance)
			{
				m_activationDistance = maxDistance;
			}
		}

		public void ForceStop()
		{
			m_forceStop = true;
		}

		/// <summary>
		/// Reset is a Unity message, sent when the component is added or reset in the editor.
		/// </summary>
		void Reset()
		{
			m_forceStop = false;
			m_speedDescriptor = GetComponent<SpeedDescriptor>();
		}

		void Start()
		{
			m_squaredDistanceToActivate = Mathf.Pow(m_activationDistance, 2);
			IsMovingAwayFromCharacter = false;
			m_forceStop = false;
			m_track = transform.parent.parent.GetComponent<Track>();
		}

		private void OnEnable()
		{
			m_forceStop = false;
			// Registration here is paired with unregistration in OnDisable, so only enabled
			// objects receive ResetToOrigin.
			HLEventDispatch.RegisterInterest("ResetToOrigin", this);
		}

		private void OnDisable()
		{
			m_forceStop = false;
			HLEventDispatch.UnregisterInterest("ResetToOrigin", this);
		}

		void FixedUpdate()
		{
			if (m_forceStop)
				return;

			if (TracksManager.Instance == null || TracksManager.Instance.IsRunning == false)
				return;

			if (Team.Instance == null || Team.Instance.CurrentCharacter == null)
				return;

			Vector3 diff = transform.position - Team.Instance.CurrentCharacter.transform.position;
			// When inactive, an enemy that is in range calls DistanceActivated on every tick until
			// something sets HaveConfirmation. Only then does it activate and snap its runner to
			// the nearest lane. Non-enemies activate at once.
			if(m_active == false)
			{
				if(diff.sqrMagnitude < m_squaredDistanceToActivate)
				{
					if(m_enemy != null)
					{
						if(HaveConfirmation == false)
						{
							m_enemy.DistanceActivated();
						}
						else
						{
							m_active = true;
							m_trackRunner.RecalculatePosition(m_track, transform.position, TrackPiece.Lane.Any);
						}
					}
					else
					{
						m_active = true;
						m_trackRunner.RecalculatePosition(m_track, transform.position, TrackPiece.Lane.Any);
					}
				}
			}
			else
			{
				// Confirmation is consumed as soon as the object is active, so the next activation
				// needs a new one.
				HaveConfirmation = false;
				if (Team.Instance.CurrentCharacter.MainTrackMovementController.IsDeadState)
					return;

				m_speedDescriptor.IncreaseProgress(Time.fixedDeltaTime);

				m_trackRunner.Update(transform.position);

				// A Rigidbody is moved through MovePosition so physics sees the motion. Without
				// one, the transform is set directly.
				if(m_rigidBody != null)
                {
					m_rigidBody.MovePosition(m_trackRunner.Position);
				}
                else
                {
					transform.position = m_trackRunner.Position;
				}
				

				var currentSegment = m_trackRunner.GetCurrentSegment();
				// m_previousSegment is null just after Initialize, so the first active tick only
				// records the segment. Later ticks transfer the placeable when the runner enters a
				// different, non-null segment.
				if (m_previousSegment != null && m_previousSegment != currentSegment && currentSegment != null)
				{
					TrackSegment.TransferPlaceable(m_previousSegment, currentSegment, m_placeable);
				}
				m_previousSegment = currentSegment;
			}

			// m_squaredPreviousDistance starts at infinity, so the first tick always reports not
			// moving away.
			if (diff.sqrMagnitude > m_squaredPreviousDistance)
			{
				IsMovingAwayFromCharacter = true;
			}
			else
			{
				IsMovingAwayFromCharacter = false;
			}
			m_squaredPreviousDistance = diff.sqrMagnitude;
		}

		void Event_ResetToOrigin(Matrix4x4 resetTransform)
		{
			if (gameObject.activeInHierarchy)
			{
				m_trackRunner.RecalculatePosition(transform.position);
			}
		}
	}
}
