using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;
using SonicDash.FTUE;

namespace SonicDash.DebugMenu
{
	[RequireComponent (typeof (Button))]
	public class ToggleTutorialButtonHandler : MonoBehaviour
	{ 
		[DefaultPropertyValue ("Reset Tutorials")]
		public string ButtonText
		{ get; set; }
		
		/// <summary>
		/// Changes no tutorial state; it only re-reads whether the gameplay tutorial is in
		/// progress.
		/// </summary>
		public void Toggle ()
		{
			UpdateButtonText ();
		}

		protected virtual void Awake ()
		{
			GetComponent<Button> ().onClick.AddListener (Toggle);

			UpdateButtonText ();
		}

		private void UpdateButtonText ()
		{
			// Falls back to "Reset Tutorials" when FTUEManager does not exist.
			ButtonText = (MonoSingleton<FTUEManager>.Instance && MonoSingleton<FTUEManager>.Instance.GameplayTutorialInProgress) ? "Complete Tutorials" : "Reset Tutorials";
		}
	}
}
