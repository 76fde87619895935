/*
 * Pairs serialized distance thresholds with rewards by index, so threshold i pays prize i. Every
 * loop runs over the prize array's length while indexing the thresholds, so both arrays need the
 * same length. The band searches also expect thresholds in ascending order.
 */
using UnityEngine;

namespace SonicDash.Inventory
{
	public class DistancePrizeManager : MonoSingleton<DistancePrizeManager>
	{
        [SerializeField]
        Reward[] m_distancePrizes;
        [SerializeField]
        int[] m_distanceThresholds;

        /// <summary>
        /// Returns null for a missing array or an index past the end; the index must not be
        /// negative.
        /// </summary>
        public Reward GetDistancePrize(int index)
        {
            if(m_distancePrizes == null)
            {
                return null;
            }
            if(index < m_distancePrizes.Length)
            {
                return m_distancePrizes[index];
            }

            return null;
        }

        /// <summary>
        /// Returns the start of the band holding currentDistance. e.g. thresholds 100, 500 and 1000
        /// give 500 for 600, 0 for 50, and 0 for 2000 once all are passed.
        /// </summary>
        public int CalcNextDistancePrizeLevelStart(int currentDistance)
        {
            int level = 0;
            for(int i = 0; i < m_distancePrizes.Length; i++)
            {
                if(m_distanceThresholds[i] > currentDistance)
                {
                    return level;
                }
                level = m_distanceThresholds[i];
            }

            return 0;
        }

        /// <summary>
        /// Returns the next threshold above currentDistance; the same example gives 1000 for 600
        /// and 0 past the last.
        /// </summary>
        public int CalcNextDistancePrizeLevel(int currentDistance)
        {
            for(int i = 0; i < m_distancePrizes.Length; i++)
            {
                if(m_distanceThresholds[i] > currentDistance)
                {
                    return m_distanceThresholds[i];
                }
            }

            return 0;
        }

        public Reward GetDistancePrizeForTarget(int target)
        {
            for(int i = 0; i < m_distancePrizes.Length; i++)
            {
                if(m_distanceThresholds[i] == target)
                {
                    return m_distancePrizes[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The first pass counts thresholds in the inclusive range to size the array, and the
        /// second fills it in threshold order; the result is empty if none match.
        /// </summary>
        public Reward[] GetPrizesForTotalDistance(int from, int to)
        {
            int numRewards = 0;
            for(int i = 0; i < m_distancePrizes.Length; i++)
            {
                if(m_distanceThresholds[i] >= from && m_distanceThresholds[i] <= to)
                {
                    numRewards++;
                }
            }
			
            Reward[] rewards = new Reward[numRewards];

            numRewards = 0;
            for(int i = 0; i < m_distancePrizes.Length; i++)
            {
                if(m_distanceThresholds[i] >= from && m_distanceThresholds[i] <= to)
                {
                    rewards[numRewards++] = m_distancePrizes[i];
                }
            }

            return rewards;
        }
	}
}
