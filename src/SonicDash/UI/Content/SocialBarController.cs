/*
 * Cycles a set of content entries set up in the inspector, showing one at a time through
 * UnityEvents. OnEnable builds m_enabledContent, the list of m_contentList indices that take part
 * in the cycle. Update then calls UpdateContent every m_cycleFrequencyInSeconds, but only while
 * more than one entry is enabled. Each UpdateContent first drops age-gated entries when a social
 * login is present, then advances m_currentContent with wrap-around. SwapContent shows the chosen
 * entry and hides every other entry in m_contentList, including entries outside the cycle.
 */
using UnityEngine;
using System.Collections.Generic;
using SonicDash.AgeLimit;
using UnityEngine.UI;
using UnityEngine.Events;

namespace SonicDash.UI.Content
{
    public class SocialBarController : MonoBehaviour
    {
        public enum SocialBarLocation
        {
            None,
            ProgressLadder,
            LeaderBoard
        }

        [System.Serializable]
        public class SocialBarContent
        {
            [SerializeField] public bool m_includeInCycle;
            [SerializeField] public bool m_ageGated;
            [SerializeField] public UnityEvent m_showContent;
            [SerializeField] public UnityEvent m_hideContent;
            [SerializeField] public string m_contentName = string.Empty;
        }

        [SerializeField] private List<SocialBarContent> m_contentList;
        /// <summary>
        /// Indices into m_contentList, kept in list order; rebuilt on every enable and shrunk by
        /// RefreshFacebookContentState.
        /// </summary>
        private List<int> m_enabledContent;

        /// <summary>
        /// A position within m_enabledContent, not an index into m_contentList. It is incremented
        /// before use, so from 0 with two or more entries enabled, the first entry shown is
        /// m_enabledContent[1]. It is not reset in OnEnable.
        /// </summary>
        private int m_currentContent;
        [SerializeField] private float m_cycleFrequencyInSeconds = 15f;

        /// <summary>
        /// Starts negative, so the first Update with two or more entries advances at once. After
        /// that it counts down from m_cycleFrequencyInSeconds.
        /// </summary>
        private float m_timer = -1f;

        private void OnEnable()
        {
            if (m_enabledContent == null)
            {
                m_enabledContent = new List<int>();
            }
            m_enabledContent.Clear();

            for (int i = 0; i < m_contentList.Count; i++)
            {
                if (m_contentList[i].m_includeInCycle)
                {
                    // An entry joins the cycle if the player is old enough, if it is not
                    // age-gated, or if it is gated but no social login is present. Example: a
                    // gated entry for an under-age player who is logged in is left out.
                    if (AgeLimitManager.Instance.IsOldEnough || !m_contentList[i].m_ageGated || (m_contentList[i].m_ageGated && !SLPluginSocial.IsSocialLoggedIn() ))
                    {
                        m_enabledContent.Add(i);
                    }
                }
            }

            // Needed when only one entry is enabled, because Update never calls UpdateContent with
            // fewer than two.
            UpdateContent();
        }

        private void Update()
        {
            // With zero or one enabled entry there is nothing to cycle, so the timer stands still.
            if (m_enabledContent != null && m_enabledContent.Count > 1)
            {
                if (m_timer < 0)
                {
                    m_timer = m_cycleFrequencyInSeconds;
                    UpdateContent();
                }
                else
                {
                    // Time.deltaTime is scaled time, so cycling slows or stops with
                    // Time.timeScale.
                    m_timer -= Time.deltaTime;
                }
            }
        }

        private void UpdateContent()
        {
            // we need to make sure that nobody has changed from the Facebook Cycle
            RefreshFacebookContentState();

            m_currentContent++;

            // The wrap happens before the empty check: with an empty list, 0 >= 0 resets the index
            // to 0 and the method returns on the next step.
            if (m_currentContent >= m_enabledContent.Count)
            {
                m_currentContent = 0;
            }

            if (m_enabledContent.Count == 0)
            {
                return;
            }

            // An enabled index at or beyond the list's current size falls back to the first
            // enabled entry.
            if (m_enabledContent[m_currentContent] < m_contentList.Count)
            {
                SwapContent(m_enabledContent[m_currentContent]);
            }
            else if (m_contentList != null && m_contentList[0] != null)
            {
                SwapContent(m_enabledContent[0]);
            }
        }

        // Show the content at the given index and hide all other content
        private void SwapContent(int contentToActivate)
        {
            if (m_contentList != null)
            {
                // Every entry gets exactly one event per swap, so hide handlers also run on
                // entries that are already hidden.
                for (int i = 0; i < m_contentList.Count; i++)
                {
                    if (i == contentToActivate)
                    {
                        m_contentList[i].m_showContent.Invoke();
                    }
                    else
                    {
                        m_contentList[i].m_hideContent.Invoke();
                    }
                }
            }
        }

        private void RefreshFacebookContentState()
        {
            if (m_contentList != null)
            {

                for (int i = 0; i < m_contentList.Count; i++)
                {
                    // Runs on every cycle step, so a login made while the bar is enabled removes
                    // gated entries without waiting for the next OnEnable.
                    if (m_contentList[i].m_ageGated && SLPluginSocial.IsSocialLoggedIn())
                    {
                        RemoveElementFromEnableContent(i);
                    }
                }
            }
        }

        private void RemoveElementFromEnableContent(int value)
        {
            // Scans the whole list and keeps the last match. At most one entry is removed per
            // call, and a value that is not present is ignored.
            int foundElement = -1;

            if (m_enabledContent != null)
            {
                for (int i = 0; i < m_enabledContent.Count; i++)
                {
                    if (m_enabledContent[i] == value)
                    {
                        foundElement = i;
                    }
                }

                if (foundElement != -1)
                {
                    m_enabledContent.RemoveAt(foundElement);
                }
            }
        }
    }
}
