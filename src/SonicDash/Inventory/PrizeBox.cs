using UnityEngine;

namespace SonicDash.Inventory
{
	/// <summary>
	/// A prize box set in the scene under the PrizeBoxManager: its object's name is the box's
	/// vendor product id, and its Reward components are what opening it gives.
	/// </summary>
	public class PrizeBox : MonoBehaviour
	{
		public Reward[] Rewards
		{
			get { return GetComponents<Reward>(); }
		}

		/// <summary>Null when the box has no reward at that index.</summary>
		public Reward GetRewardByIndex(int index)
		{
			Reward[] rewards = Rewards;
			return index >= 0 && index < rewards.Length ? rewards[index] : null;
		}
	}
}
