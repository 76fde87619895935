using UnityEngine;
using SonicDash.Constants;
using SonicDash.Player.Components;
using SonicDash.UI.Content;

/// <summary>
/// Script for extending property bindings to modify values according to the current character.
/// </summary>
public abstract class BoundPropertyModifier : MonoBehaviour
{
    /// <summary>
    /// Reference to modify character.
    /// </summary>
    protected TeamSwapCharacterInformation m_characterInfo;

    /// <summary>
    /// Slot index, if applicable.
    /// </summary>
    protected int m_slot = -1;
    /// <summary>
    /// Property getter for slot.
    /// </summary>
    public int Slot
    {
        get
        {
            return m_slot;
        }
    }

    /// <summary>
    /// Function called when the character is changed.
    /// </summary>
    /// <param name="character">Character to change to.</param>
    public abstract void OnCharacterChange(CharacterDefines.Type character);

    /// <summary>
    /// Function called when the character is changed.
    /// </summary>
    public virtual void OnCharacterChange()
    {
        // The slot is refreshed first because the parent hierarchy may have moved the element to
        // another slot.
        UpdateLane();
        if (m_characterInfo != null)
        {
            OnCharacterChange(m_characterInfo.m_character);
        }
        else
        {
            CharacterDefines.Type character = CharacterDefines.Type.None;
            TeamSwapInformation teamSwapInfo = GetComponentInParent<TeamSwapInformation>();
            if (teamSwapInfo != null)
            {
                // Slots 0 to 2 read that slot's character; -1, when no slot content is found, or
                // any other value reads the selected character.
                switch (m_slot)
                {
                    case 0:
                        character = teamSwapInfo.Slot0_Character;
                        break;
                    case 1:
                        character = teamSwapInfo.Slot1_Character;
                        break;
                    case 2:
                        character = teamSwapInfo.Slot2_Character;
                        break;
                    default:
                        character = teamSwapInfo.Selected_Character;
                        break;
                }
                // Nothing is applied when neither character information nor team swap information
                // is found among the parents.
                OnCharacterChange(character);
            }
        }
    }

    /// <summary>
    /// Called when script is created.
    /// </summary>
    protected void Awake()
    {
        m_characterInfo = GetComponentInParent<TeamSwapCharacterInformation>();
        UpdateLane();
    }

    /// <summary>
    /// Sets the current lane, if applicable.
    /// </summary>
	public void UpdateLane()
    {
        CharacterSlotSpecificContent context = GetComponentInParent<CharacterSlotSpecificContent>();
        if (context != null)
        {
            m_slot = context.Slot;
        }
    }

    /// <summary>
    /// Called when script is enabled.
    /// </summary>
    protected void OnEnable()
    {
        if (m_characterInfo != null)
        {
            // This uses Character, while the parameterless overload reads m_character, and it also
            // skips the lane refresh.
            OnCharacterChange(m_characterInfo.Character);
        }
        else
        {
            OnCharacterChange();
        }
    }
}
