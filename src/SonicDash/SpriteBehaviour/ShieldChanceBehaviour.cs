namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Chance of a shield power-up appearing on the track; its value is read through GetValue.
	/// </summary>
	public class ShieldChanceBehaviour : BaseSpriteBehaviour
	{
	}
}
