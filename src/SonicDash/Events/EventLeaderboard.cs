using System.Collections.Generic;
using System.Linq;
using SonicDash.Constants;
using UnityEngine;

namespace SonicDash.Events
{
	/// <summary>
	/// A list of players' scores, kept sorted (highest first unless Sort asked otherwise). Indexes
	/// are 0-based; rankings (GetRanking) are 1-based with 0 for a player not on the board.
	/// Used for an event's standings and for the friends' high scores.
	/// </summary>
	public class EventLeaderboard
	{
		private List<EventLeaderboardScore> m_scores = new List<EventLeaderboardScore>();
		private int m_promotionRank = 0;
		private bool m_lowestFirst = false;

		public int GetNumEntries()
		{
			return m_scores.Count;
		}

		public int GetNumEntriesSafe()
		{
			return (m_scores != null) ? m_scores.Count : 0;
		}

		/// <summary>
		/// The number of places at the top that are promoted (rewarded) when the event ends.
		/// </summary>
		public int GetPromotionRank()
		{
			return m_promotionRank;
		}

		public int GetRanking(long playerId)
		{
			return FindIndex(playerId) + 1;
		}

		private int FindIndex(long playerId)
		{
			return m_scores.FindIndex(s => s.PlayerId == playerId);
		}

		private EventLeaderboardScore GetEntry(int index)
		{
			if (index >= 0 && index < m_scores.Count)
			{
				return m_scores[index];
			}
			return null;
		}

		public long GetPlayerId(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			return (entry != null) ? entry.PlayerId : -1;
		}

		public long GetUserScore(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			return (entry != null) ? entry.Score : -1;
		}

		public string GetUserName(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			return (entry != null) ? entry.Name : null;
		}

		public int GetUserRank(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			return (entry != null) ? entry.Rank : 0;
		}

		/// <summary>
		/// The player's picture from the social network they are known on, when it has arrived.
		/// </summary>
		public Texture2D GetUserImage(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			if (entry == null)
			{
				return null;
			}
			SLSocialUser user = null;
			if (entry.PlayerId == ServerDispatch.SafeLocalPlayerID)
			{
				user = SLPluginSocial.Me;
			}
			else
			{
				CTNetTypes.ActiveFriend friend = ServerDispatch.FriendsDispatch.FindUser(entry.PlayerId);
				if (friend != null)
				{
					user = ServerDispatch.FriendsDispatch.FindSocialUser(friend.FacebookId ?? friend.GamecenterId);
				}
			}
			return (user != null) ? user.avatarImage : null;
		}

		private TeamSnapshot GetSnapshot(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			if (entry == null)
			{
				return new TeamSnapshot();
			}
			CTNetTypes.PlayerSnapshot snapshot = new CTNetTypes.PlayerSnapshot();
			snapshot.PlayerData1 = entry.PlayerData1;
			snapshot.PlayerData2 = entry.PlayerData2;
			return TeamSnapshot.fromServerSnapshot(snapshot);
		}

		public bool IsUserVip(int index)
		{
			EventLeaderboardScore entry = GetEntry(index);
			return (entry != null) && entry.Vip;
		}

		public int GetUserXP(int index)
		{
			return GetSnapshot(index).XP;
		}

		public CharacterDefines.Type GetCharacter(int index, int slot)
		{
			return GetSnapshot(index).CharacterForSlot(slot);
		}

		public int GetSprite(int index, int slot)
		{
			return GetSnapshot(index).SpriteForSlot(slot);
		}

		public int GetSpriteLevel(int index, int slot)
		{
			return GetSnapshot(index).SpriteLevelForSlot(slot);
		}

		/// <summary>
		/// Sets a player's score, adding them when missing; a negative score means none and is
		/// ignored. A null name keeps the one held. The board is sorted again.
		/// </summary>
		public void UpdateScore(long playerId, long score, string name)
		{
			if (score < 0)
			{
				return;
			}
			EventLeaderboardScore entry = GetEntry(FindIndex(playerId));
			if (entry == null)
			{
				entry = new EventLeaderboardScore();
				entry.PlayerId = playerId;
				entry.Name = string.Empty;
				m_scores.Add(entry);
			}
			entry.Score = score;
			if (name != null)
			{
				entry.Name = name;
			}
			Sort(m_lowestFirst);
		}

		public void UpdateRank(long playerId, int rank)
		{
			EventLeaderboardScore entry = GetEntry(FindIndex(playerId));
			if (entry != null)
			{
				entry.Rank = rank;
			}
		}

		public void UpdatePlayerData(long playerId, long playerData1, long playerData2)
		{
			EventLeaderboardScore entry = GetEntry(FindIndex(playerId));
			if (entry != null)
			{
				entry.PlayerData1 = playerData1;
				entry.PlayerData2 = playerData2;
			}
		}

		public void RemoveEntry(int index)
		{
			if (index >= 0 && index < m_scores.Count)
			{
				m_scores.RemoveAt(index);
			}
		}

