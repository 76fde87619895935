/*
 * Presents one inbox item and runs its claim flow. Setup stores the item and decides whether it is
 * a store purchase, and the properties return placeholders until then. ClaimPrize claims through
 * InboxManager, then fills the prize icons either from the purchased product or from
 * PrizeManager.PrizeLog. ShowPrizes reveals the filled icons one by one through the m_onShowPrize
 * events. Character, sprite and VIP prizes also start coroutines that wait for the dialog queue to
 * empty before opening their own dialog.
 */
using System.Collections;
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash.Analytics;
using SonicDash.Inventory;
using UnityEngine;
using UnityEngine.Events;
using SonicDash.Vip;
using Lorsalio;

namespace SonicDash.UI.Content
{
    public class InboxBanner : MonoBehaviour
    {
        [SerializeField]
        private Sprite m_defaultPrizeImage;

        /// <summary>
        /// Invoked at the start of Setup so the view is reset before a new item is shown.
        /// </summary>
        [SerializeField]
        private UnityEvent m_onReset;

        [SerializeField]
        private UnityEvent m_onClaimed;

        /// <summary>
        /// The five reveal events match icon slots 1 to 5; ShowPrizes invokes as many as
        /// m_numPrizes, in order.
        /// </summary>
        [SerializeField]
        private UnityEvent m_onShowPrize1;

        [SerializeField]
        private UnityEvent m_onShowPrize2;

        [SerializeField]
        private UnityEvent m_onShowPrize3;

        [SerializeField]
        private UnityEvent m_onShowPrize4;

        [SerializeField]
        private UnityEvent m_onShowPrize5;

        /// <summary>
        /// Slot 0 is used for store purchases; PrizeLog claims fill slots in order, skipping
        /// prize-box entries.
        /// </summary>
        [SerializeField]
        private InboxPrizeIcon[] m_prizeIcons;

        [SerializeField]
        private InboxManager.InboxItem m_myItem;

        /// <summary>
        /// False until Setup runs; while false the properties return placeholder values.
        /// </summary>
        private bool m_setup = false;
        /// <summary>
        /// True when the item's product has a non-empty localised store description; routes
        /// ClaimPrize through ClaimIAP.
        /// </summary>
        [SerializeField]
        private bool m_IAP = false;

        /// <summary>
        /// Number of icons filled by the last claim; ShowPrizes uses it to decide how many reveal
        /// events to fire.
        /// </summary>
        private int m_numPrizes = 0;

        /// <summary>
        /// Seconds before the first icon is revealed; m_showPrizeDelay is the gap between later
        /// icons.
        /// </summary>
        [SerializeField]
        private float m_showPrizeStartDelay = 1f;

        [SerializeField]
        private float m_showPrizeDelay = 0.5f;

        /// <summary>
        /// Extra seconds after the reveal before a follow-up dialog is queued.
        /// </summary>
        [SerializeField]
        private float m_showPrizePopupDelay = 0.5f;
        #region properties

        public string TitleString
        {
            get
            {
                if (m_setup)
                {
                    return m_myItem.GetTitleString();
                }

                return "Title String";
            }

            set
            {
            }
        }

        public string DescriptionString
        {
            get
            {
                if (m_setup)
                {
                    return m_myItem.GetDescriptionString();
                }

                return "Description String";
            }

            set
            {
            }
        }

        public string MergedString
        {
            get
            {
                if (m_setup)
                {
                    return m_myItem.GetTitleString() + " - " + m_myItem.GetDescriptionString();
                }

                return "Merged String";
            }

            set
            {
            }
        }

        public bool HasPrize
        {
            get
            {
                if (m_setup)
                {
                    // An item counts as having a prize when its product id is non-empty; before
                    // Setup this reports true.
                    return !string.IsNullOrEmpty(m_myItem.ProductId);
                }

                return true;
            }

            set
            {
            }
        }

