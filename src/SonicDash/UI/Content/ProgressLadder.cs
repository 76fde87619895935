/*
 * Builds and animates a vertical ladder of progress levels: it instantiates one display prefab per
 * ladder item from ProgressLadderManager, then animates XP from the last value shown to the
 * player's current XP. PopulateList fills m_generatedProgressList, whose indices match the ladder
 * items, so an index doubles as a level number for CenterOnLevel, ProgressAnimation and the lookup
 * helpers. PageEnter starts the animation coroutine and a per-frame loop that toggles items on and
 * off by visibility; PageExit stops both with StopAllCoroutines and restores the info overlay's
 * interactability. Level-ups pause the fill while LevelAchievedFlow plays effects and sound and
 * waits for any dialog to close.
 */
namespace SonicDash.UI.Content
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Events;
	using SonicDash.Progress;
	using System.Linq;
	
	public class ProgressLadder : MonoBehaviour
	{
	    [SerializeField]
	    private RectTransform m_scrollContainer;
	    
	    [SerializeField]
	    private ScrollRect m_scrollRect;
	    
	    [SerializeField]
	    private RectTransform m_clipArea;
	    
	    [SerializeField]
	    private UIScrollRectFocus m_rectFocus;
	    
	    [SerializeField]
	    public GameObject m_levelAchievedFxPrefab;
	    
	    /// <summary>
	    /// When false, ListElementActivationOptimisation does nothing, so items keep whatever
	    /// active state they already have.
	    /// </summary>
	    [SerializeField]
	    private bool m_allowOptimisation = false;

	    [SerializeField]
	    private UnityEvent m_onLevelUp_Started;

		[SerializeField]
		private UnityEvent m_onLevelUp_Complete;

		[SerializeField]
		private AudioSource m_progressTickerSound;

	    [SerializeField]
	    private AudioSource m_levelUpSound;
	    
	    [SerializeField]
	    private AudioSource m_rewardSound;
	    
	    [SerializeField]
	    private List<ProgressLadderPrefab> prefabList = new List<ProgressLadderPrefab>();
	    
	    /// <summary>
	    /// Seconds to fill one whole level at slot size 1; ProgressAnimation scales it by the
	    /// partial-fill fraction and by the item's DisplaySlotSize.
	    /// </summary>
	    [SerializeField]
	    private float m_singleLevelFillSpeedSeconds = 1.0f; 
	    
	    [SerializeField]
	    private float m_levelUpAnimationLength = 1.5f;
	    
	    /// <summary>
	    /// Starting Y for stacking in PopulateList; each item's height is added to it before the
	    /// item is placed.
	    /// </summary>
	    [SerializeField]
	    private float m_initialDisplayItemY = 0.0f;
	    
	    /// <summary>
	    /// Set true by LevelAchievedFlow for the length of the level-up animation and read by
	    /// ProgressAnimation.
	    /// </summary>
	    private bool m_levelUpAnimationInProgress = false;
	    
	    private bool m_audioTickerPlaying = false;
	    
	    public enum DisplayEntryType
	    {
	        None,
	        First,
	        End,
	        ItemDisplay
	    };
	    
	    /// <summary>
	    /// One prefab choice for GetBestPrefab: m_itemType and m_itemCount are matched against the
	    /// entry type and visible reward count (-1 marks character or feature levels), and
	    /// m_slotSize is handed to the display item and scales fill time.
	    /// </summary>
	    [System.Serializable]
	    public class ProgressLadderPrefab
	    {
	        public DisplayEntryType m_itemType;
	        public int m_itemCount;
	        public GameObject m_prefab;
	        public string m_name = "ProgressPrefab";
	        public int m_slotSize = 1;
	    }
	    
	    /// <summary>
	    /// Caps how many rewards GetBestPrefab counts toward m_itemCount.
	    /// </summary>
	    public static int s_maxRewards = 2;
	    
	    private bool m_audioEnabled = true;

		// *** Level bar

		private List<ProgressLadderItem> m_progressLadderItemList = new List<ProgressLadderItem>();

		/// <summary>
		/// Built in ladder order, so index i holds the display item for level i.
		/// </summary>
		private List<ProgressLadderDisplayItem> m_generatedProgressList = new List<ProgressLadderDisplayItem>();
		
		// ***

		[SerializeField]
		private float m_chevronAnimationSpeed = 1.0f;
		public Material m_progressBarMaterial = null;
		/// <summary>
		/// Scroll phase for the chevron material, kept in [0, 1) by Update.
		/// </summary>
		private float m_offset = 0.0f;

		// *** Init
		
		private void Awake()
		{
		    HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this, HLEventDispatch.Priority.Low);
		    
		    // Sounds are only started in this class when the SFX volume was above zero at the last
		    // Awake or PageEnter.
		    m_audioEnabled = MonoSingleton<GlobalSettings>.Instance.SfxVolume > 0;
		    
			GenerateMenuContent();
		}

		void Update()
		{
			// The shader offset combines the wrapping phase with the first item's world-space
			// bottom edge, so the chevrons move with the list as it scrolls.
			if( m_progressBarMaterial != null )
			{
				float positionRatio = 0.0f;
				if( m_generatedProgressList != null && m_generatedProgressList.Count > 0 )
				{
					Vector3[] corners = new Vector3[4];
					m_generatedProgressList[0].m_rectTranform.GetWorldCorners(corners);
					positionRatio = corners[0].y;
				}
				
				m_progressBarMaterial.SetFloat("_ScrollOffset", m_offset + positionRatio);
			}
			
			m_offset += m_chevronAnimationSpeed * Time.deltaTime;
			// Dropping the integer part wraps the phase, e.g. 0.9 plus 1.0 × 0.2 s gives 1.1,
			// which becomes 0.1.
			m_offset -= (int)m_offset;
		}

		private void Event_PlayerStateLoadComplete( PlayerState state )
		{
			GenerateMenuContent();
			// Rebuilds the list for the newly loaded state and jumps straight to the level of the
			// last animated XP.
			CenterOnLevel( MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(PlayerState.Instance.ProgressLadderAnimatedXPAmount), true );
		}

