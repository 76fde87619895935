using SonicDash.Constants;
using SonicDash.Player.Components;
using UnityEngine;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// A part of a page showing one character: RefreshContent points the character information
	/// under it at the set character and tells the bound views; Lock shows the locked or the
	/// unlocked objects.
	/// </summary>
	public class CharacterSpecificContent : MonoBehaviour
	{
		[SerializeField]
		private GameObject[] m_lockedObjects = new GameObject[0];

		[SerializeField]
		private GameObject[] m_unlockedObjects = new GameObject[0];

		protected CharacterDefines.Type m_character = CharacterDefines.Type.None;

		public CharacterDefines.Type Character
		{
			get { return m_character; }
		}

		public virtual void SetCharacter(CharacterDefines.Type character)
		{
			m_character = character;
		}

		public void RefreshContent()
		{
			foreach (TeamSwapCharacterInformation information in GetComponentsInChildren<TeamSwapCharacterInformation>(true))
			{
				information.UpdateCharacter(m_character);
			}
			BroadcastMessage("OnCharacterChange", m_character, SendMessageOptions.DontRequireReceiver);
		}

		public void Lock(bool locked)
		{
			foreach (GameObject lockedObject in m_lockedObjects)
			{
				lockedObject.SetActive(locked);
			}
			foreach (GameObject unlockedObject in m_unlockedObjects)
			{
				unlockedObject.SetActive(!locked);
			}
		}
	}
}
