using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Metres added to the enerbeam track.
	/// </summary>
	public class EnerbeamDurationBehaviour : BaseSpriteBehaviour
	{
		public int GetExtraDuration( SpriteInstance sprite, bool nextLevel = false )
		{
			return (int)GetValue( sprite, nextLevel );
		}
	}
}
