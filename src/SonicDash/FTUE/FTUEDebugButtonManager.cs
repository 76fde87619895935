/*
 * Debug button hook: a click re-activates the chosen phase mask and clears those phases'
 * completion.
 */
using UnityEngine;
using SonicDash.Utils;

namespace SonicDash.FTUE
{
	public class FTUEDebugButtonManager : MonoBehaviour
	{
		[SerializeField]
		[BitMask(typeof(FTUEManager.Phase))]
		int m_phaseToReset;

		public void Click()
		{
			FTUEManager.Instance.DebugResetPhases(m_phaseToReset);
		}

	}
}
