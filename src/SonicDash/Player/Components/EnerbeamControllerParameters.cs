using UnityEngine;

namespace SonicDash.Player.Components
{
	/// <summary>
	/// Plain serialisable settings block; the same values can be set per object through
	/// EnerbeamControllerParametersOverride.
	/// </summary>
	[System.Serializable]
	public class EnerbeamControllerParameters
	{
		[SerializeField]
		public GameObject m_enerbeamWhipModel;						// model for enerbeam whip.

		[SerializeField]
		public float m_enerbeamSpeedMultiplier = 1.4f;				// multiplier on all speeds when on enerbeam.

		[SerializeField]
		public float m_enerbeamHangingDistance = 3.0f;

		[SerializeField]
		public float m_enerbeamHangingBehindDistance = 3.0f;

		[SerializeField]
		[Tooltip("Length of enerbeam track with no upgrade points.")]
		public int m_enerbeamMinLength = 5;							// minimum amount of beam section on track

		/// <summary>
		/// Track length is m_enerbeamMinLength plus this per upgrade point, e.g. 5 + 3 points * 1 =
		/// 8 sections.
		/// </summary>
		[SerializeField]
		[Tooltip("Extra sections added to an enerbeam track for each upgrade point.")]
		public int 	m_enerbeamExtraLengthPerLevel = 1;				// extra sections per enerbeam level

		[Tooltip("How long the player runs before jumping to the enerbeam")]
		[SerializeField]
		public float m_enerbeamLaunchTime = 1.0f;					// Length of time player ejected from track

		[SerializeField]
		[Tooltip("How fast the player is pulled up to the enerbeam once they jump")]
		public float m_enerbeamLaunchPull = 1.0f;					// strength of pull when being lifted onto enerbeam

		[SerializeField]
		[Tooltip("How much the additional length of the enerbear whip causes drag ( on launch onto enerbeam)")]
		public float m_enerbeamLaunchWhipLengthDragFactor = 1.0f;	// factor applied to drag due to whip length.

		/// <summary>
		/// The inspector limits this to 0 to 5; 0 makes tilt input have no effect.
		/// </summary>
		[SerializeField]
		[Range(0.0f, 5.0f)]
		[Tooltip("Multiplier applied to the device's tilt when used for enerbeam control")]
		public float m_enerbeamTiltSensitivity = 1.5f;				// how sensitive is enerbeam to user input ( from accel or touch)

		[SerializeField]
		[Tooltip("Maximum angle applied to player on enerbeam when tilting the screen.")]
		public float m_enerbeamMaxAngle = 60.0f;					// maximum angle applied to player's rotation

		[SerializeField]
		[Tooltip("Multiplier applied to pull from user controls on enerbeam")]
		public float m_enerbeamUserPull = 1.0f;						// amount of pull in enerbeam due to user controls

		[SerializeField]
		public float m_enerbeamCharacterRotationFactor = 1.0f;		// amount character model is rotated on enerbeam ( for visual effect only)

		[SerializeField]
		public float m_enerbeamCharacterRotationSmoothing = 0.1f;	// how quickly the character model moves to the enerbeam when x position changes

		/// <summary>
		/// Distance within which helpers start being pulled toward the node.
		/// </summary>
		[SerializeField]
		public float m_enerbeamMagnetRange = 10.0f;					// helper magnets radius - that is the max distance from a helper that we start
		[SerializeField]
		public float m_enerbeamMagnetAttractionTime = 0.4f;			// the time it takes for all the helpers to travel to the node position

		[SerializeField]
		public float m_enerbeamAirResistance = 0.4f;
	}


	/// <summary>
	/// Holds a full EnerbeamControllerParameters set on a scene object so those values can be set
	/// there instead.
	/// </summary>
	public class EnerbeamControllerParametersOverride : MonoBehaviour
	{
		[SerializeField]
		public EnerbeamControllerParameters m_enerbeamParameters;
	}
}
