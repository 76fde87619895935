/*
 * Clears the event shown by EventInfo when clicked, but only for a negative index.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.Events;
using ServerDefResponse = System.Collections.Generic.List<object>;

/// <summary>
/// Event button
/// </summary>
public class EventButton : MonoBehaviour
{
	[SerializeField] private int m_index;

	public int Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public void OnClick()
	{
		// A non-negative index makes the click do nothing here.
		if (Index < 0) // Driven by code
		{
			SonicDash.UI.Content.EventInfo.SetEvent(null);
		}
	}
}
