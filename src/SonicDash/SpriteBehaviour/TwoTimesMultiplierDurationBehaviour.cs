using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Seconds added to the score doubler.
	/// </summary>
	public class TwoTimesMultiplierDurationBehaviour : BaseSpriteBehaviour
	{
		public float GetDurationFactor( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
