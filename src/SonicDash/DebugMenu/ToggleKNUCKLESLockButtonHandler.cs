/*
 * Debug button that locks or unlocks Knuckles at no cost. After a click it refreshes its own label
 * and the Knuckles purchase button's, since both depend on the same unlock state.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash.Constants;
using SonicDash.Inventory;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleKNUCKLESLockButtonHandler : MonoBehaviour
	{
		const CharacterDefines.Type charType = CharacterDefines.Type.Knuckles;
		
		[DefaultPropertyValue("UNLOCK KNUCKLES - for FREE!!!")]
		public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Knuckles))
			{
				MonoSingleton<CharacterUnLocks>.Instance.Lock(charType);
			}
			else
			{
				MonoSingleton<CharacterUnLocks>.Instance.UnLock( charType, null );
			}
			
			UpdateButtonText ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			RedoButtonText ();
		}
		
		public void RedoButtonText()
		{
			// A missing CharacterUnLocks instance counts as locked.
			ButtonText = (MonoSingleton<CharacterUnLocks>.Instance == null || MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Knuckles) == false) ? "UNLOCK KNUCKLES - for FREE!!!" : "LOCK KNUCKLES";
		}
		
		public void UpdateButtonText()
		{
			RedoButtonText();

			// Update the purchase button display
			ToggleKNUCKLESPurchaseButtonHandler lockButton = GameObject.FindObjectOfType<ToggleKNUCKLESPurchaseButtonHandler>();
			// Calls RedoButtonText rather than UpdateButtonText, because each handler's
			// UpdateButtonText refreshes the other and the pair would otherwise call each other
			// without end.
			lockButton.RedoButtonText();
		}
	}
}
