using UnityEngine;

namespace SonicDash.Events
{
	/// <summary>
	/// Sits on a standings row and shows it through the entry that fits: the player's own look
	/// for the player's place when one is given, else the ordinary one.
	/// </summary>
	public class RankingEventEntryPicker : MonoBehaviour
	{
		[SerializeField] private RankingEventEntry m_entry;
		[SerializeField] private RankingEventEntry m_playerEntry;

		private int m_leaderboardIndex = -1;
		private EventLeaderboard m_leaderboard;

		/// <summary>
		/// The 0-based place the row shows.
		/// </summary>
		public int LeaderboardIndex { get { return m_leaderboardIndex; } }

		public void setup(Event theEvent, int leaderboardIndex)
		{
			m_leaderboardIndex = leaderboardIndex;
			m_leaderboard = theEvent.GetLeaderboard();
			bool isPlayer = (theEvent.EventClassification == EventDefinition.Classification.Global) ? theEvent.IsPlayerSegment(leaderboardIndex) : theEvent.GetPlayerId(leaderboardIndex) == ServerDispatch.SafeLocalPlayerID;
			Pick(isPlayer).RefreshLayout(theEvent, null, leaderboardIndex);
		}

		public void setup(EventLeaderboard leaderboard, int leaderboardIndex)
		{
			m_leaderboardIndex = leaderboardIndex;
			m_leaderboard = leaderboard;
			Pick(leaderboard.GetPlayerId(leaderboardIndex) == ServerDispatch.SafeLocalPlayerID).RefreshLayout(null, leaderboard, leaderboardIndex);
		}

		/// <summary>
		/// Chooses this row's player for the friend information dialog, which the row's button
		/// then opens.
		/// </summary>
		public void SelectEntry()
		{
			if (m_leaderboard != null)
			{
				SonicDash.UI.FriendInfoDialog.SetLeaderboardIndex(m_leaderboard, m_leaderboardIndex);
			}
		}

		private RankingEventEntry Pick(bool isPlayer)
		{
			if (m_entry == null)
			{
				m_entry = GetComponentInChildren<RankingEventEntry>(true);
			}
			RankingEventEntry chosen = (isPlayer && m_playerEntry != null) ? m_playerEntry : m_entry;
			if (m_playerEntry != null)
			{
				m_playerEntry.gameObject.SetActive(chosen == m_playerEntry);
				m_entry.gameObject.SetActive(chosen == m_entry);
			}
			return chosen;
		}
	}
}
