/*
 * Debug panel for the sprite inventory: it steps through the sprites enabled in the database and
 * can buy, remove, upgrade, equip, unequip, reset or clear them, or shorten the sprite drop timer.
 * m_spriteIndex is the cursor into the m_sprites list loaded at Awake, and most actions work on
 * the first inventory instance matching that sprite. Inventory changes run inside a
 * PlayerStateWriter using block, and most actions then call SpriteChanged so the labels and button
 * visibility match the new state.
 */
namespace SonicDash.DebugMenu
{
	using UnityEngine;
	using UnityEngine.UI;

	using Inventory;
	using Sprites;
	using Constants;

	public class SpriteDebugHandler : MonoBehaviour
	{
		[SerializeField]
		private Button m_selectSpriteButton;
		[SerializeField]
		private Button m_purchaseSpriteButton;
		[SerializeField]
		private Button m_removeSpriteButton;
		[SerializeField]
		private Button m_upgradeSpriteButton;
		[SerializeField]
		private Button m_equipSpriteButton;
		[SerializeField]
		private Button m_unequipSpriteButton;
		[SerializeField]
		private Button m_resetSpriteButton;
		[SerializeField]
		private Button m_clearInventoryButton;
		[SerializeField]
		private Button m_decreaseDropTimeButton;
		[SerializeField]
		private Text m_spriteTypeText;
		[SerializeField]
		private Text m_currentSpriteText;
		[SerializeField]
		private Text m_spriteLevelText;

		/// <summary>
		/// Cursor into m_sprites; every action and SpriteChanged read the sprite at this position.
		/// </summary>
		private int m_spriteIndex = 0;

		private SpriteDefinition[] m_sprites = null;

		protected virtual void Awake ()
		{
			m_selectSpriteButton.onClick.AddListener (OnSelectSpriteClicked);
			m_purchaseSpriteButton.onClick.AddListener (OnPurchaseSpriteClicked);
			m_removeSpriteButton.onClick.AddListener (OnRemoveSpriteClicked);
			m_upgradeSpriteButton.onClick.AddListener (OnUpgradeSpriteClicked);
			m_equipSpriteButton.onClick.AddListener (OnEquipSpriteClicked);
			m_unequipSpriteButton.onClick.AddListener (OnUnequipSpriteClicked);
			m_resetSpriteButton.onClick.AddListener (OnResetSpriteClicked);
			m_clearInventoryButton.onClick.AddListener (OnClearInventoryClicked);
			m_decreaseDropTimeButton.onClick.AddListener(OnDecreaseDropTimeClicked);
			
			// Loaded once here, so sprites enabled later do not appear in the cycle.
			m_sprites = MonoSingleton<SpriteDatabase>.Instance.GetAllEnabledSprites();
			
			SpriteChanged();
		}

		private void OnSelectSpriteClicked ()
		{
			do
			{
				// Wraps to the start; with 4 sprites, index 3 steps to (3 + 1) % 4 = 0. The loop
				// repeats until the in-game enabled check passes.
				m_spriteIndex = (m_spriteIndex + 1) % m_sprites.Length;
			}while (!MonoSingleton<SpriteDatabase>.Instance.IsSpriteEnabledInGame(m_sprites [m_spriteIndex]));
			
			SpriteChanged ();
		}
		
		private void OnPurchaseSpriteClicked ()
		{
			using (PlayerStateWriter writer = new PlayerStateWriter ("OnPurchaseSpriteClicked"))
			{
				SpriteInstance sprite = MonoSingleton<SpriteInventory>.Instance.CreateSpriteInstance (m_sprites [m_spriteIndex]);
				// When the inventory refuses the new instance, the player gets gold rings equal to
				// its RingBreakdownValue instead.
				if (!MonoSingleton<SpriteInventory>.Instance.Add (sprite, writer))
				{
					Vendor.RewardContext rewardContext = new Vendor.RewardContext("GoldRing");
					rewardContext.Quantity = sprite.RingBreakdownValue;
	
					MonoSingleton<Vendor>.Instance.RewardContent(rewardContext, writer, null, "SpritePurchased");
				}
			}
			SpriteChanged ();
		}
		
