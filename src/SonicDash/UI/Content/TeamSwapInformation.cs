/*
 * Holds a three-slot team of TeamSwapCharacterInformation in static fields shared by every
 * instance. Read-only properties expose each slot, plus the slot picked by SelectedSlot, for UI
 * binding. Each getter falls back to a default while its slot is empty: SONIC text identifiers,
 * black colours, null sprites, CharacterDefines.Type.None or level 0. Slots are filled by the
 * static UpdateTeam overloads, by Start's wait for PlayerState when slot 0 is still empty, and by
 * Event_EnterTunnel, which rereads the current Team when the EnterTunnel event arrives. The two
 * StageScoreMultiplier properties instead read the StageScoreMultiplier singleton on every get.
 */
using UnityEngine;
using System.Collections;
using Lorsalio.Localisation;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.Player.Components;

namespace SonicDash.UI.Content
{
	public class TeamSwapInformation : MonoBehaviour
	{
        /// <summary>
        /// Static, so every instance reports the same team, and a change made through UpdateTeam
        /// shows on all of them at their next read; a null entry means that slot has not been
        /// filled.
        /// </summary>
        private static TeamSwapCharacterInformation[] s_chars = new TeamSwapCharacterInformation[3];
        /// <summary>
        /// Index into s_chars for the Selected_ properties; it must stay 0, 1 or 2, because
        /// SelectedSlot stores any value and any other index makes every Selected_ getter throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static int s_selectedSlot = 0;

        #region Gameplay StageScoreMultiplier

        /// <summary>
        /// Nothing is cached: each get asks the singleton again, so the bound value follows it as
        /// it changes.
        /// </summary>
        public LanguageStringIdentifier StageScoreMultiplierName
        {
            get
            {
                return MonoSingleton<StageScoreMultiplier>.Instance.GetNextCriteriaStringIdentifier;
            }
            // The empty setter ignores any assigned value; every property in this class works the
            // same way and only reports the static state.
            set { }
        }
        public float StageScoreMultiplierValue
        {
            get
            {
                return MonoSingleton<StageScoreMultiplier>.Instance.GetNextMultiplierValue;
            }
            set { }
        }

        #endregion Gameplay StageScoreMultiplier

        #region Character Slot0 Information

        /// <summary>
        /// Falls back to NAME_SONIC while slot 0 is empty, so a bound label has a name before the
        /// team is known.
        /// </summary>
        public LanguageStringIdentifier Slot0_Name
        {
            get
            {
                if (s_chars[0] == null)
                    return LanguageStringIdentifier.NAME_SONIC;

                return s_chars[0].Name;
            }
            set { }
        }

