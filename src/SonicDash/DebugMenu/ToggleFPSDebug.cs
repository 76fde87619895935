/*
 * Debug button that cycles the frame rate override through default, 60, 30 and 20 fps. Each click
 * advances the mode, relabels the button and applies the matching frame time setting.
 */
using UnityEngine;
using UnityEngine.UI;


namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleFPSDebug : MonoBehaviour
	{
		enum FPSDebugType
		{
			Default,
			Lock_To_60,
			Lock_To_30,
			Lock_To_20,

			/// <summary>
			/// Count sentinel that marks the end of the cycle; it is never kept as a mode.
			/// </summary>
			Noof
		}

		FPSDebugType	m_fpsDebugType;

		[DefaultPropertyValue("FPS: Default")]
		public string ButtonText { get; set; }
		
		public void Toggle ()
		{
			m_fpsDebugType++;

			// Wraps the cycle: Lock_To_20 plus one is Noof, which goes back to Default.
			if( m_fpsDebugType == FPSDebugType.Noof )
			{
				m_fpsDebugType = FPSDebugType.Default;
			}

			UpdateButtonText ();
			UpdateFPS ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			// Awake only sets the label; no frame rate is applied until the first click.
			UpdateButtonText ();
		}
		
		public void UpdateButtonText()
		{
			switch( m_fpsDebugType )
			{
				case FPSDebugType.Lock_To_60:
					ButtonText = "FPS: 60fps";
				break;
				
				case FPSDebugType.Lock_To_30:
					ButtonText = "FPS: 30fps";
				break;
				
				case FPSDebugType.Lock_To_20:
					ButtonText = "FPS: 20fps";
				break;

				default:
					ButtonText = "FPS: Default";
				break;
			}
		}

		public void UpdateFPS()
		{
			switch( m_fpsDebugType )
			{
				case FPSDebugType.Lock_To_60:
				MonoSingleton<FrameTime>.Instance.DebugOverrideTargetFrameRates( 60 );
				break;
				
				case FPSDebugType.Lock_To_30:
				MonoSingleton<FrameTime>.Instance.DebugOverrideTargetFrameRates( 30 );
				break;
				
				case FPSDebugType.Lock_To_20:
				MonoSingleton<FrameTime>.Instance.DebugOverrideTargetFrameRates( 20 );
				break;
				
				default:
				// The Default mode removes the override instead of setting a rate.
				MonoSingleton<FrameTime>.Instance.ResetTargetFrameRates();
				break;
			}
		}
	}
}
