using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.Progress
{
	/// <summary>
	/// One row of the progress ladder: the level number, the XP fill for that level, up to
	/// ProgressLadder.s_maxRewards reward boxes, and the container friends' markers sit in. Its
	/// colours follow its state against the player's level.
	/// </summary>
	public class ProgressLadderDisplayItem : MonoBehaviour
	{
		public enum ElementState
		{
			NotStarted,
			Active,
			Complete
		}

		public RectTransform m_rectTranform;
		[SerializeField] private Text m_levelText;
		[SerializeField] private Image m_progressFill;
		[SerializeField] private Text[] m_rewardTexts;
		[SerializeField] private Image[] m_rewardImages;
		[SerializeField] private RewardColours[] m_rewardColours;
		[SerializeField] private ProgressLadderColours m_panelColours;
		[SerializeField] private Image m_characterImage;
		[SerializeField] private Image m_featureImage;
		[SerializeField] private GameObject m_friendsContainer;

		[System.NonSerialized] public ProgressLadderItem m_ladderDataEntry;

		private int m_index;
		private float m_slotSize = 1.0f;

		public float DisplaySlotSize
		{
			get { return m_slotSize; }
		}

		public void Setup(int index, ProgressLadderItem item, int xp, float slotSize)
		{
			m_index = index;
			m_ladderDataEntry = item;
			m_slotSize = slotSize;
			if (m_rectTranform == null)
			{
				m_rectTranform = transform as RectTransform;
			}

			if (m_levelText != null)
			{
				m_levelText.text = (index + 1).ToString();
			}

			SetupColours();

			// Rewards taken away by migration are not shown; the rest fill the boxes in order.
			int box = 0;
			for (int i = 0; i < item.m_levelRewardList.Count; i++)
			{
				ProgressLadderReward reward = item.m_levelRewardList[i];
				if (reward.m_disabledByMigration)
				{
					continue;
				}
				if (m_rewardTexts != null && box < m_rewardTexts.Length && m_rewardTexts[box] != null)
				{
					m_rewardTexts[box].text = reward.m_text;
				}
				if (m_rewardImages != null && box < m_rewardImages.Length && m_rewardImages[box] != null)
				{
					m_rewardImages[box].sprite = reward.m_rewardImage;
				}
				if (reward.m_rewardType == ProgressLadderManager.RewardType.CharacterAvailability && m_characterImage != null)
				{
					m_characterImage.sprite = reward.m_rewardImage;
				}
				if (reward.m_rewardType == ProgressLadderManager.RewardType.Feature && m_featureImage != null)
				{
					m_featureImage.sprite = reward.m_rewardImage;
				}
				box++;
			}

			UpdateProgressSlider(xp);
			UpdateContent(ProgressLadderManager.Instance.GetLevelForXp(xp), xp);
		}

		/// <summary>
		/// A character or feature level takes that reward's colours; any other level the defaults.
		/// </summary>
		private void SetupColours()
		{
			ProgressLadderReward keyReward = null;
			for (int i = 0; i < m_ladderDataEntry.m_levelRewardList.Count; i++)
			{
				ProgressLadderReward reward = m_ladderDataEntry.m_levelRewardList[i];
				if ((reward.m_rewardType == ProgressLadderManager.RewardType.CharacterAvailability && reward.m_characterInfo != null) ||
					(reward.m_rewardType == ProgressLadderManager.RewardType.Feature && reward.m_featureInfo != null))
				{
					keyReward = reward;
					break;
				}
			}

			if (m_panelColours != null)
			{
				if (keyReward == null)
					m_panelColours.SetDefaultColours();
				else if (keyReward.m_characterInfo != null)
					m_panelColours.SetColoursFromCharacter(keyReward.m_characterInfo);
				else
					m_panelColours.SetColoursFromFeature(keyReward.m_featureInfo);
			}

			if (m_rewardColours != null)
			{
				for (int i = 0; i < m_rewardColours.Length; i++)
				{
					if (m_rewardColours[i] == null)
						continue;
					if (keyReward != null && keyReward.m_characterInfo != null)
						m_rewardColours[i].SetColoursFromCharacter(keyReward.m_characterInfo);
					else
						m_rewardColours[i].SetDefaultColours();
				}
			}
		}

		/// <summary>
		/// Fills the row by how far the XP is through its level: none below it, all above it.
		/// </summary>
		public void UpdateProgressSlider(float xp)
		{
			if (m_progressFill != null)
			{
				m_progressFill.fillAmount = GetFillForXP(xp);
			}
		}

		/// <summary>
		/// Rows below the player's level are complete, the player's row is active, the rest are
		/// still to come.
		/// </summary>
		public void UpdateContent(int level, int xp)
		{
			ElementState state = m_index < level ? ElementState.Complete : (m_index == level ? ElementState.Active : ElementState.NotStarted);

			if (m_panelColours != null)
			{
				m_panelColours.SetColourMode(state, m_characterImage, m_featureImage);
			}
			if (m_rewardColours != null)
			{
				for (int i = 0; i < m_rewardColours.Length; i++)
				{
					if (m_rewardColours[i] != null)
						m_rewardColours[i].SetColourMode(state);
				}
			}

			UpdateProgressSlider(xp);
		}

		/// <summary>
		/// The point on this row, from its centre, that the XP reaches: the bottom edge at the
		/// level's start and the top edge at its end.
		/// </summary>
		public Vector3 GetPositionOnDisplayItemForXP(int xp)
		{
			float height = m_rectTranform.rect.height;
			return new Vector3(0.0f, (GetFillForXP(xp) - 0.5f) * height, 0.0f);
		}

		public GameObject GetFriendsContainer()
		{
			return m_friendsContainer;
		}

		private float GetFillForXP(float xp)
		{
			float min = m_ladderDataEntry.m_levelXpMin;
			float max = m_ladderDataEntry.m_levelXpMax;
			if (max <= min)
			{
				return xp >= min ? 1.0f : 0.0f;
			}
			return Mathf.Clamp01((xp - min) / (max - min));
		}
	}
}