		public void Sort(bool lowestFirst)
		{
			m_lowestFirst = lowestFirst;
			// OrderBy is stable, so equal scores keep their order.
			m_scores = lowestFirst ? m_scores.OrderBy(s => s.Score).ToList() : m_scores.OrderByDescending(s => s.Score).ToList();
		}

		/// <summary>
		/// The entries placed above the player, best first; null when the player is not on the
		/// board.
		/// </summary>
		public EventLeaderboardScore[] GetLeaderboardScoresAboveId(long playerId)
		{
			int index = FindIndex(playerId);
			return (index < 0) ? null : m_scores.GetRange(0, index).ToArray();
		}

		/// <summary>
		/// The entries placed below the player; null when the player is not on the board.
		/// </summary>
		public EventLeaderboardScore[] GetLeaderboardScoresBelowId(long playerId)
		{
			int index = FindIndex(playerId);
			return (index < 0) ? null : m_scores.GetRange(index + 1, m_scores.Count - index - 1).ToArray();
		}

		public void CreateFromServerData(CTNetTypes.EventLeaderboardEntry[] entries, int rankUpThreshold)
		{
			m_promotionRank = rankUpThreshold;
			SetEntries(entries);
		}

		public void CreateFromFriendLeaderboardResponse(CTNetTypes.GetFriendLeaderboardResponse response)
		{
			SetEntries(response.Leaderboard);
		}

		private void SetEntries(CTNetTypes.EventLeaderboardEntry[] entries)
		{
			m_scores.Clear();
			if (entries != null)
			{
				for (int i = 0; i < entries.Length; ++i)
				{
					EventLeaderboardScore entry = new EventLeaderboardScore();
					entry.PlayerId = entries[i].PlayerId;
					entry.Score = entries[i].Score;
					entry.Rank = entries[i].Rank;
					entry.Vip = entries[i].Vip;
					entry.Name = string.IsNullOrEmpty(entries[i].Name) ? ServerDispatch.FriendsDispatch.GetFakeNameFor(entries[i].PlayerId) : entries[i].Name;
					if (entries[i].Snapshot != null)
					{
						entry.PlayerData1 = entries[i].Snapshot.PlayerData1;
						entry.PlayerData2 = entries[i].Snapshot.PlayerData2;
					}
					m_scores.Add(entry);
				}
			}
			Sort(m_lowestFirst);
		}

		private static string SaveProperty_Count = "_Leaderboard_Count";
		private static string SaveProperty_PromotionRank = "_Leaderboard_PromotionRank";
		private static string SaveProperty_Entry = "_Leaderboard_{0}_";

		/// <summary>
		/// Static so a missing board saves as nothing and loads back as null.
		/// </summary>
		public static void OnPropertyStoreSave(EventLeaderboard leaderboard, HLPropertyList propertyList, string name)
		{
			if (leaderboard != null)
			{
				propertyList.AddProperty(name + SaveProperty_Count, leaderboard.m_scores.Count);
				propertyList.AddProperty(name + SaveProperty_PromotionRank, leaderboard.m_promotionRank);
				for (int i = 0; i < leaderboard.m_scores.Count; ++i)
				{
					EventLeaderboardScore entry = leaderboard.m_scores[i];
					string key = name + string.Format(SaveProperty_Entry, i);
					propertyList.AddProperty(key + "PlayerId", entry.PlayerId);
					propertyList.AddProperty(key + "Score", entry.Score);
					propertyList.AddProperty(key + "Name", entry.Name ?? string.Empty);
					propertyList.AddProperty(key + "Rank", entry.Rank);
					propertyList.AddProperty(key + "Vip", entry.Vip);
					propertyList.AddProperty(key + "PlayerData1", entry.PlayerData1);
					propertyList.AddProperty(key + "PlayerData2", entry.PlayerData2);
				}
			}
		}

		public static EventLeaderboard OnPropertyStoreLoad(HLPropertyList propertyList, string name)
		{
			if (!propertyList.PropertyValid(name + SaveProperty_Count))
			{
				return null;
			}
			EventLeaderboard leaderboard = new EventLeaderboard();
			leaderboard.m_promotionRank = propertyList.AsInt(name + SaveProperty_PromotionRank);
			int count = propertyList.AsInt(name + SaveProperty_Count);
			for (int i = 0; i < count; ++i)
			{
				string key = name + string.Format(SaveProperty_Entry, i);
				EventLeaderboardScore entry = new EventLeaderboardScore();
				entry.PlayerId = propertyList.AsLong(key + "PlayerId");
				entry.Score = propertyList.AsLong(key + "Score");
				entry.Name = propertyList.AsString(key + "Name");
				entry.Rank = propertyList.AsInt(key + "Rank");
				entry.Vip = propertyList.AsBool(key + "Vip");
				entry.PlayerData1 = propertyList.AsLong(key + "PlayerData1");
				entry.PlayerData2 = propertyList.AsLong(key + "PlayerData2");
				leaderboard.m_scores.Add(entry);
			}
			return leaderboard;
		}
	}
}
