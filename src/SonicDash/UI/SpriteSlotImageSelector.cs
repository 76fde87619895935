using UnityEngine;
using UnityEngine.UI;
using SonicDash.Inventory;
using SonicDash.Sprites;

namespace SonicDash.UI
{
	/// <summary>
	/// One of the three sprite slots: shows the sprite equipped in it, or its locked content while
	/// the slot is locked. Tapping a locked slot opens the slot purchase dialog for it.
	/// </summary>
	public class SpriteSlotImageSelector : MonoBehaviour
	{
		[SerializeField]
		private int m_slot;
		[SerializeField]
		private Image m_spriteImage;
		[SerializeField]
		private GameObject m_lockedContent;

		public int Slot
		{
			get { return m_slot; }
		}

		public static bool IsThisSlotUnlocked( int slot )
		{
			return PlayerState.Instance.GetSpriteSlotUnlocked( slot );
		}

		//! Shows the sprite's image, or hides the image when showImage is false.
		public void SetSprite( SpriteInstance sprite, bool showImage )
		{
			if ( m_spriteImage != null )
			{
				m_spriteImage.sprite = ( sprite != null ) ? sprite.DisplayImage : null;
				m_spriteImage.gameObject.SetActive( showImage && sprite != null );
			}
		}

		//! Reads the slot's lock state and sprite again.
		public void Refresh()
		{
			if ( m_lockedContent != null )
			{
				m_lockedContent.SetActive( !IsThisSlotUnlocked( m_slot ) );
			}

			SpriteInstance sprite = SpriteInventory.Instance.GetSpriteInSlot( m_slot );
			SetSprite( sprite, sprite != null );
		}

		public void OnSlotClicked()
		{
			if ( !IsThisSlotUnlocked( m_slot ) )
			{
				// The dialog is handed this slot before it shows, so the purchase unlocks it.
				DialogSystem.Instance.ShowPage( DialogPageIdentifier.sprite_slot, null, page => ( (SpriteSlot)page ).PrepareDialog( m_slot, gameObject ) );
			}
		}
	}
}
