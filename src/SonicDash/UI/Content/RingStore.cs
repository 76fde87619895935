/*
 * Builds the scrolling list of store banners for one of two tabs, gold-ring products or red-ring
 * products. Each tab comes from a serialized list of product id, highlight text and discount.
 * Every call first removes the banners from the previous call. It then instantiates one banner
 * template per entry under the scroll container and passes the entry's data to the RingStoreBanner
 * on the template's first child.
 */
using UnityEngine;

using System.Collections.Generic;

using Lorsalio.Localisation;

namespace SonicDash.UI.Content
{
    public class RingStore : MonoBehaviour
    {
        [System.Serializable]
        public class StoreDisplayItem
        {
            [SerializeField] private string m_productId;
            [SerializeField] private LanguageStringIdentifier m_highlightText;
            [SerializeField] private int m_discount;

            public string ProductId { get { return m_productId; } }
            public LanguageStringIdentifier HighlightText { get { return m_highlightText; } }
            public int Discount{ get { return m_discount; } }
        }

        [SerializeField] private GameObject m_storeBannerTemplate;
        [SerializeField] private GameObject m_scrollContainer;

        [SerializeField] private StoreDisplayItem[] m_storeItems;

        [SerializeField] private StoreDisplayItem[] m_storeItemsRedRing;

        [SerializeField] private Color m_bannerEndColour = Color.white;
        [SerializeField] private Color m_bannerStartColour = Color.black;

        /// <summary>
        /// Holds the outer panel of each banner so that RemoveBanners can destroy them all.
        /// </summary>
        private List<GameObject> m_banners = new List<GameObject>();

        #region public functions
        public void RemoveBanners()
        {
            for(int i = 0; i < m_banners.Count; ++i)
            {
                GameObject.Destroy(m_banners[i]);
            }
            
            m_banners.Clear();
        }

        public void ShowRingTab()
        {
            PopulateList(m_storeItems);
        }

        public void ShowRedRingTab()
        {
            PopulateList(m_storeItemsRedRing);
        }

        #endregion

        private void PopulateList(StoreDisplayItem[] products)
        {
            // Without this step, switching tabs would stack the new banners under the old ones.
            RemoveBanners();

            RectTransform containerRectTransform = (RectTransform)m_scrollContainer.transform;
            for(int product = 0; product < products.Length; product++)
            {
                string productId = products[product].ProductId;

                // Special case: VIPMode product differs before they have purchased the first time
                if(productId == "VIPModePaid" && PlayerState.Instance != null && PlayerState.Instance.VipPurchases == 0)
                {
                    productId = "VIPModePaidFirstTime";
                }

                GameObject panel = GameObject.Instantiate(m_storeBannerTemplate);

                RectTransform panelRectTransform = (RectTransform)panel.transform;
                // Passing false keeps the template's local layout values instead of preserving its
                // world position under the new parent.
                panelRectTransform.SetParent(containerRectTransform, false);

                GameObject banner = panelRectTransform.GetChild(0).gameObject;

                RingStoreBanner ringBanner = banner.GetComponent<RingStoreBanner>();

                ringBanner.Setup(
                    productId,
                    products[product].Discount, 
                    products[product].HighlightText);

                // Colour variations
                Lorsalio.UI.Gradient gradient = ringBanner.m_bannerToColour;
                // Banners at odd positions (1, 3, 5…) get the alternate gradient colours, so rows
                // alternate; banners at even positions keep the template's gradient.
                if((product & 0x1) != 0 && gradient != null)
                {
                    gradient.StartColour = m_bannerStartColour;
                    gradient.EndColour = m_bannerEndColour;
                }

                panel.SetActive(true);
                banner.SetActive(true);

                m_banners.Add(panel);
            }
        }
    }
}
