/*
 * Converts one player-state change to and from an HLNetObjectMap, nesting the other report types:
 * an IAPTransactionInfo under iapInfo, a HiScoreReport under hiScore, an EventScoreReport under
 * eventScore and a MessageClaim under messageClaim, each passed to the generic overload for its
 * type. additions, removals and updates are each a single PlayerStateDataPairArray. toObject and
 * fromObject return null when any of the twelve keys fails, so a partly read transaction never
 * reaches a caller.
 */
namespace CTNetTypes
{
	/// <summary>
	/// One change to the player state: the keys added, removed and updated, the currency deltas, and
	/// whatever purchase, score or message claim came with it.
	/// </summary>
	public class PlayerStateDataTransaction : HLNetSerializableObject
	{
		public PlayerStateDataTransaction()
		{
			m_transactionName = null;
			// conflictLocalBaseVersion is an int, the same type as playerStateVersion in
			// GetPlayerStateResponse and KeepAliveResponse, and it starts at 0.
			m_conflictLocalBaseVersion = 0;
			m_additions = null;
			m_removals = null;
			m_updates = null;
			// The three ring deltas are signed ints that start at 0, so a negative value is kept
			// as given; nothing here bounds them.
			m_redStarRingsFreeDelta = 0;
			m_redStarRingsPurchasedDelta = 0;
			m_goldRingsDelta = 0;
			// The four nested reports start as null, and nothing here requires any of them to be
			// set.
			m_iapInfo = null;
			m_hiScore = null;
			m_eventScore = null;
			m_messageClaim = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			// transactionName passes false as the last argument, unlike the string fields of
			// IAPTransactionInfo, which pass true.
			if (!objectMap.serialize( "transactionName", m_transactionName, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "conflictLocalBaseVersion", m_conflictLocalBaseVersion, false ))
			{
				return false;
			}
			// additions, removals and updates go through the generic overload one after another in
			// that order, each with false as the last argument.
			if (!objectMap.serialize<PlayerStateDataPairArray>( "additions", m_additions, false ))
			{
				return false;
			}
			if (!objectMap.serialize<PlayerStateDataPairArray>( "removals", m_removals, false ))
			{
				return false;
			}
			if (!objectMap.serialize<PlayerStateDataPairArray>( "updates", m_updates, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "redStarRingsFreeDelta", m_redStarRingsFreeDelta, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "redStarRingsPurchasedDelta", m_redStarRingsPurchasedDelta, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "goldRingsDelta", m_goldRingsDelta, false ))
			{
				return false;
			}
			// From iapInfo on, every key passes true as the last argument, the reverse of the
			// eight keys before it.
			if (!objectMap.serialize<IAPTransactionInfo>( "iapInfo", m_iapInfo, true ))
			{
				return false;
			}
			if (!objectMap.serialize<HiScoreReport>( "hiScore", m_hiScore, true ))
			{
				return false;
			}
			if (!objectMap.serialize<EventScoreReport>( "eventScore", m_eventScore, true ))
			{
				return false;
			}
			if (!objectMap.serialize<MessageClaim>( "messageClaim", m_messageClaim, true ))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// A false from any of the twelve keys drops the partly built map and yields null.
		/// </summary>
		public HLNetObjectMap toObject()
		{
			HLNetObjectMap objectMap = new HLNetObjectMap();
			if (!serialize( objectMap ))
			{
				return null;
			}
			return objectMap;
		}
		
		/// <summary>
		/// Reads the twelve keys in serialize's order; a false return leaves the earlier fields
		/// replaced, including any nested reports already read, and the later fields as they were.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "transactionName", out m_transactionName, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "conflictLocalBaseVersion", out m_conflictLocalBaseVersion, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerStateDataPairArray>( "additions", out m_additions, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerStateDataPairArray>( "removals", out m_removals, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerStateDataPairArray>( "updates", out m_updates, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "redStarRingsFreeDelta", out m_redStarRingsFreeDelta, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "redStarRingsPurchasedDelta", out m_redStarRingsPurchasedDelta, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "goldRingsDelta", out m_goldRingsDelta, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<IAPTransactionInfo>( "iapInfo", out m_iapInfo, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<HiScoreReport>( "hiScore", out m_hiScore, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<EventScoreReport>( "eventScore", out m_eventScore, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<MessageClaim>( "messageClaim", out m_messageClaim, true ))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Reads into a new instance, so a failure at any key, nested reports included, discards
		/// the whole transaction and returns null.
		/// </summary>
		public static PlayerStateDataTransaction fromObject(HLNetObjectMapInterface objectMap)
		{
			PlayerStateDataTransaction result = new PlayerStateDataTransaction();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string TransactionName
		{
			get
			{
				return m_transactionName;
			}
			set
			{
				m_transactionName = value;
			}
		}
		
		public int ConflictLocalBaseVersion
		{
			get
			{
				return m_conflictLocalBaseVersion;
			}
			set
			{
				m_conflictLocalBaseVersion = value;
			}
		}
		
		public PlayerStateDataPairArray Additions
		{
			get
			{
				return m_additions;
			}
			set
			{
				m_additions = value;
			}
		}
		
		public PlayerStateDataPairArray Removals
		{
			get
			{
				return m_removals;
			}
			set
			{
				m_removals = value;
			}
		}
		
		public PlayerStateDataPairArray Updates
		{
			get
			{
				return m_updates;
			}
			set
			{
				m_updates = value;
			}
		}
		
		public int RedStarRingsFreeDelta
		{
			get
			{
				return m_redStarRingsFreeDelta;
			}
			set
			{
				m_redStarRingsFreeDelta = value;
			}
		}
		
		public int RedStarRingsPurchasedDelta
		{
			get
			{
				return m_redStarRingsPurchasedDelta;
			}
			set
			{
				m_redStarRingsPurchasedDelta = value;
			}
		}
		
		public int GoldRingsDelta
		{
			get
			{
				return m_goldRingsDelta;
			}
			set
			{
				m_goldRingsDelta = value;
			}
		}
		
		public IAPTransactionInfo IapInfo
		{
			get
			{
				return m_iapInfo;
			}
			set
			{
				m_iapInfo = value;
			}
		}
		
		public HiScoreReport HiScore
		{
			get
			{
				return m_hiScore;
			}
			set
			{
				m_hiScore = value;
			}
		}
		
		public EventScoreReport EventScore
		{
			get
			{
				return m_eventScore;
			}
			set
			{
				m_eventScore = value;
			}
		}
		
		public MessageClaim MessageClaim
		{
			get
			{
				return m_messageClaim;
			}
			set
			{
				m_messageClaim = value;
			}
		}
		
		private string m_transactionName;
		private int m_conflictLocalBaseVersion;
		private PlayerStateDataPairArray m_additions;
		private PlayerStateDataPairArray m_removals;
		private PlayerStateDataPairArray m_updates;
		private int m_redStarRingsFreeDelta;
		private int m_redStarRingsPurchasedDelta;
		private int m_goldRingsDelta;
		private IAPTransactionInfo m_iapInfo;
		private HiScoreReport m_hiScore;
		private EventScoreReport m_eventScore;
		private MessageClaim m_messageClaim;
	};
}
