using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Multiplies the hits a boss mine counts.
	/// </summary>
	public class BossDamageMultiplier : BaseSpriteBehaviour
	{
		public int GetMultiplier( SpriteInstance sprite, bool nextLevel = false )
		{
			return (int)GetValue( sprite, nextLevel );
		}
	}
}
