using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Seconds added to a dash.
	/// </summary>
	public class DashDurationBehaviour : BaseSpriteBehaviour
	{
		public float GetExtraDuration( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
