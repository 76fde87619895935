using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Seconds added to the shield.
	/// </summary>
	public class ShieldDurationBehaviour : BaseSpriteBehaviour
	{
		public float GetExtraDuration( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
