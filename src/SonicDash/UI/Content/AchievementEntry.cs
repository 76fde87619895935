/*
 * Exposes one Achievement to UI bindings through read-only properties that give placeholder text,
 * a null sprite and false until Setup supplies an achievement.
 */
using UnityEngine;

namespace SonicDash.UI.Content
{
    public class AchievementEntry : MonoBehaviour
    {
        private Achievement m_theAchievement;

        public string Title { get { if (m_theAchievement != null) return m_theAchievement.Title; else return "Title Text"; } private set { } }
        public string Info { get { if (m_theAchievement != null) return m_theAchievement.Info; else return "Info Text"; } private set { } }
        public Sprite Image { get { if (m_theAchievement != null) return m_theAchievement.Image; else return null; } private set { } }
        public bool Unlocked { get { if (m_theAchievement != null) return m_theAchievement.Unlocked; else return false; } private set { } }

        /// <summary>
        /// Can be called again to rebind a reused entry; passing null sends every property back to
        /// its placeholder.
        /// </summary>
        public void Setup(Achievement theAchievement)
        {
            m_theAchievement = theAchievement;
        }
    }
}