        public Sprite PrizeImage
        {
            get
            {
                if (m_setup && PrizeManager.Instance != null)
                {
                    // Fallback order: PrizeManager's image for the product id, then the vendor
                    // product's store image, then m_defaultPrizeImage.
                    Sprite prizeImage = PrizeManager.Instance.ProductIdToPrizeImage(m_myItem.ProductId);
                    if (prizeImage != null)
                    {
                        return prizeImage;
                    }
                    else
                    {
                        if (Vendor.Instance == null || Vendor.Instance.GetProduct(m_myItem.ProductId) == null)
                        {
                            return m_defaultPrizeImage;
                        }

                        prizeImage = Vendor.Instance.GetProduct(m_myItem.ProductId).StoreImage;
                        if (prizeImage != null)
                        {
                            return prizeImage;
                        }
                    }
                }
                return m_defaultPrizeImage;
            }

            set
            {
            }
        }

        public string PrizeString
        {
            get
            {
                if (m_setup && PrizeManager.Instance != null)
                {
                    string prizeString = PrizeManager.Instance.ProductIdToPrizeText(m_myItem.ProductId);

                    // The localised text of the None identifier is treated as "no prize text",
                    // moving on to the vendor product's store description.
                    if (!prizeString.Equals(HLLanguage.Strings.GetString(LanguageStringIdentifier.None)))
                    {
                        return prizeString;
                    }
                    else
                    {
                        if (Vendor.Instance == null || Vendor.Instance.GetProduct(m_myItem.ProductId) == null)
                        {
                            // The bronze prize label is the fallback when neither source gives
                            // text.
                            return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BRONZE_PRIZE);
                        }

                        prizeString = HLLanguage.Strings.GetString(Vendor.Instance.GetProduct(m_myItem.ProductId).StoreDescription);

                        if (!prizeString.Equals(HLLanguage.Strings.GetString(LanguageStringIdentifier.None)))
                        {
                            return prizeString;
                        }
                    }
                }

                return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BRONZE_PRIZE);
            }

