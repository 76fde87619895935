/*
 * Landing menu page that holds the free run and mission start buttons, three character slots and
 * three sprite slots, all filled from PlayerState. Awake creates the sprite slot list and fills it
 * from child selectors, leaving out those that carry an FTUEHelper, and then refreshes the
 * characters. Show resets the character loader to its default, refreshes characters and sprites,
 * shows the cross promotion and picks which start button group is visible. Both start methods set
 * the regular character line-up before GameFlow is told the run type.
 */
using System;
using System.Collections.Generic;
using Lorsalio;
using SonicDash.Constants;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Player;
using SonicDash.Sprites;
using SonicDash.Utils;
using SonicDash.Vip;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace SonicDash.UI.Content
{
	public class LandingPage : MenuPage
	{
		/// <summary>
		/// RefreshCharacters indexes entries 0 to 2, so all three must be assigned in the
		/// inspector.
		/// </summary>
		[SerializeField]
		private CharacterSlotSpecificContent[] m_characterSlots = new CharacterSlotSpecificContent[3];
		
		/// <summary>
		/// Filled only once, in child order. SetupSpriteSlots reads the first three entries, so at
		/// least three selectors must remain after filtering.
		/// </summary>
		List<SpriteSlotImageSelector> m_spriteSlots;
		

		
		
		[SerializeField]
		private bool m_useAlternateStartButtons;
		
		[SerializeField]
		private GameObject m_standardStartButtons;
		
		[SerializeField]
		private GameObject m_alternateStartButtons;
		
		#region Methods

		public void StartGame()
		{
			MonoSingleton<CharacterLoader>.Instance.SetRegularCharacterLineUp();
			MonoSingleton<GameFlow>.Instance.GameStartSelected(RunType.FreeRun);
		}
		
		public void StartMission()
		{
			MonoSingleton<CharacterLoader>.Instance.SetRegularCharacterLineUp();
			MonoSingleton<GameFlow>.Instance.GameStartSelected(RunType.Mission);
		}
		
		public void ShowDailyLoginBonus()
		{
			MonoSingleton<DailyLoginBonusManager>.Instance.ShowDailyLoginBonusScreen();
			// The VIP upsell is shown only when no interstitial dialog was shown for the empty
			// trigger.
			if (!InterstitialTriggerController.TryToShowDialog(string.Empty))
			{
				MonoSingleton<DailyVipUpsellManager>.Instance.ShowVipUpsell();
			}
			MonoSingleton<RateUs>.Instance.TryShowRateUsDialog(RateUs.WhenToAsk.LandingPage);

			// check for prizes to send there
			MonoSingleton<SonicBoomWatch>.Instance.CheckForWatchPrizes();
		}
		#endregion
		
		
		#region Overrides
		public override void Show(object parameters)
		{
			base.Show(parameters);

			MonoSingleton<CharacterLoader>.Instance.SetupDefault();
			RefreshCharacters();
			SetupSpriteSlots();

			Lorsalio.Ads.ShowCrossPromo();
			
			if (m_standardStartButtons != null)
			{
				m_standardStartButtons.SetActive(!m_useAlternateStartButtons);
			}

			if (m_alternateStartButtons != null)
			{
				m_alternateStartButtons.SetActive(m_useAlternateStartButtons);
			}
		}


		public override void Hide()
		{
			base.Hide();

			// The info overlay is hidden only when the page being opened next has this identifier.
			if ( MenuSystem.Instance.NextPageID == -1254151031 )
			{
				OverlaySystem.Instance.HidePage( OverlayPageIdentifier.info );
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			// The list must exist before Event_PlayerStateLoadComplete runs, because that method
			// reads its Count.
			m_spriteSlots = new List<SpriteSlotImageSelector>(3);
			
			// Only at this stage, because we only get this initialiser when it's time to go to the landing page
			Event_PlayerStateLoadComplete(null);
		}

		void Event_PlayerStateLoadComplete(PlayerState state)
		{
			if (m_spriteSlots.Count == 0)
			{
				m_spriteSlots.AddRange(GetComponentsInChildren<SpriteSlotImageSelector>(true));
				
				// Selectors that carry an FTUE helper are not part of the sprite slots, so they are removed again
				int currentIndex = 0;
				// After a removal the next element moves into currentIndex, so the search starts
				// again at that same index and skips nothing. The loop ends when FindIndex returns
				// -1.
				while (currentIndex != -1)
				{
					currentIndex = m_spriteSlots.FindIndex(currentIndex, delegate(SpriteSlotImageSelector imageSelector)
					{
						return imageSelector.gameObject.GetComponent<FTUEHelper>() != null;
					});
					
					if (currentIndex >= 0)
					{
						m_spriteSlots.RemoveAt(currentIndex);
					}
				}
			}

			RefreshCharacters();
		}

		private void SetupSpriteSlots()
		{
			// Each selector's own Slot value picks the PlayerState slot, so list order only
			// decides which three selectors are used.
			SetupSprite(m_spriteSlots[0], m_spriteSlots[0].Slot);
			SetupSprite(m_spriteSlots[1], m_spriteSlots[1].Slot);
			SetupSprite(m_spriteSlots[2], m_spriteSlots[2].Slot);
		}

		/// <summary>
		/// Show the loaded character images on their respective cosmetic slots.  This is supposed to be called after PlayerState is loaded.
		/// </summary>
		private void RefreshCharacters()
		{
			for (int i = 0; i < 3; i++)				// There's 3 characters, each controlling one of these slots
			{
				CharacterDefines.Type character = PlayerState.Instance.GetCharacterSlot(i);
				// Each slot's character is also passed to TeamSwapInformation, keeping it matched
				// with the slots on screen.
				TeamSwapInformation.UpdateTeam(i, character);
				m_characterSlots[i].SetCharacter(character);
			}
			
			//send a message to update all sprites
			BroadcastMessage ("OnCharacterChange", SendMessageOptions.DontRequireReceiver);
		}
		
		private void SetupSprite(SpriteSlotImageSelector spriteSlot, int slotNum)
		{
			// If the inventory has no sprite for the key, the selector is left showing whatever it
			// had before.
			int inventoryKey = PlayerState.Instance.GetSpriteInventoryIndexInSlot(slotNum);
			
			SpriteInstance spriteInstance = MonoSingleton<SpriteInventory>.Instance.GetSprite(inventoryKey);
			if(spriteInstance != null)
			{
				spriteSlot.SetSprite(spriteInstance, true);
			}
		}
		#endregion
	}
}
