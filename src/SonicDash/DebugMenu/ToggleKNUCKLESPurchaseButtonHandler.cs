/*
 * Debug button that buys Knuckles for red star rings or returns him for a refund. If he is
 * unlocked, a click locks him and refunds the cost as free red star rings; if he is locked and
 * affordable, it unlocks him and spends the cost; otherwise only the labels are refreshed. Both
 * changes run inside a PlayerStateWriter scope. The label shows which of the three cases applies,
 * and after a click the Knuckles lock button's label is refreshed too.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash.Constants;
using SonicDash.Inventory;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class ToggleKNUCKLESPurchaseButtonHandler : MonoBehaviour
	{
		const CharacterDefines.Type charType = CharacterDefines.Type.Knuckles;
		/// <summary>
		/// Price in red star rings, used for the purchase, the refund, the affordability check and
		/// every label.
		/// </summary>
		const int characterCostRedStarRings = 10;
		
		[DefaultPropertyValue("BUY KNUCKLES")]
		public string ButtonText { get; set; }

		public void Toggle ()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Knuckles))
			{
				// REFUND Character
				using( PlayerStateWriter playerStateWriter = new PlayerStateWriter("Lock Knuckles") )
				{
					MonoSingleton<CharacterUnLocks>.Instance.Lock(charType);

					// Refund RedStarRings
					playerStateWriter.PlayerState.AddFreeRedStarRings(characterCostRedStarRings);

					// Update the Tails purchase button
					ToggleTAILSPurchaseButtonHandler unlockLockButton = GameObject.FindObjectOfType<ToggleTAILSPurchaseButtonHandler>();
					// The ring balance changed, so the Tails purchase button's label is refreshed
					// as well.
					unlockLockButton.RedoButtonText();
				}
			}
			else if ( CanAffordPurchase() )
			{
				// PURCHASE Character with RSR
				using( PlayerStateWriter playerStateWriter = new PlayerStateWriter("Unlock Knuckles") )
				{
					MonoSingleton<CharacterUnLocks>.Instance.UnLock( charType, null );
					
					// Purchase character with RSR
					playerStateWriter.PlayerState.SpendRedStarRings(characterCostRedStarRings);
				}
			}
			
			UpdateButtonText ();
		}
		
		protected virtual void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Toggle);
			RedoButtonText();
		}

		private bool CanAffordPurchase()
		{
			// Exact balances count: 10 rings affords the 10-ring cost, 9 does not.
			if ( PlayerState.Instance.RedStarRings >= characterCostRedStarRings )
			{
				return true;
			}

			return false;
		}
		
		public void RedoButtonText()
		{
			if (MonoSingleton<CharacterUnLocks>.Instance.GetIsUnlocked (CharacterDefines.Type.Knuckles))
			{
				// Unlocked takes priority over affordability, so an owned Knuckles always offers
				// the return, for example "RETURN KNUCKLES 10 RSR".
				ButtonText = string.Format("RETURN KNUCKLES {0} RSR", characterCostRedStarRings);
			}
			else if (CanAffordPurchase())
			{
				ButtonText = string.Format("BUY KNUCKLES {0} RSR", characterCostRedStarRings);
			}
			else
			{
				ButtonText = string.Format("KNUCKLES UNAFFORDABLE {0} RSR", characterCostRedStarRings);
			}
		}
		
		public void UpdateButtonText()
		{
			RedoButtonText();
			
			// Update the lock button
			ToggleKNUCKLESLockButtonHandler unlockLockButton = GameObject.FindObjectOfType<ToggleKNUCKLESLockButtonHandler>();
			// Uses RedoButtonText so this does not bounce back into UpdateButtonText on this
			// handler.
			unlockLockButton.RedoButtonText();
		}
	}
}
