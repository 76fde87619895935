using SonicDash.Constants;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// The character picked on the character select screens; their character information reads
	/// it when enabled.
	/// </summary>
	public class CharacterSelectedInfo : MonoSingleton<CharacterSelectedInfo>
	{
		public CharacterDefines.Type Type { get; private set; }

		public void SelectedCharacter(CharacterDefines.Type type)
		{
			Type = type;
		}
	}
}
