/*
 * Scrolls a ScrollRect along one axis, chosen by m_vertical, so that a chosen item is either
 * centred or kept inside the viewport. SetSelectedItem records the item's RectTransform and the
 * current scroll position. Each Update then works out the target scroll and either snaps to it or
 * eases towards it at m_lerpSpeed. If the scroll position drifts from the last recorded value, for
 * example from dragging, the selection is dropped and scrolling stops. Initialise runs lazily, so
 * SetSelectedItem works even before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollRectFocus : MonoBehaviour
{
	public enum Mode
	{
		CentreSelected,
		ContainSelected
	}
	
    public float m_lerpSpeed = 5;
    public Mode m_mode = Mode.ContainSelected;
	public bool m_vertical = false;
	
	protected ScrollRect m_scrollRect;
	private RectTransform m_rectTransform;
	private RectTransform m_contentRectTransform;
	private RectTransform m_selectedRectTransform;
	private Vector2 m_prevNormalizedPosition;
	/// <summary>
	/// Counts the frames left in which scrolling snaps and drift detection is skipped; an instant
	/// selection sets it to 2.
	/// </summary>
	private int m_instant = 0;
	
    private bool m_initialised = false;
    
	
	protected virtual void Awake()
	{
        Initialise();
    }

    private void Initialise()
    {
        if (!m_initialised) {
			m_scrollRect = GetComponent<ScrollRect>();
			m_rectTransform = GetComponent<RectTransform>();
			m_contentRectTransform = m_scrollRect.content;
			m_selectedRectTransform = null;
			m_initialised = true;
		}
    }

    public void SetSelectedItem(GameObject obj, bool instant = false)
    {
        if (!m_initialised) {
            Initialise();
        }

		if (obj != null){
			m_selectedRectTransform = obj.GetComponent<RectTransform>();
		}
		else{
			m_selectedRectTransform = null;
		}
        
		m_prevNormalizedPosition = m_scrollRect.normalizedPosition;

        if (instant)
        {
            // Snaps now and on the next two Updates, with drift detection off, so movement caused
            // by the snap is not taken as user scrolling.
            m_instant = 2;
            UpdateScrolling(true);
        }
    }
	
	protected virtual void Update()
	{
        UpdateScrolling(m_instant > 0);

        if (m_instant > 0)
        {
            m_instant--;
        }
	}
	
	private void UpdateScrolling(bool instant)
	{
		if (m_selectedRectTransform != null)
		{
			// Override current selection if user moves scrollpanel
			if (m_instant <= 0) {
				// A change of more than 0.001 in normalized position since the last recorded value
				// drops the selection.
				if ((m_scrollRect.normalizedPosition - m_prevNormalizedPosition).magnitude > 0.001f) {
					m_selectedRectTransform = null;
				}
			}			
			
			if(m_selectedRectTransform != null)
			{
				float selectedPosition = 0;
				float contentDifference = 0;
				float scrollContent = 0;
				float comparePositionNearScroll = 0;
				float comparePositionFarScroll = 0;
				float minDist = 0;
				float maxDist = 0;

				if( !m_vertical ){
					// Positions are measured from the content's left or bottom edge, treating the
					// item's localPosition as being in content space. scrollContent converts the
					// normalized scroll into the same units; for example, content 1000 wide in a
					// 400 wide view at 0.5 gives 300.
					selectedPosition = m_selectedRectTransform.localPosition.x - m_contentRectTransform.rect.xMin;
					
					contentDifference = m_contentRectTransform.rect.width - m_rectTransform.rect.width;
					scrollContent = m_scrollRect.normalizedPosition.x * contentDifference;
					
					minDist = m_rectTransform.rect.width * 0.5f;
					maxDist = m_selectedRectTransform.rect.width * 0.5f;					
				}
				else{
					selectedPosition = m_selectedRectTransform.localPosition.y - m_contentRectTransform.rect.yMin;
					
					contentDifference = m_contentRectTransform.rect.height - m_rectTransform.rect.height;
					scrollContent = m_scrollRect.normalizedPosition.y * contentDifference;
					
					minDist = m_rectTransform.rect.height * 0.5f;
					maxDist = m_selectedRectTransform.rect.height * 0.5f;
				}
				
                if (m_mode == Mode.CentreSelected)
				{
					// Near and far are equal, so scrolling continues until selectedPosition equals
					// scrollContent plus half the view plus half the item; with 300, 200 and 50,
					// that target is 550.
					comparePositionNearScroll = scrollContent + minDist + maxDist;
					comparePositionFarScroll = scrollContent + minDist + maxDist;
				}
				else
				{
					// With scroll 300, a view 400 wide and an item 100 wide, near is 650 and far
					// is 350, so any item position from 350 to 650 needs no scroll.
					comparePositionNearScroll = scrollContent - maxDist + (2*minDist);
					comparePositionFarScroll = scrollContent + maxDist;
				}
			
				// Above near, the view scrolls forward by the overshoot; below far, it scrolls
				// back; between the two, nothing changes.
				if (selectedPosition > comparePositionNearScroll)
				{
					UpdateLerp(comparePositionNearScroll, selectedPosition, scrollContent, contentDifference, instant);
				}
				else if(selectedPosition < comparePositionFarScroll)
				{
					UpdateLerp(comparePositionFarScroll, selectedPosition, scrollContent, contentDifference, instant);
				}
			}
		}
	}
	
	private void UpdateLerp(float comparePos, float selectedItemPos, float currentPos,float contentDifference, bool instant)
	{
		//has to reach selectedItemPos
		
		float diffBetweenTarRec = selectedItemPos - comparePos;
		
		float newConPos = currentPos + diffBetweenTarRec;
		
		// Converts the content offset back to normalized units; an offset of 400 over a difference
		// of 600 gives about 0.667.
		float newScrollPosition = newConPos / contentDifference; 
		
		if(m_mode == Mode.CentreSelected)
		{
			// Only centre mode clamps to 0..1; in contain mode the value goes to the ScrollRect as
			// computed.
			newScrollPosition = Mathf.Clamp01(newScrollPosition);
		}
		
		//scroll
		if( !m_vertical ){ 
			if (instant) {
				m_scrollRect.horizontalNormalizedPosition = newScrollPosition;
			}
			else {			
				// Closes a fraction m_lerpSpeed * deltaTime of the remaining gap each frame; a
				// speed of 5 at 60 fps closes about 8% per frame.
				m_scrollRect.horizontalNormalizedPosition += ((newScrollPosition-m_scrollRect.horizontalNormalizedPosition) * m_lerpSpeed * Time.deltaTime);
			}
		}
		else {
			if (instant) {
				m_scrollRect.verticalNormalizedPosition = newScrollPosition;
			}
			else {
				m_scrollRect.verticalNormalizedPosition += ((newScrollPosition - m_scrollRect.verticalNormalizedPosition) * m_lerpSpeed * Time.deltaTime);
			}
		}

		// Recording the value written here stops this script's own scrolling from counting as user
		// drift on the next Update.
		m_prevNormalizedPosition = m_scrollRect.normalizedPosition;
	}
}
