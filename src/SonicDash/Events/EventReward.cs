namespace SonicDash.Events
{
	/// <summary>
	/// One reward of an event: reached at Threshold (progress for progress rewards, the lowest
	/// rank covered for ranking rewards), it gives Quantity of the product ProductId.
	/// </summary>
	public class EventReward
	{
		public EventReward(int threshold, string productId, int quantity)
		{
			m_threshold = threshold;
			m_productId = productId;
			m_quantity = quantity;
		}

		private int m_threshold;
		private string m_productId;
		private int m_quantity;

		public int Threshold { get { return m_threshold; } }
		public string ProductId { get { return m_productId; } }
		public int Quantity { get { return m_quantity; } }

		public void GetTopPrize(out string productId, out int quantity)
		{
			productId = m_productId;
			quantity = m_quantity;
		}
	}
}
