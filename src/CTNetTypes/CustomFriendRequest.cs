/*
 * Packs a friend-code add or a player-id removal into an HLNetObjectMap and reads it back.
 * friendCode is passed with the flag true and defaults to null; playerId is passed with false and
 * defaults to 0.
 */
namespace CTNetTypes
{
	/// <summary>
	/// Adds a custom friend by friendCode, or removes the friend playerId.
	/// </summary>
	public class CustomFriendRequest : HLNetSerializableObject
	{
		public CustomFriendRequest()
		{
			m_friendCode = null;
			m_playerId = 0L;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			// Both keys are written on every call whichever operation is meant: an add still sends
			// playerId 0 and a removal sends friendCode as null. CTNetRemoveCustomFriend posts
			// this type.
			if (!objectMap.serialize( "friendCode", m_friendCode, true ))
			{
				return false;
			}
			if (!objectMap.serialize( "playerId", m_playerId, false ))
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
			if (!objectMap.deserialize( "friendCode", out m_friendCode, true ))
			{
				return false;
			}
			if (!objectMap.deserialize( "playerId", out m_playerId, false ))
			{
				return false;
			}
			return true;
		}
		
		public static CustomFriendRequest fromObject(HLNetObjectMapInterface objectMap)
		{
			CustomFriendRequest result = new CustomFriendRequest();
			if (!result.deserialize( objectMap ))
			{
				return null;
			}
			return result;
		}
		
		public string FriendCode
		{
			get
			{
				return m_friendCode;
			}
			set
			{
				m_friendCode = value;
			}
		}
		
		public long PlayerId
		{
			get
			{
				return m_playerId;
			}
			set
			{
				m_playerId = value;
			}
		}
		
		private string m_friendCode;
		private long m_playerId;
	};
}
