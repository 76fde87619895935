/*
 * Carries three ad unit id strings between an HLNetObjectMap and the client. All three keys are
 * passed with the flag true, matching their null defaults, and are visited in the same fixed order
 * when writing and reading; toObject and fromObject return null rather than a partial result.
 */
namespace CTNetTypes
{
	/// <summary>
	/// The ad unit ids the server hands out at login.
	/// </summary>
	public class AdUnitSetup : HLNetSerializableObject
	{
		public AdUnitSetup()
		{
			m_bannerId = null;
			m_interstitialId = null;
			m_videoId = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "bannerId", m_bannerId, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "interstitialId", m_interstitialId, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "videoId", m_videoId, true ))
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
		
		public bool deserialize(HLNetObjectMapInterface objectMap)
		{
			// Reading into an existing instance is not all-or-nothing: a failure on videoId leaves
			// bannerId and interstitialId already replaced. fromObject avoids that by starting
			// from a fresh object and dropping it on failure.
			if (!objectMap.deserialize( "bannerId", out m_bannerId, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "interstitialId", out m_interstitialId, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "videoId", out m_videoId, true ))
			{
				return false;
			}
			return true;
		}
		
		public static AdUnitSetup fromObject(HLNetObjectMapInterface objectMap)
		{
			AdUnitSetup result = new AdUnitSetup();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string BannerId
		{
			get
			{
				return m_bannerId;
			}
			set
			{
				m_bannerId = value;
			}
		}
		
		public string InterstitialId
		{
			get
			{
				return m_interstitialId;
			}
			set
			{
				m_interstitialId = value;
			}
		}
		
		public string VideoId
		{
			get
			{
				return m_videoId;
			}
			set
			{
				m_videoId = value;
			}
		}
		
		private string m_bannerId;
		private string m_interstitialId;
		private string m_videoId;
	};
}
