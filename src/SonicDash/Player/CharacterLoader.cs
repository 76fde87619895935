/*
 * Keeps up to three character instances loaded, one per team slot, and hands them to the Team
 * singleton. PerformCharacterLoading reads the slot layout from PlayerState or from a special
 * line-up set by SetSpecialCharacterLineUp, destroys cached instances whose type or model kind no
 * longer fits, reuses matching ones and loads the rest from Resources, the active character as the
 * full model and the others as side-runner models. After the new set replaces m_currentCharacters
 * it passes objects and types to Team.InitialiseCharacters and raises CharacterLoadingComplete.
 * SetRegularCharacterLineUp returns to the saved slots and drops the cache.
 */
using UnityEngine;
using System;
using System.Text;
using SonicDash.Constants;

namespace SonicDash.Player
{
	public class CharacterLoader : MonoSingleton<CharacterLoader>
	{
		/// <summary>
		/// Number of team slots; index 1 is the middle slot.
		/// </summary>
		const int MAX_TEAM_SIZE = 3;

		/// <summary>
		/// Special line-up slots stored as integer values of CharacterDefines.Type.
		/// </summary>
		public int[] GetSpecialSetupSlots
		{
			get
			{
				return m_specialCharacterSlots;
			}
		}
		public bool SpecialLineUp
		{
			get;
			private set;
		}

		// Functions
		public void SetupDefault()
		{
			// With no filled slot in the saved state, the default roster puts Sonic in the middle.
			if (PendingTeamSize() == 0)
			{
				SetupFTUETeam();
			}

			// Always go back to middle, if items specified some other lane this function will not be called
			if (SpecialLineUp == false)
			{
				Team.Instance.laneSelection = 1;
			}
		}

		/// <summary>
		/// The team to put players into after the FTUE has completed (or similar)
		/// </summary>
		public void SetupFTUETeam()
		{
			using (PlayerStateWriter writer = new PlayerStateWriter("Setting initial team roster"))
			{
				writer.PlayerState.SetCharacterSlots(new CharacterDefines.Type[] { CharacterDefines.Type.None, CharacterDefines.Type.Sonic, CharacterDefines.Type.None });
			}
		}

		public int PendingTeamSize()
		{
			int teamCount = 0;

			// Counts filled slots in the saved state: None, Sonic, None gives 1.
			for (int i = 0; i < MAX_TEAM_SIZE; i++)
			{
				if (PlayerState.Instance.GetCharacterSlot(i) != CharacterDefines.Type.None)
				{
					teamCount++;
				}
			}

			return teamCount;
		}

		public int LoadedTeamSize()
		{
			int teamCount = 0;

			for (int i = 0; i < MAX_TEAM_SIZE; i++)
			{
				// Counts the cached instances instead, which can differ from PendingTeamSize until
				// the next load.
				if (m_currentCharacters[i].m_character != CharacterDefines.Type.None)
				{
					teamCount++;
				}
			}

			return teamCount;
		}

		public void SetSpecialCharacterLineUp(CharacterDefines.Type[] specialCharacterSlots)
		{
			// specialCharacterSlots must hold at least MAX_TEAM_SIZE entries, as the first three
			// are read unchecked.
			MonoSingleton<Team>.Instance.ResetCurrentCharacters();

			SpecialLineUp = true;
			for (int i = 0; i < MAX_TEAM_SIZE; i++)
			{
				m_specialCharacterSlots[i] = (int)specialCharacterSlots[i];
				UI.Content.TeamSwapInformation.UpdateTeam(i, specialCharacterSlots[i]);
			}
		}

		/// <summary>
		/// Clears the cached character types so every slot looks different on the next load, and
		/// destroys their game objects.
		/// </summary>
		public void SetRegularCharacterLineUp()
		{
			SpecialLineUp = false;

			MonoSingleton<Team>.Instance.ResetCurrentCharacters();

			for (int i = 0; i < MAX_TEAM_SIZE; i++)
			{
				if (m_currentCharacters[i].m_character != CharacterDefines.Type.None)
				{
					DestroyCharacterInSlot(i);
				}
				// Each slot's team-swap information is refreshed from the saved slots.
				UI.Content.TeamSwapInformation.UpdateTeam(i, (CharacterDefines.Type)PlayerState.Instance.CharacterSlots[i]);
			}
		}

