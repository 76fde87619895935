/*
 * Puts a serialized set of main-track movement parameters on a GameObject.
 */
using UnityEngine;

namespace SonicDash.Player.Components
{
	public class MainTrackMovementControllerParametersOverride : MonoBehaviour
	{
		[SerializeField]
		public MainTrackMovementControllerParameters m_mainTrackMovementParameters;
	}
}
