/*
 * Debug button that locks Sonic when he is unlocked and unlocks him otherwise, through the
 * CharacterUnLocks singleton, then relabels itself from the resulting state. The label reads LOCK
 * SONIC only when the singleton exists and reports Sonic unlocked; with no singleton the label
 * falls back to UNLOCK SONIC rather than throwing.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.Constants;

namespace SonicDash.DebugMenu
{

	[RequireComponent (typeof (Button))]
	public class ToggleSONICLockButtonHandler : MonoBehaviour
	{

		private const CharacterDefines.Type charType = CharacterDefines.Type.Sonic;
		
		[DefaultPropertyValue ("UNLOCK SONIC")]
	public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Sonic)) {
				MonoSingleton<CharacterUnLocks>.Instance.Lock (CharacterDefines.Type.Sonic);
			} else {
				MonoSingleton<CharacterUnLocks>.Instance.UnLock (CharacterDefines.Type.Sonic);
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
			ButtonText = (MonoSingleton<CharacterUnLocks>.Instance && MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Sonic)) ? "LOCK SONIC" : "UNLOCK SONIC";
		}

	}
}