            set
            {
            }
        }

        public bool HasPrizeImage
        {
            get
            {
                // This goes through the PrizeImage fallback chain, so it is false only when the
                // default image is also unassigned.
                return PrizeImage != null;
            }

            set
            {
            }
        }

        #endregion

        #region interface
        public void Setup(InboxManager.InboxItem theItem)
        {
            m_onReset.Invoke();

            m_myItem = theItem;
            // The banner activates itself, so one hidden in the pool becomes visible when given an
            // item.
            gameObject.SetActive(true);

            m_setup = true;
            m_IAP = false;

            //all the titles are set that can be
            MergedString = string.Format("{0} - {1}", m_myItem.GetTitleString(), m_myItem.GetDescriptionString());

            if (Vendor.Instance != null && Vendor.Instance.GetProduct(m_myItem.ProductId) != null)
            {
                VendorProduct currentProduct = Vendor.Instance.GetProduct(m_myItem.ProductId);

                // Only products whose store description resolves to non-empty text are handled as
                // store purchases.
                if (!string.IsNullOrEmpty(HLLanguage.Strings.GetString(currentProduct.StoreDescription)))
                {
                    m_IAP = true;
                }
            }
        }

        public void ClaimPrize()
        {
            // Read before the claim and passed on to the VIP dialog as its extension flag.
            bool wasVip = VipManager.Instance.IsVip;

            m_onClaimed.Invoke();

            // The claim happens before PrizeLog is read below.
            InboxManager.Instance.ClaimPrize(m_myItem);
            if (m_IAP)
            {
                ClaimIAP(wasVip);
            }
            else
            {
                int prizeIndex = 0;

                // Each PrizeLog entry fills the next free icon slot; prize-box entries are skipped
                // and take no slot.
                for (int i = 0; i < PrizeManager.Instance.PrizeLog.Count; ++i)
                {
                    string productId = PrizeManager.Instance.PrizeLog[i].ProductId;
                    VendorProduct currentProduct = Vendor.Instance.GetProduct(productId);

                    if (currentProduct.Category == VendorProduct.ProductCategory.PrizeBox)
                    {
                        continue;
                    }
                    else
                    {
                        m_prizeIcons[prizeIndex].PrizeType = currentProduct.Category;
                    }

                    int currentQuantity = PrizeManager.Instance.PrizeLog[i].Quantity;

                    switch (currentProduct.Category)
                    {
                        case VendorProduct.ProductCategory.XP:
                            m_prizeIcons[prizeIndex].PrizeText = currentQuantity.ToString();
                            HLEventDispatch.GenerateEvent("OnPauseXP", true);
                            break;

                        case VendorProduct.ProductCategory.Character:
                            {
                                // Character metadata is stored as a number and converted to the
                                // character type through int.
                                SonicDash.Constants.CharacterDefines.Type awardedCharacter = (SonicDash.Constants.CharacterDefines.Type)(int)PrizeManager.Instance.PrizeLog[i].Context.Metadata;
                                m_prizeIcons[prizeIndex].PrizeText = HLLanguage.Strings.GetString(SonicDash.Constants.CharacterDefines.GetLocalisedName(awardedCharacter));
                                m_prizeIcons[prizeIndex].CustomSprite = SonicDash.Constants.CharacterDefines.GetIcon(awardedCharacter);

                                // The dialog waits for the reveal to finish plus
                                // m_showPrizePopupDelay.
                                StartCoroutine(ShowCharacterDialog(m_showPrizePopupDelay + GetPrizeRevealTime(), awardedCharacter));
                            }
                            break;
                        case VendorProduct.ProductCategory.Sprite:
                            {
                                SonicDash.Sprites.SpriteInstance awardedSprite = (SonicDash.Sprites.SpriteInstance)PrizeManager.Instance.PrizeLog[i].Context.Metadata;
                                m_prizeIcons[prizeIndex].PrizeText = HLLanguage.Strings.GetString(awardedSprite.Parent.NameStringIdentifier);
                                m_prizeIcons[prizeIndex].CustomSprite = awardedSprite.DisplayImage;

                                StartCoroutine(ShowSpriteDialog(m_showPrizePopupDelay + GetPrizeRevealTime(), awardedSprite));
                            }
                            break;

                        case VendorProduct.ProductCategory.VIP:
                            // A quantity of exactly 1 uses the single-hour VIP template; other
                            // amounts use the general one with the count.
                            if (currentQuantity == 1)
                            {
                                m_prizeIcons[prizeIndex].PrizeText = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_DURATION_1H), currentQuantity);
                            }
                            else
                            {
                                m_prizeIcons[prizeIndex].PrizeText = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_DURATION), currentQuantity);
                            }

                            StartCoroutine(ShowVipDialog(m_showPrizePopupDelay + GetPrizeRevealTime(), PrizeManager.Instance.PrizeLog[i].Quantity, wasVip));
                            break;

                        default:
                            m_prizeIcons[prizeIndex].PrizeText = currentQuantity.ToString();
                            break;

                    }

                    if (currentProduct.Category == VendorProduct.ProductCategory.RedRing)
                    {
                        // Each red ring prize also offers the rate-us dialog.
                        RateUs.Instance.TryShowRateUsDialog(RateUs.WhenToAsk.AfterRSRPrize);
                    }

                    m_prizeIcons[prizeIndex].Refresh();

                    prizeIndex++;
                }

				if (Vendor.Instance.GetProduct (m_myItem.ProductId) != null)
				{
					// A mystery box opening is reported when the claimed item's own product is a
					// prize box.
					if (Vendor.Instance.GetProduct (m_myItem.ProductId).Category == VendorProduct.ProductCategory.PrizeBox)
					{
						// Telemetry A11 Mystery Box Opening Animation
						Telemetry.A11_MysteryBoxOpened ();
					}
				}

				m_numPrizes = prizeIndex;

                // With no shown prizes, for example when every log entry was a prize box, no
                // reveal runs.
                if (m_numPrizes != 0)
                {
                    StartCoroutine(ShowPrizes());
                }
            }
        }

        /// <summary>
        /// Store purchases always show exactly one icon, in slot 0.
        /// </summary>
        private void ClaimIAP(bool wasVip)
        {
            VendorProduct currentProduct = Vendor.Instance.GetProduct(m_myItem.ProductId);
            if (currentProduct.Category == VendorProduct.ProductCategory.InGameProduct)
            {
                // Ring bundles show as red ring or gold ring with the bundle's ring count; the VIP
                // pack shows its hours and queues the VIP dialog; any other in-game product shows
                // its localised description.
                switch (currentProduct.StoreDescription)
                {
                    case LanguageStringIdentifier.STORE_RSR_BUNDLE_1:
                    case LanguageStringIdentifier.STORE_RSR_BUNDLE_5:
                    case LanguageStringIdentifier.STORE_RSR_BUNDLE_3:
                    case LanguageStringIdentifier.STORE_RSR_BUNDLE_2:
                    case LanguageStringIdentifier.STORE_RSR_BUNDLE_6:
                    case LanguageStringIdentifier.STORE_RSR_BUNDLE_4:
                        m_prizeIcons[0].PrizeType = VendorProduct.ProductCategory.RedRing;
                        m_prizeIcons[0].PrizeText = currentProduct.GetQuantityOfItem("RedStarRings").ToString();
                        break;
                    case LanguageStringIdentifier.STORE_GOLD_BUNDLE_3:
                    case LanguageStringIdentifier.STORE_GOLD_BUNDLE_5:
                    case LanguageStringIdentifier.STORE_GOLD_BUNDLE_1:
                    case LanguageStringIdentifier.STORE_GOLD_BUNDLE_4:
                    case LanguageStringIdentifier.STORE_GOLD_BUNDLE_6:
                    case LanguageStringIdentifier.STORE_GOLD_BUNDLE_2:
                        m_prizeIcons[0].PrizeType = VendorProduct.ProductCategory.GoldRing;
                        m_prizeIcons[0].PrizeText = currentProduct.GetQuantityOfItem("GoldRings").ToString();
                        break;
                    case LanguageStringIdentifier.STORE_VIP_PACK:
                        m_prizeIcons[0].PrizeType = VendorProduct.ProductCategory.VIP;
                        m_prizeIcons[0].PrizeText = currentProduct.GetQuantityOfItem("VIPMode").ToString();
                        StartCoroutine(ShowVipDialog(m_showPrizePopupDelay + GetPrizeRevealTime(), currentProduct.GetQuantityOfItem("VIPMode"), wasVip));
                        break;
                    default:
                        m_prizeIcons[0].PrizeType = currentProduct.Category;
                        m_prizeIcons[0].PrizeText = HLLanguage.Strings.GetString(currentProduct.StoreDescription);
                        break;
                }
            }
            else
            {
                m_prizeIcons[0].PrizeType = currentProduct.Category;
                m_prizeIcons[0].PrizeText = HLLanguage.Strings.GetString(currentProduct.StoreDescription);
            }

            m_prizeIcons[0].Refresh();

            m_numPrizes = 1;

            StartCoroutine(ShowPrizes());
        }

        private float GetPrizeRevealTime()
        {
            // Assumes slot 1 appears after the start delay and each later slot after one more
            // delay. Example: with 3 log entries, 1 + (3 - 2) × 0.5 = 1.5 seconds.
            return m_showPrizeStartDelay + ((PrizeManager.Instance.PrizeLog.Count - 2) * m_showPrizeDelay);
        }
        
        public void ShowMessage()
        {
            // A set menu page takes priority: the item navigates there instead of opening any
            // message.
            if (m_myItem.MenuPage != (int)MenuPageIdentifier.invalid)
            {
                MenuSystem.Instance.MoveToPage((MenuPageIdentifier)m_myItem.MenuPage);
            }
            else if (m_myItem.MessageType == InboxManager.PromotionMessageType)
            {
                // Need to show league ranking dialog
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.league_ranking, null, (DialogPage page) =>
                {
                    LeagueRankingDialog dialog = (LeagueRankingDialog)page;
                    dialog.Setup(m_myItem);
                });
            }
            else
            {
                DialogSystem.Instance.ShowPage(DialogPageIdentifier.inbox_message, null, (DialogPage page) =>
                {
                    var inboxMessage = page.GetComponent<InboxMessageBox>();
                    inboxMessage.MessageTitle = m_myItem.GetTitleString();
                    inboxMessage.MessageBody = m_myItem.GetDescriptionString();
                });
            }
            // The item is claimed after choosing what to show, whichever path was taken.
            InboxManager.Instance.ClaimPrize(m_myItem);
        }

        private IEnumerator ShowPrizes()
        {
            // Example: with 3 prizes and the default delays, events 1, 2 and 3 fire at 1.0, 1.5
            // and 2.0 seconds.
            yield return new WaitForSeconds(m_showPrizeStartDelay);

            m_onShowPrize1.Invoke();

            if (m_numPrizes == 1)
                yield break;

            yield return new WaitForSeconds(m_showPrizeDelay);

            m_onShowPrize2.Invoke();

            if (m_numPrizes == 2)
                yield break;

            yield return new WaitForSeconds(m_showPrizeDelay);

            m_onShowPrize3.Invoke();

            if (m_numPrizes == 3)
                yield break;

            yield return new WaitForSeconds(m_showPrizeDelay);

            m_onShowPrize4.Invoke();

            if (m_numPrizes == 4)
                yield break;

            yield return new WaitForSeconds(m_showPrizeDelay);

            m_onShowPrize5.Invoke();
        }

        private IEnumerator ShowSpriteDialog(float delay, SonicDash.Sprites.SpriteInstance awardedSprite)
        {
            yield return new WaitForSeconds(delay);

            // Polls every half second until no dialog is open, so the sprite dialog does not stack
            // on another one.
            while (DialogSystem.Instance.Empty == false)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // The sprite dialog reads its sprite from static fields, so they are set just before
            // the page is enqueued.
            SonicDash.UI.SpriteDropDialog.SpriteWon = awardedSprite;
            SonicDash.UI.SpriteDropDialog.AwardingFTUESprite = false;
            DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.sprite_drop_dialog);
        }

        // Show a message with character unlock details
        private IEnumerator ShowCharacterDialog(float delay, SonicDash.Constants.CharacterDefines.Type awardedCharacter)
        {
            yield return new WaitForSeconds(delay);

            // Same wait as the sprite dialog: the character dialog opens only once the dialog
            // system is empty.
            while (DialogSystem.Instance.Empty == false)
            {
                yield return new WaitForSeconds(0.5f);
            }

            var displayProperties = new DialogConfirmedPurchase.DisplayProperties();
            displayProperties.m_characterSpriteLabelID = SonicDash.Constants.CharacterDefines.GetLocalisedName(awardedCharacter);
            displayProperties.m_character = awardedCharacter;
            // The ability strings are added to the same display properties by reference before the
            // dialog opens.
            DialogConfirmedPurchaseHelper.GetCharacterAbilityStrings(awardedCharacter, ref displayProperties);
            DialogConfirmedPurchaseHelper.OpenDialogConfirmedPurchase(displayProperties);
        }

        private IEnumerator ShowVipDialog(float delay, int hours, bool extension)
        {
            yield return new WaitForSeconds(delay);
            // Same half-second wait; the hours and extension flag are then passed to the VIP page
            // when it is created.
            while (DialogSystem.Instance.Empty == false)
            {
                yield return new WaitForSeconds(0.5f);
            }

            DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.won_VIP, null, (DialogPage page) =>
                {
                    var vipPage = page.GetComponent<WonVipDialog>();
                    vipPage.VipHours = hours;
                    vipPage.VipExtension = extension;
                });
        }
        #endregion
    }
}
