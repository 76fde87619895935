/*
 * Connects three character-slot buttons to handlers that record which slot the character select
 * page should work on, and mirrors the new-event count from the EventsController singleton onto
 * two property references that act as a badge. Awake adds the click listeners, skipping any button
 * that is not assigned. The badge changes only when other code calls RefreshEventsNotification.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Constants;
using SonicDash.Events;
using UnityEngine.Assertions;

using Lorsalio;

public class LandingScreen : MonoBehaviour {

    [SerializeField]
    private Button m_characterSelectLeft;
    [SerializeField]
    private Button m_characterSelectCentre;
    [SerializeField]
    private Button m_characterSelectRight;

    [SerializeField]
    private PropertyReference m_eventNotification;
    [SerializeField]
    private PropertyReference m_eventCount;
    
    void Awake()
    {
        if (m_characterSelectLeft != null)
            m_characterSelectLeft.onClick.AddListener(OnCharacterLeftClicked);
        if (m_characterSelectCentre != null)
            m_characterSelectCentre.onClick.AddListener(OnCharacterCentreClicked);
        if (m_characterSelectRight != null)
            m_characterSelectRight.onClick.AddListener(OnCharacterRightClicked);
    }
	
    public void RefreshEventsNotification()
    {
        // The count is read twice, once for the test and once for the label text.
        if (MonoSingleton<EventsController>.Instance.GetNewEventCount() > 0)
        {
            if (m_eventNotification != null)
            {
                m_eventNotification.Set(true);
            }
            if (m_eventCount != null)
            {
                m_eventCount.Set(MonoSingleton<EventsController>.Instance.GetNewEventCount().ToString());
            }
        }
        else
        {
            // With no new events only the flag is cleared, so m_eventCount keeps whatever text it
            // was last given.
            if (m_eventNotification != null)
            {
                m_eventNotification.Set(false);
            }
        }   
    }
    
    public void OnCharacterLeftClicked()
    {
        // ScreenSelectMode is static, so the choice stays set until CharacterSelectPage reads it
        // or another click replaces it.
        CharacterSelectPage.ScreenSelectMode = CharacterSelectPage.SelectMode.CharacterLeft;
    }
    
    public void OnCharacterCentreClicked()
    {
        CharacterSelectPage.ScreenSelectMode = CharacterSelectPage.SelectMode.CharacterCentre;
    }
    
    public void OnCharacterRightClicked()
    {
        CharacterSelectPage.ScreenSelectMode = CharacterSelectPage.SelectMode.CharacterRight;
    }
}
