using UnityEngine;
using Lorsalio.Localisation;
using SonicDash.UI;
using SonicDash.Constants;
using SonicDash;

/// <summary>
/// A dialog page implementation. Can be flexed to show many different dialogs.
/// </summary>
public class DialogSpriteInventory : MonoBehaviour
{
    public UnityEngine.Events.UnityEvent m_OnEnableSpriteConfirm;
    public UnityEngine.Events.UnityEvent m_OnEnableSlotConfirm;
    public UnityEngine.Events.UnityEvent m_OnEnableRowConfirm;
    public SonicDash.UI.PropertyReference m_spriteConfirmationLabel;
    public SonicDash.UI.PropertyReference m_spriteImage;
    public SonicDash.UI.PropertyReference m_spriteLevelContent;
    public SonicDash.UI.PropertyReference m_spriteOneUseContent;
    public SonicDash.UI.PropertyReference m_spriteLevel;
    public SonicDash.UI.PropertyReference m_spriteName;
    public SonicDash.UI.PropertyReference m_spriteAbility;
    public SonicDash.UI.PropertyReference m_spriteSalePrice;

    #region Public Properties

    /// <summary>
    /// Set only through Properties. It records which inventory row was tapped.
    /// </summary>
    public int m_row { get; private set; } //-- stores the row of the sprite inventory that we clicked on for the correct allotment of props

    /// <summary>
    /// Structure for display info
    /// </summary>
    public class DisplayProperties
    {
        /// <summary>
        /// the callback to confirm
        /// </summary>
        public ConfirmOperation m_confirmationCallback;

        // What mode are we in?
        public Mode m_displayMode;

        // How much will it cost?
        public int m_price;

        public Sprite m_image;

        public int m_level;

        public int m_row;

        public string m_name;

        public string m_ability;

        public int m_salePrice;
    }

    #endregion

    #region Delegates

    public delegate void ConfirmOperation();

    /// <summary>
    /// Any value other than slot or row falls back to the sprite layout.
    /// </summary>
    public enum Mode
    {
        SlotConfirmation = 0,
        RowConfirmation,
        SpriteConfirmation
    }

    #endregion

    //-- Variables --//

    /// <summary>
    /// Confirmation callback.
    /// </summary>
    private ConfirmOperation m_confirmCallback;

    /// <summary>
    /// Stores the current display style.
    /// </summary>
    private Mode m_displayMode;

    /// <summary>
    /// Used for row and sprite
    /// </summary>    
    private int m_price;

    /// <summary>
    /// Used for row and sprite
    /// </summary>
    private Sprite m_image;

    /// <summary>
    /// Used for row and sprite
    /// </summary>
    private int m_level = 0;

    /// <summary>
    /// Used for row and sprite
    /// </summary>
    private int m_salePrice = 0;

    /// <summary>
    /// Used only for sprite
    /// </summary>
    private string m_name = "Sprite Name";

    /// <summary>
    /// Used only for sprite"
    /// </summary>
    private string m_ability = "Sprite Ability";

    //-- Methods --//

    public void OnConfirmed()
    {
        // Throws if no confirmation callback was given in the properties.
        m_confirmCallback();
    }

    /// <summary>
    /// Populates label properties based on given properties structure.
    /// </summary>
    public DisplayProperties Properties
    {
        set
        {
            m_confirmCallback = value.m_confirmationCallback;
            m_displayMode = value.m_displayMode;
            m_price = value.m_price;
            m_image = value.m_image;
            m_level = value.m_level;
            m_row = value.m_row;
            m_name = value.m_name;
            m_ability = value.m_ability;
            m_salePrice = value.m_salePrice;
            // Must come after all the fields are copied, because the display reads them.
            UpdateDisplayMode();
        }
    }

    /// <summary>
    /// Puts the dialog in the popup state.
    /// </summary>
    /// <param name="settings"></param>
    void OnShow(object settings)
    {
        DisplayProperties displayProperties = (DisplayProperties)settings;
        Properties = displayProperties;
    }

    /// <summary>
    /// Updates the display depending on the defined display mode.
    /// </summary>
    private void UpdateDisplayMode()
    {
        if (m_displayMode == Mode.SlotConfirmation)
        {
            m_OnEnableSlotConfirm.Invoke();
        }
        else if (m_displayMode == Mode.RowConfirmation)
        {
            m_OnEnableRowConfirm.Invoke();
        }
        else
        {
            m_OnEnableSpriteConfirm.Invoke();
        }

        if (m_spriteConfirmationLabel != null)
        {
            // The label object is expected to carry an HLLocalisedString. The price fills its
            // format.
            var label = m_spriteConfirmationLabel.target.gameObject.GetComponent<HLLocalisedString>();
            label.FormatStringOnStart(m_price);
        }

        // update image
        m_spriteImage.Set(m_image);

        // Level 0 marks a one-use sprite: the level is hidden and the one-use content, if any, is
        // shown.
        if (m_level == 0)
        {
            m_spriteLevelContent.Set(false);
            if (m_spriteOneUseContent != null)
                m_spriteOneUseContent.Set(true);
        }
        else
        {
            m_spriteLevelContent.Set(true);
            m_spriteLevel.Set(m_level);

            if (m_spriteOneUseContent != null)
                m_spriteOneUseContent.Set(false);
        }

        m_spriteName.Set(m_name);
        m_spriteAbility.Set(m_ability);
        m_spriteSalePrice.Set(m_salePrice);
    }
}
