/*
 * Holds the tuning values for main-track movement: lane changes, jumps, rolling, rails, springs,
 * death reactions, the intro and revive. The class is data only and has no logic of its own. Unity
 * serializes it inline wherever it is declared as a field, so its values are edited in the
 * Inspector. Field initializers supply the defaults until something is serialized over them.
 */
using System;
using static SonicDash.Utils.SpeedDescriptor;
using UnityEngine;

namespace SonicDash.Player.Components
{
	/// <summary>
	/// Without Serializable, Unity would not store this plain class inside a component such as
	/// MainTrackMovementControllerParametersOverride.
	/// </summary>
	[Serializable]
	public class MainTrackMovementControllerParameters
	{
		[SerializeField]
		public AnimationCurve m_laneChangeRatio;

		[SerializeField]
		public AnimationCurve m_jumpingHeight;

		[SerializeField]
		public AnimationCurve m_slamSpeed;

		[SerializeField]
		public AnimationCurve m_rollingSpeedMultiplier;

		[SerializeField]
		public AnimationCurve m_dashpaddingSpeedMultiplier;

		[SerializeField]
		public float m_fallingAcceleration = 50f;

		[SerializeField]
		public float m_rollUnderAssistTime = 1f;

		[SerializeField]
		public float m_rollEnemyInvulnerabilityGraceTime = 1f;

		/// <summary>
		/// Height limit under which a lane change is allowed; the default is 0.2.
		/// </summary>
		[SerializeField]
		public float m_laneChangeAcceptableHightLimit = 0.2f;

		[SerializeField]
		public float m_jumpHeight = 2f;

		[SerializeField]
		public AnimationCurve m_postEventAcceleration;

		[SerializeField]
		public AnimationCurve m_jumpGradientMultiplier;

		[SerializeField]
		public float m_deathReboundZVelocity;

		[SerializeField]
		public AnimationCurve m_deathReboundVelocityY;

		[SerializeField]
		public AnimationCurve m_deathTripVelocityY;

		[SerializeField]
		public float m_deathTripZVelocitySpeedMultiplier = 0.5f;

		[SerializeField]
		public float m_deathFallTime = 2f;

		/// <summary>
		/// Defaults to true, so trips are replaced with soft hits unless this is turned off.
		/// </summary>
		[SerializeField]
		public bool m_replaceTripWithSofthit = true;

		[SerializeField]
		public float m_groundIntersectionTolerance = 1f;

		[SerializeField]
		public AnimationCurve m_laneChangeRatioRails;

		[SerializeField]
		public float m_railsSpeedMultiplier = 1f;

		[SerializeField]
		public AnimationCurve m_railsLaneChangeJumpHeight;

		/// <summary>
		/// The Range attributes in this block only clamp the Inspector slider; code that assigns
		/// these public fields directly is not limited.
		/// </summary>
		[Range(0f, 199f)]
		[SerializeField]
		public float m_jumpToRailsArcHeightAboveRails = 4f;

		/// <summary>
		/// The slider floor of 1 keeps the Inspector from setting a multiplier below normal
		/// gravity.
		/// </summary>
		[Range(1f, 20f)]
		[SerializeField]
		public float m_jumpToRailsGravityMultiplier = 10f;

		[Range(0f, 199f)]
		[SerializeField]
		public float m_springJumpArcHeight = 15f;

		[Range(1f, 20f)]
		[SerializeField]
		public float m_springJumpGravityMultiplier = 5f;

		[SerializeField]
		[Range(1f, 20f)]
		public float m_dashFixedJumpGravityMultiplier = 5f;

		[SerializeField]
		public float m_minTimeBetweenRollStreaks = 1f;

		/// <summary>
		/// A whole count; the default streak is three rolls.
		/// </summary>
		[SerializeField]
		public int m_numRollsPerRollStreak = 3;

		[SerializeField]
		public float m_introSpeedMultiplier = 0.5f;

		[SerializeField]
		public float m_deathLyingOnTrackDelay = 1f;

		[SerializeField]
		public AnimationCurve m_animatedReviveHorizontalMovement;

		/// <summary>
		/// SpeedHolder is resolved through the static import of SpeedDescriptor at the top of the
		/// file.
		/// </summary>
		[SerializeField]
		public SpeedHolder m_speedMultiplierOnRevive;
	}
}
