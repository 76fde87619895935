/*
 * Debug button that locks Sticks when he is unlocked and unlocks him otherwise, through the
 * CharacterUnLocks singleton, then relabels itself from the resulting state. The label reads LOCK
 * STICKS only when the singleton exists and reports Sticks unlocked; with no singleton the label
 * falls back to UNLOCK STICKS rather than throwing.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.Constants;

namespace SonicDash.DebugMenu
{

	[RequireComponent (typeof (Button))]
	public class ToggleSTICKSLockButtonHandler : MonoBehaviour
	{

		private const CharacterDefines.Type charType = CharacterDefines.Type.Sticks;

		[DefaultPropertyValue ("UNLOCK STICKS")]
	public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Sticks)) {
				MonoSingleton<CharacterUnLocks>.Instance.Lock (CharacterDefines.Type.Sticks);
			} else {
				MonoSingleton<CharacterUnLocks>.Instance.UnLock (CharacterDefines.Type.Sticks);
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
			ButtonText = (MonoSingleton<CharacterUnLocks>.Instance && MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Sticks)) ? "LOCK STICKS" : "UNLOCK STICKS";
		}

	}
}