		private void OnRemoveSpriteClicked ()
		{
			using (PlayerStateWriter writer = new PlayerStateWriter ("OnRemoveSpriteClicked"))
			{
				// Removes only the first matching instance; a negative index means none is owned,
				// and nothing changes.
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf(m_sprites [m_spriteIndex]);
				if (spriteIndex >= 0)
				{
					MonoSingleton<SpriteInventory>.Instance.Remove (spriteIndex, writer);
				}
			}
			SpriteChanged ();
		}
		
		private void OnUpgradeSpriteClicked ()
		{
			// Only durable sprites have levels, so other types do nothing and the display isn't
			// refreshed.
			if (m_sprites [m_spriteIndex].Type == SpriteDefines.SpriteType.Durable)
			{
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf(m_sprites [m_spriteIndex]);
				if (spriteIndex >= 0)
				{
					DurableSpriteInstance sprite = MonoSingleton<SpriteInventory>.Instance.GetSpriteAsDurable(spriteIndex);
					if (sprite != null)
					{
						sprite.Upgrade ();
					}
				}
				SpriteChanged ();
			}
		}
		
		private void OnEquipSpriteClicked ()
		{
			// Used when no unlocked slot is empty, so slot 1 is overwritten. Example: slot 0
			// unlocked and filled, slot 1 unlocked and empty gives slot 1.
			int spriteSlotIndex = 1;
			for (int i = 0; i < 3; ++i)
			{
				if (PlayerState.Instance.GetSpriteSlotUnlocked (i)
					&& PlayerState.Instance.GetSpriteInventoryIndexInSlot (i) == -1)
				{
					spriteSlotIndex = i;
					break;
				}
			}
			using (PlayerStateWriter writer = new PlayerStateWriter ("OnEquipSpriteClicked"))
			{
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf(m_sprites [m_spriteIndex]);
				if (spriteIndex >= 0)
				{
					int[] slots = PlayerState.Instance.SpriteSlots;
					// Stores the inventory index in the chosen slot, then hands the whole slot
					// array back to the inventory.
					slots[spriteSlotIndex] = spriteIndex;
					MonoSingleton<SpriteInventory>.Instance.SetSpriteSlots (slots, writer);
				}
			}
			SpriteChanged ();
		}
		
		private void OnUnequipSpriteClicked ()
		{
			using (PlayerStateWriter writer = new PlayerStateWriter ("OnUnequipSpriteClicked"))
			{
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf (m_sprites [m_spriteIndex]);
				// A slot index of -1 or lower means the sprite isn't equipped, or isn't owned, and
				// nothing is written.
				int slotIndex = PlayerState.Instance.GetSlotForSpriteInventoryIndex (spriteIndex);
				if (slotIndex >= 0)
				{
					int[] slots = PlayerState.Instance.SpriteSlots;
					// -1 marks the slot as empty, the same value the equip search looks for.
					slots [slotIndex] = -1;
					MonoSingleton<SpriteInventory>.Instance.SetSpriteSlots (slots, writer);
				}
			}
			SpriteChanged ();
		}
		
		private void OnResetSpriteClicked ()
		{
			if (m_sprites [m_spriteIndex].Type == SpriteDefines.SpriteType.Durable)
			{
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf(m_sprites [m_spriteIndex]);
				if (spriteIndex >= 0)
				{
					DurableSpriteInstance sprite = MonoSingleton<SpriteInventory>.Instance.GetSpriteAsDurable(spriteIndex);
					if (sprite != null)
					{
						sprite.Upgrade ();
					}
				}
				SpriteChanged ();
			}
			
			// Reset the sprite instance
			if (m_sprites [m_spriteIndex].IsValid () == true)
			{
				int spriteInstanceIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf (m_sprites [m_spriteIndex]);
				if (spriteInstanceIndex >= 0)
				{
					SpriteInstance spriteInstance = MonoSingleton<SpriteInventory>.Instance.GetSprite(spriteInstanceIndex);
					if (spriteInstance != null)
					{
						using (PlayerStateWriter writer = new PlayerStateWriter ("OnResetSpriteClicked"))
						{
							spriteInstance.Reset (writer);
						}
					}
				}
				SpriteChanged ();
			}
		}

