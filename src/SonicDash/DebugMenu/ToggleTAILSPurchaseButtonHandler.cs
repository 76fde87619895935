/*
 * Debug button that buys or returns Tails for a fixed price of red star rings. A click while Tails
 * is unlocked locks him and adds the price back as free rings. Otherwise it unlocks him and spends
 * the price, but only if the balance covers it. Each change happens inside a named
 * PlayerStateWriter scope, and afterwards this label and the free lock button's label are rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.Constants;

namespace SonicDash.DebugMenu
{

	[RequireComponent (typeof (Button))]
	public class ToggleTAILSPurchaseButtonHandler : MonoBehaviour
	{

        private const CharacterDefines.Type charType = CharacterDefines.Type.Tails;
        private const int characterCostRedStarRings = 20;

        [DefaultPropertyValue("BUY TAILS")]
        public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Tails)) 
            {
                using (var playerStateWriter = new PlayerStateWriter("Lock Tails"))
				{
					MonoSingleton<CharacterUnLocks>.Instance.Lock (CharacterDefines.Type.Tails);
                   playerStateWriter.PlayerState.AddFreeRedStarRings(characterCostRedStarRings);

                   // Returning Tails also makes the Knuckles purchase button, found by scene
                   // search, rebuild its label while the writer scope is still open.
                   ToggleKNUCKLESPurchaseButtonHandler buybut = UnityEngine.Object.FindObjectOfType<ToggleKNUCKLESPurchaseButtonHandler>();
                    buybut.RedoButtonText();
				}
			} 
            else if (CanAffordPurchase())
		        {
				using (var playerStateWriter = new PlayerStateWriter("Unlock Tails"))
				{
					MonoSingleton<CharacterUnLocks>.Instance.UnLock (CharacterDefines.Type.Tails);
					playerStateWriter.PlayerState.SpendRedStarRings (characterCostRedStarRings);
				}
			}

			// This runs after either branch or after neither. For example, with 19 rings and Tails
			// locked nothing changes, and the label stays UNAFFORDABLE.
			UpdateButtonText ();
		}

		protected virtual void Awake ()
		{
			GetComponent<Button> ().onClick.AddListener (Toggle);
			RedoButtonText();
		}

        private bool CanAffordPurchase()
        {
            if (PlayerState.Instance.RedStarRings >= characterCostRedStarRings)
                return true;

            return false;
        }

       /// <summary>
       /// The label follows a priority order: an unlocked Tails gives RETURN, and otherwise
       /// affordability decides between BUY and UNAFFORDABLE. For example, 25 rings with Tails
       /// locked reads BUY TAILS 20 RSR.
       /// </summary>
       public void RedoButtonText ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Tails))
            {
                ButtonText = string.Format("RETURN TAILS {0} RSR", characterCostRedStarRings);
            }
            else if (CanAffordPurchase())
            {
                ButtonText = string.Format("BUY TAILS {0} RSR", characterCostRedStarRings);
            }
            else
            {
                ButtonText = string.Format("TAILS UNAFFORDABLE {0} RSR", characterCostRedStarRings);
            }
        }

        // on demand
        public void UpdateButtonText ()
		{
			RedoButtonText();

            ToggleTAILSLockButtonHandler buybut = UnityEngine.Object.FindObjectOfType<ToggleTAILSLockButtonHandler>();
            buybut.RedoButtonText ();
		}

	}
}
