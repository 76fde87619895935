using SonicDash.Constants;
using UnityEngine;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// A character's button on the character select carousel: pressing it picks the character.
	/// </summary>
	public class CharacterSelectionButton : MonoBehaviour
	{
		[SerializeField]
		private CharacterDefines.Type m_character;

		public CharacterDefines.Type GetCharacter()
		{
			return m_character;
		}

		public void OnClick()
		{
			MonoSingleton<CharacterSelectedInfo>.Instance.SelectedCharacter(m_character);
			if (CharacterSelectPage.Instance != null)
			{
				CharacterSelectPage.Instance.UpdatePurchaseState(m_character);
			}
		}
	}
}
