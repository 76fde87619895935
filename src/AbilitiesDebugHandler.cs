/*
 * Debug panel for stepping through characters and raising or lowering the selected character's
 * upgradable ability level. Awake wires each button to a handler and starts on Sonic. Each handler
 * changes either the selection or the stored level and then calls RefreshTextFields.
 * RefreshTextFields reads the level back from CharacterAbilityLevels.Instance, so the labels show
 * stored state rather than a local copy. Level changes go through a PlayerStateWriter scoped to a
 * using block.
 */
using SonicDash;
using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Utils;
using UnityEngine;
using UnityEngine.UI;

public class AbilitiesDebugHandler : MonoBehaviour 
{
    [SerializeField] Button m_decreaseAbility;
    [SerializeField] Button m_increaseAbility;

    /// <summary>
    /// Not serialized; set in Awake and changed only by the character buttons.
    /// </summary>
    CharacterDefines.Type m_selectedCharacter;

    [SerializeField] Button m_toggleSlot1;
    [SerializeField] Button m_toggleSlot2;

    //These ones need to be in the inspector
    [SerializeField] Text m_selectedCharacterText;

    [SerializeField] Text m_UpgradableLevelText;
	[SerializeField] Text m_BonusSlot1StatusText;
	[SerializeField] Text m_BonusSlot2StatusText;

    [SerializeField] Button m_decreaseChar;
    [SerializeField] Button m_increaseChar;

    /// <summary>
    /// Virtual, so an override must call the base to keep the button listeners and the starting
    /// selection.
    /// </summary>
    protected virtual void Awake()
    {
        m_decreaseAbility.onClick.AddListener( OnDecreaseUpgradableClicked );
        m_increaseAbility.onClick.AddListener( OnIncreaseUpgradableClicked );
        
		m_toggleSlot1.onClick.AddListener( OnToggleSlot1Clicked );
        m_toggleSlot2.onClick.AddListener( OnToggleSlot2Clicked );

		m_decreaseChar.onClick.AddListener( OnDecreaseCharClicked );
		m_increaseChar.onClick.AddListener( OnIncreaseCharClicked );

        m_selectedCharacter = CharacterDefines.Type.Sonic;
        RefreshTextFields();
    }

    void OnIncreaseCharClicked()
    {
        EnumUtilities.AdjustValue<CharacterDefines.Type>(ref m_selectedCharacter, 1);
        RefreshTextFields();
    }

    void OnDecreaseCharClicked()
    {
        EnumUtilities.AdjustValue<CharacterDefines.Type>(ref m_selectedCharacter, -1);
        // Stepping back onto None wraps to the highest value, computed as GetCount minus one; with
        // a count of 5, the selection becomes value 4. This relies on the enum's values running
        // from 0 without gaps.
        if (m_selectedCharacter == CharacterDefines.Type.None)
        {
            m_selectedCharacter = (CharacterDefines.Type)(EnumUtilities.GetCount<CharacterDefines.Type>() - 1);
        }

        RefreshTextFields();
    }

    void OnIncreaseUpgradableClicked()
    {
        if (CharacterAbilityLevels.Instance != null)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Increase Upgrade"))
            {
                CharacterAbilityLevels.Instance.UpgradableLevel_Increase(writer, m_selectedCharacter);
                // Labels refresh inside the using block, before the writer is disposed.
                RefreshTextFields();
            }
        }
    }

    void OnDecreaseUpgradableClicked()
    {
        if (CharacterAbilityLevels.Instance != null)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Decrease Upgrade"))
            {
                CharacterAbilityLevels.Instance.UpgradableLevel_Decrease(writer, m_selectedCharacter);
                RefreshTextFields();
            }
        }
    }

    void RefreshTextFields()
    {
        // With no CharacterAbilityLevels instance nothing is written, so the labels keep their
        // previous text.
        if (CharacterAbilityLevels.Instance != null)
        {
            m_selectedCharacterText.text = m_selectedCharacter.ToString();
            m_UpgradableLevelText.text = CharacterAbilityLevels.Instance.GetUpgradableLevel(m_selectedCharacter).ToString();

            string noAbilityText = "No bonus ability found";
            // Both bonus slot labels get the same fixed text on each refresh.
            m_BonusSlot1StatusText.text = noAbilityText;
            m_BonusSlot2StatusText.text = noAbilityText;
        }
    }

    void OnToggleSlot1Clicked()
    {
    }

    void OnToggleSlot2Clicked()
    {
    }
}
