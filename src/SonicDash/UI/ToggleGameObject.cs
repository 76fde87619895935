/*
 * Flips this GameObject's active state, basing the new state on activeInHierarchy rather than
 * activeSelf.
 */
using UnityEngine;

namespace SonicDash.UI
{
	public class ToggleGameObject : MonoBehaviour
	{
		public void Toggle()
		{
			gameObject.SetActive(!gameObject.activeInHierarchy);
		}
	}
}
