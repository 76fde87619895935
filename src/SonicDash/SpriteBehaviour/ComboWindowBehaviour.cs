using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Seconds added to the combo window.
	/// </summary>
	public class ComboWindowBehaviour : BaseSpriteBehaviour
	{
		public float GetExtraDuration( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
