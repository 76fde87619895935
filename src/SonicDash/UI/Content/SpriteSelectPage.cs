/*
 * Equips and upgrades the player's sprites. SelectSlot records the slot that AutoSelectSprite
 * falls back to and that UpgradeSelectedSprite reads. An upgrade keeps its sprite in
 * CurrentUpgradingSprite from AttemptPurchase until the UpgradePurchased callback. That callback
 * clears it, levels and saves the sprite, updates the evolve stats and opens the evolve dialog.
 * Showing the page, and each successful equip or upgrade, ends with RefreshSlots, which redraws
 * every slot selector under the page.
 */
using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.Analytics;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Sprites;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Where sprites are equipped and upgraded. A slot is picked with SelectSlot; a durable sprite
	/// in it is upgraded by buying the SpriteUpgrade product (priced by its level), after which the
	/// evolve dialog shows its new level.
	/// </summary>
	public class SpriteSelectPage : MenuPage
	{
		[SerializeField]
		private string m_upgradeProductID = "SpriteUpgrade";

		public static SpriteSelectPage Instance { get; private set; }

		public int SelectedSlot { get; private set; }

		//! The sprite being upgraded while its purchase runs.
		public DurableSpriteInstance CurrentUpgradingSprite { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
		}

		public override void Show( object parameters )
		{
			base.Show( parameters );
			RefreshSlots();
		}

		public void SelectSlot( int slot )
		{
			SelectedSlot = slot;
		}

		//! Equips a sprite the player has just got: in the first empty unlocked slot, else the selected slot.
		public void AutoSelectSprite( SpriteInstance sprite )
		{
			int inventoryIndex = SpriteInventory.Instance.FindFirstIndexOf( sprite.Parent.Definition );
			// Stops when the sprite's definition is not in the inventory, or when that inventory
			// entry already sits in a slot, so one entry is never equipped twice.
			if ( inventoryIndex < 0 || PlayerState.Instance.GetSlotForSpriteInventoryIndex( inventoryIndex ) >= 0 )
			{
				return;
			}

			// Starts from the selected slot and takes the first unlocked empty slot instead, if
			// there is one: with slots 0 and 1 unlocked, 0 filled and 1 empty, slot 1 is used.
			int slot = SelectedSlot;
			for ( int i = 0; i < SpriteInventory.NumSlots; ++i )
			{
				if ( SpriteSlotImageSelector.IsThisSlotUnlocked( i ) && PlayerState.Instance.GetSpriteInventoryIndexInSlot( i ) == -1 )
				{
					slot = i;
					break;
				}
			}

			// Reached with the selected slot only when no unlocked slot is empty, and that slot
			// may itself be locked.
			if ( !SpriteSlotImageSelector.IsThisSlotUnlocked( slot ) )
			{
				return;
			}

			using ( PlayerStateWriter writer = new PlayerStateWriter( "Sprite Equipped" ) )
			{
				// The cloned array is edited and handed to SetSpriteSlots with the writer, so
				// PlayerState's own array is not changed in place.
				int[] slots = (int[])PlayerState.Instance.SpriteSlots.Clone();
				slots[ slot ] = inventoryIndex;
				SpriteInventory.Instance.SetSpriteSlots( slots, writer );
			}

			if ( sprite.Type == SpriteDefines.SpriteType.Durable )
			{
				Telemetry.A1_LogDurableSpriteEquippedFTUEEvent();
			}

			SelectedSlot = slot;
			RefreshSlots();
		}

		public void UpgradeSelectedSprite()
		{
			DurableSpriteInstance sprite = SpriteInventory.Instance.GetSpriteInSlot( SelectedSlot ) as DurableSpriteInstance;
			if ( sprite == null || sprite.IsMaxLevel() )
			{
				return;
			}

			CurrentUpgradingSprite = sprite;
			// The sprite's current level is passed as the cost index, so a level 2 sprite is
			// charged the product's third cost.
			Vendor.Instance.AttemptPurchase( m_upgradeProductID, (int)sprite.GetLevel(), true, UpgradePurchased );
		}

		private bool UpgradePurchased( bool success, PlayerStateWriter writer, Vendor.VendorContext context )
		{
			// Cleared before success is checked, so a failed purchase leaves no sprite marked as
			// upgrading.
			DurableSpriteInstance sprite = CurrentUpgradingSprite;
			CurrentUpgradingSprite = null;

			if ( success && sprite != null )
			{
				sprite.Upgrade();
				SpriteInventory.Instance.Save( writer );
				Telemetry.A9_SpriteUpgrade( sprite, context );

				if ( sprite.EvolvedLastLevel() )
				{
					PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.SpritesEvolved, 1 );
					// Stage 2 at the new level also counts the sprite as fully evolved.
					if ( sprite.Parent.GetStage( sprite.GetAbstractLevel() ) == 2 )
					{
						PlayerStats.Instance.IncreaseStatBy( PlayerStats.GenericStat.SpritesFullyEvolved, 1 );
					}
					HLEventDispatch.GenerateEvent( EventNames.OnEvolveSprite );
				}

				SpriteEvolveDialog.DialogProperties properties = new SpriteEvolveDialog.DialogProperties();
				// The dialog shows one more than the abstract level: abstract level 2 reads as 3.
				properties.m_level = sprite.GetAbstractLevel() + 1;
				properties.m_name = HLLanguage.Strings.GetString( sprite.Parent.NameStringIdentifier );
				SpriteUIData data = sprite.Parent.GetComponent<SpriteUIData>();
				properties.m_ability = string.Format( HLLanguage.Strings.GetString( sprite.Parent.AbilityStringIdentifier ), ( data != null ) ? data.GetDurableEffectString( sprite.GetLevel() ) : string.Empty );
				properties.m_image = sprite.DisplayImage;
				DialogSystem.Instance.ShowPage( DialogPageIdentifier.sprite_evolve_results, properties );

				RefreshSlots();
			}

			// True is returned whether or not the purchase succeeded.
			return true;
		}

		private void RefreshSlots()
		{
			SpriteSlotImageSelector[] selectors = GetComponentsInChildren<SpriteSlotImageSelector>( true );
			for ( int i = 0; i < selectors.Length; ++i )
			{
				selectors[ i ].Refresh();
			}
		}
	}
}
