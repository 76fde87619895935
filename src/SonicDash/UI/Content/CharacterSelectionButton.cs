using SonicDash.Constants;
using SonicDash.Inventory;
using UnityEngine;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// A character's button on the character select carousel: pressing it picks the character, and
	/// offers it for sale when it isn't bought yet.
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
				if (!CharacterUnLocks.Instance.GetIsUnlocked(m_character))
				{
					CharacterUnLocks.Instance.UnpurchasedCharacter(m_character);
				}
			}
		}
	}
}
