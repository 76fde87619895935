/*
 * Fills a Carousel with one SpriteButtonPrefab instance for each enabled sprite from
 * SpriteDatabase, filtered by m_currentFilter to all, consumable or durable sprites. Each refresh
 * destroys the previous elements, rebuilds CarouselElements and clears the inherited
 * elementspositioned flag. The three Fill methods set the filter and then refresh, and enabling
 * the object refreshes with the current filter. OnSpriteSlotChanged marks as selected each element
 * whose button holds a given sprite.
 */
using UnityEngine;
using SonicDash.Sprites;
using SonicDash.Constants;

namespace SonicDash.UI
{ 
	public class SpriteCarousel : Carousel
	{
		public enum SpriteCarouselFilter
		{
			AllSprites,				// Loads all the sprites regardless of state
			DurableSprites,			// Loads all the sprites that have lasting effects
			ConsumeableSprites		// Loads all the sprites that do not last
		}
		
		#region Editor exposed variables
		
		[SerializeField]
		private Transform SpriteButtonPrefab;
		
		#endregion
		
		/// <summary>
		/// The filter is kept across enables, so re-enabling rebuilds with the last filter chosen;
		/// durable is used until a Fill method is called.
		/// </summary>
		private SpriteCarouselFilter m_currentFilter = SpriteCarouselFilter.DurableSprites;
		
		#region Unity methods
		public void OnEnable()
		{
			RefreshSpriteCarousel();
		}
		#endregion
		
		public void RefreshSpriteCarousel()
		{
			if(SpriteButtonPrefab != null)
			{
				// Clean up old ones here.
				for(int i = 0; i < CarouselElements.Length; i++)
				{
					// CarouselElements must already be non-null here, since its Length is read
					// before this method assigns it. Destroy is deferred to the end of the frame,
					// so the old objects still exist while the new ones are spawned.
					Destroy(CarouselElements[i]);
				}
				
				SpriteDefinition[] sprites = null;
				switch(m_currentFilter)
				{
					case SpriteCarouselFilter.AllSprites:
					{
						sprites = SpriteDatabase.Instance.GetAllEnabledSprites();
						break;
					}
					case SpriteCarouselFilter.ConsumeableSprites:
					{
						sprites = System.Array.FindAll(SpriteDatabase.Instance.GetAllEnabledSprites(), sprite => sprite.Type == SpriteDefines.SpriteType.Consumable);
						break;
					}
					case SpriteCarouselFilter.DurableSprites:
					{
						sprites = System.Array.FindAll(SpriteDatabase.Instance.GetAllEnabledSprites(), sprite => sprite.Type == SpriteDefines.SpriteType.Durable);
						break;
					}
					default:
					{
						// Unknown sprite filter.
						return;
					}
				}
				
				// The array is sized to the filtered result, so a filter that matches nothing
				// leaves the carousel with no elements.
				CarouselElements = new GameObject[sprites.Length];
				for(int i = 0; i < sprites.Length; i++)
				{
				    // Spawn prefab, give it a parent, link it up.
		            Vector3 position = transform.position;
		            Transform item = Instantiate(SpriteButtonPrefab, new Vector3(position.x, position.y, position.z), Quaternion.identity) as Transform;
		            item.SetParent(transform);
					// SetParent keeps world position and scale, so the item sits at the carousel's
					// origin until localScale replaces its scale with 0.8.
					item.localScale = new Vector3(0.8f, 0.8f, 0.8f);
					
					// Initialise the sprite.
					SpriteSelectionButton buttonComponent = item.GetComponentInChildren<SpriteSelectionButton>();
					// GetComponentInChildren also searches the item itself, so the button may sit
					// on the root or on any child.
					buttonComponent.m_sprite = sprites[i];
					
                    // Add it to our list of objects to destroy when we are killed.
		            CarouselElements[i] = item.gameObject;
					// Cleared for each spawned item; with no sprites the loop never runs, and the
					// flag keeps its previous value.
					elementspositioned = false;
				}
			}
		}
		
        public void FillCarouselWithAllSprites()
        {
            m_currentFilter = SpriteCarouselFilter.AllSprites;
            RefreshSpriteCarousel();
        }

        public void FillCarouselWithDurableSprites()
        {
            m_currentFilter = SpriteCarouselFilter.DurableSprites;
            RefreshSpriteCarousel();
        }

        public void FillCarouselWithConsumeableSprites()
        {
            m_currentFilter = SpriteCarouselFilter.ConsumeableSprites;
            RefreshSpriteCarousel();
        }
		
		public override void UpdatePurchaseStatus()
		{
			// Nothing to do here.
		}
		
		public void OnSpriteSlotChanged(SpriteDefinition sprite)
		{
			for(int i = 0; i < CarouselElements.Length; i++)
			{
				SpriteSelectionButton button = CarouselElements[i].GetComponentInChildren<SpriteSelectionButton>();
				// SpriteDefinition.Equals decides the match, and every matching element is passed
				// to SetCarouselElementSelected, not only the first.
				if(button.m_sprite.Equals(sprite))
				{
					SetCarouselElementSelected(CarouselElements[i]);
				}
			}
		}
	}
}