		public void PerformCharacterLoading()
		{
			MonoSingleton<Team>.Instance.retrieveCameraDummy();

			int[] characterSlots = SpecialLineUp ? m_specialCharacterSlots : PlayerState.Instance.CharacterSlots;

			// Find active character and load full character if different, otherwise wipe
			CharacterDefines.Type activeCharacter = CharacterDefines.Type.None;

			// The character in the Team's selected lane is the active one; if that lane is empty
			// the middle slot's character is used.
			activeCharacter = MonoSingleton<Team>.Instance.GetCharacterType(MonoSingleton<Team>.Instance.laneSelection);

			if (activeCharacter == CharacterDefines.Type.None)
			{
				activeCharacter = (CharacterDefines.Type)characterSlots[1];
			}

			// Determine what we have already
			for (int i = 0; i < m_currentCharacters.Length; i++)
			{
				// An instance is kept only if its slot type is unchanged and its model kind fits:
				// the active character needs Full, the others SideRunner. A SideRunner Sonic that
				// becomes active is destroyed so it reloads as Full.
				if (characterSlots[i] == (int)m_currentCharacters[i].m_character)
				{
					if (m_currentCharacters[i].m_character == activeCharacter)
					{
						// Already have it, do we need to refresh it to the full model ?
						if (m_currentCharacters[i].m_prefabType != PrefabType.Full)
						{
							DestroyCharacterInSlot(i);
						}
					}
					else
					{
						// Same type, not the same active character - is there a refresh required ?
						if (m_currentCharacters[i].m_prefabType != PrefabType.SideRunner)
						{
							DestroyCharacterInSlot(i);
						}
					}
				}
				else
				{
					DestroyCharacterInSlot(i);
				}
			}

			// Load character prefabs ?
			LoadedCharacterData[] newCharacters = new LoadedCharacterData[3];
			for (int i = 0; i < MAX_TEAM_SIZE; i++)
			{
				CharacterDefines.Type character = CharacterDefines.Type.None;
				// In a regular line-up the Team's current type for the slot wins over the saved
				// slot; a special line-up uses only its own slots.
				if (!SpecialLineUp)
				{
					if (MonoSingleton<Team>.Instance)
					{
						character = MonoSingleton<Team>.Instance.GetCharacterType(i);
					}
				}

				if (character == CharacterDefines.Type.None)
				{
					character = (CharacterDefines.Type)characterSlots[i];
				}

				if (character != CharacterDefines.Type.None)
				{
					// First, check to see we have it loaded already
					bool found = false;
					// A surviving instance of the same type is reused even if it sat in another
					// slot, so a character moving between slots is not reloaded.
					for (int j = 0; j < m_currentCharacters.Length; j++)
					{
						if (m_currentCharacters[j].m_character == character)
						{
							newCharacters[i] = m_currentCharacters[j];
							found = true;
							break;
						}
					}

					if (!found)
					{
						// If no prefab exists at the path the entry stays empty, with type None.
						newCharacters[i] = LoadCharacter(character, (character == activeCharacter) ? PrefabType.Full : PrefabType.SideRunner);
					}
				}
			}

			Array.Copy(newCharacters, m_currentCharacters, MAX_TEAM_SIZE);

			// - Feed into Team
			System.Collections.Generic.List<GameObject> characterPrefabs = new System.Collections.Generic.List<GameObject>();
			System.Collections.Generic.List<CharacterDefines.Type> orderedCharacterDefines = new System.Collections.Generic.List<CharacterDefines.Type>();
			// Empty slots add None and null so list indices keep their slot positions for Team.
			for (int i = 0; i < m_currentCharacters.Length; i++)
			{
				if (m_currentCharacters[i].m_character != CharacterDefines.Type.None)
				{
					orderedCharacterDefines.Add(m_currentCharacters[i].m_character);
					characterPrefabs.Add(m_currentCharacters[i].m_gameObject);
				}
				else
				{
					orderedCharacterDefines.Add(CharacterDefines.Type.None);
					characterPrefabs.Add(null);
				}
			}

			MonoSingleton<Team>.Instance.InitialiseCharacters(characterPrefabs.ToArray(), orderedCharacterDefines.ToArray());

			// Raised only after Team holds the new characters.
			HLEventDispatch.GenerateEvent("CharacterLoadingComplete");
		}

		public void UpdateCharacters()
		{
			PerformCharacterLoading();
		}

		/// <summary>
		/// Returns true if any type other than None occurs twice; None entries are skipped.
		/// </summary>
		bool ContainsRepeatedCharacters(LoadedCharacterData[] characters)
		{
			for (int i = 0; i < characters.Length; i++)
			{
				if (characters[i].m_character == CharacterDefines.Type.None)
				{
					continue;
				}

				for (int j = i + 1; j < characters.Length; j++)
				{
					if (characters[i].m_character == characters[j].m_character)
					{
						return true;
					}
				}
			}

			return false;
		}

		void DestroyCharacterInSlot(int slot)
		{
			GameObject character = m_currentCharacters[slot].m_gameObject;
			Destroy(character);
			// Clearing the entry makes later passes treat the slot as empty; its model kind is
			// left as it was.
			m_currentCharacters[slot].m_character = CharacterDefines.Type.None;
			m_currentCharacters[slot].m_gameObject = null;
		}

		LoadedCharacterData LoadCharacter(CharacterDefines.Type character, PrefabType type)
		{
			// Builds "Characters/" plus product name, "/" and scene name, with "_SideRunner"
			// appended for side-runner models.
			StringBuilder characterLocation = new StringBuilder(150);
			characterLocation.Append("Characters/");
			characterLocation.Append(CharacterDefines.GetProductName(character));
			characterLocation.Append("/");
			characterLocation.Append(CharacterDefines.GetSceneName(character));

			if (type == PrefabType.SideRunner)
			{
				characterLocation.Append("_SideRunner");
			}

			// Resources.Load returns null when no asset exists at the path, leaving output at its
			// defaults.
			GameObject prefab = Resources.Load(characterLocation.ToString(), typeof(GameObject)) as GameObject;

			LoadedCharacterData output = new LoadedCharacterData();
			if (prefab != null)
			{
				GameObject loadedInstance = GameObject.Instantiate(prefab) as GameObject;

				output.m_character = character;
				output.m_gameObject = loadedInstance;
				output.m_prefabType = type;
			}

			return output;
		}

		// Private variables
		LoadedCharacterData[] m_currentCharacters = new LoadedCharacterData[MAX_TEAM_SIZE];

		// use this to override the team swap logic
		int[] m_specialCharacterSlots = new int[MAX_TEAM_SIZE];

		// Structs and enums
		struct LoadedCharacterData
		{
			public CharacterDefines.Type m_character;
			public GameObject m_gameObject;
			public PrefabType m_prefabType;
		};

		/// <summary>
		/// Full is 0, so an empty LoadedCharacterData reads as Full.
		/// </summary>
		public enum PrefabType
		{
			Full,
			SideRunner
		}
	}
}
