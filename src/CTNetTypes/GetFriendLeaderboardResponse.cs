/*
 * Holds an int status, an EventLeaderboardEntry array and an ActiveFriend array, and converts them
 * to and from an HLNetObjectMap, passing each array to the generic overload for its element type.
 * toObject and fromObject return null when any key fails.
 */
namespace CTNetTypes
{
	public class GetFriendLeaderboardResponse : HLNetSerializableObject
	{
		public GetFriendLeaderboardResponse()
		{
			m_status = 0;
			// Both arrays start as null; nothing here ties their lengths together or requires a
			// friend to appear in the leaderboard.
			m_leaderboard = null;
			m_friends = null;
		}
		
		public bool serialize(HLNetObjectMapInterface objectMap)
		{
			if (!objectMap.serialize( "status", m_status, false ))
			{
				return false;
			}
			if (!objectMap.serialize<EventLeaderboardEntry>( "leaderboard", m_leaderboard, false ))
			{
				return false;
			}
			if (!objectMap.serialize<ActiveFriend>( "friends", m_friends, false ))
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
			if (!objectMap.deserialize( "status", out m_status, false ))
			{
				return false;
			}
			// A failure at friends leaves status and leaderboard already replaced on this
			// instance.
			if (!objectMap.deserialize<EventLeaderboardEntry>( "leaderboard", out m_leaderboard, false ))
			{
				return false;
			}
			if (!objectMap.deserialize<ActiveFriend>( "friends", out m_friends, false ))
			{
				return false;
			}
			return true;
		}
		
		public static GetFriendLeaderboardResponse fromObject(HLNetObjectMapInterface objectMap)
		{
			GetFriendLeaderboardResponse result = new GetFriendLeaderboardResponse();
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
		
		public EventLeaderboardEntry[] Leaderboard
		{
			get
			{
				return m_leaderboard;
			}
			set
			{
				m_leaderboard = value;
			}
		}
		
		public ActiveFriend[] Friends
		{
			get
			{
				return m_friends;
			}
			set
			{
				m_friends = value;
			}
		}
		
		private int m_status;
		private EventLeaderboardEntry[] m_leaderboard;
		private ActiveFriend[] m_friends;
	};
}