        /// <summary>
        /// The four description getters fall back to the matching SONIC identifiers while the slot
        /// is empty.
        /// </summary>
        public LanguageStringIdentifier Slot0_AbilityShortDescription
        {
            get
            {
                if (s_chars[0] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_SHORT;

                return s_chars[0].AbilityShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot0_AbilityLongDescription
        {
            get
            {
                if (s_chars[0] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_LONG;

                return s_chars[0].AbilityLongDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot0_ScoreBonusShortDescription
        {
            get
            {
                if (s_chars[0] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_SHORT;

                return s_chars[0].ScoreBonusShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot0_ScoreBonusLongDescription
        {
            get
            {
                if (s_chars[0] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_LONG;

                return s_chars[0].ScoreBonusLongDescription;
            }
            set { }
        }

        /// <summary>
        /// The three colour getters return black for an empty slot.
        /// </summary>
        public Color Slot0_GradientStart
        {
            get
            {
                if (s_chars[0] == null)
                    return Color.black;

                return s_chars[0].GradientStart;
            }
            set { }
        }

        public Color Slot0_GradientEndColor
        {
            get
            {
                if (s_chars[0] == null)
                    return Color.black;

                return s_chars[0].GradientEnd;
            }
            set { }
        }

        public Color Slot0_CharacterAccentColor
        {
            get
            {
                if (s_chars[0] == null)
                    return Color.black;

                return s_chars[0].AccentColour;
            }
            set { }
        }

        /// <summary>
        /// Slot images come from JunctionImage; an empty slot passes null to any bound image.
        /// </summary>
        public Sprite Slot0_Image
        {
            get
            {
                if (s_chars[0] == null)
                    return null;

                return s_chars[0].JunctionImage;
            }
            set { }
        }

        /// <summary>
        /// Reads the m_characterImage field directly rather than through a property like the other
        /// members.
        /// </summary>
        public Sprite Slot0_CharacterImage
        {
            get
            {
                if (s_chars[0] == null)
                    return null;

                return s_chars[0].m_characterImage;
            }
            set { }
        }

        /// <summary>
        /// None marks an empty slot, which lets a binding tell it apart from a filled one even
        /// though the text getters fall back to SONIC values.
        /// </summary>
        public CharacterDefines.Type Slot0_Character
        {
            get
            {
                if (s_chars[0] == null)
                    return CharacterDefines.Type.None;

                return s_chars[0].m_character;
            }
            set { }
        }

        /// <summary>
        /// The level is computed by GetLevel on each read rather than stored; an empty slot reports
        /// 0.
        /// </summary>
        public int Slot0_Level
        {
            get
            {
                if (s_chars[0] == null)
                    return 0;

                return s_chars[0].GetLevel();
            }
            set { }
        }

        #endregion Character Slot0 Information

        #region Character Slot1 Information

        /// <summary>
        /// Slot 1 repeats the slot 0 getters on index 1 with the same fallbacks, so an unfilled
        /// slot 1 also reads as the SONIC name and descriptions.
        /// </summary>
        public LanguageStringIdentifier Slot1_Name
        {
            get
            {
                if (s_chars[1] == null)
                    return LanguageStringIdentifier.NAME_SONIC;

                return s_chars[1].Name;
            }
            set { }
        }

        public LanguageStringIdentifier Slot1_AbilityShortDescription
        {
            get
            {
                if (s_chars[1] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_SHORT;

                return s_chars[1].AbilityShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot1_AbilityLongDescription
        {
            get
            {
                if (s_chars[1] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_LONG;

                return s_chars[1].AbilityLongDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot1_ScoreBonusShortDescription
        {
            get
            {
                if (s_chars[1] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_SHORT;

                return s_chars[1].ScoreBonusShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot1_ScoreBonusLongDescription
        {
            get
            {
                if (s_chars[1] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_LONG;

                return s_chars[1].ScoreBonusLongDescription;
            }
            set { }
        }

        public Color Slot1_GradientStart
        {
            get
            {
                if (s_chars[1] == null)
                    return Color.black;

                return s_chars[1].GradientStart;
            }
            set { }
        }

        public Color Slot1_GradientEndColor
        {
            get
            {
                if (s_chars[1] == null)
                    return Color.black;

                return s_chars[1].GradientEnd;
            }
            set { }
        }

        public Color Slot1_CharacterAccentColor
        {
            get
            {
                if (s_chars[1] == null)
                    return Color.black;

                return s_chars[1].AccentColour;
            }
            set { }
        }

        public Sprite Slot1_Image
        {
            get
            {
                if (s_chars[1] == null)
                    return null;

                return s_chars[1].JunctionImage;
            }
            set { }
        }

        public Sprite Slot1_CharacterImage
        {
            get
            {
                if (s_chars[1] == null)
                    return null;

                return s_chars[1].m_characterImage;
            }
            set { }
        }

        /// <summary>
        /// As in slot 0, None here shows that slot 1 is empty, whereas the text fallbacks look like
        /// a filled SONIC slot.
        /// </summary>
        public CharacterDefines.Type Slot1_Character
        {
            get
            {
                if (s_chars[1] == null)
                    return CharacterDefines.Type.None;

                return s_chars[1].m_character;
            }
            set { }
        }

        /// <summary>
        /// Computed by GetLevel on every read; 0 while slot 1 is empty.
        /// </summary>
        public int Slot1_Level
        {
            get
            {
                if (s_chars[1] == null)
                    return 0;

                return s_chars[1].GetLevel();
            }
            set { }
        }

        #endregion Character Slot1 Information

        #region Character Slot2 Information

        /// <summary>
        /// Slot 2 mirrors slot 0 on index 2. After Event_EnterTunnel runs with an empty first team
        /// position, this slot can keep its previous character, because that handler writes the
        /// third team member into slot 0.
        /// </summary>
        public LanguageStringIdentifier Slot2_Name
        {
            get
            {
                if (s_chars[2] == null)
                    return LanguageStringIdentifier.NAME_SONIC;

                return s_chars[2].Name;
            }
            set { }
        }

        public LanguageStringIdentifier Slot2_AbilityShortDescription
        {
            get
            {
                if (s_chars[2] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_SHORT;

                return s_chars[2].AbilityShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot2_AbilityLongDescription
        {
            get
            {
                if (s_chars[2] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_LONG;

                return s_chars[2].AbilityLongDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot2_ScoreBonusShortDescription
        {
            get
            {
                if (s_chars[2] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_SHORT;

                return s_chars[2].ScoreBonusShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Slot2_ScoreBonusLongDescription
        {
            get
            {
                if (s_chars[2] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_LONG;

                return s_chars[2].ScoreBonusLongDescription;
            }
            set { }
        }

        public Color Slot2_GradientStart
        {
            get
            {
                if (s_chars[2] == null)
                    return Color.black;

                return s_chars[2].GradientStart;
            }
            set { }
        }

        public Color Slot2_GradientEndColor
        {
            get
            {
                if (s_chars[2] == null)
                    return Color.black;

                return s_chars[2].GradientEnd;
            }
            set { }
        }

        public Color Slot2_CharacterAccentColor
        {
            get
            {
                if (s_chars[2] == null)
                    return Color.black;

                return s_chars[2].AccentColour;
            }
            set { }
        }

        /// <summary>
        /// Same JunctionImage source as the other slots; null while slot 2 is empty.
        /// </summary>
        public Sprite Slot2_Image
        {
            get
            {
                if (s_chars[2] == null)
                    return null;

                return s_chars[2].JunctionImage;
            }
            set { }
        }

        public Sprite Slot2_CharacterImage
        {
            get
            {
                if (s_chars[2] == null)
                    return null;

                return s_chars[2].m_characterImage;
            }
            set { }
        }

        public CharacterDefines.Type Slot2_Character
        {
            get
            {
                if (s_chars[2] == null)
                    return CharacterDefines.Type.None;

                return s_chars[2].m_character;
            }
            set { }
        }

        public int Slot2_Level
        {
            get
            {
                if (s_chars[2] == null)
                    return 0;

                return s_chars[2].GetLevel();
            }
            set { }
        }

        #endregion Character Slot2 Information

        #region Selected Character Information

        /// <summary>
        /// Every Selected_ getter indexes s_chars by s_selectedSlot at read time, so one
        /// SelectedSlot call switches all of them at once; with the default of 0 they match the
        /// slot 0 getters.
        /// </summary>
        public LanguageStringIdentifier Selected_Name
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return LanguageStringIdentifier.NAME_SONIC;

                return s_chars[s_selectedSlot].Name;
            }
            set { }
        }

        public LanguageStringIdentifier Selected_AbilityShortDescription
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_SHORT;

                return s_chars[s_selectedSlot].AbilityShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Selected_AbilityLongDescription
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return LanguageStringIdentifier.SIGNATURE_ABILITY_SONIC_LONG;

                return s_chars[s_selectedSlot].AbilityLongDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Selected_ScoreBonusShortDescription
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_SHORT;

                return s_chars[s_selectedSlot].ScoreBonusShortDescription;
            }
            set { }
        }

        public LanguageStringIdentifier Selected_ScoreBonusLongDescription
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return LanguageStringIdentifier.SCORE_MULTIPLIER_SONIC_LONG;

                return s_chars[s_selectedSlot].ScoreBonusLongDescription;
            }
            set { }
        }

        /// <summary>
        /// Black when the selected slot is empty, as for the numbered slots.
        /// </summary>
        public Color Selected_GradientStart
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return Color.black;

                return s_chars[s_selectedSlot].GradientStart;
            }
            set { }
        }

        public Color Selected_GradientEndColor
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return Color.black;

                return s_chars[s_selectedSlot].GradientEnd;
            }
            set { }
        }

        public Color Selected_CharacterAccentColor
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return Color.black;

                return s_chars[s_selectedSlot].AccentColour;
            }
            set { }
        }

        /// <summary>
        /// Selected_Image uses JunctionImage, like the numbered slots' Image getters.
        /// </summary>
        public Sprite Selected_Image
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return null;

                return s_chars[s_selectedSlot].JunctionImage;
            }
            set { }
        }

        /// <summary>
        /// BackgroundImage is exposed only for the selected slot; the numbered slots have no
        /// background getter, and there is no Selected_CharacterImage.
        /// </summary>
        public Sprite Selected_Background
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return null;

                return s_chars[s_selectedSlot].BackgroundImage;
            }
            set { }
        }

        public CharacterDefines.Type Selected_Character
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return CharacterDefines.Type.None;

                return s_chars[s_selectedSlot].m_character;
            }
            set { }
        }

        /// <summary>
        /// 0 for an empty selected slot, otherwise GetLevel on the selected character.
        /// </summary>
        public int Selected_Level
        {
            get
            {
                if (s_chars[s_selectedSlot] == null)
                    return 0;

                return s_chars[s_selectedSlot].GetLevel();
            }
            set { }
        }

        #endregion Selected Character Information

        /// <summary>
        /// Stores the slot as given, with no range check; the next read of any Selected_ property
        /// uses it.
        /// </summary>
        public static void SelectedSlot(int slot)
        {
            s_selectedSlot = slot;
        }

        /// <summary>
        /// Looks the character's info up in CharacterInformationController and stores the result in
        /// the slot, so a null lookup makes the slot read as empty again; slot must be 0 to 2 or
        /// the array write throws.
        /// </summary>
        public static void UpdateTeam(int slot, CharacterDefines.Type character)
        {
            s_chars[slot] = MonoSingleton<CharacterInformationController>.Instance.GetTeamSwapCharacterInformation(character);
        }

        /// <summary>
        /// Stores the given info as it is, skipping the lookup for callers that already hold it;
        /// passing null empties the slot.
        /// </summary>
        public static void UpdateTeam(int slot, TeamSwapCharacterInformation characterInfo)
        {
            s_chars[slot] = characterInfo;
        }

        /// <summary>
        /// True only once all three slots hold info; every slot starts null, so this stays false
        /// until each one has been filled.
        /// </summary>
        public static bool IsInitialised()
        {
            for (int i = 0; i < s_chars.Length; i++)
            {
                if (s_chars[i] == null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only slot 0 is checked: if it already holds a character, for example because another
        /// instance filled the shared team, no wait is started.
        /// </summary>
        private void Start()
        {
            // The dispatch delivers EnterTunnel to Event_EnterTunnel; the matching unregister in
            // OnDestroy stops it reaching a destroyed component.
            HLEventDispatch.RegisterInterest("EnterTunnel", this);

            if (s_chars[0] == null)
            {
                StartCoroutine(WaitOnTeam());
            }
        }

        void OnDestroy()
        {
            HLEventDispatch.UnregisterInterest("EnterTunnel", this);
        }

        /// <summary>
        /// Polls once a frame until PlayerState.Instance exists, then fills all three slots from
        /// the player's character slots.
        /// </summary>
        IEnumerator WaitOnTeam()
        {
            while (PlayerState.Instance == null)
            {
                yield return null;
            }
            TeamSwapInformation.UpdateTeam(0, PlayerState.Instance.GetCharacterSlot(0));
            TeamSwapInformation.UpdateTeam(1, PlayerState.Instance.GetCharacterSlot(1));
            TeamSwapInformation.UpdateTeam(2, PlayerState.Instance.GetCharacterSlot(2));

            // Tells this object and its children that the team changed so their views reread the
            // properties; DontRequireReceiver avoids an error when nothing handles the message.
            BroadcastMessage("OnCharacterChange", SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Rereads the live Team into the slots. When team position 0 is None, position 2's
        /// character goes to slot 0 instead of slot 2, and any None position leaves its slot
        /// untouched. Team [None, A, B] gives slot 0 B, slot 1 A and an unchanged slot 2; team [X,
        /// None, Y] gives slot 0 X, an unchanged slot 1 and slot 2 Y.
        /// </summary>
        void Event_EnterTunnel()
        {
            CharacterDefines.Type charType;
            bool empty = false;
            //Store the team.
            for (int i = 0; i < s_chars.Length; i++)
            {
                // The loop bound comes from s_chars, so Team is asked for positions 0, 1 and 2.
                charType = MonoSingleton<SonicDash.Player.Team>.Instance.GetCharacterType(i);

                if (charType != CharacterDefines.Type.None)
                {
                    if (empty)
                    {
                        if (i == s_chars.Length - 1)
                            s_chars[0] = MonoSingleton<CharacterInformationController>.Instance.GetTeamSwapCharacterInformation(charType);
                        else
                            s_chars[i] = MonoSingleton<CharacterInformationController>.Instance.GetTeamSwapCharacterInformation(charType);
                    }
                    else
                        s_chars[i] = MonoSingleton<CharacterInformationController>.Instance.GetTeamSwapCharacterInformation(charType);
                }
                else
                {
                    // Only an empty position 0 sets the flag; later empty positions leave it as it
                    // was.
                    if (i == 0)
                        empty = true;
                }
            }
        }
	}
}
