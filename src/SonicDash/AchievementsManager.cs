using UnityEngine;

namespace SonicDash
{
	/// <summary>
	/// Gathers the Achievement components under it. An achievement whose event advanced it marks
	/// itself and this manager dirty; on the next frame outside a transaction the manager writes
	/// the new progress (progress only rises) into PlayerState.AchievementProgress and reports it
	/// to the social layer.
	/// </summary>
	public class AchievementsManager : MonoSingleton<AchievementsManager>
	{
		[System.NonSerialized] public bool m_dirtyAchievement = false;

		private Achievement[] m_achievements;

		private Achievement[] Achievements
		{
			get
			{
				if (m_achievements == null)
				{
					m_achievements = GetComponentsInChildren<Achievement>();
				}
				return m_achievements;
			}
		}

		private void Update()
		{
			if (!m_dirtyAchievement || PlayerStateWriter.TransationActive || PlayerState.Instance == null)
			{
				return;
			}
			m_dirtyAchievement = false;

			using (PlayerStateWriter writer = new PlayerStateWriter("Achievement Progress"))
			{
				foreach (Achievement achievement in Achievements)
				{
					if (!achievement.m_dirty)
					{
						continue;
					}
					achievement.m_dirty = false;
					if (achievement.m_pendingCompletion > achievement.Progress)
					{
						writer.PlayerState.SetAchievementProgress(achievement.name, achievement.m_pendingCompletion);
						SLPluginSocial.ReportAchievement(achievement.AchievementID, achievement.m_pendingCompletion);
					}
				}
			}
		}

		public int GetNumAchievements()
		{
			return Achievements.Length;
		}

		public Achievement GetAchievement(int index)
		{
			return Achievements[index];
		}

		public int CalcNumAchievementsUnlocked()
		{
			int unlocked = 0;
			foreach (Achievement achievement in Achievements)
			{
				if (achievement.Unlocked)
				{
					unlocked++;
				}
			}
			return unlocked;
		}

		/// <summary>Reports every achievement's saved progress to the social layer.</summary>
		public void ReportAllProgress()
		{
			foreach (Achievement achievement in Achievements)
			{
				SLPluginSocial.ReportAchievement(achievement.AchievementID, achievement.Progress);
			}
		}
	}
}
