using UnityEngine;

namespace SonicDash
{
	public class ShowIfDev : MonoBehaviour {

		// Use this for initialization
		void Awake () {
			gameObject.SetActive(false);
		}
	}
}
