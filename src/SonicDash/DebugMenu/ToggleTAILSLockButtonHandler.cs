/*
 * Debug button that toggles Tails between locked and unlocked through the CharacterUnLocks
 * singleton at no cost. After each click it rebuilds its own label and the Tails purchase button's
 * label, because both labels read the same unlock state.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.Constants;

namespace SonicDash.DebugMenu
{

	[RequireComponent (typeof (Button))]
	public class ToggleTAILSLockButtonHandler : MonoBehaviour
	{

		private const CharacterDefines.Type charType = CharacterDefines.Type.Tails;
		
		[DefaultPropertyValue ("UNLOCK TAILS - for FREE!!!")]
	public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Tails)) {
				MonoSingleton<CharacterUnLocks>.Instance.Lock (CharacterDefines.Type.Tails);
			} else {
				MonoSingleton<CharacterUnLocks>.Instance.UnLock (CharacterDefines.Type.Tails);
			}
			
			UpdateButtonText();
		}

		protected virtual void Awake ()
		{
			GetComponent<Button> ().onClick.AddListener (Toggle);
			RedoButtonText();
		}

         public void RedoButtonText ()
		{
			ButtonText = (MonoSingleton<CharacterUnLocks>.Instance && MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Tails)) ? "LOCK TAILS" : "UNLOCK TAILS - for FREE!!!";
		}

        // on demand
        public void UpdateButtonText ()
		{
            RedoButtonText();

            // The purchase button is found by a scene search on every click, so its label stays in
            // step with a lock change made here.
            ToggleTAILSPurchaseButtonHandler buybut = UnityEngine.Object.FindObjectOfType<ToggleTAILSPurchaseButtonHandler>();
            buybut.RedoButtonText ();
		}
	}
}
