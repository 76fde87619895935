using UnityEngine;
using UnityEngine.UI;

using SonicDash.Player;
using SonicDash.UI.Content;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleHUDInvisibleHandler : MonoBehaviour
	{
		[DefaultPropertyValue("HUD Invisible: OFF")]
		public string ButtonText { get; set; }
		
		private bool m_hudInvisible;

		/// <summary>
		/// Hides or shows the in-game HUD, the one showing and those of later runs, by switching its
		/// canvas, and relabels the button.
		/// </summary>
		public void Toggle ()
		{
			m_hudInvisible = !m_hudInvisible;
			GameplayHud.Invisible = m_hudInvisible;

			GameplayHud hud = Object.FindObjectOfType<GameplayHud>();
			Canvas canvas = (hud != null) ? hud.GetComponentInParent<Canvas>() : null;
			if (canvas != null)
			{
				canvas.enabled = !m_hudInvisible;
			}

			UpdateButtonText ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			m_hudInvisible = GameplayHud.Invisible;
			
			RedoButtonText();
		}

		public void RedoButtonText()
		{
			ButtonText = "HUD Invisible: " + (m_hudInvisible ? "ON" : "OFF");
		}
		
		public void UpdateButtonText()
		{
			RedoButtonText();
		}
	}
}