// *** Enter Exit

		public void PageEnter()
		{
		    m_audioEnabled = MonoSingleton<GlobalSettings>.Instance.SfxVolume > 0;
		    
			if( MonoSingleton<ProgressLadderManager>.Instance != null )
			{
				var boxController = MonoSingleton<ProgressLadderManager>.Instance;
				boxController.UpdatePrizeBoxImages( );
			    
			    // Runs every frame until PageExit's StopAllCoroutines.
			    StartCoroutine(OptimiseListDisplay(m_clipArea));
			    
				// Animation starts from ProgressLadderAnimatedXPAmount, so only XP gained since
				// the last animation is shown filling.
				StartProgressAnimation(m_progressLadderItemList);
				
				var friendManager = MonoSingleton<ProgressLadderFriendsListManager>.Instance;
				friendManager.PopulateFriendsList();
				
			}
		}

		public void PageExit()
		{
			// will prevent the level bar from incorrectly updating
			StopAllCoroutines();
			
			// Restores the overlay in case the animation was stopped while it had disabled it.
			SetInfoOverlayInteractability(true);
			
			var friendManager = MonoSingleton<ProgressLadderFriendsListManager>.Instance;
			friendManager.StopUpdatingFriends();
			
		}

// *** Data

		public void GenerateMenuContent()
		{
			if( MonoSingleton<ProgressLadderManager>.Instance != null )
			{
				// Keeps the manager's list as the source the animation and display items read
				// from.
				m_progressLadderItemList = MonoSingleton<ProgressLadderManager>.Instance.ProgressLadderItemList;
				PopulateList(m_progressLadderItemList);
			}
		}

		private void PopulateList( List<ProgressLadderItem> progressLadderItemList )
		{
			ClearDisplayItems();

			// Items are stacked upward: each height is added before placing, e.g. three 100-high
			// items from 0 sit at 100, 200 and 300.
			float ySize = m_initialDisplayItemY;
			for( int i = 0; i < progressLadderItemList.Count; ++i )
			{
				DisplayEntryType prefabType = DisplayEntryType.ItemDisplay;
				// The first ladder item takes the First prefab and the last takes End; a one-item
				// list gets only First.
				if( i == 0 )
				{
					prefabType = DisplayEntryType.First;
				}
				else if( i == progressLadderItemList.Count - 1 )
				{
					prefabType = DisplayEntryType.End;
				}

				float displaySlotSize;
				GameObject currentPrefab = GetBestPrefab(progressLadderItemList[i], prefabType, out displaySlotSize);

				GameObject go = Instantiate( currentPrefab ) as GameObject;
				// Passing false keeps the prefab's local layout instead of preserving its world
				// position under the new parent.
				go.transform.SetParent( m_scrollContainer.transform, false );

				RectTransform rt = go.transform as RectTransform;

				ySize += rt.sizeDelta.y;
				rt.anchoredPosition = new Vector2( 0.0f, ySize );
				rt.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

				ProgressLadderDisplayItem currentDisplayItem = go.GetComponent<ProgressLadderDisplayItem>();
				currentDisplayItem.Setup(i, progressLadderItemList[i], PlayerState.Instance.ProgressLadderAnimatedXPAmount, displaySlotSize); 
				GameObject levelInfoHook = go;
				// Items start inactive and are switched on by ListElementActivationOptimisation
				// when they fall inside the clip area.
				levelInfoHook.SetActive( false );
				m_generatedProgressList.Add( currentDisplayItem );
			}
			if( m_scrollContainer != null )
			{
				// The container is made as tall as the whole stack so the ScrollRect can reach
				// every item.
				m_scrollContainer.sizeDelta = new Vector2( m_scrollContainer.sizeDelta.x, Mathf.Abs(ySize) );
			}	
			for( int i = 0; i < m_generatedProgressList.Count; ++i )
			{
				if( m_generatedProgressList[i].m_rectTranform != null )
				{
					Vector2 itemSize = m_generatedProgressList[i].m_rectTranform.anchoredPosition;
					// Shifts every item down by the stack height, e.g. 100, 200 and 300 become
					// -200, -100 and 0, so the top item sits at the container's anchor and level 0
					// is lowest.
					itemSize.y = itemSize.y - Mathf.Abs(ySize);
					m_generatedProgressList[i].m_rectTranform.anchoredPosition = itemSize;
				}
			}
		}

		private void CenterOnLevel( int level, bool instant )
		{
			if( m_scrollContainer != null &&
				m_scrollRect != null &&
				m_rectFocus != null)
			{
				// keep the level within the range of generated display items
				level = Mathf.Max( level, 0 );
				// With an empty list this gives -1, and the bounds check below then skips
				// focusing.
				level = Mathf.Min( level, m_generatedProgressList.Count - 1 );

				// Levels 0 to 2 all focus on item 0, e.g. level 2 becomes 0 while level 3 stays 3.
				if(level <= 2)
				{
					level = 0;
				}

				if( level >= 0 && level < m_generatedProgressList.Count )
				{
					GameObject selectedGO = m_generatedProgressList[level].gameObject;
					m_rectFocus.SetSelectedItem(selectedGO, instant);
				}
			}
		}

