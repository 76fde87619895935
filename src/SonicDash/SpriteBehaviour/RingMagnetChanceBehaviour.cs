namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Chance of a ring magnet power-up appearing on the track; its value is read through GetValue.
	/// </summary>
	public class RingMagnetChanceBehaviour : BaseSpriteBehaviour
	{
	}
}
