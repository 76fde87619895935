using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Player;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// The character select page: the player picks a character for the team slot chosen on the
	/// landing screen (ScreenSelectMode). An unlocked pick is saved into that slot when the page
	/// is left; a character already in another slot swaps places with the one it replaces, but the
	/// centre runner never leaves the centre for an empty slot. The page opens on the slot's runner
	/// unless a character was picked for it before it opened.
	/// </summary>
	public class CharacterSelectPage : MenuPage
	{
		public enum SelectMode
		{
			CharacterLeft,
			CharacterCentre,
			CharacterRight
		}

		public static CharacterSelectPage Instance { get; private set; }

		public static SelectMode ScreenSelectMode { get; set; }

		/// <summary>Name of the character picked, as the analytics report it.</summary>
		[System.NonSerialized] public string m_characterName = string.Empty;

		private CharacterDefines.Type Selected
		{
			get { return MonoSingleton<CharacterSelectedInfo>.Instance.Type; }
		}

		public int SelectedCharacterLevel
		{
			get { return PlayerState.Instance.GetCharacterState(Selected).UpgradableLevel; }
		}

		protected override void Awake()
		{
			base.Awake();
			Instance = this;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (Instance == this)
			{
				Instance = null;
			}
		}

		public override void Show(object parameters)
		{
			base.Show(parameters);
			// A pick made for the page before it opened (the level-up's show-me) stands.
			CharacterDefines.Type character = Selected != CharacterDefines.Type.None ? Selected : PlayerState.Instance.GetCharacterSlot((int)ScreenSelectMode);
			if (character == CharacterDefines.Type.None)
			{
				character = CharacterDefines.Type.Sonic;
			}
			MonoSingleton<CharacterSelectedInfo>.Instance.SelectedCharacter(character);
			UpdatePurchaseState(character);
			Carousel carousel = GetComponentInChildren<Carousel>();
			if (carousel != null)
			{
				carousel.CenterOnCharacter(character);
			}
		}

		public override void Hide()
		{
			if (CharacterUnLocks.Instance.GetIsUnlocked(Selected) && PlayerState.Instance.GetCharacterSlot((int)ScreenSelectMode) != Selected)
			{
				using (PlayerStateWriter writer = new PlayerStateWriter("Character Select Team"))
				{
					SaveTeam(writer);
				}
			}
			MonoSingleton<CharacterSelectedInfo>.Instance.SelectedCharacter(CharacterDefines.Type.None);
			base.Hide();
		}

		/// <summary>
		/// Shows the character as picked, with its price or lock on the carousel brought up to date;
		/// a character not yet bought is offered for sale once the player's level reaches its
		/// unlock level, as the carousel's purchase group shows.
		/// </summary>
		public void UpdatePurchaseState(CharacterDefines.Type character)
		{
			m_characterName = character.ToString();
			Carousel carousel = GetComponentInChildren<Carousel>();
			if (carousel != null)
			{
				carousel.UpdatePurchaseStatus();
				carousel.UpdateLockedStatus();
				carousel.OnCharacterSlotChanged(character);
			}
			if (!CharacterUnLocks.Instance.GetIsUnlocked(character) && PlayerState.Instance.GetXPLevel >= CharacterInformationController.Instance.GetTeamSwapCharacterInformation(character).m_unlocksAtLevel)
			{
				CharacterUnLocks.Instance.UnpurchasedCharacter(character);
			}
		}

		/// <summary>
		/// Buys the next level of the picked character's upgradable ability.
		/// </summary>
		public void UpgradeAbility()
		{
			CharacterAbilityLevels.Instance.UpgradeAbility(Selected, Selected, null);
		}

		/// <summary>
		/// Puts the picked character into the chosen slot of the team.
		/// </summary>
		public void SaveTeam(PlayerStateWriter writer)
		{
			int slot = (int)ScreenSelectMode;
			CharacterDefines.Type[] team = new CharacterDefines.Type[3];
			for (int i = 0; i < team.Length; i++)
			{
				team[i] = PlayerState.Instance.GetCharacterSlot(i);
			}
			// The centre runner doesn't move to an empty slot: that would leave the centre empty.
			if (team[slot] == CharacterDefines.Type.None && team[(int)SelectMode.CharacterCentre] == Selected)
			{
				return;
			}
			for (int i = 0; i < team.Length; i++)
			{
				if (i != slot && team[i] == Selected)
				{
					team[i] = team[slot];
				}
			}
			team[slot] = Selected;
			writer.PlayerState.SetCharacterSlots(team);
			for (int i = 0; i < team.Length; i++)
			{
				TeamSwapInformation.UpdateTeam(i, team[i]);
			}
		}
	}
}
