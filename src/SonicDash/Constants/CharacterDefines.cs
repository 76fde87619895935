/*
 * Maps the character enum to asset names, product names, numeric IDs and localised text
 * identifiers. Name strings are built from the enum member name. Numeric IDs shift the enum down
 * by one, so None becomes -1. The text and icon lookups read the character information
 * controller's per-character data and fall back to None or null when no data is found.
 */
namespace SonicDash.Constants
{
    using System;
    using Lorsalio.Localisation;
    using Player.Components;
    using UnityEngine;

    public class CharacterDefines
    {
        /// <summary>
        /// None is 0, so the playable characters start at 1, and GetCharacterID maps them to 0
        /// upward.
        /// </summary>
        public enum Type
        {
            None = 0,
            Sonic,
            Tails,
            Knuckles,
            Amy,
            Sticks,
            Shadow,
        }

        public const int MaxLoadedCharacters = 3;
        public const string CharacterRootTag = "CharacterRoot";

        public static string GetBundleName(Type character)
        {
            if (character == Type.None)
            {
                return string.Empty;
            }

            // Uses the enum member name, so Tails gives "CharacterTails". Renaming a member
            // changes the bundle name.
            return string.Format("Character{0}", character);
        }

        public static string GetSceneName(Type character)
        {
            if (character == Type.None)
            {
                return string.Empty;
            }

            // Lower-cases the member name with the invariant culture, so Knuckles gives
            // "s_character_knuckles" whatever the device locale.
            return string.Format("s_character_{0}", character.ToString().ToLowerInvariant());
        }

        public static string GetProductName(Type character)
        {
            if (character == Type.None)
            {
                return string.Empty;
            }

            return string.Format("Character{0}", character);
        }

        public static LanguageStringIdentifier GetLocalisedName(Type character)
        {
            var charInfo = GetCharacterInfo(character);
            if (charInfo == null)
            {
                return LanguageStringIdentifier.None;
            }

            return charInfo.Name;
        }

        public static LanguageStringIdentifier GetLocalisedSignatureAbility(Type character, bool shortDesc, bool longDesc)
        {
            var charInfo = GetCharacterInfo(character);
            if (charInfo == null)
            {
                return LanguageStringIdentifier.None;
            }

            // shortDesc wins over longDesc when both are true. With neither set, the plain
            // description is returned.
            if (shortDesc)
            {
                return charInfo.AbilityShortDescription;
            }

            if (longDesc)
            {
                return charInfo.AbilityLongDescription;
            }

            return charInfo.AbilityDescription;
        }

        public static LanguageStringIdentifier GetLocalisedUpgradeAbility(Type character)
        {
            var charInfo = GetCharacterInfo(character);

            if (charInfo == null)
            {
                return LanguageStringIdentifier.None;
            }

            return charInfo.UpgradeAbilityDescription;
        }

        public static LanguageStringIdentifier GetLocalisedScoreBonusDescription(Type character, bool shortDesc, bool longDesc)
        {
            var charInfo = GetCharacterInfo(character);

            if (charInfo == null)
            {
                return LanguageStringIdentifier.None;
            }

            if (shortDesc)
            {
                return charInfo.ScoreBonusShortDescription;
            }

            if (longDesc)
            {
                return charInfo.ScoreBonusLongDescription;
            }

            return charInfo.ScoreBonusDescription;
        }

        public static Sprite GetIcon(Type character)
        {
            // Reads the button image from the same per-character information the text lookups use,
            // and returns null when the controller has none for this character.
            var charInfo = Player.CharacterInformationController.Instance.GetTeamSwapCharacterInformation(character);
            if (charInfo == null)
            {
                return null;
            }

            return charInfo.m_characterButtonImage;
        }

        public static Type GetCharacterTypeFromString(string characterName)
        {
            var types = (Type[])Enum.GetValues(typeof(Type));
            // Array.Find returns default(Type), which is None, when no member name matches. The
            // comparison is ordinal and case-sensitive, so "sonic" or a null name also gives None.
            return Array.Find(types,
                (characterValue) =>
                {
                    return characterValue.ToString().Equals(characterName);
                });
        }

        public static int GetCharacterID(Type character)
        {
            // Sonic (1) gives 0 and None (0) gives -1, which the per-character lookups in
            // CharacterAbilityLevels treat as no character.
            return (int)character - 1;
        }

        public static Type GetCharacterTypeFromID(int characterId)
        {
            // Reverses GetCharacterID, so 0 gives Sonic. IDs are cast without a range check.
            return (Type)(characterId + 1);
        }

        private static TeamSwapCharacterInformation GetCharacterInfo(Type character)
        {
            // Returns null when no controller instance is available, which the localised-text
            // getters turn into LanguageStringIdentifier.None.
            if (!Player.CharacterInformationController.Instance)
            {
                return null;
            }
            return Player.CharacterInformationController.Instance.GetTeamSwapCharacterInformation(character);
        }
    }

}
