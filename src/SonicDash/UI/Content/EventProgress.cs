using UnityEngine;
using System.Collections.Generic;
using SonicDash.Events;
using Lorsalio.Localisation;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// Draws an event's progress bar, one marker per progress reward, the completion state and
	/// icons for the event's classification.
	/// </summary>
	public class EventProgress : MonoBehaviour 
	{
		[SerializeField]
		private GameObject m_progress;

		[SerializeField]
		private Text m_labelText;

		[SerializeField]
		private GameObject m_percentage;
		
		[SerializeField]
		private Text m_percentageText;

		[SerializeField]
		private GameObject m_completed;
		
		[SerializeField]
		private GameObject m_dailyIcon;
		
		[SerializeField]
		private GameObject m_progressIcon;
		
		[SerializeField]
		private GameObject m_globalIcon;
		
		[SerializeField]
		private GameObject m_inProgressCircle;
		
		[SerializeField]
		private GameObject m_completedCircle;
		
		[SerializeField]
		private GameObject m_dailyTargetText;

        [SerializeField]
        private GameObject m_progressTargetText;

		[SerializeField]
		private GameObject m_globalTargetText;

		[SerializeField]
		private GameObject m_rewardProgressMarkerPrefab;
        
		[SerializeField]
		private Transform m_rewardProgressMarkerParent;
		
		private List<GameObject> m_rewardProgressMarkers;
		
		private Event m_lastEventProcessed;

		public int NumEventProgressRewards
		{
			get
			{
				// The same event Refresh shows: the selected one, else the last event run.
				Event theEvent = EventInfo.Event;
				if( theEvent == null )
				{
					theEvent = EventsController.Instance.GetLastEventRun();
				}
				if( theEvent == null )
				{
					return 0;
				}
				
				return theEvent.GetNumProgressRewards();
			}
			
			// Assignments are ignored; the count always comes from EventInfo.Event.
			set {}			
		}
		
        private void OnEnable()
        {
            Refresh();
        }

		public void Refresh()
		{
			Event theEvent = EventInfo.Event;
			
			if( theEvent == null )
			{
				theEvent = EventsController.Instance.GetLastEventRun();
			}

            if (theEvent != null)
            {
                if (m_progress != null)
                {
			        // Calculate event progress fill based on reward thresholds
			        Image progressBarFillImage = m_progress.GetComponent<Image>();
                    progressBarFillImage.fillAmount = CalculateRewardProgressBarFill(theEvent);
                }

				ManageRewardProgressMarkers(theEvent);
			
				if (m_labelText != null)
				{
					m_labelText.text = theEvent.Info;
				}
				
				// Value is on a 0 to 100 scale; 100 or more counts as complete.
				float percentage = theEvent.PercentageComplete();
				
				if( percentage >= 100.0f )
				{
					if( m_completed != null )
					{
						m_completed.SetActive( true );
					}
					
					if( m_percentage != null )
					{
						m_percentage.gameObject.SetActive( false );
					}
					
					if( m_inProgressCircle != null )
					{
						m_inProgressCircle.SetActive( false );
					}
					
					if( m_completedCircle != null )
					{
						m_completedCircle.SetActive( true );
					}
				}
				else
				{
					if( m_completed != null )
					{
						m_completed.SetActive( false );
					}
					
					if( m_percentage != null )
					{
						string localisedPercentage = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PROGRESS_PERCENTAGE);
						// The percentage is truncated toward zero, so 99.9 shows as 99.
						m_percentageText.text = string.Format(localisedPercentage, (int)percentage);

						m_percentage.gameObject.SetActive( true );
					}
					
					if( m_inProgressCircle != null )
					{
						m_inProgressCircle.SetActive( true );
					}
					
					if( m_completedCircle != null )
					{
						m_completedCircle.SetActive( false );
					}
				}
				
				if( m_dailyIcon != null )
				{
					m_dailyIcon.SetActive( (theEvent.EventClassification == EventDefinition.Classification.Daily) );
				}
	
				if( m_progressIcon != null )
				{
					m_progressIcon.SetActive( (theEvent.EventClassification == EventDefinition.Classification.Progress) );
				}
				
				if( m_globalIcon != null )
				{
					m_globalIcon.SetActive( (theEvent.EventClassification == EventDefinition.Classification.Global) );
				}

				if( m_dailyTargetText != null )
				{
					m_dailyTargetText.SetActive( (theEvent.EventClassification == EventDefinition.Classification.Daily) );
                }

				if( m_progressTargetText != null )
				{
					m_progressTargetText.SetActive( (theEvent.EventClassification == EventDefinition.Classification.Progress) );
				}

				if( m_globalTargetText != null )
				{
					m_globalTargetText.SetActive( (theEvent.EventClassification == EventDefinition.Classification.Global) );
				}
			}
		}
		
		/// <summary>
		/// Management of the event reward progress markers
		/// </summary>
		private void ManageRewardProgressMarkers(Event theEvent)
		{
			// Create the markers
			CreateRewardMarkers(theEvent);

			// Update the created markers content
			for (int i = 0; i < NumEventProgressRewards; i++)
			{
				UpdateRewardMarkerContent(m_rewardProgressMarkers[i], theEvent, i);
			}
		}
		
		/// <summary>
		/// Creation of reward progress markers
		/// </summary>
		private void CreateRewardMarkers(Event theEvent)
		{
			// Markers are destroyed and rebuilt only when the event changes; otherwise the
			// existing ones are reused and only their content is updated.
			if (m_lastEventProcessed != theEvent)
            {
				// Create the markers
                if (m_rewardProgressMarkers == null)
                {
					// Create the list
                    m_rewardProgressMarkers = new List<GameObject>();
                }
                else
                {
					// Remove entries and destroy objects
                    for (int i = 0; i < m_rewardProgressMarkers.Count; i++)
					{
                        Object.Destroy(m_rewardProgressMarkers[i]);
					}
					m_rewardProgressMarkers.Clear();
                }

				// Instantiate the objects, set the parent
                for (int i = 0; i < NumEventProgressRewards; i++)
                {
                    var obj = (GameObject) Object.Instantiate(m_rewardProgressMarkerPrefab, Vector3.zero, Quaternion.identity);
                    obj.transform.SetParent(m_rewardProgressMarkerParent, false);
					EventRewardProgressMarker marker = obj.GetComponent<EventRewardProgressMarker>();
					if (marker != null)
                    {
						// Set the reward index
						marker.RewardIndex = (i + 1);
                    }
                    m_rewardProgressMarkers.Add(obj);
				}
				m_lastEventProcessed = theEvent;
			}
		}

		/// <summary>
		/// Update of reward progress markers
		/// </summary>
		private void UpdateRewardMarkerContent(GameObject obj, Event theEvent, int index)
		{
			if (obj != null)
            {
				// Retrieve reward data and set it up
                int rewardIndex = index;
                EventReward reward = theEvent.GetProgressReward(rewardIndex);
                obj.SetActive((reward != null));

                int totalRewards = NumEventProgressRewards;
                if (reward != null)
                {
                    // Markers are spaced evenly by reward index, not by threshold: with 4 rewards,
                    // index 1 sits at 2 / 4 = 0.5.
                    float rewardThreshold = (float) Mathf.Min(index + 1, totalRewards) / totalRewards;
					SetMarkerPosition(obj, rewardThreshold);

                    bool awarded = theEvent.IsProgressRewardAwarded(rewardIndex);
					
					// The two fills are child objects found by exact name; renaming them in the
					// prefab silently stops the toggling.
					Transform completeTransform = obj.transform.FindChild("Complete Fill");
					if (completeTransform != null)
					{
						completeTransform.gameObject.SetActive(awarded);
					}

					Transform progressTransform = obj.transform.FindChild("In Progress Fill");
					if (progressTransform != null)
					{
						progressTransform.gameObject.SetActive(!awarded);
					}
                }
			}
				
		}

		/// <summary>
        /// Position a marker on it's parent progress bar at required threshold
		/// </summary>
		private void SetMarkerPosition(GameObject obj, float threshold)
		{
			// Get rectangular transform of this prefab
			RectTransform rectTrans = obj.GetComponent<RectTransform>();
			
			if (rectTrans != null)
            {
				// Update anchors values to position the sliced markers on the progress bar
				rectTrans.anchorMin = new Vector2(threshold, rectTrans.anchorMin.y);
				// Setting both anchors to the same x pins the marker at that fraction of the
				// parent's width.
				rectTrans.anchorMax = new Vector2(threshold, rectTrans.anchorMax.y);
			}
		}

		/// <summary>
		/// Calculate the progress bar fill based on partial progress of the raw rewards and total rewards
		/// </summary>
		/// <returns>The reward progress bar fill.</returns>
		/// <param name="theEvent">Event being processed.</param>
		private float CalculateRewardProgressBarFill(Event theEvent)
		{
			// The bar is split into equal segments, one per reward, and progress is interpolated
			// within the segment of the first reward not yet reached. Thresholds 25, 50 and 100
			// with target 100 at 40% progress: reward 2 is first with 0.5 >= 0.4, its segment runs
			// from 1/3 to 2/3, offset (0.4 - 0.25) / (0.5 - 0.25) = 0.6, so fill = 0.333 + 0.333 *
			// 0.6 = 0.533.
			float fill = 0f;
            if (theEvent != null && m_progress != null)
            {
				// Get event progress percentage
				float eventPercentageComplete = theEvent.PercentageComplete() * 0.01f;
				
				int totalRewards = NumEventProgressRewards;
				for (int i = 0; i < totalRewards; i++)
				{
					EventReward rewardData = theEvent.GetProgressReward(i);
                    int rewardIndex = i + 1;

					if (rewardData != null)
					{
						// Get reward progress percentage
                        float rewardProgress = (float)rewardData.Threshold / (float)theEvent.Target;

                        // Passed rewards fill the bar up to their segment end.
                        fill = Mathf.Min(rewardIndex, totalRewards) / (float)totalRewards;

                        // Search first reward not achieved
                        if (rewardProgress >= eventPercentageComplete)
                        {

							// Current reward
                            int currentRewardIndex = Mathf.Min((rewardIndex - 1), totalRewards);
							currentRewardIndex = Mathf.Max(0, currentRewardIndex);

							// Locate lower part of this reward in the progress bar (range is 0...1)
                            float currentRewardAnchor = currentRewardIndex / (float)totalRewards;

							// Locate upper part of this reward in the progress bar (range is 0...1)
                            float nextRewardAnchor = Mathf.Min(rewardIndex, totalRewards) / (float)totalRewards;
                            
							// Scale that part given that range
                            float currentRewardAnchorOffset = nextRewardAnchor - currentRewardAnchor;

                            // Calculate the anchor distance in a fractional way
                            float interpolationOffset = 0;
							
							// Compute the previous reward index
							int previousRewardIndex = Mathf.Max(0, (i - 1));

							// The reward is the first one, don't look backwards
                            if (i == previousRewardIndex)
							{
								// For the first reward the segment starts at zero progress, so
								// progress over threshold gives the fraction.
								interpolationOffset = (eventPercentageComplete / rewardProgress);
								interpolationOffset = Mathf.Clamp01(interpolationOffset);
							}
							else
							{
								EventReward previousRewardData = theEvent.GetProgressReward(previousRewardIndex);
								if (previousRewardData != null)
								{
									// Interpolate between the previous reward threshold and this one
									float rewardProgressPrevious = (float)previousRewardData.Threshold / (float)theEvent.Target;
                                    interpolationOffset = (eventPercentageComplete - rewardProgressPrevious) / (rewardProgress - rewardProgressPrevious);
									interpolationOffset = Mathf.Clamp01(interpolationOffset);
								}
							}
                            
							// Finally calculate the progress bar fill with the resulting expression
                            fill = currentRewardAnchor + currentRewardAnchorOffset * interpolationOffset;

                            // Only the first unreached reward interpolates the fill; if every reward is
                            // passed, fill ends at the last passed reward's segment end.
                            break;
						}
					}
				}
			}

			return fill;
		}
	}
}
