/*
 * Tracks which characters the player owns as a bitmask in PlayerState, one bit per character ID,
 * and runs the purchase flow for locked characters. UnpurchasedCharacter records the character on
 * offer and its cost and opens the purchase dialog; PurchaseCharacter hands the buy to the Vendor,
 * which reports back through ConfirmPurchaseCharacter. UnLock, Lock and ResetCharacterUnlocks
 * write the mask through OnCharacterUnLockChange, which reuses the caller's PlayerStateWriter when
 * one is given and otherwise opens its own. When a new PlayerState is created, Sonic alone is
 * unlocked and placed in the middle team slot.
 */
using UnityEngine;
using System;
using Lorsalio;
using Lorsalio.UI;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.UI.Content;

namespace SonicDash.Inventory
{
	public class CharacterUnLocks : MonoSingleton<CharacterUnLocks>
	{
		private const string CharacterUnLocksProperty = "CharacterUnLocks";
		
		// Manages what player you have, if locked or unlocked

        public void ResetCharacterUnlocks(PlayerStateWriter writer)
        {
            //Reset to Sonic as the only unlocked character.
            OnCharacterUnLockChange(1 << CharacterDefines.GetCharacterID(CharacterDefines.Type.Sonic), writer);
        }
		
		/// <summary>
		/// The character offered in the purchase dialog; set by UnpurchasedCharacter and cleared to
		/// None by CancelPurchaseCharacter.
		/// </summary>
		public CharacterDefines.Type CurrentPurchaseCharacter
		{
			get { return m_currentPurchaseCharacter; }
			set { m_currentPurchaseCharacter = value; }
		}
		public int CurrentCharacterCost
		{
			get { return m_currentPurchaseCost; }
			set { m_currentPurchaseCost = value; }
		}
		/// <summary>
		/// Reads the cost from the character's vendor product via CalculateCost with a first
		/// argument of 0, discarding the cost type; returns -1 for None or when the vendor has no
		/// product under that name.
		/// </summary>
		public int GetCharacterCost( CharacterDefines.Type character )
		{
			if ( character != CharacterDefines.Type.None )
			{
				// return the redstar ring cost of purchasing a character unlock
                string productName = CharacterDefines.GetProductName(character);
				VendorProduct product = Vendor.Instance.GetProduct( productName );
				if ( product )
				{
					int cost;
					VendorProduct.ProductCost.Type type;
					product.CalculateCost( 0 ,out cost, out type);
					
					return cost;
				}
			}
			return -1;
		}
		
		public bool CanAffordCharacter( CharacterDefines.Type character )
		{
			// Because an unknown character costs -1, any balance of zero or more counts as
			// affordable for it; with 50 rings and a cost of 100 the result is false.
			if ( PlayerState.Instance.RedStarRings < GetCharacterCost( character ) )
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A character not yet bought was picked: it becomes the one on offer, at its cost, in the
		/// character purchase dialog.
		/// </summary>
		public void UnpurchasedCharacter( CharacterDefines.Type character )
		{
			m_currentPurchaseCharacter = character;
			m_currentPurchaseCost = GetCharacterCost( character );
			// The stored cost can be -1 here if no product exists for the character.
			SonicDash.UI.DialogSystem.Instance.ShowPage( SonicDash.UI.DialogPageIdentifier.character_unpurchased, null, null );
		}

		 // Purchase this unlock
		public void PurchaseCharacter( CharacterDefines.Type character, bool enqueuePage )
		{
			// If the local player can buy this item...
            string productName = CharacterDefines.GetProductName(character);
			// The outcome of the purchase is reported to ConfirmPurchaseCharacter, which reads the
			// character back from the context's metadata.
			Vendor.PurchaseContext context = new Vendor.PurchaseContext( productName );
			context.PromptWhenShortOfFunds = true;
			Vendor.Instance.AttemptPurchase( context, ConfirmPurchaseCharacter);
		}

        public bool GetIsUnlocked(CharacterDefines.Type character)
		{
			// Characters whose ID is negative are treated as unlocked. For ID 2 and a mask of
			// 0b101, the test 0b101 & 0b100 is non-zero, so the character is unlocked.
			bool isUnlocked = true;
            int characterID = CharacterDefines.GetCharacterID( character );
            if (characterID >= 0)
			{
				int characterUnlock = PlayerState.Instance.CharacterUnlocks;

                isUnlocked = (characterUnlock & (1 << characterID)) != 0;	
			}
			return isUnlocked;
		}

        public void UnLock(CharacterDefines.Type character, PlayerStateWriter writer = null)
		{
            int characterID = CharacterDefines.GetCharacterID( character );
            if (characterID >= 0)
			{
				// Sets the character's bit on a copy of the saved mask; masking the ID with 31
				// keeps the shift inside an int's 32 bits, so ID 3 turns 0b0001 into 0b1001.
				int characterUnlock = PlayerState.Instance.CharacterUnlocks;
                
                // Unlock the character
                characterUnlock |= 1 << (characterID & 31);

				// The stat and the event fire even when the bit was already set.
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CharactersUnlocked, 1);
				
				// The writer passed with the event may be null when the caller supplied none.
				HLEventDispatch.GenerateEvent("OnUnlockCharacter", writer );
								
				OnCharacterUnLockChange(characterUnlock, writer);
			}
		}

