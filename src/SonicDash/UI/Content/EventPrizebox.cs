/*
 * Shows one progress reward of an event as a prize box. It picks an event, looks up the reward at
 * the configured index, and sets the locked and unlocked views, prize image and text, a multiplier
 * tag, the percentage and progress labels and the number labels to match. All of this happens in
 * Setup, which Start, OnEnable, SetPrize and the first Update after each enable call. When no
 * event or no reward is found, the whole GameObject is deactivated.
 */
using UnityEngine;
using SonicDash.Events;
using Lorsalio;
using Lorsalio.Localisation;
using SonicDash.Analytics;
using SonicDash.Inventory;
using SonicDash.Constants;
using UnityEngine.UI;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
    public class EventPrizebox : MonoBehaviour
	{
		/// <summary>
		/// Zero-based index into the event's progress rewards; a negative value makes Setup use the
		/// last reward instead.
		/// </summary>
		[SerializeField]	
		private int m_prizeIdx;
		
		[SerializeField]
		private GameObject m_locked;
		
		[SerializeField]
		private GameObject m_unlocked;

		[SerializeField]
		private PropertyReference m_prizeImage;

		[SerializeField]
        private PropertyReference m_prizeText;

        [SerializeField]
        private GameObject m_boxTag;

        [SerializeField]
        private HLLocalisedString m_percentage;

		[SerializeField]
		private HLLocalisedString m_progress;
		
		[SerializeField]
		private Text m_inProgressNumber;
		
		[SerializeField]
		private Text m_completedNumber;
		
		[SerializeField]
		private Text m_rewardNumber;
		
		/// <summary>
		/// Cleared in OnEnable so that Update runs Setup once more on the first frame after the
		/// object is enabled.
		/// </summary>
		private bool m_refreshed = false;

		public int Prize
		{
			get { return m_prizeIdx; }
			private set { m_prizeIdx = value; }
		}
		
		private void Start()
		{
			Setup();
		}
		
		void OnEnable() 
		{
			Setup();
			m_refreshed = false;
		}
		
		void Update()
		{
			if( !m_refreshed )
			{
				Setup();
				
				m_refreshed = true;
			}
		}
		
		public void SetPrize( int prizeidx )
		{
			m_prizeIdx = prizeidx;
			
			Setup();
		}
		
		private void Setup()
		{
			Event theEvent = null;
			
			if(EventInfo.Instance != null)
			{
				theEvent = EventInfo.Event;
			}
			
			// Event fallback order: the event in EventInfo if that exists, then the last event
			// run, then the last active event.
			if( theEvent == null )
			{
				theEvent = EventsController.Instance.GetLastEventRun();
			
				if( theEvent == null )
				{
					theEvent = EventsController.Instance.LastActiveEvent;
				}
			}
		
        	if( theEvent != null )
			{
				int prize = m_prizeIdx;
				
				if( prize < 0 )
				{
					prize = (theEvent.GetNumProgressRewards() - 1);
				}
				
				EventReward reward = theEvent.GetProgressReward(prize);
			
				if( reward != null )
				{
					bool awarded = theEvent.IsProgressRewardAwarded(prize);
					
					// Only a starting value; GetTopPrize overwrites both out parameters.
					string topProductId = "GoldRing";
			
					int topAmount = 0;
				
					reward.GetTopPrize(out topProductId, out topAmount);
			
					if( m_locked != null )
					{
						m_locked.SetActive( !awarded );
					}
					
					if( m_unlocked != null )
					{
						m_unlocked.gameObject.SetActive( awarded );
					}
					
					if( m_percentage != null )
					{
						EventReward progressReward = theEvent.GetProgressReward(theEvent.GetNumProgressRewards()-1);

						// Integer percent of the final reward's threshold, e.g. threshold 250
						// against a final threshold of 1000 gives 250*100/1000 = 25.
						int percentage = (reward.Threshold * 100) / progressReward.Threshold;
						
						m_percentage.FormatString( percentage );
					}
					
					if( m_progress != null )
					{
						m_progress.FormatString( theEvent.Progress, reward.Threshold );
					}

					if( m_prizeImage != null )
					{
						m_prizeImage.Set( PrizeManager.Instance.ProductIdToPrizeImage(topProductId) );
					}
					
					if( m_prizeText != null )
					{
						m_prizeText.Set( PrizeManager.Instance.ProductIdToPrizeText(topProductId) );
					}
		
					if( m_boxTag != null )
					{
		                // The multiplier tag only shows when the top prize amount is above one.
		                m_boxTag.SetActive( topAmount > 1 );

                		Text boxTagText = m_boxTag.GetComponentInChildren<Text>();

                		if (boxTagText != null)
                    		boxTagText.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PRIZE_MULTIPLIER), topAmount);
					}
					
					// Reactivates the box in case an earlier Setup hid it for lack of an event or
					// reward.
					gameObject.SetActive( true );
					
					// One-based label taken from m_prizeIdx, so index 0 shows "1".
					int index = m_prizeIdx + 1;
					
					if( m_inProgressNumber != null )
					{
						m_inProgressNumber.text = index.ToString();
					}
					
					if( m_completedNumber != null )
					{
						m_completedNumber.text = index.ToString();
					}
					
					if( m_rewardNumber != null )
					{
						m_rewardNumber.text = index.ToString();
					}
				}
				else
				{
					gameObject.SetActive( false );
				}
            }
			else
			{
				gameObject.SetActive( false );
			}
		}
    }
}
