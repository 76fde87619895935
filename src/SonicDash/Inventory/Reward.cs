using UnityEngine;

namespace SonicDash.Inventory
{
	/// <summary>
	/// A prize set in the scene: a vendor product id and how many of it (daily login bonuses,
	/// missions, prize boxes, distance prizes).
	/// </summary>
	public class Reward : MonoBehaviour
	{
		[SerializeField]
		private string m_productID = string.Empty;

		[SerializeField]
		private int m_rewardInteger = 1;

		public string ProductID
		{
			get { return m_productID; }
		}

		public int RewardInteger
		{
			get { return m_rewardInteger; }
		}
	}
}
