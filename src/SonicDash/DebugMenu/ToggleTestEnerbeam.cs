/*
 * Debug handler whose Toggle acts only when a PowerUpManager instance exists, and then only calls
 * the label refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;

namespace SonicDash.DebugMenu
{
	public class ToggleTestEnerbeam : MonoBehaviour 
	{
        [SerializeField]
        private PropertyReference m_buttonText = null;

		[SerializeField]
		public bool m_debugInvincible = false;


		public void Toggle()
		{
			if (MonoSingleton<PowerUpManager>.Instance)
			{
                UpdateButtonText();
			}
		}

		private void UpdateButtonText()
		{
		}
	}
}
