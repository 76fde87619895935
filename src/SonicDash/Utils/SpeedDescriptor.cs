/*
 * Maps an accumulated progress value to a speed. The entries of m_speeds are laid end to end by
 * m_Duration, and the entry containing the progress scales its curve between its own minimum and
 * maximum speed. The last entry has no end and absorbs any progress past the others.
 */
namespace SonicDash.Utils
{
	using UnityEngine;

	public class SpeedDescriptor : MonoBehaviour
	{
		[SerializeField]
		private SpeedHolder[] m_speeds;

		public int m_overrideLevel = -1;

		private float m_progress;

		public void IncreaseProgress(float amount)
		{
			m_progress += amount;
		}

		public void ResetProgress()
		{
			m_progress = 0;
		}

		public void SetProgressToLevel(int level, bool fromStart)
		{
			float toProg = GetNeededProgressForLevel(level);

			if (!fromStart)
			{
				// Keeps the overshoot past the level's start, wrapped to that level's duration:
				// with durations 10 and 20, level 1 and progress 45, (45 - 10) % 20 gives 15, so
				// progress becomes 25. Progress below the start is raised to the start.
				float prog = m_progress - toProg;
				prog = prog < 0f ? 0f : prog;

				float modified = prog % m_speeds[level].m_Duration;

				m_progress = toProg + modified;
			}
			else
			{
				m_progress = toProg;
			}
		}

		public float GetSpeed()
		{
			float t;
			// With durations 10, 20 and 30 and progress 25, this picks index 1 with t at 15, so
			// the curve is read at 0.75. On the last entry t can pass 1.
			var level = m_speeds[GetProgressLevel(out t)];
			float progRange = level.m_MaxSpeed - level.m_minSpeed;
			return (level.m_ProgressCurve.Evaluate(t / level.m_Duration) * progRange) + level.m_minSpeed;
		}

		public float GetProgress()
		{
			return m_progress;
		}

		public int GetProgressLevel(out float localProgress)
		{
			return GetProgressLevelWithExtraProgress(0f, out localProgress);
		}

		public int GetProgressLevelWithExtraProgress(float extraProgress, out float localProgress)
		{
			float progOffset = 0f;
			localProgress = 0f;

			// Stops before the last entry so that entry catches everything left over. m_speeds
			// must hold at least one entry, because an empty array returns index -1.
			for (int i = 0; i < m_speeds.Length - 1; i++)
			{
				var level = m_speeds[i];

				if ((m_progress + extraProgress) < progOffset + level.m_Duration)
				{
					localProgress = m_progress + extraProgress - progOffset;
					return i;
				}
				else
				{
					progOffset += level.m_Duration;
				}
			}

			localProgress = m_progress + extraProgress - progOffset;
			return m_speeds.Length - 1;
		}

		public float GetSpeedAtProgress(float progress)
		{
			// Swaps the given progress in, reads the speed, and restores the stored progress.
			float prog = m_progress;
			m_progress = progress;
			float speed = GetSpeed();
			m_progress = prog;

			return speed;
		}

		public float GetNeededProgressForLevel(int level)
		{
			float progOffset = 0;
			for (int i = 0; i < level; i++)
			{
				var speed = m_speeds[i];
				progOffset += speed.m_Duration;
			}
			return progOffset;
		}

		public float GetMaxProgress()
		{
			return GetNeededProgressForLevel(m_speeds.Length);
		}

		[System.Serializable]
		public class SpeedHolder
		{
			public AnimationCurve m_ProgressCurve;
			public float m_minSpeed;
			public float m_MaxSpeed;
			public float m_Duration;
		}
	}
}
