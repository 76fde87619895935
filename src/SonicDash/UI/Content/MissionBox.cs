using UnityEngine;
using UnityEngine.UI;
using SonicDash.Inventory;
using SonicDash.Missions;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// One mission row (the pause screen, the in-game mission overlay, the mission prize page):
	/// the current mission of its chain with its goal, progress, prize and skip button. A box on
	/// an overlay also shows a mission the moment it completes and opens its overlay.
	/// </summary>
	public class MissionBox : MonoBehaviour
	{
		[SerializeField] bool m_isChainA = true;
		[SerializeField] Text m_description;
		[SerializeField] Image m_criteriaImage;
		[SerializeField] Image m_progressBar;
		[SerializeField] Text m_progressText;
		[SerializeField] GameObject m_completeMarker;
		[SerializeField] GameObject m_skipButton;
		[SerializeField] Image m_prizeImage;
		[SerializeField] Text m_prizeText;

		Mission m_mission;

		void Awake()
		{
			HLEventDispatch.RegisterInterest("ShowMissionCompleted", this);
		}

		void OnDestroy()
		{
			HLEventDispatch.UnregisterAllInterests(this);
		}

		/// <summary>
		/// Shows the chain's current mission; the skip button is offered only when asked and the
		/// mission is not yet complete. A chain with no mission (chain B during the tutorial) hides
		/// the box.
		/// </summary>
		public void Refresh(bool allowSkip)
		{
			Show(MissionManager.Instance.GetCurrentMission(m_isChainA), allowSkip);
		}

		public void Skip()
		{
			if (m_mission != null && !m_mission.Complete)
			{
				m_mission.Skip();
			}
		}

		/// <summary>
		/// Ends the run for this box's chain, moving it on to its next mission, and shows that one.
		/// </summary>
		public void ShowNextMission()
		{
			MissionManager.Instance.ProcessEndRun(m_isChainA ? 1 : 2);
			Refresh(false);
		}

		void Show(Mission mission, bool allowSkip)
		{
			m_mission = mission;
			gameObject.SetActive(mission != null);
			if (mission == null)
			{
				return;
			}

			if (m_description != null)
			{
				m_description.text = mission.Description;
			}
			if (m_criteriaImage != null && mission.Criteria != null)
			{
				m_criteriaImage.sprite = mission.Criteria.Image;
			}
			if (m_progressBar != null)
			{
				m_progressBar.fillAmount = mission.CalculateProgressFactor();
			}
			if (m_progressText != null)
			{
				m_progressText.text = System.Math.Min(mission.CurrentProgress, mission.Target) + "/" + mission.Target;
			}
			if (m_completeMarker != null)
			{
				m_completeMarker.SetActive(mission.Complete);
			}
			if (m_skipButton != null)
			{
				m_skipButton.SetActive(allowSkip && !mission.Complete);
			}

			Reward reward = mission.GetComponent<Reward>();
			if (reward != null)
			{
				if (m_prizeImage != null)
				{
					m_prizeImage.sprite = PrizeManager.Instance.ProductIdToPrizeImage(reward.ProductID);
				}
				if (m_prizeText != null)
				{
					m_prizeText.text = PrizeManager.Instance.ProductIdToPrizeText(reward.ProductID);
				}
			}
		}

		void Event_ShowMissionCompleted(Mission mission)
		{
			if (m_isChainA != (mission.m_IsChainA || mission.m_IsFTUEMission))
			{
				return;
			}

			OverlayPage overlay = GetComponentInParent<OverlayPage>(true);
			if (overlay != null)
			{
				Show(mission, false);
				OverlaySystem.Instance.ShowPage(overlay);
			}
		}
	}
}
