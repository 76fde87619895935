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
		/// Does what the label says: completes the tutorials while the gameplay tutorial is in
		/// progress, else resets them to be played again.
		/// </summary>
		public void Toggle ()
		{
			if (MonoSingleton<FTUEManager>.Instance)
			{
				if (MonoSingleton<FTUEManager>.Instance.GameplayTutorialInProgress)
				{
					MonoSingleton<FTUEManager>.Instance.SkipFTUETutorials ();
				}
				else
				{
					MonoSingleton<FTUEManager>.Instance.ResetFTUETutorials ();
				}
			}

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
