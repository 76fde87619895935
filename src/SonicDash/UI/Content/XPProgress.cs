/*
 * Updates the XP display every frame. It expands the bar while the menu's current page has the
 * same name as the ProgressLadder found in Awake and collapses it elsewhere, firing each
 * UnityEvent only when that state changes. The fill and level number come from XPProgressManager's
 * animated values, so they move with that animation instead of jumping to the saved XP.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Lorsalio.Localisation;

using SonicDash.Progress;

namespace SonicDash.UI.Content
{
	public class XPProgress : MonoBehaviour
	{
        [ SerializeField ]
        PropertyReference m_currentLevelText = null;
        [ SerializeField ]
        PropertyReference m_experienceProgressBar = null;

        [SerializeField]
        UnityEvent m_onExpand = null;
        [SerializeField]
        UnityEvent m_onCollapse = null;

        public bool ShowNormalLevelButton
        {
            // Hides the normal level button while the manager has a level up pending.
            get { return !MonoSingleton<XPProgressManager>.Instance.LevelUpPending; }
            set { }
        }

        [SerializeField]
        Text XPProgressText = null;

        /// <summary>
        /// Records the last event fired, so m_onExpand and m_onCollapse each run once per
        /// transition instead of every frame.
        /// </summary>
        bool m_isShowing;

        ProgressLadder progressLadderScreen;

        void Awake()
        {
            // Starts collapsed, matching m_isShowing's default of false.
            m_onCollapse.Invoke();
            progressLadderScreen = FindObjectOfType<ProgressLadder>();
        }

        void OnEnable()
        {
            UpdateDisplay();
        }

        void Update()
        {
           UpdateDisplay();
        }

        void UpdateDisplay()
        {
            //Only show XP bar in the PL screen
            if (progressLadderScreen != null && MenuSystem.Instance.CurrentPage && MenuSystem.Instance.CurrentPage.name == progressLadderScreen.name)
            {
                if (!m_isShowing)
                {
                    m_onExpand.Invoke();
                    m_isShowing = true;
                }	

                if(XPProgressText != null)
                {
                    XPProgressText.gameObject.SetActive(true);
 
                    int maxXP = MonoSingleton<ProgressLadderManager>.Instance.GetMaxXP();
                    // The animated amount capped at the ladder maximum is shown over the threshold
                    // for the player's saved XP level: animated 150 against a threshold of 200
                    // reads "150/200".
                    int xp = (int)(Mathf.Min((int)(MonoSingleton<XPProgressManager>.Instance.ProgressBarCurrentExperience()), maxXP)); 
                    string progressString = xp.ToString() + "/" + MonoSingleton<ProgressLadderManager>.Instance.GetXpForLevel(PlayerState.Instance.GetXPLevel).ToString();
                    XPProgressText.text = progressString;
                }
            }
            else
            {
                if (m_isShowing)
                {
                    m_onCollapse.Invoke();
                    m_isShowing = false;
                }
            }

            if (m_experienceProgressBar != null && m_experienceProgressBar.isValid)
            {
                float progressFloat = MonoSingleton<XPProgressManager>.Instance.ProgressBarValue();
                m_experienceProgressBar.Set(progressFloat);
            }

            if (m_currentLevelText != null && m_currentLevelText.isValid)
            {
                int maxXpLevel = MonoSingleton<ProgressLadderManager>.Instance.GetMaxXpLevel();
                // The +1 turns GetLevelForXp's result into the shown number, so a result of 0
                // shows as 1; the number is then capped at GetMaxXpLevel.
                int currentProgressLadderLevel = Mathf.Min(MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp((int)MonoSingleton<XPProgressManager>.Instance.ProgressBarCurrentExperience()) + 1, maxXpLevel);
                m_currentLevelText.Set(currentProgressLadderLevel);
            }
        }
	}
}
