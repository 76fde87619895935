/*
 * Debug button that flips the shared debug invincibility flag in the default character parameters
 * and labels itself with the result.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash.Player;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleInvincibilityHandler : MonoBehaviour
	{
		[DefaultPropertyValue("Invincibility: OFF")]
		public string ButtonText { get; set; }
		
		public void Toggle ()
		{
			MonoSingleton<CharacterDefaultParameters>.Instance.m_characterParameters.m_debugInvincible =
			!MonoSingleton<CharacterDefaultParameters>.Instance.m_characterParameters.m_debugInvincible;

			UpdateButtonText ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			
			// Reads the flag rather than assuming OFF, so a flag already set shows correctly when
			// the button loads.
			RedoButtonText();
		}

		public void RedoButtonText()
		{
			if ( MonoSingleton<CharacterDefaultParameters>.Instance.m_characterParameters.m_debugInvincible )
			{
				ButtonText = "Invincibility: ON";
			}
			else
			{
				ButtonText = "Invincibility: OFF";
			}
		}
		
		public void UpdateButtonText()
		{
			RedoButtonText();
		}
	}
}
