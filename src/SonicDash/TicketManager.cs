/*
 * Keeps the player's ticket count. Update adds one ticket for each whole refresh interval since
 * LastTicketRefresh, up to MaxPlayerTickets, and clears the advert record once its time window has
 * passed. Regenerated tickets are written by AddRefreshedTickets, which clamps the count and
 * raises OnTicketsRefreshed. The properties and Calc methods read PlayerState.Instance to answer
 * cap, cost and refill questions. Event_PlayerStateCreated, which matches the event registered in
 * Start, seeds a new player.
 */
using UnityEngine;
using System;

namespace SonicDash
{
	public class TicketManager : MonoSingleton<TicketManager>
	{
		[SerializeField]
		private int m_startingTickets = 1;

		[SerializeField]
		private int		m_maxPlayerTickets = 8;

		/// <summary>
		/// Seconds per regenerated ticket.
		/// </summary>
		[SerializeField]
		private float	m_ticketRefreshTime = 420f;

		[SerializeField]
		private int m_maxNumAdvertsWithinTimeLimit = 1;

		[SerializeField]
		private float m_advertTimeLimitInHours = 24f;

		[SerializeField]
		private int m_advertTicketReward = 1;

		public int	StartingTickets	{ get { return m_startingTickets; } }

		public int	BuyTicketCost	
		{ 
			get 
			{
				VendorProduct product = Vendor.Instance.GetProduct("Ticket");

				int cost;
				VendorProduct.ProductCost.Type costType;

				// Cost for purchase index 0 of the "Ticket" product; the cost type is discarded.
				product.CalculateCost( 0, out cost, out costType );

				return cost;
			}
		}

		public int	MaxPlayerTickets
		{
			get
			{
				if ( Vip.VipManager.Instance != null )
				{
					return m_maxPlayerTickets + Vip.VipManager.Instance.CurrentVipTicketCapIncrease;
				}

				return m_maxPlayerTickets;
			}
		}

		public int AdvertTicketReward
		{
			get { return m_advertTicketReward; }
		}

		public float	TicketRefreshTime
		{
			get { return m_ticketRefreshTime; }
		}

		public bool		CanRunEvent( Events.Event theEvent )
		{
			return PlayerState.Instance.Tickets >= theEvent.Cost;
		}

		public bool TicketsFull()
		{
			return PlayerState.Instance.Tickets >= MaxPlayerTickets;
		}

		public TimeSpan	GetTimeUntilNextTicket()
		{
			// Stays zero when LastTicketRefresh was never set, and goes negative once a ticket is
			// overdue. With 420 seconds and a refresh 100 seconds ago, this gives 320 seconds.
			TimeSpan until = new TimeSpan(0);

			DateTime lastRefresh = PlayerState.Instance.LastTicketRefresh;
			if ( lastRefresh.CompareTo( DateTime.MinValue ) != 0 )
			{
				until = lastRefresh.AddSeconds( m_ticketRefreshTime ).Subtract( DateTime.Now );
			}

			return until;
		}

		public int CalcRefillCost()
		{
			int currentTickets = PlayerState.Instance.Tickets;
			if ( currentTickets < MaxPlayerTickets )
			{
				// Example: a cap of 8, 3 held and a ticket cost of 10 gives 50; at or above the
				// cap, the cost is 0.
				return BuyTicketCost * ( MaxPlayerTickets - currentTickets );
			}

			return 0;
		}

		public int CalcRefillTicketsNumber()
		{
			int currentTickets = PlayerState.Instance.Tickets;
			if ( currentTickets < MaxPlayerTickets )
			{
				return MaxPlayerTickets - currentTickets;
			}

			return 0;
		}

		private void Start()
		{
			HLEventDispatch.RegisterInterest( "PlayerStateCreated", this );
		}

