using UnityEngine;
using UnityEngine.UI;

using SonicDash.Player;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleHUDInvisibleHandler : MonoBehaviour
	{
		[DefaultPropertyValue("HUD Invisible: OFF")]
		public string ButtonText { get; set; }
		
		public void Toggle ()
		{
			// The click only refreshes the label, and RedoButtonText does nothing, so the button
			// changes nothing.
			UpdateButtonText ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			
			RedoButtonText();
		}

		public void RedoButtonText()
		{
		}
		
		public void UpdateButtonText()
		{
			RedoButtonText();
		}
	}
}
