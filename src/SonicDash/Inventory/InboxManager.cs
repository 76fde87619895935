/*
 * Presents the player's inbox as one indexed list: local items kept in PlayerState with negative
 * IDs come first, then remote items rebuilt from ServerDispatchMessages with positive IDs. Local
 * items are written inside PlayerStateWriter scopes. Remote text is parsed once per refresh into
 * caches keyed by message ID, which InboxItem reads back for its title and description. The fetch
 * and new-message events both trigger Refresh, and Start must create the caches before that
 * happens or before NumItems and GetItem are used. Claiming awards the product through
 * PrizeManager, then removes a local item or records a remote claim so that refreshes skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lorsalio.Localisation;
using JetBrains.Annotations;
using SonicDash.Analytics;
using SonicDash.Events;
using SonicDash.UI;
using UnityEngine;

namespace SonicDash.Inventory
{
	public class InboxManager : MonoSingleton<InboxManager>
	{
		/// <summary>
		/// Count of localized rank ordinals; promotion positions outside 1 to this value print as
		/// plain digits.
		/// </summary>
		const int MaxPositionIds = 16;
		/// <summary>
		/// Remote messages of this type have their body rebuilt as rank promotion text during
		/// refresh.
		/// </summary>
		public const int PromotionMessageType = 2;
		/// <summary>
		/// Entry n-1 holds the ordinal text for position n.
		/// </summary>
		readonly LanguageStringIdentifier[] s_positionIds =
		{
			LanguageStringIdentifier.EVENT_RANK_POSITION_1,	LanguageStringIdentifier.EVENT_RANK_POSITION_2, LanguageStringIdentifier.EVENT_RANK_POSITION_3,
			LanguageStringIdentifier.EVENT_RANK_POSITION_4, LanguageStringIdentifier.EVENT_RANK_POSITION_5, LanguageStringIdentifier.EVENT_RANK_POSITION_6,
			LanguageStringIdentifier.EVENT_RANK_POSITION_7, LanguageStringIdentifier.EVENT_RANK_POSITION_8, LanguageStringIdentifier.EVENT_RANK_POSITION_9,
			LanguageStringIdentifier.EVENT_RANK_POSITION_10, LanguageStringIdentifier.EVENT_RANK_POSITION_11, LanguageStringIdentifier.EVENT_RANK_POSITION_12,
			LanguageStringIdentifier.EVENT_RANK_POSITION_13, LanguageStringIdentifier.EVENT_RANK_POSITION_14, LanguageStringIdentifier.EVENT_RANK_POSITION_15,
			LanguageStringIdentifier.EVENT_RANK_POSITION_16,
		};

		/// <summary>
		/// One inbox entry as a value type. Setters change only the copy they are called on, so an
		/// item is fully set up before it is stored, and claiming matches items by MessageID.
		/// </summary>
		[PlayerStateStruct]
		public struct InboxItem
		{
		    public int TitleId { get; private set; }

		    public int DescriptionId { get; private set; }

		    public string DescriptionString { get; private set; }

		    public string ProductId { get; private set; }

		    /// <summary>
		    /// Amount handed to PrizeManager.AwardPrize on claim; each prize box item holds 1.
		    /// </summary>
		    public int RewardInteger { get; private set; }

		    /// <summary>
		    /// For local inbox messages, this will be negative;
		    /// For remote inbox messages, this is positive.
		    /// </summary>
		    public long MessageID { get; private set; }

		    public int MenuPage { get; private set; }

		    /// <remarks>Corresponds to ServerDispatchMessages.MessageType</remarks>
		    public int MessageType { get; private set; }

		    public int NewRank { get; private set; }

		    public void SetTitleId(LanguageStringIdentifier id)
			{
				TitleId = (int)id;
            }

			public void SetDescriptionId(LanguageStringIdentifier id)
			{
				DescriptionId = (int)id;
            }

			public void SetDescriptionString(string description)
			{
				DescriptionString = description;
			}

			public void SetProductId(string productId)
			{
				ProductId = productId;
			}

			public void SetRewardInteger(int rewardInteger)
			{
				RewardInteger = rewardInteger;
			}

			public void SetMessageID(long messageID)
			{
				MessageID = messageID;
			}

			public void SetMenuPage(int menuPage)
			{
				MenuPage = menuPage;
			}

		    public void SetMessageType(int messageType)
		    {
		        MessageType = messageType;
		    }

            /// <summary>
            /// Stores the already formatted promotion text together with the rank parsed from the
            /// message.
            /// </summary>
            public void SetupPromotionMessage(string description, int newRank)
		    {
		        NewRank = newRank;
		        DescriptionString = description;
		    }

            public LanguageStringIdentifier GetTitleId()
			{
				return (LanguageStringIdentifier)TitleId;
			}

            public LanguageStringIdentifier GetDescriptionId()
			{
				return (LanguageStringIdentifier)DescriptionId;
            }

			/// <summary>
			/// Positive IDs read the parsed body from the manager's cache. Local items use the
			/// localized description when DescriptionId is nonzero and the stored string otherwise.
			/// </summary>
			public string GetDescriptionString()
			{
				if (MessageID > 0)
				{
					return MonoSingleton<InboxManager>.Instance.LookUpRemoteItemDescription(MessageID);
				}
				else
				{
					if (DescriptionId != 0)
						return HLLanguage.Strings.GetString((LanguageStringIdentifier)DescriptionId);

					return DescriptionString;
				}
			}

			/// <summary>
			/// Remote items take the cached caption; local items always use the localized title.
			/// </summary>
			public string GetTitleString()
			{
				if (MessageID > 0)
				{
					return MonoSingleton<InboxManager>.Instance.LookUpRemoteItemCaption(MessageID);
				}
				return HLLanguage.Strings.GetString((LanguageStringIdentifier)TitleId);
			}

		}

		/// <summary>
		/// Unclaimed remote items in server order; they follow the local items in the combined
		/// index used by GetItem and NumItems.
		/// </summary>
		List<InboxItem> m_remoteInboxItemCache;
		/// <summary>
		/// Parsed body text, and on the next line caption text, per remote message ID; filled by
		/// RefreshRemoteInboxItems.
		/// </summary>
		Dictionary<long, string> m_remoteMessageStringCache;
        Dictionary<long, string> m_remoteMessageCaptionStringCache;

        /// <summary>
        /// Local plus remote counts; the remote list exists only after Start.
        /// </summary>
        public int NumItems
        {
            get
			{
				int numItems = PlayerState.Instance.LocalInboxItems.Count + m_remoteInboxItemCache.Count;

				return numItems;
			}
        }

        /// <summary>
        /// Set to true by every Refresh and never cleared in this class.
        /// </summary>
        public bool IsUpdated { get; set; }

        #region Managing the store

        /// <summary>
        /// Overloads without a writer open their own PlayerStateWriter for a single item; those
        /// taking one let callers reuse an open writer.
        /// </summary>
        public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, MenuPageIdentifier menuPage)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Add Inbox Item"))
            {
                AddItem(titleId, descriptionId, menuPage, writer);
            }
        }

        /// <summary>
        /// Menu-link item with an empty product and quantity 0, so claiming it awards nothing.
        /// </summary>
        public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, MenuPageIdentifier menuPage, PlayerStateWriter writer)
        {
			AddItemInternal(titleId, descriptionId, string.Empty, string.Empty, 0, menuPage, writer);
		}

        public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, string productId, int quantity)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Add Inbox Item"))
            {
                AddItem(titleId, descriptionId, productId, quantity, writer);
            }
        }

        public void AddItem(LanguageStringIdentifier titleId, LanguageStringIdentifier descriptionId, string productId, int quantity, PlayerStateWriter writer)
        {
			AddItemInternal(titleId, descriptionId, string.Empty, productId, quantity, MenuPageIdentifier.None, writer);
		}

		/// <summary>
		/// The one overload that returns the created item, for descriptions given as text rather
		/// than as a language ID.
		/// </summary>
		public InboxItem AddItem(LanguageStringIdentifier titleId, string descriptionString, string productId, int quantity, PlayerStateWriter writer)
		{
			return AddItemInternal(titleId, LanguageStringIdentifier.None, descriptionString, productId, quantity, MenuPageIdentifier.None, writer);
		}

        private InboxItem AddItemInternal(LanguageStringIdentifier titleId,
                                          LanguageStringIdentifier descriptionId,
                                          string descriptionString,
                                          string productId,
                                          int quantity,
                                          MenuPageIdentifier menuPage,
                                          PlayerStateWriter writer)
		{
			InboxItem item = new InboxItem();

			item.SetTitleId(titleId);
			item.SetDescriptionId(descriptionId);
			item.SetDescriptionString(descriptionString);
			item.SetProductId(productId);
			item.SetRewardInteger(quantity);
			item.SetMenuPage((int)menuPage);
			// NOTE: we use a negative ID for now, in case we start getting behind on items in this inbox (server only issues positive IDs)
			item.SetMessageID(-PlayerState.Instance.NextInboxId);

            VendorProduct product = MonoSingleton<Vendor>.Instance.GetProduct(productId);
            // A prize box with quantity N becomes N separate items, each with a reward amount of
            // 1 and its own ID; other products become one item holding the whole amount.
            if (product != null && product.Category == VendorProduct.ProductCategory.PrizeBox)
            {
                item.SetRewardInteger(1);
                // NextInboxId is read again after each increment, so each copy picks up the
                // counter as advanced by the previous pass; quantity 3 yields three items with
                // reward 1. With quantity 0 or less nothing is added, though telemetry still runs.
                for (int i = 0; i < quantity; i++)
                {
                    item.SetMessageID(-PlayerState.Instance.NextInboxId);
                    writer.PlayerState.AddToInbox(item);
					writer.PlayerState.IncrementNextInboxId();
                }
                // Telemetry is sent once for the whole quantity, and only on this branch.
                Telemetry.A2_BenefitGranted(product, quantity, null, Lorsalio.ProvideContentSource.Reward, "Inbox");
				return item;
            }

            // A single item keeps the ID assigned above, and the counter then moves on for the
            // next item.
            writer.PlayerState.AddToInbox(item);
			writer.PlayerState.IncrementNextInboxId();

			return item;
		}

		/// <summary>
		/// Searches local items only; the index found is also valid for GetItem because local items
		/// come first. Returns -1 when no item links to the page.
		/// </summary>
		public int FindItemLinkedToMenuPage(MenuPageIdentifier menuPage)
		{
			for (int i = 0; i < PlayerState.Instance.LocalInboxItems.Count; i++)
			{
				if (PlayerState.Instance.LocalInboxItems[i].MenuPage == (int)menuPage)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Expects 0 &lt;= item &lt; NumItems; e.g. with 3 local items, index 4 reads remote item
		/// 1.
		/// </summary>
		public InboxItem GetItem(int item)
		{
			if (item < PlayerState.Instance.LocalInboxItems.Count)
			{
				return PlayerState.Instance.LocalInboxItems[item];
			}
			
			int remoteItem = item - PlayerState.Instance.LocalInboxItems.Count;
				
			return m_remoteInboxItemCache[remoteItem];
		}

        /// <summary>
        /// The sign of MessageID picks the path, and the item is found again by ID in its list, so
        /// any copy of the struct can be passed.
        /// </summary>
        public void ClaimPrize(InboxItem item)
        {
            if (item.MessageID > 0)
            {
				for (int i = 0; i < m_remoteInboxItemCache.Count; ++i)
				{
					if (m_remoteInboxItemCache[i].MessageID == item.MessageID)
					{
						MonoSingleton<PrizeManager>.Instance.ResetPrizeLog();

						using (PlayerStateWriter playerState = new PlayerStateWriter("Claim Remote Inbox Item"))
						{
							// Product and amount come from the cached entry, not the passed copy;
							// an empty product skips the award, but the claim is still recorded.
							if (m_remoteInboxItemCache[i].ProductId.Length > 0)
							{
								MonoSingleton<PrizeManager>.Instance.AwardPrize(
									m_remoteInboxItemCache[i].ProductId, m_remoteInboxItemCache[i].RewardInteger, false, playerState);
							}

							// The claim is attached to the writer and the ID is saved as claimed,
							// which makes later refreshes leave this message out.
							CTNetTypes.MessageClaim claim = new CTNetTypes.MessageClaim();
							claim.MessageId = item.MessageID;
							playerState.AttachMessageClaim(claim);

							playerState.PlayerState.RecordClaimedMessage(item.MessageID);
						}
						
						// Removing it from the cache after the writer closes keeps the list
						// current without a refresh.
						m_remoteInboxItemCache.RemoveAt(i);
						break;
					}
				}

				// Raised whether or not a matching item was found; true marks the remote path.
				HLEventDispatch.GenerateEvent(SonicDash.Constants.EventNames.OnInboxMessageClaimed, true);
			}
			else
			{
				for (int i = 0; i < PlayerState.Instance.LocalInboxItems.Count; ++i)
                {
                    if (PlayerState.Instance.LocalInboxItems[i].MessageID == item.MessageID)
                    {
						MonoSingleton<PrizeManager>.Instance.ResetPrizeLog();

						using (PlayerStateWriter playerState = new PlayerStateWriter("Claim Inbox Item"))
						{
							if (item.ProductId.Length > 0)
							{
								MonoSingleton<PrizeManager>.Instance.AwardPrize(item.ProductId, item.RewardInteger, false, playerState);
							}
							
							// Local items are removed by list index within the same writer that
							// awarded the prize.
							playerState.PlayerState.RemoveFromInbox(i);
						}

						break;
                    }
                }

				HLEventDispatch.GenerateEvent(SonicDash.Constants.EventNames.OnInboxMessageClaimed, false);
			}
        }

		/// <summary>
		/// Unknown IDs fall back to the default inbox text instead of returning null;
		/// LookUpRemoteItemCaption does the same for captions.
		/// </summary>
		public string LookUpRemoteItemDescription(long messageId)
		{
			string description;
			if (m_remoteMessageStringCache.TryGetValue(messageId, out description))
			{
				return description;
			}
			
			return HLLanguage.Strings.GetString(LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE);
		}

        public string LookUpRemoteItemCaption(long messageId)
        {
            string caption;
            if (m_remoteMessageCaptionStringCache.TryGetValue(messageId, out caption))
            {
                return caption;
            }

            return HLLanguage.Strings.GetString(LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE);
        }

        #endregion

        #region MonoBehaviours

		public void Refresh()
		{
			RefreshRemoteInboxItems();
			IsUpdated = true;
		}

		/// <summary>
		/// The caches are created before registering interest, since both event handlers refresh
		/// them.
		/// </summary>
		private void Start()
        {
			m_remoteInboxItemCache = new List<InboxItem>();			
			m_remoteMessageStringCache = new Dictionary<long, string>();
            m_remoteMessageCaptionStringCache = new Dictionary<long, string>();

            HLEventDispatch.RegisterInterest(SonicDash.Constants.EventNames.OnInboxMessagesFetched, this);
			HLEventDispatch.RegisterInterest(SonicDash.Constants.EventNames.OnInboxMessagesHasNewMessage, this);
        }
        

		/// <summary>
		/// Not referenced directly in this code, hence UsedImplicitly; both handlers just call
		/// Refresh.
		/// </summary>
		[UsedImplicitly]
		private void Event_OnInboxMessagesFetched()
		{
			Refresh();
		}

		[UsedImplicitly]
		private void Event_OnInboxMessagesHasNewMessage()
		{
			Refresh();
		}

		/// <summary>
		/// Bit 1 of flags marks literal text, which is returned as is. Otherwise the text splits on
		/// commas into a format followed by arguments, so an entry cannot contain a comma. Each
		/// non-integer entry that names a LanguageStringIdentifier, the format included, becomes
		/// its localized string; any other entry stays as written because the parse failure is
		/// caught. e.g. with A and B naming language strings, A,3,B formats A's text with "3" and
		/// B's text.
		/// </summary>
		string ParseRemoteString(string message, int flags)
		{
			if ((flags & 1) != 0)
			{
				return message;
			}

			// parse for server-side strings
			string[] parameters = message.Split(',');
			for (int i = 0; i < parameters.Length; i++)
			{
				int tempId;
				if (!int.TryParse(parameters[i], out tempId))
				{
					try
					{
						LanguageStringIdentifier id = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), parameters[i]);
						parameters[i] = HLLanguage.Strings.GetString(id);
					}
					catch
					{
					}
				}
			}

			// build final string
			return string.Format(parameters[0], parameters.Skip(1).ToArray());
		}

		/// <summary>
		/// Rebuilt from scratch each time, so messages removed on the server vanish. With no server
		/// messages, the caches are left empty and claimed records are kept.
		/// </summary>
		void RefreshRemoteInboxItems()
		{
			m_remoteInboxItemCache.Clear();
			m_remoteMessageStringCache.Clear();
		    m_remoteMessageCaptionStringCache.Clear();

            if (ServerDispatchMessages.Messages == null)
				return;

			for (int i = 0; i < ServerDispatchMessages.Messages.Count; ++i)
			{
				// Claimed IDs are skipped; message IDs must be unique, because Dictionary.Add
				// throws on a repeat.
				if (!PlayerState.Instance.ClaimedRemoteInboxItems.Contains(ServerDispatchMessages.Messages[i].MessageID))
				{
                    ServerDispatchMessages.MessageEntry message = ServerDispatchMessages.Messages[i];
					InboxItem newItem = new InboxItem();

					m_remoteMessageStringCache.Add(message.MessageID, ParseRemoteString(message.Body, message.Flags));
                    m_remoteMessageCaptionStringCache.Add(message.MessageID, ParseRemoteString(message.Caption, message.Flags));

                    newItem.SetMessageID(message.MessageID);
                    newItem.SetProductId(message.GiftProductId);
                    newItem.SetRewardInteger(message.GiftQuantity);
                    newItem.SetMessageType(message.MessageType);
		            // Integers are taken in order from the whole body as old position, percent
		            // change and new rank, each 0 if absent. The first comma field is the language
		            // key for the format, so any digits inside that key would be counted first.
		            // e.g. K,3,15,2 gives 3, 15 and 2.
		            if (message.MessageType == PromotionMessageType)
		            {
                        Regex regex = new Regex("\\d+");
                        string[] pieces = message.Body.Split(',');
                        Match match = regex.Match(message.Body);
                        int oldPosition = match.Success ? int.Parse(match.Value) : 0;
                        match = match.NextMatch();
                        int percentChange = match.Success ? int.Parse(match.Value) : 0;
                        match = match.NextMatch();
                        int newRank = match.Success ? int.Parse(match.Value) : 0;
                        string fmt = HLLanguage.Strings.GetString(pieces[0]);
                        string pos;
                        // Positions 1 to 16 use the ordinal table; 0 or 20, for example, print as
                        // "0" or "20".
                        if (oldPosition < 1 || oldPosition > MaxPositionIds || oldPosition > s_positionIds.Length)
                        {
                            pos = oldPosition.ToString();
                        }
                        else
                        {
                            pos = HLLanguage.Strings.GetString(s_positionIds[oldPosition - 1]);
                        }
                        string newRankString = MonoSingleton<EventsController>.Instance.GetEventRankString(newRank);
                        // The format's slots {0}, {1} and {2} receive the position text, the
                        // percent change and the rank text.
                        string finalMessage = string.Format(fmt, pos, percentChange, newRankString);

		                newItem.SetupPromotionMessage(finalMessage, newRank);
		            }

					m_remoteInboxItemCache.Add(newItem);
				}
			}

			// drop claimed message records whose message is no longer on the server
			for (int i = PlayerState.Instance.ClaimedRemoteInboxItems.Count - 1; i >= 0; --i)
			{
                // The walk runs backward so that removing entry i leaves the unvisited lower
                // indices in place; each stale record gets its own writer.
                bool messageStillExists = false;
				for (int j = 0; j < ServerDispatchMessages.Messages.Count; ++j)
				{
					if(ServerDispatchMessages.Messages[j].MessageID == PlayerState.Instance.ClaimedRemoteInboxItems[i])
					{
						messageStillExists = true;
						break;
					}
				}

				if (!messageStillExists)
				{
					using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("Clean Up Claimed Inbox Items"))
					{
						playerStateWriter.PlayerState.RemoveClaimedMessage(i);
					}
				}
			}
		}
#endregion

		/// <summary>
		/// Adds four local items through the writer-less overload, so each one opens its own
		/// PlayerStateWriter.
		/// </summary>
		public void AddTestRewards()
		{
			AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "CharacterShadowBox", 1);
			AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "SpriteBox", 1);
			AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "SilverBox", 1);
			AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DEFAULT_MESSAGE, "GoldBox", 1);
		}
	}
}