// ******
// *** Refresh UI functions
// ******

		public void ClearDisplayItems()
		{
			for( int i = 0; i < m_generatedProgressList.Count; ++i )
			{
				Destroy(m_generatedProgressList[i].gameObject);
			}
			// Destroy is deferred to the end of the frame, but the list is emptied at once so
			// PopulateList appends only new items.
			m_generatedProgressList.Clear();
		}

        private GameObject GetBestPrefab(ProgressLadderItem progressLadderItem, DisplayEntryType prefabType, out float displaySlotSize)
        {
            // Counts up to s_maxRewards, then subtracts one for every migration-disabled reward,
            // including any beyond the cap; e.g. three rewards with one disabled gives min(3, 2) −
            // 1 = 1.
            int visibleRewardCount = Mathf.Min(progressLadderItem.m_levelRewardList.Count, s_maxRewards);
            bool containsCharacter = false;
            for(int i = 0; i < progressLadderItem.m_levelRewardList.Count; i++)
            {
                if(progressLadderItem.m_levelRewardList[i].m_disabledByMigration)
				{
                    visibleRewardCount--;
				}
                // A CharacterAvailability or Feature reward anywhere in the level marks it for the
                // character prefab.
                if(progressLadderItem.m_levelRewardList[i].m_rewardType == ProgressLadderManager.RewardType.CharacterAvailability ||
                    progressLadderItem.m_levelRewardList[i].m_rewardType == ProgressLadderManager.RewardType.Feature)
				{
                    containsCharacter = true;
				}
			}
            
            // Floors the count at 0 when disabled rewards outnumber the capped count.
            if(visibleRewardCount < 0)
            {
                visibleRewardCount = 0;
            }

            if (containsCharacter == true)
			{
                // -1 selects the prefab entry whose m_itemCount is -1, overriding the reward
                // count.
                visibleRewardCount = -1;
			}
			// Count matching only applies to ItemDisplay entries; First and End always fall
			// through to the type-only search.
			for( int i = 0; i < prefabList.Count; ++i )
			{
                if(prefabType == DisplayEntryType.ItemDisplay &&
					prefabType == prefabList[i].m_itemType &&
                    visibleRewardCount == prefabList[i].m_itemCount)                    
				{
					displaySlotSize = prefabList[i].m_slotSize;
					return prefabList[i].m_prefab;
				}
			}
			// Fallback: the first entry of the right type, whatever its count.
			for( int i = 0; i < prefabList.Count; ++i )
			{
				if( prefabType == prefabList[i].m_itemType )
				{
					displaySlotSize = prefabList[i].m_slotSize;
					return prefabList[i].m_prefab;
				}
			}
			// No entry of this type yields null with slot size 1.
			displaySlotSize = 1;
			return null;
		}


		private void SetInfoOverlayInteractability(bool allow)
		{
			// info panel interactability must be turned off when the progress animation is going
			if(OverlaySystem.Instance.IsOpen(OverlayPageIdentifier.info))
			{
				OverlayPage infoOverlay = GuiPageRegistry.Instance.GetGuiPageIfLoaded<OverlayPage>(48440092);
				if(infoOverlay != null)
				{
					infoOverlay.SetInteractable(allow);
				}
			}
		}
		