		protected void Update()
		{
			if ( PlayerState.Instance == null || Vip.VipManager.Instance == null )
			{
				return;
			}

			if ( GameFlow.Instance != null )
			{
				// Regeneration pauses during a run, but the stamp is not moved, so the elapsed
				// time still counts once the run ends.
				if ( GameFlow.Instance.RunInProgress )
				{
					return;
				}
			}

			DateTime lastRefresh = PlayerState.Instance.LastTicketRefresh;
			if ( lastRefresh.CompareTo( DateTime.MinValue ) != 0 )
			{
				TimeSpan timeSinceLastRefresh = DateTime.Now.Subtract( lastRefresh );
				float secondsSinceLastRefresh = (float)timeSinceLastRefresh.TotalSeconds;
				if ( secondsSinceLastRefresh > m_ticketRefreshTime )
				{
					// Only whole intervals count, and the stamp advances by exactly those. For
					// example, 1000 seconds at 420 gives 2 tickets and moves the stamp 840
					// seconds, keeping 160 toward the next ticket.
					int refreshedTickets		= (int)( secondsSinceLastRefresh / m_ticketRefreshTime );
					float ticketRefreshSeconds	= refreshedTickets * m_ticketRefreshTime;
					
					lastRefresh = lastRefresh.AddSeconds( ticketRefreshSeconds );
					
					AddRefreshedTickets( lastRefresh, refreshedTickets );
				}
			}
			else
			{
				// A never-set stamp is started at now without adding tickets.
				AddRefreshedTickets( DateTime.Now, 0 );
			}

			if ( PlayerState.Instance.NumTicketAdsUsed > 0 )
			{
				DateTime adLimitTime = PlayerState.Instance.LastWatchedTicketAd;
				bool timeLimitExpired = false;
				// A used count with no advert time stamp counts as expired.
				if ( adLimitTime.CompareTo( DateTime.MinValue ) == 0 )
				{
					timeLimitExpired = true;
				}
				else
				{
					TimeSpan timeSinceLastAd = DateTime.Now.Subtract( adLimitTime );
					float hoursSinceLastAd = (float)timeSinceLastAd.TotalHours;

					if ( hoursSinceLastAd > m_advertTimeLimitInHours )
					{
						timeLimitExpired = true;
					}
				}

				if ( timeLimitExpired )
				{
					using ( PlayerStateWriter writer = new PlayerStateWriter( "ResetEventTicketsAdCount" ) )
					{
						writer.PlayerState.ResetWatchedLastTicketRefresh( System.DateTime.Now );
					}
				}
			}
		}

        /// <summary>
        /// Call this when we have watched a refill tickets advert.
        /// </summary>
		public void WatchedAdvert( PlayerStateWriter writer )
		{
			writer.PlayerState.SetWatchedLastTicketRefresh( System.DateTime.Now );
		}

		public bool IsAllowedToWatchAdvert()
		{
			// With the default limit of 1, a single advert used blocks further ones until
			// NumTicketAdsUsed drops below the limit.
			if ( PlayerState.Instance.NumTicketAdsUsed >= m_maxNumAdvertsWithinTimeLimit )
			{
				return false;
			}

			return true;
		}

		private void AddRefreshedTickets ( DateTime lastUpdate, int newTickets )
		{
			int currentTickets = PlayerState.Instance.Tickets + newTickets;
			// Clamping also lowers a count above the cap down to the cap.
			currentTickets = Mathf.Clamp( currentTickets, 0, MaxPlayerTickets );
			
			using ( NonCriticalPlayerStateWriter writer = new NonCriticalPlayerStateWriter() )
			{
				writer.PlayerState.SetTickets( currentTickets );
				writer.PlayerState.SetLastTicketRefresh( lastUpdate );
			}

			HLEventDispatch.GenerateEvent("OnTicketsRefreshed");
		}

		private void Event_PlayerStateCreated( PlayerStateWriter writer )
		{
			writer.PlayerState.SetTickets(MonoSingleton<TicketManager>.Instance.StartingTickets);
			writer.PlayerState.SetLastTicketRefresh( System.DateTime.Now );
			writer.PlayerState.ResetWatchedLastTicketRefresh( System.DateTime.Now );
		}
	}
}
