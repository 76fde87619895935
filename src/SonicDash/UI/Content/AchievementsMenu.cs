/*
 * Builds the achievements page from the AchievementsManager singleton. Each Show reuses, adds or
 * destroys tagged entry objects under the panel so there is one per achievement, and binds each
 * entry to the achievement at its index. The unlocked/total count text is not formatted inside
 * Show but on the next Update, through the m_refreshText flag. DisplayAchievements reports all
 * progress before opening the platform's social achievements view.
 */
using Lorsalio.Localisation;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.UI.Content
{
	public class AchievementsMenu : MenuPage
    {
        [SerializeField]
        private GameObject m_achievementEntry = null;
        [SerializeField]
        private GameObject m_achievementsPanel = null;
        [SerializeField]
        private PropertyReference m_countText = null;
        [SerializeField]
        private PropertyReference m_countLocalisedText = null;

        /// <summary>
        /// Set by Show and cleared by Update once RefreshText has run, so the count is formatted
        /// once per Show.
        /// </summary>
        private bool m_refreshText = false;

        public override void Show(object parameters)
        {
            base.Show(parameters);

            RefreshAchievementList();
            m_refreshText = true;
        }

        public void Update()
        {
            if (m_refreshText)
            {
                RefreshText();
                m_refreshText = false;
            }
        }

        private void RefreshText()
        {
            // Both references must be assigned, or the count text is left as it was.
            if (m_countText != null && m_countLocalisedText != null)
            {
                int numUnlocked = MonoSingleton<AchievementsManager>.Instance.CalcNumAchievementsUnlocked();
                int numAchievements = MonoSingleton<AchievementsManager>.Instance.GetNumAchievements();

                HLLocalisedString localisedProgress = m_countText.target.gameObject.GetComponent<HLLocalisedString>();
                // The arguments are strings with the unlocked count first: 4 of 10 unlocked passes
                // "4" then "10".
                localisedProgress.FormatString(new object[] { numUnlocked.ToString(), numAchievements.ToString() });
            }
        }

        private void RefreshAchievementList()
        {
            if (m_achievementsPanel == null || m_achievementEntry == null)
                return;

            RectTransform achievements = (RectTransform)m_achievementsPanel.transform;
            List<RectTransform> existingAchievementObjs = new List<RectTransform>();

            // Only children tagged "Achievement Menu Entry" count as entries, so other children of
            // the panel are left alone; entries are matched to achievements in child order.
            for (int i = 0; i < achievements.childCount; i++)
            {
                Transform child = achievements.GetChild(i);
                if (child.gameObject.tag == "Achievement Menu Entry")
                {
                    RectTransform rect = (RectTransform)child;
                    existingAchievementObjs.Add(rect);
                }
            }

            int numAchievements = MonoSingleton<AchievementsManager>.Instance.GetNumAchievements();

            // Update any existing ones.
            for (int i = 0; i < existingAchievementObjs.Count; i++)
            {
                // Existing entries are rebound by index and any beyond the achievement count are
                // removed. With 7 entries and 5 achievements, 0–4 are rebound and 5–6 destroyed;
                // with 3 entries and 5 achievements, all 3 are rebound and the next loop adds two.
                if (i < numAchievements)
                {
                    AchievementEntry entry = existingAchievementObjs[i].gameObject.GetComponentInChildren<AchievementEntry>();
                    entry.Setup(MonoSingleton<AchievementsManager>.Instance.GetAchievement(i));
                }
                else// Remove
                {
                    // Destroy only takes effect at the end of the frame, so the entry is detached
                    // first to drop it from the panel's children straight away.
                    existingAchievementObjs[i].parent = null;
                    Destroy(existingAchievementObjs[i].gameObject);
                }
            }

            // Starts at the existing count, so only missing indices get a new entry; when there
            // were as many or more entries than achievements, this loop does nothing.
            for (int i = existingAchievementObjs.Count; i < numAchievements; i++)
            {
                GameObject newAchievementObj = (GameObject)Instantiate(m_achievementEntry);
                RectTransform newAchievementRect = (RectTransform)newAchievementObj.transform;
                // Passing false keeps the prefab's local position, rotation and scale instead of
                // preserving its world placement under the new parent.
                newAchievementRect.SetParent(achievements, false);
                AchievementEntry entry = newAchievementRect.gameObject.GetComponentInChildren<AchievementEntry>();
                entry.Setup(MonoSingleton<AchievementsManager>.Instance.GetAchievement(i));
            }
        }

        public void DisplayAchievements()
        {
            // Progress is reported first so the achievements view opened next reflects it.
            MonoSingleton<AchievementsManager>.Instance.ReportAllProgress();
            SLPluginSocial.DisplayAchievements();
        }
    }
}
