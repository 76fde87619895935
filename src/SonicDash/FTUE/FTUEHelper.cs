/*
 * Wrappers for callbacks that start a free run, reset FTUE tutorials to their initial state, or
 * skip them all.
 */
using UnityEngine;
using SonicDash;

namespace SonicDash.FTUE
{
	public class FTUEHelper : MonoBehaviour
	{
	    public void StartGame()
	    {
			GameFlow.Instance.GameStartSelected(Constants.RunType.FreeRun);
	    }

		public void ResetFTUETutorials()
		{
			FTUEManager.Instance.ResetFTUETutorials();
		}

		public void SkipFTUE()
		{
			FTUEManager.Instance.SkipFTUETutorials();
		}
	}
}