        public void Lock(CharacterDefines.Type character)
        {
            int characterID = CharacterDefines.GetCharacterID(character);
            if (characterID >= 0)
            {
                // Clears the bit without touching stats or raising an event, and always writes
                // through a new writer because none is passed on.
                int characterUnlock = PlayerState.Instance.CharacterUnlocks;

                // Lock the character
                characterUnlock &= ~(1 << (characterID & 31));

                OnCharacterUnLockChange(characterUnlock);
            }
        }

        protected virtual void Start()
        {
            // Registers for the PlayerStateCreated event; Event_PlayerStateCreated below seeds the
            // new state.
            HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
        }

        // Vendor ID callback once the purchase of a character has completed
        // 'success' signifies whether the purchase was successful
        // 'context' contains relevant information about the vendor context
        public bool ConfirmPurchaseCharacter(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            // Stays true whether the purchase succeeded or not.
            bool finished = true;

            if (success)
            {
                // The context's metadata holds the purchased character type as an integer value.
                var character = (CharacterDefines.Type)context.Metadata;

                // Reveal the UI to show we have unlocked it
                CharacterSelectPage.Instance.UpdatePurchaseState(character);

                // Auto-save if we are in FTUE
                if (FTUEManager.Instance.IsFTUEActive())
                {
                    // Saves the team with the same writer, so the save and the purchase land in
                    // one write.
                    CharacterSelectPage.Instance.SaveTeam(writer);
                }

                // Progress the player out of the FTUE character purchase phase
                if (FTUEManager.Instance.IsPhaseActive(FTUEManager.Phase.FTUE_Character_Purchase))
                {
                    FTUEManager.Instance.CompletePhaseImmediately(FTUEManager.Phase.FTUE_Character_Purchase, writer);
                }
            }
            return finished;
        }

        public void CancelPurchaseCharacter()
        {
            m_currentPurchaseCharacter = CharacterDefines.Type.None;
        }

		void Event_PlayerStateCreated( PlayerStateWriter writer )
		{
			// A new state starts with only Sonic's bit set and the slots None, Sonic, None,
			// matching the team-swap update for slot 1, the middle slot.
			writer.PlayerState.SetCharacterUnlocks( 1 << CharacterDefines.GetCharacterID( CharacterDefines.Type.Sonic ) );
			TeamSwapInformation.UpdateTeam(1, CharacterDefines.Type.Sonic );
			
			CharacterDefines.Type[] characters = new CharacterDefines.Type[]{ CharacterDefines.Type.None , CharacterDefines.Type.Sonic , CharacterDefines.Type.None };
			writer.PlayerState.SetCharacterSlots( characters );

		}		

		private void OnCharacterUnLockChange ( int characterUnlock, PlayerStateWriter existingWriter = null )
		{
            // Joining the caller's writer keeps this change inside the caller's write; otherwise a
            // writer is opened and disposed around this single change.
            if(existingWriter != null)
            {
                existingWriter.PlayerState.SetCharacterUnlocks(characterUnlock);
            }
            else
            {
                using(PlayerStateWriter writer = new PlayerStateWriter("CharacterUnlocks"))
                {
                    writer.PlayerState.SetCharacterUnlocks( characterUnlock );
                }
            }
		}		
		
		/// <summary>
		/// The offered character and its cost, shared between UnpurchasedCharacter, the property
		/// accessors and the purchase dialog.
		/// </summary>
		CharacterDefines.Type m_currentPurchaseCharacter;
		int m_currentPurchaseCost;
	}
}
