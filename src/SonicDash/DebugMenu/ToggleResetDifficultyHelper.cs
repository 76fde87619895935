/*
 * Debug button that flips the tracks manager's auto-run reset-difficulty flag on each click and
 * rewrites its label to ON or OFF from the flag's new value. Awake also sets the label once, so it
 * matches a flag that was already on before the menu opened.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Track;
using SonicDash.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleResetDifficultyHelper : MonoBehaviour
	{
  		[DefaultPropertyValue("Auto Play Resetting Difficulty: OFF")]
		public string ButtonText { get; set; }
		
		public void Toggle()
		{
			TracksManager.Instance.m_debugAutoRunResetDiffAndAutoSelectChar = !TracksManager.Instance.m_debugAutoRunResetDiffAndAutoSelectChar;
			UpdateButtonText();
		}

		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			RedoButtonText();
		}

		public void RedoButtonText()
		{
			if (TracksManager.Instance.m_debugAutoRunResetDiffAndAutoSelectChar)
				ButtonText = "Auto Play Resetting Difficulty: ON";
			else
				ButtonText = "Auto Play Resetting Difficulty: OFF";
		}

		
		// on demand
		public void UpdateButtonText()
		{
			RedoButtonText();
		}
	}
}