// ********
// ** Animation stuff
// ********
#region Animation stuff
		public void StartProgressAnimation( List<ProgressLadderItem> progressLadderItemList )
		{
			StartCoroutine( ProgressAnimation( progressLadderItemList ) );
		}

		private IEnumerator ProgressAnimation(List<ProgressLadderItem> progressLadderItemList)
		{	
		    // The animation runs from the XP last shown on the ladder up to PlayerState.XP;
		    // initialXpAmount stays fixed as the start point passed to LevelAchievedFlow.
		    int initialXpAmount = PlayerState.Instance.ProgressLadderAnimatedXPAmount;
			float currentXpAmount = PlayerState.Instance.ProgressLadderAnimatedXPAmount;
			int startAnimationLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(PlayerState.Instance.ProgressLadderAnimatedXPAmount);
			int currentAnimationLevel = startAnimationLevel;
			int levelLastDialogWasShownFor = currentAnimationLevel;
			
			int endAnimationLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(PlayerState.Instance.XP);
			// When a level-up is coming, the view opens on the next level rather than the current
			// one.
			if(endAnimationLevel > startAnimationLevel)
			{ 
				CenterOnLevel(currentAnimationLevel+1, true);
			}
			else
			{
				CenterOnLevel(currentAnimationLevel, true);
			}
			
		    
		    // The overlay is only locked when there is XP to animate, and the loop's end unlocks
		    // it.
		    if(currentXpAmount < PlayerState.Instance.XP)
		    {
		    	SetInfoOverlayInteractability(false);
		    }

			// Gives the page a second before the fill begins.
			yield return new WaitForSeconds(1.0f);
			
			float levelSegmentFillTimer = 0.0f;
			while(currentXpAmount < PlayerState.Instance.XP)
			{
				if(m_levelUpAnimationInProgress)
				{
					yield return null;										
				}
				if(m_scrollRect != null)
				{
					m_scrollRect.StopMovement();
				}
				
				var currentState = DialogSystem.Instance.CurrentState;
				bool canProgress = false;
				
				
				// While any dialog is opening, open or closing, XP stays put and the ticker is
				// silenced; the loop keeps polling each frame.
				if(currentState == PageStackSystem<DialogPage>.State.ClosingPage ||
					currentState == PageStackSystem<DialogPage>.State.OpeningPage ||
					currentState == PageStackSystem<DialogPage>.State.Open)
				{
					// a popup is open, so keep the current progress but stop any 
					// sound that could be playing and wait until the popup closes
					m_progressTickerSound.Stop();
					m_audioTickerPlaying = false;

				}
				else
				{
					canProgress = true;
				}
				
				
				if(canProgress)
				{
					// The level is looked up fresh each frame from the animated XP, so the fill
					// always runs within the level that XP is in.
					currentAnimationLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp((int)currentXpAmount);
				
					float minXpForLevel = MonoSingleton<ProgressLadderManager>.Instance.ProgressLadderItemList[currentAnimationLevel].m_levelXpMin;
					float maxXpForLevel = MonoSingleton<ProgressLadderManager>.Instance.ProgressLadderItemList[currentAnimationLevel].m_levelXpMax;
	
					float targetXp = maxXpForLevel; 
					float timeToFill = m_singleLevelFillSpeedSeconds;
					
					// Partial fills take proportionally less time, e.g. 1 s per level, level range
					// 100–200 and XP 150 gives 0.5 s; a slot size of 2 then makes it 1 s.
					if(PlayerState.Instance.XP < targetXp)
					{
						targetXp = PlayerState.Instance.XP;
						// fill the level faster as the target xp is reduced
						timeToFill = m_singleLevelFillSpeedSeconds * Mathf.Clamp01((targetXp - minXpForLevel) / (maxXpForLevel - minXpForLevel));
					}
					timeToFill *= m_generatedProgressList[currentAnimationLevel].DisplaySlotSize;
				
					levelSegmentFillTimer += Time.deltaTime;
					// The timer accumulates across frames and is reset only at a level-up, so
					// currentXpAmount is recomputed from the level minimum each frame.
					float currentNormalisedProgress = Mathf.Clamp01(levelSegmentFillTimer/timeToFill);
					
					currentXpAmount = Mathf.Lerp(minXpForLevel, targetXp, currentNormalisedProgress);
	
					// If the interpolated XP now maps to another level, the level boundary was
					// crossed this frame.
					int afterAnimationLevel = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp((int)currentXpAmount);
					
					if(m_audioTickerPlaying == false && m_audioEnabled)
					{
						m_progressTickerSound.Play();
						m_audioTickerPlaying = true;
					}
					// Every display item gets the same XP value and draws its own slider from it.
					for( int displayLevel = 0; displayLevel < m_generatedProgressList.Count; ++displayLevel )
					{
						m_generatedProgressList[displayLevel].UpdateProgressSlider(currentXpAmount);
					}
					
					
	
					// levelLastDialogWasShownFor keeps each new level from triggering the level-up
					// flow twice.
					if( currentAnimationLevel != afterAnimationLevel && levelLastDialogWasShownFor != afterAnimationLevel)
					{
						levelSegmentFillTimer = 0.0f;
						levelLastDialogWasShownFor = afterAnimationLevel;
						
						m_progressTickerSound.Stop();
						m_audioTickerPlaying = false;
						
						// Waits for the full level-up animation before granting rewards.
						yield return StartCoroutine( LevelAchievedFlow( initialXpAmount, (int)currentXpAmount ) );
						
						if(m_audioEnabled)
						{
						    m_rewardSound.Play();
						}
						
						// The manager is told the start level and the level just reached; the flow
						// below waits while any dialog is not Empty.
						MonoSingleton<ProgressLadderManager>.Instance.ProgressLevelAchieved((int)currentXpAmount, startAnimationLevel, afterAnimationLevel);
						
						// wait until any popup has closed
						currentState = DialogSystem.Instance.CurrentState;
						while(currentState != PageStackSystem<DialogPage>.State.Empty)
						{
							yield return null;
							currentState = DialogSystem.Instance.CurrentState;
						}
						
						// Recentring stops at the final target level so the view isn't moved past
						// it.
						if(endAnimationLevel > afterAnimationLevel)
						{
							// IF its not the last level, we keep animating through the list, 
							// we need to make sure we don't mess with the position when we're at the last level 
							CenterOnLevel(afterAnimationLevel+1, false);
						}
					}
				}
				else
				{
					
					m_progressTickerSound.Stop();
					m_audioTickerPlaying = false;
				}
				yield return null;
			}
		    
		    // Records where the animation stopped, which may be short of XP if PageExit stopped
		    // the coroutine first.
		    MonoSingleton<ProgressLadderManager>.Instance.UpdateLastProgressSeen((int)currentXpAmount);
		    
			m_progressTickerSound.Stop();
			m_audioTickerPlaying = false;
			
			ProgressLadderFriendsListManager.UpdateFriendsList();
			
			SetInfoOverlayInteractability(true);			
		}
		
		private IEnumerator LevelAchievedFlow( int previousXpAmount, int xpAmount )
		{
			// Waits one frame before starting the level-up sequence.
			yield return null;
			
			m_levelUpAnimationInProgress = true;
			
			m_onLevelUp_Started.Invoke();
			
			int levelOld;
			int levelNew;
			// The old item is the one holding the XP the animation started from; the achieved item
			// is looked up one XP past the new value.
			ProgressLadderDisplayItem oldLevel =GetDisplayItemForXP( previousXpAmount, out levelOld );
			ProgressLadderDisplayItem levelAchieved = GetDisplayItemForXP( xpAmount + 1, out levelNew );
			
		    if(m_audioEnabled)
		    {
		        m_levelUpSound.Play();
		    }
			
			CreateLevelAchievedFx(levelAchieved);
			if(oldLevel != null )
			{
				oldLevel.UpdateContent(levelNew, xpAmount + 1); // + 1 to fix the progress window one behind bug.
			}
			if(levelAchieved != null )
			{
				levelAchieved.UpdateContent(levelNew, xpAmount + 1);
			}
			
			// ProgressAnimation does not grant rewards until this wait ends, because it yields on
			// this coroutine.
			yield return new WaitForSeconds(m_levelUpAnimationLength);
			
			m_levelUpAnimationInProgress = false;
			
			m_onLevelUp_Complete.Invoke();
		}
		
		public void CreateLevelAchievedFx(ProgressLadderDisplayItem levelDisplayItem)
		{
			// Does nothing when no effect prefab is assigned or no display item was found for the
			// XP.
			if(m_levelAchievedFxPrefab != null && levelDisplayItem != null)
			{
				var go = Instantiate( m_levelAchievedFxPrefab, levelDisplayItem.gameObject.transform.position, Quaternion.identity) as GameObject;
				// Parenting to the item makes the effect follow it while the list scrolls.
				go.transform.SetParent( levelDisplayItem.transform, false);
				go.SetActive(true);
			}
		}
		
