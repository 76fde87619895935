/*
 * Dialog that sells an extra sprite slot. PrepareDialog must run before Show: it records the slot
 * number and slot object and derives CostIndex from how many of the three slots are unlocked. Show
 * picks the slot 2 or slot 3 text from CostIndex. A successful purchase unlocks the recorded slot,
 * counts the unlock, raises "OnUnlockSprite" and refreshes the slot image and lock buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Analytics;
using SonicDash.UI.Content;

namespace SonicDash.UI
{
	public class SpriteSlot : DialogPage
	{
        /// <summary>
        /// Stays -1 until PrepareDialog sets it.
        /// </summary>
        private int m_slot = -1;

        public int CostIndex { get; private set; }

        [SerializeField] 
        private string m_productID = "SpriteRosterSlot";
        public string ProductID { get { return m_productID; } }

		[SerializeField] private GameObject m_slot2Title;
		[SerializeField] private GameObject m_slot2Desc;
		[SerializeField] private GameObject m_slot3Title;
		[SerializeField] private GameObject m_slot3Desc;

		[SerializeField] ProductPriceHelper m_priceHelper;

        private GameObject m_SlotObject;


        public override void Show( object parameters )
        {
            base.Show( parameters );

			if (m_priceHelper != null) 
			{
					m_priceHelper.RefreshFields();
			}

			// All four texts are hidden first, so at most one title and description pair ends up
			// visible.
			if (m_slot2Title != null) { m_slot2Title.SetActive(false); }
			if (m_slot2Desc != null) { m_slot2Desc.SetActive(false); }
			if (m_slot3Title != null) { m_slot3Title.SetActive(false); }
			if (m_slot3Desc != null) { m_slot3Desc.SetActive(false); }

			if (CostIndex == 0)
			{
				if (m_slot2Title != null) { m_slot2Title.SetActive(true); }
				if (m_slot2Desc != null) { m_slot2Desc.SetActive(true); }
			}

			if (CostIndex == 1)
			{
				if (m_slot3Title != null) { m_slot3Title.SetActive(true); }
				if (m_slot3Desc != null) { m_slot3Desc.SetActive(true); }
			}
        }

        public void PurchaseButtonClicked()
        {
			// CostIndex doubles as the price index, so each further slot is bought at the next
			// index.
			Vendor.Instance.AttemptPurchase(ProductID, CostIndex, true, PurchaseCallback);
        }

        private bool PurchaseCallback( bool success, PlayerStateWriter writer, Vendor.VendorContext context )
        {
            if (success)
            {
                writer.PlayerState.SetSpriteSlotUnlocked(m_slot, true);

                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.SpritesUnlocked, 1);
                HLEventDispatch.GenerateEvent("OnUnlockSprite");

                // The image and lock refresh happen only when PrepareDialog was given a slot
                // object.
                if (m_SlotObject != null)
                {
                    SpriteSlotImageSelector slot = m_SlotObject.GetComponent<SpriteSlotImageSelector>();
                    if (slot != null)
                    {
                        slot.Refresh();
                    }
					// Update visibility of other slots

					SpriteSlotLock slotLock = FindObjectOfType<SpriteSlotLock>();
					if (slotLock != null)
					{
						slotLock.ReassessSlotButtons();
					}
                }
            }

            // Returns true on both success and failure.
            return true;
        }
        public void PrepareDialog(int slotNum, GameObject slotObj)
        {
            m_slot = slotNum;
            m_SlotObject = slotObj;
            int numUnlocked = 0;
            for (int i = 0 ; i < 3 ; i++){
                if (SpriteSlotImageSelector.IsThisSlotUnlocked(i))
                {
                    numUnlocked += 1;
                }
            }
            // Example: one unlocked slot gives CostIndex 0 and the slot 2 texts, and two give 1
            // and the slot 3 texts. With none unlocked it is -1 and neither pair shows.
            CostIndex = numUnlocked -1;
        }
      
		
	}
}
