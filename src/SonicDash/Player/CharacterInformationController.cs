/*
 * Loads one team-swap information prefab per character type when the scene starts, and serves them
 * by type. Start sizes an array to the enum's count and fills slot i with the prefab for the type
 * whose value is i, so lookups index the array by the type's integer value. Each loaded prefab is
 * instantiated under this object. A slot stays null when the prefab or its component is missing.
 */
using System.Text;
using UnityEngine;
using SonicDash.Constants;
using SonicDash.Utils;
using SonicDash.Player.Components;

namespace SonicDash.Player
{
    public class CharacterInformationController : MonoSingleton<CharacterInformationController>
    {
        private TeamSwapCharacterInformation[] m_characterInfoDictionary;

        public TeamSwapCharacterInformation GetTeamSwapCharacterInformation(CharacterDefines.Type character)
        {
            // Values at or past the array length return null instead of throwing; the array exists
            // only once Start has run.
            if ((int)character < m_characterInfoDictionary.Length)
            {
                return m_characterInfoDictionary[(int)character];
            }
            return null;
        }

	    private void Start()
	    {
            m_characterInfoDictionary = new TeamSwapCharacterInformation[EnumUtilities.GetCount<CharacterDefines.Type>()];

            PopulateDictionary();
        }

        private void PopulateDictionary()
        {
            for (int i = 0; i < EnumUtilities.GetCount<CharacterDefines.Type>(); ++i)
            {
                CharacterDefines.Type character = (CharacterDefines.Type)i;
                m_characterInfoDictionary[i] = LoadInformationPrefab(character);
            }
        }

        private TeamSwapCharacterInformation LoadInformationPrefab(CharacterDefines.Type character)
        {
            StringBuilder filenameBuilder = new StringBuilder(100);

            // None has a fixed path. Other types build one from their product and scene names:
            // product P and scene S give Characters/P/S_info, loaded from Resources.
            if (character == CharacterDefines.Type.None)
            {
                filenameBuilder.Append("Characters/None_info");
            }
            else
            {
                filenameBuilder.Append("Characters/");
                filenameBuilder.Append(CharacterDefines.GetProductName(character));
                filenameBuilder.Append("/");
                filenameBuilder.Append(CharacterDefines.GetSceneName(character));
                filenameBuilder.Append("_info");
            }

            GameObject prefabLoaded = Resources.Load(filenameBuilder.ToString(), typeof(GameObject)) as GameObject;
            if (prefabLoaded != null)
            {
                GameObject instancedPrefab = Instantiate (prefabLoaded);
                // Parenting keeps every loaded instance under this singleton.
                instancedPrefab.transform.parent = transform;
                TeamSwapCharacterInformation information = instancedPrefab.GetComponent<TeamSwapCharacterInformation>();
                if(information != null)
                {
                    return information;
                }
            }
            return null;
        }
    }
}
