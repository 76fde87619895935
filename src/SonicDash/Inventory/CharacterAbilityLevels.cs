/*
 * Keeps per-character upgrade data and drives the purchase of character upgrade levels. After the
 * player state has loaded, the ScoreMultiplier and BonusAbilityObject components on this object
 * are split by the character they affect, giving one CharacterAbilityLevelData per character,
 * indexed by GetCharacterID. An upgrade request goes through the Vendor purchase flow.
 * CompleteLevelUpgrade then raises the stored level, awards evolve XP, shows the confirmation
 * dialog and runs the caller's callback. The level is never cached here: every read goes to
 * PlayerState.Instance, and every write goes through the PlayerStateWriter the vendor supplies.
 */
using Lorsalio;
using Lorsalio.Localisation;
using SonicDash.Analytics;
using SonicDash.Constants;
using SonicDash.Gameplay;
using static SonicDash.Gameplay.Scoring;
using SonicDash.Player;
using SonicDash.Player.Components;
using SonicDash.Progress;
using SonicDash.UI;
using SonicDash.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace SonicDash.Inventory
{
    public class CharacterAbilityLevels : MonoSingleton<CharacterAbilityLevels>
    {
        public delegate void ConfirmOperation();

        /// <summary>
        /// These are the upgrade levels at which an evolve happens. IsNextLevelLocked flags the
        /// step into them, and CompleteLevelUpgrade awards evolve XP and shows the dialog on
        /// reaching them. The defaults are 4 and 9 unless overridden in the inspector.
        /// </summary>
        [SerializeField] public int firstAbilityLockedLevel = 4;
        [SerializeField] public int secondAbilityLockedLevel = 9;

        /// <summary>
        /// One product ID is shared by every character. The current level is passed as the purchase
        /// index to pick the price tier.
        /// </summary>
        [SerializeField] private string m_characterUpgradeProductIDs = string.Empty;

        /// <summary>
        /// Set by UpgradeAbility and run by CompleteLevelUpgrade after a successful purchase. A
        /// second UpgradeAbility call before completion replaces the first callback.
        /// </summary>
        private ConfirmOperation m_upgradeConfirmedCallback;
        /// <summary>
        /// Null until the player state has loaded and Initialise has run. Index i holds the data
        /// for GetCharacterTypeFromID(i).
        /// </summary>
        public List<CharacterAbilityLevelData> m_CharacterAbilityLevelsAmounts { get; private set; }

        /// <summary>
        /// Starts with a no-op handler, so DoUpgradeLevel can raise it without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<CharacterDefines.Type, CharacterAbilityLevelData> OnCharacterAbilityLevelsChange =
            (a, b) => { };

        /// <summary>
        /// Keeps the array order, so the first multiplier found for a character is the one the
        /// level-count and display getters use.
        /// </summary>
        private List<ScoreMultiplier> GetCharacterScoreMultipliers(int characterID, ScoreMultiplier[] scoreMultipliers)
        {
            var toRet = new List<ScoreMultiplier>();
            for (int i = 0; i < scoreMultipliers.Length; i++)
            {
                // A multiplier whose AffectsCharacterType is None gets ID -1, so it is never
                // assigned to any character.
                var charID = CharacterDefines.GetCharacterID(scoreMultipliers[i].AffectsCharacterType);
                if (charID == characterID)
                {
                    toRet.Add(scoreMultipliers[i]);
                }
            }
            return toRet;
        }

        private List<BonusAbilityObject> GetCharacterBonusAbilities(int characterID, BonusAbilityObject[] comboMultipliers)
        {
            var toRet = new List<BonusAbilityObject>();
            for (int i = 0; i < comboMultipliers.Length; i++)
            {
                var charID = CharacterDefines.GetCharacterID(comboMultipliers[i].AffectsCharacterType);
                if (charID == characterID)
                {
                    toRet.Add(comboMultipliers[i]);
                }
            }
            return toRet;
        }

        /// <summary>
        /// Always true for every character, including None.
        /// </summary>
        public bool IsPrimaryAbilityAvailable(CharacterDefines.Type character)
        {
            return true;
        }

        public bool IsNextLevelLocked(CharacterDefines.Type character)
        {
            // With the default settings, a character at level 3 or 8 reports its next level as
            // locked.
            var nextLevel = GetUpgradableLevel(character) + 1;
            if ((nextLevel == firstAbilityLockedLevel) || (nextLevel == secondAbilityLockedLevel))
            {
                return true;
            }
            return false;
        }

        public bool CanUpgrade(CharacterDefines.Type character)
        {
            if (character == CharacterDefines.Type.None)
            {
                return false;
            }

            // Upgrades are allowed while the next level is below the number of levels. With 10
            // levels, level 8 can still upgrade (next is 9) but level 9 cannot.
            var nextLevel = GetUpgradableLevel(character) + 1;
            if (nextLevel < GetNumUpgradeLevels(character))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false only for a failed purchase. Every successful purchase returns true,
        /// whether or not a character was upgraded.
        /// </summary>
        public bool CompleteLevelUpgrade(bool success, PlayerStateWriter writer, Vendor.VendorContext context)
        {
            // A failed purchase returns before touching any state and does not run the stored
            // callback.
            if (!success)
            {
                return false;
            }

            // Metadata carries the characterContent value set in UpgradeAbility, which need not be
            // the character that passed CanUpgrade.
            var character = (CharacterDefines.Type)context.Metadata;
            if (character != CharacterDefines.Type.None)
            {
                DoUpgradeLevel(writer, character);

                Telemetry.A9_CharacterUpgrade(context);

                // Checked after the level increase, so the stat counts the purchase that reached
                // the final level.
                if (!CharacterAbilityLevels.Instance.CanUpgrade(character))
                {
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CharactersFullyUpgraded, 1);
                }

                HLEventDispatch.GenerateEvent("OnUpgradeCharacter");
            }
            
            
            
            var props = new DialogConfirmedPurchase.DisplayProperties();
            if (character != CharacterDefines.Type.None)
            {
                props.m_character = character;
                props.m_characterSpriteLabelID = CharacterDefines.GetLocalisedName(character);
                // Read after DoUpgradeLevel, so this is the level just reached. For example,
                // buying the step from 3 to 4 gives 4, which counts as the first evolve by
                // default.
                var upgradeLevel = GetUpgradableLevel(character);
                var isFirstEvolve = upgradeLevel == firstAbilityLockedLevel;
                var isSecondEvolve = upgradeLevel == secondAbilityLockedLevel;
                var isFinalEvolve = upgradeLevel == (GetNumUpgradeLevels(character) - 1);
                if (isFirstEvolve || isSecondEvolve || isFinalEvolve)
                {
                    props.m_subTitleID = LanguageStringIdentifier.LABEL_EVOLVE_INFO;
                    var rewardCtx = new Vendor.RewardContext(("XP"));
                    // The first-evolve XP is the default. Second is checked before final, so a
                    // level that matches both gets the second-evolve amount: with 10 levels and
                    // the default second level of 9, reaching level 9 counts as both and awards
                    // the second-evolve XP.
                    var evolveXp = ProgressLadderManager.Instance.CharacterFirstEvolveXP;
                    if (isSecondEvolve)
                        evolveXp = ProgressLadderManager.Instance.CharacterSecondEvolveXP;
                    else if (isFinalEvolve)
                        evolveXp = ProgressLadderManager.Instance.CharacterFinalEvolveXP;
                    rewardCtx.Quantity = evolveXp;
                    // The XP reward is written through the same PlayerStateWriter that recorded
                    // the level change.
                    Vendor.Instance.RewardContent(rewardCtx, writer, null, "CharacterEvolvedReward");
                }
                GetCharacterUpgradeAbilityString(character, ref props);

                // Overwritten with the current multiplier. GetUpgradableValueRaw also gives -1
                // when the character has no score multipliers.
                float upgradeAmount = -1;
                GetUpgradableMultiplierValue(character, ref upgradeAmount);
                props.m_upgradeNumber = upgradeAmount;
                // The dialog appears for the first upgrade and for evolve levels. Other levels
                // complete without a dialog, apart from the callback.
                if (upgradeLevel == 1 || isFirstEvolve || isSecondEvolve || isFinalEvolve)
                {
                    DialogConfirmedPurchaseHelper.OpenDialogConfirmedPurchase(props);
                }
            }

            // Runs for every successful purchase, even when Metadata was None and no upgrade was
            // applied.
            if (m_upgradeConfirmedCallback != null)
            {
                m_upgradeConfirmedCallback();
            }

            return true;
        }

        private void GetCharacterUpgradeAbilityString(CharacterDefines.Type character,
            ref DialogConfirmedPurchase.DisplayProperties props)
        {
            // Fills only the first ability slot: the description comes from the upgrade ability
            // text and the name from the plain score-bonus description.
            props.m_Ability1DescID = CharacterDefines.GetLocalisedUpgradeAbility(character);

            var upgradeString = CharacterDefines.GetLocalisedScoreBonusDescription(character, false, false);
            props.m_Ability1NameID = upgradeString;
        }

        public void UpgradeAbility(CharacterDefines.Type character, CharacterDefines.Type characterContent,
            ConfirmOperation confirmCallback)
        {
            // get the product id 
            var productID = string.Empty;
            var productIndex = -1;
            // Called before CanUpgrade, so the index is the current level even when the purchase
            // is then skipped.
            CalcNextAbilityProductID(character, out productID, out productIndex);

            // When the character cannot upgrade, nothing is purchased and the callback is neither
            // stored nor run.
            if (CanUpgrade(character))
            {
                var context = new Vendor.PurchaseContext(productID);
                context.Quantity = 1;
                context.PromptWhenShortOfFunds = true;
                // CompleteLevelUpgrade reads this back to decide which character to upgrade.
                context.Metadata = characterContent;
                context.PurchaseIndex = productIndex;

                m_upgradeConfirmedCallback = confirmCallback;

                // CompleteLevelUpgrade is passed as the completion handler, and the upgrade itself
                // happens only there.
                MonoSingleton<Vendor>.Instance.AttemptPurchase(context, CompleteLevelUpgrade);
            }
        }

        public void DoUpgradeLevel(PlayerStateWriter writer, CharacterDefines.Type character)
        {
            // The character must not be None, because its ID of -1 is used directly as a list
            // index when raising the event. CompleteLevelUpgrade filters None out before calling.
            var charId = CharacterDefines.GetCharacterID(character);

            UpgradableLevel_Increase(writer, character);
            // Raised after the level change, so subscribers reading the level from the data passed
            // in see the new value.
            OnCharacterAbilityLevelsChange(character, m_CharacterAbilityLevelsAmounts[charId]);
        }

        protected virtual void Start()
        {
            // Registers for the player-state load event. The per-character list stays null until
            // Event_PlayerStateLoadComplete runs Initialise.
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
        }

        private void Initialise()
        {
            // Builds one entry per enum value, less one for None. Each entry's type comes from
            // GetCharacterTypeFromID, so entry 0 is Sonic.
            int numCharacters = EnumUtilities.GetCount<CharacterDefines.Type>() - 1;
            m_CharacterAbilityLevelsAmounts = new List<CharacterAbilityLevelData>(numCharacters);

            // Only components on this same GameObject are gathered, and each is then filtered by
            // its AffectsCharacterType.
            var scoreMultipliers = GetComponents<ScoreMultiplier>();
            var bonusAbilities = GetComponents<BonusAbilityObject>();

            for (int i = 0; i < numCharacters; ++i)
            {
                var charScoreMultipliers = GetCharacterScoreMultipliers(i, scoreMultipliers);
                var charBonusAbilities = GetCharacterBonusAbilities(i, bonusAbilities);
                var abilityLevelData = new CharacterAbilityLevelData(
                    CharacterDefines.GetCharacterTypeFromID(i), charScoreMultipliers, charBonusAbilities);

                m_CharacterAbilityLevelsAmounts.Add(abilityLevelData);
            }
        }

        private void Event_PlayerStateLoadComplete(PlayerState state)
        {
            // Each load event rebuilds the list from scratch and replaces any earlier entries.
            Initialise();

            for (int i = 0; i < m_CharacterAbilityLevelsAmounts.Count; i++)
            {
                m_CharacterAbilityLevelsAmounts[i].EvaluateBonusLockStatus();
            }
        }

        private bool GetProperty(HLPropertyList propertyList, ref int intProperty, string charName, string propertyNameTag)
        {
            if (propertyList.PropertyValid(charName + propertyNameTag))
            {
                intProperty = propertyList.AsInt(propertyNameTag);
                return true;
            }
            return false;
        }

        private void CalcNextAbilityProductID(CharacterDefines.Type character, out string productID, out int index)
        {
            // The current level doubles as the cost index, so a character at level 2 buys the
            // price tier at index 2.
            index = GetUpgradableLevel(character);
            productID = m_characterUpgradeProductIDs;
        }

        public int CalcNextAbilityLevelCost(CharacterDefines.Type character)
        {
            var productID = string.Empty;
            int index = -1;
            CalcNextAbilityProductID(character, out productID, out index);

            var product = Vendor.Instance.GetProduct(productID);
            // Returns -1 when the product is not found or does not support this index. The
            // currency type from CalculateCost is discarded.
            if (product && product.GetSupportsProductCostIndex(index))
            {
                int cost;
                VendorProduct.ProductCost.Type currencyType;
                product.CalculateCost(index, out cost, out currencyType);
                return cost;
            }
            return -1;
        }

        public bool GetSignatureAbilityName(CharacterDefines.Type charType, ref string name)
        {
            // Always returns true. The name is the localised plain signature ability text, or the
            // text for LanguageStringIdentifier.None when no character data exists.
            name = HLLanguage.Strings.GetString(
                CharacterDefines.GetLocalisedSignatureAbility(charType, false, false));
            return true;
        }

        public int GetNumUpgradeLevels(CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            // The per-character methods below follow the same pattern: None maps to ID -1 and gets
            // a neutral default instead of a list lookup.
            if (charId >= 0)
            {
                // The level count comes from the character's first score multiplier alone, so each
                // character needs at least one.
                return m_CharacterAbilityLevelsAmounts[charId].GetNumScoreMultipliers();
            }
            return 0;
        }

        public void UpgradableLevel_Increase(PlayerStateWriter writer, CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            if (charId >= 0)
            {
                m_CharacterAbilityLevelsAmounts[charId].UpgradableLevelIncrease(writer);
            }
        }

        public void UpgradableLevel_Decrease(PlayerStateWriter writer, CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            if (charId >= 0)
            {
                m_CharacterAbilityLevelsAmounts[charId].UpgradableLevelDecrease(writer);
            }
        }

        public int GetUpgradableLevel(CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            if (charId >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charId].GetUpgradableLevel();
            }
            return 0;
        }

        public bool ThisCriteriaAffectsScore(CharacterDefines.Type character, ScoreCriteria criteria)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charId].ThisCriteriaAffectsScore(criteria);
            }
            return false;
        }

        public float GetUpgradableMultiplier(CharacterDefines.Type character, ScoreCriteria criteria)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charId].GetScoreMultiplier(criteria);
            }
            // 1.0 is the neutral multiplier returned for None.
            return 1.0f;
        }

        /// <summary>
        /// Unlike the name getters below, this clears the string for None instead of leaving it
        /// unchanged.
        /// </summary>
        public void GetScoreMultiplierPercentage(CharacterDefines.Type character, ref string percentage)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                percentage = m_CharacterAbilityLevelsAmounts[charId].GetScoreMulitplierPercentage();
            }
            else
            {
                percentage = string.Empty;
            }
        }

        /// <summary>
        /// For None, the ref string is left as the caller passed it.
        /// </summary>
        public void GetUpgradableMultiplierName(CharacterDefines.Type character, ref string name)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charId].GetUpgradableName();
            }
        }

        public void GetUpgradableMultiplierNameShort(CharacterDefines.Type character, ref string name)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charId].GetUpgradableNameShort();
            }
        }

        public LanguageStringIdentifier GetUpgradableMultiplierNameShortStringId(CharacterDefines.Type character)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charId].GetUpgradableNameShortStringId();
            }
            return LanguageStringIdentifier.None;
        }

        public void GetUpgradableMultiplierValue(CharacterDefines.Type character, ref string name)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charId].GetUpgradableValue();
            }
        }

        public void GetUpgradableMultiplierValue(CharacterDefines.Type character, ref float number)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                // Left unchanged for None, so callers should preset a fallback, as
                // CompleteLevelUpgrade does with -1.
                number = m_CharacterAbilityLevelsAmounts[charId].GetUpgradableValueRaw();
            }
        }

        public void GetNextUpgradableMultiplierValue(CharacterDefines.Type character, ref string name)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charId].GetNextUpgradableValue();
            }
        }

        public void GetNextUpgradableMultiplierValue(CharacterDefines.Type character, ref float number)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                number = m_CharacterAbilityLevelsAmounts[charId].GetNextUpgradableValueRaw();
            }
        }

        public void GetUpgradableMultiplierValuePrefix(CharacterDefines.Type character, ref string name)
        {
            int charId = CharacterDefines.GetCharacterID(character);
            if (charId >= 0)
            {
                name = m_CharacterAbilityLevelsAmounts[charId].GetUpgradableValuePrefix();
            }
        }

        public int GetBonusAbilityMultiplier(ScoreCriteria criteria, CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            if (charId >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charId].GetComboCountMultiplier(criteria);
            }
            // 1 is the neutral combo multiplier returned for None.
            return 1;
        }

        public bool GetBonusAbilityProtectedAgainst(ProtectionAbility.ThreatType protectedAgainst,
            CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            if (charId >= 0)
            {
                return m_CharacterAbilityLevelsAmounts[charId].GetProtectedAgainst(protectedAgainst);
            }
            return false;
        }

        /// <summary>
        /// Pushes the current upgrade level into the animation controller, and does nothing for
        /// None.
        /// </summary>
        public void CheckAbilityStatus(AnimationController animController, CharacterDefines.Type charType)
        {
            int charId = CharacterDefines.GetCharacterID(charType);
            if (charId >= 0)
            {
                animController.UpgradableAbilityLevel(
                    m_CharacterAbilityLevelsAmounts[charId].GetUpgradableLevel());
            }
        }

        /// <summary>
        /// Holds one character's score multipliers and bonus abilities. The upgrade level itself is
        /// read from PlayerState.Instance on each call rather than stored here.
        /// </summary>
        public class CharacterAbilityLevelData
        {
            public List<ScoreMultiplier> m_scoreMultipliers;
            private List<BonusAbilityObject> m_bonusAbilityObjects;
            private CharacterDefines.Type m_characterType;

            public CharacterAbilityLevelData(CharacterDefines.Type characterType, List<ScoreMultiplier> scoreMultipliers, List<BonusAbilityObject> bonusAbilityObjects)
            {
                m_scoreMultipliers = scoreMultipliers;
                m_bonusAbilityObjects = bonusAbilityObjects;
                m_characterType = characterType;
            }

            public int GetNumScoreMultipliers()
            {
                return m_scoreMultipliers[0].GetNumMultipliers();
            }

            public string GetUpgradableName()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return HLLanguage.Strings.GetString(m_scoreMultipliers[0].AbilityNameStringID);
                }
                return string.Empty;
            }

            public string GetUpgradableNameShort()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return HLLanguage.Strings.GetString(m_scoreMultipliers[0].AbilityNameShortStringID);
                }
                return string.Empty;
            }

            public LanguageStringIdentifier GetUpgradableNameShortStringId()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    // Enum.Parse throws if the stored short name ID is not an exact
                    // LanguageStringIdentifier member name.
                    var toRet = (LanguageStringIdentifier)Enum.Parse(
                        typeof(LanguageStringIdentifier), m_scoreMultipliers[0].AbilityNameShortStringID);
                    return toRet;
                }
                return LanguageStringIdentifier.None;
            }

            public string GetScoreMulitplierPercentage()
            {
                var percentageToIncrease = HLLanguage.Strings.GetString(m_scoreMultipliers[0].AbilityMultiplierStringID);

                // The multiplier's excess over 1 becomes a whole percentage, rounded by adding 0.5
                // before truncating: 1.256 gives 25.6, then 26.1, then 26. That number fills the
                // {0} placeholder of the localised format string.
                var multiplier = m_scoreMultipliers[0].GetMultiplier();
                var percentageIf100 = 100 * (multiplier - 1.0f);
                var percentage = string.Format(percentageToIncrease, (int)(percentageIf100 + 0.5f));
                return percentage;
            }

            public string GetUpgradableValue()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    // ToString uses the current culture, so the decimal separator follows the
                    // device locale.
                    return m_scoreMultipliers[0].GetMultiplier().ToString();
                }
                return string.Empty;
            }

            /// <summary>
            /// -1 signals that there is no score multiplier, where the string getters return an
            /// empty string instead.
            /// </summary>
            public float GetUpgradableValueRaw()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetMultiplier();
                }
                return -1.0f;
            }

            public string GetNextUpgradableValue()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetNextMultiplier().ToString();
                }
                return string.Empty;
            }

            public float GetNextUpgradableValueRaw()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].GetNextMultiplier();
                }
                return -1.0f;
            }

            public string GetUpgradableValuePrefix()
            {
                if (m_scoreMultipliers.Count > 0)
                {
                    return m_scoreMultipliers[0].AbilityValuePrefix;
                }
                return string.Empty;
            }

            public void UpgradableLevelIncrease(PlayerStateWriter writer)
            {
                // The state is read from PlayerState.Instance but written back through the
                // writer's PlayerState, so the change is recorded through the writer.
                var characterState = PlayerState.Instance.GetCharacterState(m_characterType);
                characterState.IncreaseUpgradeLevel();
                writer.PlayerState.SetCharacterState(m_characterType, characterState);
                EvaluateBonusLockStatus();
            }

            public void UpgradableLevelDecrease(PlayerStateWriter writer)
            {
                var characterState = PlayerState.Instance.GetCharacterState(m_characterType);
                characterState.DecreaseUpgradeLevel();
                writer.PlayerState.SetCharacterState(m_characterType, characterState);
                EvaluateBonusLockStatus();
            }

            public int GetUpgradableLevel()
            {
                // Read from PlayerState.Instance on every call, and nothing is cached in this
                // class.
                return PlayerState.Instance.GetCharacterState(m_characterType).UpgradableLevel;
            }

            public bool ThisCriteriaAffectsScore(ScoreCriteria criteria)
            {
                // True if any score multiplier targets the criteria, whatever the dash state,
                // unlike GetScoreMultiplier.
                for (int i = 0; i < m_scoreMultipliers.Count; i++)
                {
                    if (m_scoreMultipliers[i].AffectsScoreModifier == criteria)
                    {
                        return true;
                    }
                }
                

                return false;
            }

            public float GetScoreMultiplier(ScoreCriteria criteria)
            {
                // Matching multipliers are added, not multiplied: two matches of 1.2 and 1.5 give
                // 2.7. A dash-only multiplier counts only while Dashing reports IsDashing.
                var multiplier = 0.0f;
                for (int i = 0; i < m_scoreMultipliers.Count; i++)
                {
                    if (m_scoreMultipliers[i].AffectsScoreModifier == criteria)
                    {
                        if (m_scoreMultipliers[i].OnlyActiveDuringDash)
                        {
                            if (MonoSingleton<Dashing>.Instance.IsDashing)
                            {
                                multiplier += m_scoreMultipliers[i].GetMultiplier();
                            }
                        }
                        else
                        {
                            multiplier += m_scoreMultipliers[i].GetMultiplier();
                        }
                    }
                }
                
                // No match, or only dash-only matches while not dashing, leaves 0, which becomes
                // the neutral 1.0.
                return multiplier == 0 ? 1.0f : multiplier;
            }

            public float GetScoreMultiplierAtLevel(int level)
            {
                return m_scoreMultipliers[0].GetMultiplierAtLevel(level);
            }

            public int GetComboCountMultiplier(ScoreCriteria criteria)
            {
                var multiplier = 0;
                for (int i = 0; i < m_bonusAbilityObjects.Count; i++)
                {
                    if (m_bonusAbilityObjects[i].enabled)
                    {
                        if (m_bonusAbilityObjects[i].Unlocked)
                        {
                            // The exact-type comparison means subclasses of ComboCountMultiplier
                            // are not counted.
                            var t = m_bonusAbilityObjects[i].GetType();
                            if (t == typeof(ComboCountMultiplier))
                            {
                                var score = (ComboCountMultiplier)m_bonusAbilityObjects[i];
                                if (score.AffectsScoreModifier == criteria)
                                {
                                    // Only abilities that are enabled and unlocked contribute, and
                                    // their multipliers are summed, so 2 and 3 give 5.
                                    multiplier += score.Multiplier;
                                }
                            }
                        }
                    }
                }

                // With no contributing ability the sum is 0, which is reported as the neutral 1.
                return multiplier == 0 ? 1 : multiplier;
            }

            public bool GetProtectedAgainst(ProtectionAbility.ThreatType protectedAgainst)
            {
                for (int i = 0; i < m_bonusAbilityObjects.Count; i++)
                {
                    if (m_bonusAbilityObjects[i].enabled)
                    {
                        if (m_bonusAbilityObjects[i].Unlocked)
                        {
                            var t = m_bonusAbilityObjects[i].GetType();
                            // This is an exact type match, so subclasses of ProtectionAbility are
                            // ignored. The first enabled, unlocked match for the threat returns
                            // true.
                            if (t == typeof(ProtectionAbility))
                            {
                                var protection = (ProtectionAbility)m_bonusAbilityObjects[i];
                                if (protection.ProtectsAgainst == protectedAgainst)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }

            public void EvaluateBonusLockStatus()
            {}
        }
    }
}
