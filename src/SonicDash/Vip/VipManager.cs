using System;
using UnityEngine;

namespace SonicDash.Vip
{
	/// <summary>
	/// VIP mode: bought by the day, kept in the player state as a start date and a duration in
	/// hours, measured against HLTime. While it lasts the ticket cap is raised and runs get
	/// free revives.
	/// </summary>
	public class VipManager : MonoSingleton<VipManager>
	{
		[SerializeField]
		private int m_vipTicketCapIncrease = 5;

		[SerializeField]
		private int m_vipFreeRevives = 1;

		public bool IsVip
		{
			get { return GetRemainingVIPTimeInSeconds() > 0; }
		}

		public int CurrentVipTicketCapIncrease
		{
			get { return IsVip ? m_vipTicketCapIncrease : 0; }
		}

		public int CurrentVipFreeRevives
		{
			get { return IsVip ? m_vipFreeRevives : 0; }
		}

		public int GetRemainingVIPTimeInSeconds()
		{
			PlayerState state = PlayerState.Instance;
			if (state == null)
			{
				return 0;
			}
			TimeSpan remaining = state.VipSubscriptionDate.AddHours(state.VipDurationHours) - HLTime.GetCurrentTime().CurrentTime;
			return remaining.TotalSeconds > 0 ? (int)Math.Min(remaining.TotalSeconds, int.MaxValue) : 0;
		}

		/// <summary>
		/// Adds the days to a VIP time still running, or starts a new one now.
		/// </summary>
		public void PurchaseVipMode(int days, PlayerStateWriter writer)
		{
			if (IsVip)
			{
				writer.PlayerState.SetVipDurationHours(PlayerState.Instance.VipDurationHours + days * 24);
			}
			else
			{
				writer.PlayerState.SetVipSubscriptionDate(HLTime.GetCurrentTime().CurrentTime);
				writer.PlayerState.SetVipDurationHours(days * 24);
			}
			writer.PlayerState.IncrementVipPurchases();
		}
	}
}
