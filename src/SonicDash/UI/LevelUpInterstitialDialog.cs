/*
 * Fills a level-up reward dialog from one queued reward record each time the dialog is enabled.
 * OnEnable takes the next record from the progress ladder, and SetInterstitialData switches on its
 * reward type. For that type it shows the matching template, hides the others (the feature case
 * has an exception), copies the record's texts and image into the widgets and relabels the OK
 * button. Character and feature rewards label the button "show me", keep their target in a field
 * and attach a click handler that removes itself and passes the target to the linker. The other
 * types only relabel the button to OK.
 */
using Lorsalio.Localisation;
using SonicDash.Constants;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
    public class LevelUpInterstitialDialog : MonoSingleton<LevelUpInterstitialDialog>
    {
        public enum InterstitialRewardType { Feature, Character, PrizeBox, MultiplierUpgrade, Combo }

        /// <summary>
        /// Plain record of everything one reward can display; which fields matter depends on type,
        /// e.g. Feature reuses characterName as the feature name, and PrizeBox and Combo use
        /// characterPrizeboxImage as the prize image.
        /// </summary>
        public class IntersititialRewardDisplayInfo
        {
            public InterstitialRewardType type;
            public int level;
            public string multiplierText;
            public string prizeboxText;
            public string characterName;
            public string characterShortAbility;
            public string characterLongAbility;
            public Sprite characterPrizeboxImage;
            public CharacterDefines.Type characterType;
            public MenuPageIdentifier showMeTargetPage;

            public IntersititialRewardDisplayInfo(InterstitialRewardType type, int level, string multiplierText, string prizeboxText, 
                string characterName, string characterShortAbility, string characterLongAbility, CharacterDefines.Type characterType, MenuPageIdentifier showMeTargetPage, Sprite characterPrizeboxImage)
            {
                this.type = type;
                this.level = level;
                this.multiplierText = multiplierText;
                this.prizeboxText = prizeboxText;
                this.characterName = characterName;
                this.characterShortAbility = characterShortAbility;
                this.characterLongAbility = characterLongAbility;
                this.characterPrizeboxImage = characterPrizeboxImage;
                this.characterType = characterType;
                this.showMeTargetPage = showMeTargetPage;
            }
        }

        [SerializeField] private GameObject characterTemplate;
        [SerializeField] private GameObject spriteTemplate;
        [SerializeField] private GameObject eventTemplate;
        [SerializeField] private GameObject prizeboxTemplate;
        [SerializeField] private GameObject multiplierTemplate;
        [SerializeField] private GameObject comboTemplate;
        [SerializeField] private Button okButton;
        [SerializeField] private Text levelText;
        [SerializeField] private Text characterName;
        [SerializeField] private Image imageForCharacters;
        [SerializeField] private Text mainTextForCharacters;
        [SerializeField] private Text secondTextForCharacters;
        [SerializeField] private Text prizeTypeText;
        [SerializeField] private Image prizeTypeImage;
        [SerializeField] private Text multiplierText;
        [SerializeField] private Text prizeTypeComboText;
        [SerializeField] private Image prizeTypeComboImage;
        [SerializeField] private Text multiplierComboText;
        /// <summary>
        /// Targets saved by SetInterstitialData and read later by the show-me handlers when the OK
        /// button is clicked.
        /// </summary>
        CharacterDefines.Type characterToSelect;
        MenuPageIdentifier showMeTargetPage;

        /// <summary>
        /// Receives the show-me requests; it must be assigned, because both click handlers call it
        /// without a null check.
        /// </summary>
        public LevelUpInterstitialDialogLinker interstitialActionTrigger;

        /// <summary>
        /// List of reward records that can be searched by reward type rather than by record.
        /// </summary>
        public class InterstitialListInfo : List<IntersititialRewardDisplayInfo>
        {
            public int IndexOf(object value)
            {
                // value is unboxed to int and then cast to the enum; the first record with that
                // type wins, e.g. types [Character, PrizeBox] searched for PrizeBox return 1, and
                // -1 means no match.
                InterstitialRewardType keyValue = (InterstitialRewardType)(int)value;
                for (int i = 0; i < base.Count; ++i)
                {
                    if (this[i].type == keyValue)
                    {
                        return i;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// A null record leaves every widget, the templates and the OK button exactly as they were.
        /// </summary>
        private void SetInterstitialData(IntersititialRewardDisplayInfo info)
        {
            if (info != null)
            {
                // The level is shown one higher, e.g. a stored level of 4 is displayed as "5".
                levelText.text = (info.level + 1).ToString();

                switch (info.type)
                {
                    case (InterstitialRewardType.Character):
                        EnableOnlyCharacterTemplate();
                        
                        if (characterName != null)
                            characterName.text = info.characterName;

                        if (imageForCharacters != null && info.characterPrizeboxImage != null)
                            imageForCharacters.sprite = info.characterPrizeboxImage;

                        if (mainTextForCharacters != null)
                            mainTextForCharacters.text = info.characterShortAbility;

                        if (secondTextForCharacters != null)
                            secondTextForCharacters.text = info.characterLongAbility;

                        // Stored after the listener is attached; this order works because the
                        // handler reads the field only on a later click.
                        characterToSelect = info.characterType;
                        break;
                    case (InterstitialRewardType.Feature):
                        // The feature's name travels in the record's characterName field and picks
                        // which feature template is shown.
                        EnableOnlyFeatureTemplate(info.characterName);
                        showMeTargetPage = info.showMeTargetPage;
                        break;
                    case (InterstitialRewardType.MultiplierUpgrade):
                        EnableOnlyMultipliersTemplate();
                        if (multiplierText != null)
                            multiplierText.text = info.multiplierText;
                        break;
                    case (InterstitialRewardType.PrizeBox):
                        EnableOnlyPrizeBoxTemplate();
                        if (prizeTypeText != null)
                            prizeTypeText.text = info.prizeboxText;
                        // The image is replaced only when one is supplied, so a missing sprite
                        // keeps whatever sprite this widget showed last.
                        if (prizeTypeImage != null)
                            if (info.characterPrizeboxImage)
                                prizeTypeImage.sprite = info.characterPrizeboxImage;
                        break;
                    case (InterstitialRewardType.Combo):
                        EnableOnlyComboTemplate();

                        if (prizeTypeComboText != null)
                            prizeTypeComboText.text = info.prizeboxText;
                        if (prizeTypeComboImage != null)
                            if (info.characterPrizeboxImage != null)
                                prizeTypeComboImage.sprite = info.characterPrizeboxImage;
                        if (multiplierComboText != null)
                            multiplierComboText.text = info.multiplierText;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs once per click set up by EnableOnlyCharacterTemplate.
        /// </summary>
        void OnCharacterShowMe()
        {
            // Removes itself first, so one click triggers one navigation and the next setup starts
            // without this handler.
            okButton.onClick.RemoveListener(OnCharacterShowMe);

            interstitialActionTrigger.OnCharacterShowMe(characterToSelect);
        }

        void OnFeatureShowMe()
        {
            okButton.onClick.RemoveListener(OnFeatureShowMe);

            interstitialActionTrigger.OnFeatureShowMe(showMeTargetPage);
        }

        /// <summary>
        /// Each EnableOnly method sets the active state of the templates and the OK button's label;
        /// template references that are not assigned are skipped.
        /// </summary>
        void EnableOnlyCharacterTemplate()
        {
            if (characterTemplate != null)
                characterTemplate.SetActive(true);
            if (spriteTemplate != null)
                spriteTemplate.SetActive(false);
            if (eventTemplate != null)
                eventTemplate.SetActive(false);
            if (prizeboxTemplate != null)
                prizeboxTemplate.SetActive(false);
            if (multiplierTemplate != null)
                multiplierTemplate.SetActive(false);
            if (comboTemplate != null)
                comboTemplate.SetActive(false);

            // Takes the first localised label under the button, inactive children included; the
            // button needs at least one, or the indexing throws.
            HLLocalisedString[] hlstrings = okButton.gameObject.GetComponentsInChildren<HLLocalisedString>(true);
            hlstrings[0].StringID = LanguageStringIdentifier.ACTION_SHOW_ME;

            // Added on each character setup and removed only by its own click.
            okButton.onClick.AddListener(OnCharacterShowMe);
        }

        void EnableOnlyFeatureTemplate(string featureName)
        {
            if (characterTemplate != null)
                characterTemplate.SetActive(false);
            // Only "Sprites" and "Events" are recognised; any other name leaves both of those
            // templates in their previous state.
            if (featureName == "Sprites")
            {
                if (spriteTemplate != null)
                    spriteTemplate.SetActive(true);
                if (eventTemplate != null)
                    eventTemplate.SetActive(false);
            }
            else if (featureName == "Events")
            {
                if (spriteTemplate != null)
                    spriteTemplate.SetActive(false);
                if (eventTemplate != null)
                    eventTemplate.SetActive(true);
            }
            if (prizeboxTemplate != null)
                prizeboxTemplate.SetActive(false);
            if (multiplierTemplate != null)
                multiplierTemplate.SetActive(false);
            if (comboTemplate != null)
                comboTemplate.SetActive(false);

            HLLocalisedString[] hlstrings = okButton.gameObject.GetComponentsInChildren<HLLocalisedString>(true);
            hlstrings[0].StringID = LanguageStringIdentifier.ACTION_SHOW_ME;

            okButton.onClick.AddListener(OnFeatureShowMe);
        }

        /// <summary>
        /// Prize box, multiplier and combo rewards only relabel the button to OK and attach no
        /// show-me handler.
        /// </summary>
        void EnableOnlyPrizeBoxTemplate()
        {
            if (characterTemplate != null)
                characterTemplate.SetActive(false);
            if (spriteTemplate != null)
                spriteTemplate.SetActive(false);
            if (eventTemplate != null)
                eventTemplate.SetActive(false);
            if (prizeboxTemplate != null)
                prizeboxTemplate.SetActive(true);
            if (multiplierTemplate != null)
                multiplierTemplate.SetActive(false);
            if (comboTemplate != null)
                comboTemplate.SetActive(false);

            HLLocalisedString[] hlstrings = okButton.gameObject.GetComponentsInChildren<HLLocalisedString>(true);
            hlstrings[0].StringID = LanguageStringIdentifier.ACTION_OK;
        }

        void EnableOnlyMultipliersTemplate()
        {
            if (characterTemplate != null)
                characterTemplate.SetActive(false);
            if (spriteTemplate != null)
                spriteTemplate.SetActive(false);
            if (eventTemplate != null)
                eventTemplate.SetActive(false);
            if (prizeboxTemplate != null)
                prizeboxTemplate.SetActive(false);
            if (multiplierTemplate != null)
                multiplierTemplate.SetActive(true);
            if (comboTemplate != null)
                comboTemplate.SetActive(false);

            HLLocalisedString[] hlstrings = okButton.gameObject.GetComponentsInChildren<HLLocalisedString>(true);
            hlstrings[0].StringID = LanguageStringIdentifier.ACTION_OK;
        }

        void EnableOnlyComboTemplate()
        {
            if (characterTemplate != null)
                characterTemplate.SetActive(false);
            if (spriteTemplate != null)
                spriteTemplate.SetActive(false);
            if (eventTemplate != null)
                eventTemplate.SetActive(false);
            if (prizeboxTemplate != null)
                prizeboxTemplate.SetActive(false);
            if (multiplierTemplate != null)
                multiplierTemplate.SetActive(false);
            if (comboTemplate != null)
                comboTemplate.SetActive(true);

            HLLocalisedString[] hlstrings = okButton.gameObject.GetComponentsInChildren<HLLocalisedString>(true);
            hlstrings[0].StringID = LanguageStringIdentifier.ACTION_OK;
        }

        /// <summary>
        /// Runs on every activation, so each showing consumes one queued record; a null record
        /// leaves the previous content on screen.
        /// </summary>
        public void OnEnable()
        {
            SetInterstitialData(SonicDash.Progress.ProgressLadderManager.Instance.DeQueueInterstitialInfo());
        }
    }
}
