using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Added to the player's global score multiplier.
	/// </summary>
	public class GlobalMultiplierBehaviour : BaseSpriteBehaviour
	{
		public float GetExtraMultiplier( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
