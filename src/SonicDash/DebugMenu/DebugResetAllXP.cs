/*
 * Clicking zeroes the player's XP and both progress-ladder XP amounts in one writer, then raises
 * PlayerStateLoadComplete with the current PlayerState.
 */
using SonicDash;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent( typeof(Button) )]
	public class DebugResetAllXP : MonoBehaviour
	{
		public void Click()
		{
			using ( PlayerStateWriter writer = new PlayerStateWriter( "DebugResetAllXP" ) )
			{
				writer.PlayerState.SetXP( 0 );
				writer.PlayerState.SetProgressLadderFirstXPAmount( 0 );
				writer.PlayerState.SetProgressLadderAnimatedXPAmount( 0 );
			}

            // Raised after the using block ends, so only once the writer has been disposed.
            HLEventDispatch.GenerateEvent( "PlayerStateLoadComplete", PlayerState.Instance );
		}

		protected void Awake()
		{
			GetComponent<Button> ().onClick.AddListener (Click);
		}
	}
}
