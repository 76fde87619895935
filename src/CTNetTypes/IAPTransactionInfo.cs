/*
 * Carries fourteen fields about one purchase (device, price, currency, platform, transaction and
 * product ids, receipt, signature, user data, client and OS versions, locale and a timestamp) and
 * converts them to and from an HLNetObjectMap under keys that match the field names.
 * PlayerStateDataTransaction serializes one of these under its iapInfo key. A new field needs a
 * line in the constructor, in serialize and in deserialize. toObject and fromObject return null
 * when any key fails.
 */
namespace CTNetTypes
{
	/// <summary>
	/// The store's record of a real-money purchase, sent with the transaction that grants it.
	/// </summary>
	public class IAPTransactionInfo : HLNetSerializableObject
	{
		public IAPTransactionInfo()
		{
			m_deviceId = null;
			// The price is held as a string, so nothing here parses or checks it as a number;
			// iapCurrency is likewise kept exactly as given.
			m_iapPrice = null;
			m_iapCurrency = null;
			m_device = null;
			m_purchaseTimestamp = 0L;
			m_platform = null;
			m_transactionId = null;
			m_productId = null;
			m_receipt = null;
			m_signature = null;
			m_userData = null;
			m_clientVersion = null;
			m_osVersion = null;
			m_locale = null;
		}
		
		/// <summary>
		/// Thirteen of the fourteen keys pass true as the last argument; the first rejected key
		/// returns false and leaves the earlier keys in the map.
		/// </summary>
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "deviceId", m_deviceId, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "iapPrice", m_iapPrice, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "iapCurrency", m_iapCurrency, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "device", m_device, true ))
			{
				return false;
			}
			// purchaseTimestamp is the only field that is not a string and the only one passed
			// with false as the last argument.
			if (!objectMap.serialize( "purchaseTimestamp", m_purchaseTimestamp, false ))
			{
				return false;
			}
			if (!objectMap.serialize( "platform", m_platform, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "transactionId", m_transactionId, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "productId", m_productId, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "receipt", m_receipt, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "signature", m_signature, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "userData", m_userData, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "clientVersion", m_clientVersion, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "osVersion", m_osVersion, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "locale", m_locale, true ))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// The map is built fresh for each call and dropped on failure.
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
		/// Reads the same fourteen keys in serialize's order; a false return leaves the earlier
		/// fields replaced and the later ones holding their previous values, which is why
		/// fromObject reads into a new instance.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "deviceId", out m_deviceId, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "iapPrice", out m_iapPrice, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "iapCurrency", out m_iapCurrency, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "device", out m_device, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "purchaseTimestamp", out m_purchaseTimestamp, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "platform", out m_platform, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "transactionId", out m_transactionId, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "productId", out m_productId, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "receipt", out m_receipt, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "signature", out m_signature, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "userData", out m_userData, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "clientVersion", out m_clientVersion, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "osVersion", out m_osVersion, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "locale", out m_locale, true ))
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Returns null rather than a partly read record, so a failed read never yields a purchase
		/// with only some of its fields filled in.
		/// </summary>
		public static IAPTransactionInfo fromObject(HLNetObjectMapInterface objectMap)
		{
			IAPTransactionInfo result = new IAPTransactionInfo();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string DeviceId
		{
			get
			{
				return m_deviceId;
			}
			set
			{
				m_deviceId = value;
			}
		}
		
		public string IapPrice
		{
			get
			{
				return m_iapPrice;
			}
			set
			{
				m_iapPrice = value;
			}
		}
		
		public string IapCurrency
		{
			get
			{
				return m_iapCurrency;
			}
			set
			{
				m_iapCurrency = value;
			}
		}
		
		public string Device
		{
			get
			{
				return m_device;
			}
			set
			{
				m_device = value;
			}
		}
		
		public long PurchaseTimestamp
		{
			get
			{
				return m_purchaseTimestamp;
			}
			set
			{
				m_purchaseTimestamp = value;
			}
		}
		
		public string Platform
		{
			get
			{
				return m_platform;
			}
			set
			{
				m_platform = value;
			}
		}
		
		public string TransactionId
		{
			get
			{
				return m_transactionId;
			}
			set
			{
				m_transactionId = value;
			}
		}
		
		public string ProductId
		{
			get
			{
				return m_productId;
			}
			set
			{
				m_productId = value;
			}
		}
		
		public string Receipt
		{
			get
			{
				return m_receipt;
			}
			set
			{
				m_receipt = value;
			}
		}
		
		public string Signature
		{
			get
			{
				return m_signature;
			}
			set
			{
				m_signature = value;
			}
		}
		
		public string UserData
		{
			get
			{
				return m_userData;
			}
			set
			{
				m_userData = value;
			}
		}
		
		public string ClientVersion
		{
			get
			{
				return m_clientVersion;
			}
			set
			{
				m_clientVersion = value;
			}
		}
		
		public string OsVersion
		{
			get
			{
				return m_osVersion;
			}
			set
			{
				m_osVersion = value;
			}
		}
		
		public string Locale
		{
			get
			{
				return m_locale;
			}
			set
			{
				m_locale = value;
			}
		}
		
		private string m_deviceId;
		private string m_iapPrice;
		private string m_iapCurrency;
		private string m_device;
		private long m_purchaseTimestamp;
		private string m_platform;
		private string m_transactionId;
		private string m_productId;
		/// <summary>
		/// Receipt and signature are plain strings to this type, which stores and maps them without
		/// inspecting their content.
		/// </summary>
		private string m_receipt;
		private string m_signature;
		private string m_userData;
		private string m_clientVersion;
		private string m_osVersion;
		private string m_locale;
	};
}
