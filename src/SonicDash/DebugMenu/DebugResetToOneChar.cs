/*
 * Clicking replaces the character slot array with exactly three entries: Sonic in the middle slot
 * and None in the first and last. The change is written through a PlayerStateWriter labelled
 * "DebugResetToOneChar".
 */
using SonicDash;
using SonicDash.Constants;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent( typeof(Button) )]
	public class DebugResetToOneChar : MonoBehaviour
	{
		public void Click()
		{
			using ( PlayerStateWriter writer = new PlayerStateWriter( "DebugResetToOneChar" ) )
			{
                writer.PlayerState.SetCharacterSlots(new CharacterDefines.Type[] 
                    { 
                        CharacterDefines.Type.None, 
                        CharacterDefines.Type.Sonic, 
                        CharacterDefines.Type.None
                    });
			}
		}

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);
		}
	}
}