#endregion

// ********
// ** Speed and optimisation functions
// ********		
		private IEnumerator OptimiseListDisplay(RectTransform scrollPanel)
		{
		    // Never ends by itself; only StopAllCoroutines in PageExit stops it.
		    while(true)
		    {
    			ListElementActivationOptimisation(scrollPanel);
    			yield return null;
		    }
			
		}

// ******
// ****** Helper Functions
// ******

		private void ListElementActivationOptimisation(RectTransform scrollPanel)
		{
			if( m_allowOptimisation && 
				scrollPanel != null)
			{
				// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0
				// holds a bottom edge and index 1 a top edge.
				Vector3[] panelCorners = new Vector3[4];
				scrollPanel.GetWorldCorners(panelCorners);
				float scrollPanelTop = panelCorners[0].y;
				float scrollPanelBottom = panelCorners[1].y;
				for( int i = 0; i < m_generatedProgressList.Count; ++i )
				{
					RectTransform item = m_generatedProgressList[i].m_rectTranform;
					if( item != null )
					{
						Vector3[] corners = new Vector3[4];
						item.GetWorldCorners(corners);
						float itemTop = corners[0].y;
						float itemBottom = corners[1].y;
						bool setActive = true;
						// The item is hidden when its bottom edge is above the panel's top edge or
						// its top edge is below the panel's bottom edge, i.e. it lies entirely
						// outside the panel.
						if(itemTop > scrollPanelBottom)
						{
							setActive = false;
						}
						if(itemBottom < scrollPanelTop)
						{
							setActive = false;
						}
						if(setActive != item.gameObject.activeSelf)
						{
							item.gameObject.SetActive(setActive);

							// A newly shown item is refreshed to the last animated XP so it
							// doesn't show stale content.
							if( setActive )
							{
								int levelForXp = MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp(PlayerState.Instance.ProgressLadderAnimatedXPAmount);
								m_generatedProgressList[i].UpdateContent(levelForXp, PlayerState.Instance.ProgressLadderAnimatedXPAmount);
							}

						}
					}
				}
			}		
		}

		/// <summary>
		/// Asks RateUs to consider its after-level-up prompt.
		/// </summary>
		public void ProgressLadderExiting()
		{
			MonoSingleton<RateUs>.Instance.TryShowRateUsDialog(RateUs.WhenToAsk.AfterLevelUp);
		}
		
		public ProgressLadderDisplayItem GetDisplayItemForXP(int XP, out int level)
		{
			level = 0;
			if( m_generatedProgressList != null && m_generatedProgressList.Count > 0 )
			{
				for( int i = 0; i < m_generatedProgressList.Count; ++i )
				{
					// Ranges are inclusive, and the first matching item wins if ranges overlap.
					if( XP >= m_generatedProgressList[i].m_ladderDataEntry.m_levelXpMin &&
						XP <= m_generatedProgressList[i].m_ladderDataEntry.m_levelXpMax )
					{
						level = i;
						return m_generatedProgressList[i];
					}
				}
			}
			// level stays 0 when nothing matches, so callers must check the returned item for null
			// rather than trust level.
			return null;
		}
		
		/// <summary>
		/// Returns null for any index outside the generated list.
		/// </summary>
		public ProgressLadderDisplayItem GetDisplayItemForLevel(int level)
		{
			if(level >= 0 && level < m_generatedProgressList.Count)
			{
				return m_generatedProgressList[level];
			}
			return null;
		}
		
		/// <summary>
		/// Asks ServerDispatch on every read; the setter stores nothing.
		/// </summary>
		public bool	IsAddFriendAvailable
		{
			get{ return ServerDispatch.IsAddFriendAvailable();}
			set{ }
		}
		
	}
}
