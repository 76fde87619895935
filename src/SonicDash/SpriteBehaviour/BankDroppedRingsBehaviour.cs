using SonicDash.Sprites;

namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Share of the held rings banked when they are dropped.
	/// </summary>
	public class BankDroppedRingsBehaviour : BaseSpriteBehaviour
	{
		public float GetMultiplier( SpriteInstance sprite, bool nextLevel = false )
		{
			return GetValue( sprite, nextLevel );
		}
	}
}
