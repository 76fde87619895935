using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Multiplies the rings collected.
	/// </summary>
	public class RingMultiplierBehaviour : BaseSpriteBehaviour
	{
		public float GetMultiplier( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
