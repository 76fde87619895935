/*
 * Holds one character's display data for the team-swap UI: colours, sprites, unlock level and
 * localisation ids. On enable it picks a character, either the current team character in game or
 * the selected character otherwise. It then copies in the matching instance from
 * CharacterInformationController and broadcasts OnCharacterChange to its children. UpdateCharacter
 * does the same copy on demand without broadcasting. GetLevel reads progress from PlayerState.
 * UpdateLocalisedStrings rewrites most of the string ids for a given character.
 */
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash.Constants;
using SonicDash.Progress;
using SonicDash.UI.Content;
using UnityEngine;

namespace SonicDash.Player.Components
{
	public class TeamSwapCharacterInformation : MonoBehaviour
	{
		[SerializeField]
		public Color m_gradientStart;

		[SerializeField]
		public Color m_gradientEnd;

		[SerializeField]
		public Color m_characterAccentColor;

		[SerializeField]
		public Color m_panelBaseColour;

		[SerializeField]
		public Sprite m_junctionImage;

		[SerializeField]
		public Sprite m_backgroundImage;

		[SerializeField]
		public Sprite m_characterImage;

		[SerializeField]
		public Sprite m_characterButtonImage;

		[SerializeField]
		public int m_unlocksAtLevel;

		/// <summary>
		/// Public, so Unity serializes it even without the attribute; it is the value sent with the
		/// OnCharacterChange broadcast.
		/// </summary>
		public CharacterDefines.Type m_character;

		[SerializeField]
		private LanguageStringIdentifier m_name;

		[SerializeField]
		private LanguageStringIdentifier m_abilityDescription;

		[SerializeField]
		private LanguageStringIdentifier m_abilityShortDescription;

		[SerializeField]
		private LanguageStringIdentifier m_abilityLongDescription;

		[SerializeField]
		private LanguageStringIdentifier m_abilityUpgradeDescription;

		[SerializeField]
		private LanguageStringIdentifier m_scoreBonusDescription;

		[SerializeField]
		private LanguageStringIdentifier m_scoreBonusShortDescription;

		[SerializeField]
		private LanguageStringIdentifier m_scoreBonusLongDescription;

		[SerializeField]
		public List<ProgressLadderMasterColours.ProgressLadderPanelColoursListElement> m_progressLaddderPanelColours;

		[SerializeField]
		public List<ProgressLadderMasterColours.ProgressLadderRewardColoursListElement> m_progressLaddderRewardColours;

		/// <summary>
		/// Chooses the character source in OnEnable: the team's current character when true,
		/// CharacterSelectedInfo when false.
		/// </summary>
		[SerializeField]
		private bool m_usedInGame = true;

		public CharacterDefines.Type Character => m_character;

		public LanguageStringIdentifier Name => m_name;

		public LanguageStringIdentifier AbilityDescription => m_abilityDescription;

		public LanguageStringIdentifier AbilityShortDescription => m_abilityShortDescription;

		public LanguageStringIdentifier AbilityLongDescription => m_abilityLongDescription;

		public LanguageStringIdentifier UpgradeAbilityDescription => m_abilityUpgradeDescription;

		public LanguageStringIdentifier ScoreBonusDescription => m_scoreBonusDescription;

		public LanguageStringIdentifier ScoreBonusShortDescription => m_scoreBonusShortDescription;

		public LanguageStringIdentifier ScoreBonusLongDescription => m_scoreBonusLongDescription;

		public Sprite JunctionImage => m_junctionImage;

		public Sprite BackgroundImage => m_backgroundImage;

		public Color GradientStart => m_gradientStart;

		public Color GradientEnd => m_gradientEnd;

		public Color AccentColour => m_characterAccentColor;

		/// <summary>
		/// The stored level is shifted by one for display; for example, UpgradableLevel 0 returns
		/// 1. Without a PlayerState the result falls back to 1.
		/// </summary>
		public int GetLevel()
		{
			if (PlayerState.Instance != null)
			{
				return PlayerState.Instance.GetCharacterState(m_character).UpgradableLevel + 1;
			}
			return 1;
		}

		public void UpdateValues(TeamSwapCharacterInformation other)
		{
			// Both OnEnable and UpdateCharacter route through here, so which fields are copied
			// depends entirely on Utilities.DeepCopy.
			Utilities.DeepCopy(other, this);
		}

		private void OnEnable()
		{
			// Stays at this value if there is no team or no current character, which skips the
			// copy below.
			CharacterDefines.Type type = CharacterDefines.Type.None;
			if (m_usedInGame)
			{
				if (MonoSingleton<Team>.Instance != null && MonoSingleton<Team>.Instance.CurrentCharacter != null)
				{
					type = MonoSingleton<Team>.Instance.CurrentCharacter.GetCharacterType();
				}
			}
			else
			{
				type = MonoSingleton<CharacterSelectedInfo>.Instance.Type;
			}
			// The copy is skipped when type is the enum's zero value or the controller is missing;
			// the broadcast still runs with the existing m_character.
			if (type != 0 && MonoSingleton<CharacterInformationController>.Instance != null)
			{
				UpdateValues(MonoSingleton<CharacterInformationController>.Instance.GetTeamSwapCharacterInformation(type));
			}
			// Reaches this GameObject and its children; DontRequireReceiver avoids an error when
			// no component implements the method.
			BroadcastMessage("OnCharacterChange", m_character, SendMessageOptions.DontRequireReceiver);
		}

		public void UpdateLocalisedStrings(CharacterDefines.Type character)
		{
			// A zero-value character leaves every string id unchanged.
			if (character != 0)
			{
				m_name = CharacterDefines.GetLocalisedName(character);
				// The two flags pick the variant; false/false, true/false and false/true fill the
				// base, short and long fields.
				m_abilityDescription = CharacterDefines.GetLocalisedSignatureAbility(character, false, false);
				m_abilityShortDescription = CharacterDefines.GetLocalisedSignatureAbility(character, true, false);
				m_abilityLongDescription = CharacterDefines.GetLocalisedSignatureAbility(character, false, true);
				m_scoreBonusShortDescription = CharacterDefines.GetLocalisedScoreBonusDescription(character, true, false);
				// m_abilityUpgradeDescription and m_scoreBonusDescription are not set here, so
				// they keep their serialized or copied values.
				m_scoreBonusLongDescription = CharacterDefines.GetLocalisedScoreBonusDescription(character, false, true);
			}
		}

		public void UpdateCharacter(CharacterDefines.Type character)
		{
			// Does nothing when the controller is missing, and unlike OnEnable it sends no
			// OnCharacterChange broadcast.
			if (MonoSingleton<CharacterInformationController>.Instance != null)
			{
				UpdateValues(MonoSingleton<CharacterInformationController>.Instance.GetTeamSwapCharacterInformation(character));
			}
		}
	}
}
