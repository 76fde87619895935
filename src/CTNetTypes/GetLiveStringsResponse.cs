/*
 * Holds an int status, a locale string and an array of PlayerStateDataPair, and converts them to
 * and from an HLNetObjectMap under the keys status, locale and strings; toObject and fromObject
 * return null whenever a key fails.
 */
namespace CTNetTypes
{
	/// <summary>
	/// Strings for the requested locale, k the string identifier's name and v its text.
	/// </summary>
	public class GetLiveStringsResponse : HLNetSerializableObject
	{
		public GetLiveStringsResponse()
		{
			m_status = 0;
			m_locale = null;
			// Strings is null on a new instance, not an empty array, until deserialize or the
			// setter fills it.
			m_strings = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			// locale passes true as the last argument, while the strings array passes false.
			if (!objectMap.serialize( "locale", m_locale, true ))
			{
				return false;
			}
			if (!objectMap.serialize<PlayerStateDataPair>( "strings", m_strings, false ))
			{
				return false;
			}
			return true;
		}
		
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
		/// Reads status, locale and strings in that order and returns false at the first failure,
		/// with the earlier fields already replaced.
		/// </summary>
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			if (!objectMap.deserialize( "locale", out m_locale, true ))
			{
				return false;
			}
			if (!objectMap.deserialize<PlayerStateDataPair>( "strings", out m_strings, false ))
			{
				return false;
			}
			return true;
		}
		
		public static GetLiveStringsResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			GetLiveStringsResponse result = new GetLiveStringsResponse();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public int Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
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
		
		public PlayerStateDataPair[] Strings
		{
			get
			{
				return m_strings;
			}
			set
			{
				m_strings = value;
			}
		}
		
		private int m_status;
		private string m_locale;
		private PlayerStateDataPair[] m_strings;
	};
}
