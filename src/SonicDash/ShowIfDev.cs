/*
 * Keeps its object active only in development builds and deactivates it at Awake otherwise.
 */
using UnityEngine;

namespace SonicDash
{
	public class ShowIfDev : MonoBehaviour {

		// Use this for initialization
		void Awake () {
			gameObject.SetActive(HLBuildConfiguration.Current == HLBuildConfiguration.Build.Development);
		}
	}
}