		private void OnClearInventoryClicked ()
		{
			using (PlayerStateWriter writer = new PlayerStateWriter ("OnSpriteClearInventoryButtonClicked"))
			{
				MonoSingleton<SpriteInventory>.Instance.ClearInventory (writer);
			}
		}

		private void OnDecreaseDropTimeClicked ()
		{
			// Moves the next sprite drop one hour closer; TimeSpan(1, 0, 0) is one hour.
			MonoSingleton<SpriteDropManager>.Instance.DecreaseSpriteDropTime (new System.TimeSpan (1, 0, 0));
		}
		
		private void SpriteChanged ()
		{
			// Rebuilds the labels and button visibility for the sprite under the cursor from the
			// current inventory and slots.
			SpriteDefinition sprite = m_sprites [m_spriteIndex];
			bool isDurable = (sprite.Type == SpriteDefines.SpriteType.Durable);
			
			m_spriteTypeText.text = "Type: " + sprite.Type.ToString ();
			m_currentSpriteText.text = sprite.Name;
			m_spriteLevelText.gameObject.SetActive(isDurable);
			m_spriteLevelText.text = (isDurable ? GetSpriteLevelText (sprite) : string.Empty);
			
			if (MonoSingleton<SpriteInventory>.Instance.Contains (sprite))
			{
				// Only owned durable sprites hide the purchase button; for an owned sprite of any
				// other type it keeps its previous state.
				if (sprite.Type == SpriteDefines.SpriteType.Durable)
				{
					m_purchaseSpriteButton.gameObject.SetActive (false);
				}
				
				m_removeSpriteButton.gameObject.SetActive (true);
				m_upgradeSpriteButton.gameObject.SetActive (isDurable);
				m_resetSpriteButton.gameObject.SetActive (isDurable);
				
				bool equipped = false;
				
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf (sprite);
				if (spriteIndex >= 0)
				{
					int slotIndex = PlayerState.Instance.GetSlotForSpriteInventoryIndex (spriteIndex);
					// Equipped means some slot holds this sprite's inventory index, which switches
					// between the equip and unequip buttons.
					equipped = (slotIndex != -1);
				}
				
				m_equipSpriteButton.gameObject.SetActive (!equipped);
				m_unequipSpriteButton.gameObject.SetActive (equipped);
			}
			else
			{
				m_purchaseSpriteButton.gameObject.SetActive (true);
				
				m_upgradeSpriteButton.gameObject.SetActive (false);
				m_removeSpriteButton.gameObject.SetActive (false);
				m_equipSpriteButton.gameObject.SetActive (false);
				m_unequipSpriteButton.gameObject.SetActive (false);
				m_resetSpriteButton.gameObject.SetActive (false);
			}
		}
		
		private string GetSpriteLevelText (SpriteDefinition spriteDefinition)
		{
			string spriteLevelText = null;
			
			if (spriteDefinition.Type == SpriteDefines.SpriteType.Durable)
			{
				int spriteIndex = MonoSingleton<SpriteInventory>.Instance.FindFirstIndexOf (spriteDefinition);
				if (spriteIndex >= 0)
				{
					DurableSpriteInstance sprite = MonoSingleton<SpriteInventory>.Instance.GetSpriteAsDurable (spriteIndex);
					if (sprite != null)
					{
						spriteLevelText = sprite.GetLevel ().ToString ();
					}
				}
			}
			
			// Empty when the sprite isn't durable, isn't owned, or isn't a durable instance.
			return spriteLevelText ?? string.Empty;
		}
	}
}
