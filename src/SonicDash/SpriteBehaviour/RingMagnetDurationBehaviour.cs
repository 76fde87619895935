using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Seconds added to the ring magnet.
	/// </summary>
	public class RingMagnetDurationBehaviour : BaseSpriteBehaviour
	{
		public float GetExtraDuration( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
