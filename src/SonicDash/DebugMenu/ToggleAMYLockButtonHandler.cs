/*
 * Debug button that locks Amy if she is unlocked and unlocks her otherwise, then relabels itself
 * to match. The label reads the unlock state each time, so it also starts out right at Awake.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash.Constants;
using SonicDash.Inventory;


namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleAMYLockButtonHandler : MonoBehaviour
	{
		const CharacterDefines.Type charType = CharacterDefines.Type.Amy;
		
		[DefaultPropertyValue("UNLOCK AMY")]
		public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Amy))
			{
				MonoSingleton<CharacterUnLocks>.Instance.Lock (CharacterDefines.Type.Amy);
			}
			else
			{
				MonoSingleton<CharacterUnLocks>.Instance.UnLock( CharacterDefines.Type.Amy, null );
			}
			
			UpdateButtonText ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			UpdateButtonText ();
		}
		
		private void UpdateButtonText()
		{
			// A missing CharacterUnLocks instance counts as locked, so the label offers "UNLOCK
			// AMY".
			ButtonText = (MonoSingleton<CharacterUnLocks>.Instance == null || MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Amy) == false) ? "UNLOCK AMY" : "LOCK AMY";
		}
	}
}
