using System.Collections.Generic;
using System.Linq;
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
	}
}
