using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Multiplies the charge the dash bar gains.
	/// </summary>
	public class DashBarFillBehaviour : BaseSpriteBehaviour
	{
		public float GetFillMultiplier( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
