using Lorsalio.Localisation;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.Events
{
	/// <summary>
	/// One row of a standings list: the place, the player (or, for a global event, the
	/// segment's share of the field), their score and the prize the place wins. Reads the
	/// leaderboard given, else the event's own.
	/// </summary>
	public class RankingEventEntry : MonoBehaviour
	{
		[SerializeField] private Text m_rankText;
		[SerializeField] private Text m_nameText;
		[SerializeField] private Text m_scoreText;
		[SerializeField] private Image m_userImage;
		[SerializeField] private Sprite m_defaultProfilePic;
		[SerializeField] private Image m_leagueRankIcon;
		[SerializeField] private GameObject m_vip;
		[SerializeField] private GameObject m_playerHighlight;
		[SerializeField] private GameObject m_prize;
		[SerializeField] private Image m_prizeImage;

		/// <summary>
		/// index is the 0-based place (or segment, for a global event).
		/// </summary>
		public void RefreshLayout(Event theEvent, EventLeaderboard leaderboard, int index)
		{
			bool isGlobal = (leaderboard == null && theEvent != null && theEvent.EventClassification == EventDefinition.Classification.Global);
			bool isPlayer;
			string userName;
			long score;
			Texture2D photo;
			bool vip;
			if (leaderboard != null)
			{
				isPlayer = leaderboard.GetPlayerId(index) == ServerDispatch.SafeLocalPlayerID;
				userName = leaderboard.GetUserName(index);
				score = leaderboard.GetUserScore(index);
				photo = leaderboard.GetUserImage(index);
				vip = leaderboard.IsUserVip(index);
				if (m_leagueRankIcon != null)
				{
					SonicDash.UI.Content.LeaderboardsMenu.LoadRankIcon(m_leagueRankIcon, leaderboard.GetUserRank(index));
				}
			}
			else if (isGlobal)
			{
				isPlayer = theEvent.IsPlayerSegment(index);
				userName = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_GLOBAL_PERCENTAGE), theEvent.GetSegmentPercentage(index));
				score = -1;
				photo = null;
				vip = false;
			}
			else
			{
				isPlayer = theEvent.GetPlayerId(index) == ServerDispatch.SafeLocalPlayerID;
				userName = theEvent.GetUserName(index);
				score = theEvent.GetUserScore(index);
				photo = theEvent.GetUserImage(index);
				vip = theEvent.IsUserVip(index);
			}

			if (m_rankText != null)
			{
				m_rankText.text = (index + 1).ToString();
			}
			if (m_nameText != null)
			{
				m_nameText.text = userName;
			}
			if (m_scoreText != null)
			{
				m_scoreText.text = (score >= 0) ? score.ToString() : string.Empty;
			}
			if (m_userImage != null)
			{
				if (photo != null)
				{
					m_userImage.sprite = Sprite.Create(photo, new Rect(0, 0, photo.width, photo.height), new Vector2(0.5f, 0.5f));
				}
				else
				{
					m_userImage.sprite = m_defaultProfilePic;
				}
			}
			if (m_vip != null)
			{
				m_vip.SetActive(vip);
			}
			if (m_playerHighlight != null)
			{
				m_playerHighlight.SetActive(isPlayer);
			}

			EventReward reward = null;
			if (theEvent != null && !isGlobal)
			{
				reward = theEvent.GetRankingReward(theEvent.CalcRewardIndexFromRank(index));
			}
			if (m_prize != null)
			{
				m_prize.SetActive(reward != null);
			}
			if (reward != null && m_prizeImage != null)
			{
				string productId;
				int quantity;
				reward.GetTopPrize(out productId, out quantity);
				m_prizeImage.sprite = PrizeManager.Instance.ProductIdToPrizeImage(productId);
			}
		}
	}
}
