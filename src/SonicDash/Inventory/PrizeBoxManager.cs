using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Inventory
{
	/// <summary>
	/// Holds the prize boxes (PrizeBox children) and opens them: each reward of a box is awarded
	/// through the PrizeManager. Boxes added as unopened wait here and are opened one at a time
	/// by AwardNextPrizeInBox, after the prize dialog of the one before has closed.
	/// </summary>
	public class PrizeBoxManager : MonoSingleton<PrizeBoxManager>
	{
		private Queue<string> m_unopenedBoxes = new Queue<string>();

		public PrizeBox GetPrizeBoxByName(string boxName)
		{
			foreach (PrizeBox box in GetComponentsInChildren<PrizeBox>(true))
			{
				if (box.name == boxName)
				{
					return box;
				}
			}
			return null;
		}

		public void AwardPrizeBox(string productId, PlayerStateWriter writer, int quantity, bool addToUnopened)
		{
			for (int i = 0; i < quantity; i++)
			{
				if (addToUnopened)
				{
					m_unopenedBoxes.Enqueue(productId);
				}
				else
				{
					OpenPrizeBox(productId, writer);
				}
			}
		}

		public void AwardNextPrizeInBox()
		{
			if (m_unopenedBoxes.Count > 0)
			{
				using (PlayerStateWriter writer = new PlayerStateWriter("Open Prize Box"))
				{
					OpenPrizeBox(m_unopenedBoxes.Dequeue(), writer);
				}
			}
		}

		private void OpenPrizeBox(string productId, PlayerStateWriter writer)
		{
			PrizeBox box = GetPrizeBoxByName(productId);
			if (box == null)
			{
				Debug.LogWarning("PrizeBoxManager: no prize box " + productId);
				return;
			}
			foreach (Reward reward in box.Rewards)
			{
				MonoSingleton<PrizeManager>.Instance.AwardPrize(reward.ProductID, reward.RewardInteger, false, writer);
			}
		}
	}
}
