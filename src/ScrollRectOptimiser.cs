/*
 * Hides off-screen items in a ScrollRect by switching each content child's first child on or off,
 * depending on whether the child overlaps the viewport's world-space vertical range. Scrolling,
 * enabling, SetDirty and a change in the content's child count mark the state dirty. LateUpdate
 * runs the visibility pass at most once per frame. SetDirtySkipAFrame asks for a pass on the
 * following frame rather than the current one.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollRectOptimiser : MonoBehaviour {
	private ScrollRect m_scrollRect;
	private RectTransform m_clipRect;
	private RectTransform m_target;
	private bool m_dirty;
	private bool m_dirtySkipAFrame;
	/// <summary>
	/// Starts at -1 so the first LateUpdate always sees a count change, even when the content has
	/// zero children.
	/// </summary>
	private int m_numChildren = -1;

	//-----------------------------------------------------------
	protected void Start()
	{
		m_scrollRect = GetComponent<ScrollRect>();
		m_clipRect = m_scrollRect.GetComponent<RectTransform>();
		m_target = m_scrollRect.content.GetComponent<RectTransform>();
		m_scrollRect.onValueChanged.AddListener(ScrollRectChanged);
		m_dirty = true;
	}
	
	//-----------------------------------------------------------
	protected void ScrollRectChanged(Vector2 pos)
	{
		m_dirty = true;
	}
	
	//-----------------------------------------------------------
	protected void OnEnable()
	{
		m_dirty = true;
	}

	//-----------------------------------------------------------
	protected void LateUpdate()
	{
		DetectIfOptimisationRequired();
		
		if (m_dirty)
		{
			OptimiseElementVisibility();
			m_dirty = false;
		}
		
		// Checked after the pass, so the requested pass runs on the next LateUpdate, not this one.
		if(m_dirtySkipAFrame)
		{
			m_dirty = true;
			m_dirtySkipAFrame = false;
		}
	}
	
	//-----------------------------------------------------------
	public void SetDirty()
	{
		m_dirty = true;
	}
	
	//-----------------------------------------------------------
	public void SetDirtySkipAFrame()
	{
		m_dirtySkipAFrame = true;
	}

	//-----------------------------------------------------------
	protected void DetectIfOptimisationRequired()
	{
		int newCount = m_target.childCount;
		if (newCount != m_numChildren)
		{
			m_dirty = true;
			m_numChildren = newCount;
		}
	}

	//-----------------------------------------------------------
	protected void OptimiseElementVisibility()
	{	
		Vector3[] clipFourCornerArray = new Vector3[4];
		Vector3[] pieceFourCornerArray = new Vector3[4];
		m_clipRect.GetWorldCorners(clipFourCornerArray);
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 0 holds
		// the lower y and index 1 the upper y, for the viewport here and for each piece below.
		float clipRectTop = clipFourCornerArray[0].y;
		float clipRectBottom = clipFourCornerArray[1].y;

		for (int i=0; i<m_target.childCount; ++i)
		{
			GameObject piece = m_target.GetChild(i).gameObject;
			// GetChild(0) throws when a piece has no children, so each piece needs at least one;
			// only that child is toggled, and the piece itself stays in the layout.
			GameObject contents = piece.transform.GetChild(0).gameObject;
			if(contents != null)
			{
				RectTransform pieceRectTransform = piece.GetComponent<RectTransform>();
				if(pieceRectTransform != null)
				{
	                // Should this piece be enabled or disabled?
	                pieceRectTransform.GetWorldCorners(pieceFourCornerArray);
	                float pieceTop = pieceFourCornerArray[0].y;
	                float pieceBottom = pieceFourCornerArray[1].y;
	                // A piece is visible unless it lies wholly outside: with the viewport spanning
	                // y 0..100, a piece spanning 120..150 has its lower edge above 100 and is
	                // hidden, while one spanning 90..130 stays shown.
	                bool contentVisible = !(pieceTop > clipRectBottom || pieceBottom < clipRectTop);
					
					// Set it if we need to .
	                if (contentVisible != contents.activeSelf)
	                {
						contents.SetActive(contentVisible);
	                }
				}
			}
		}
	}	
}
