namespace SonicDash.SpriteBehaviour
{
	/// <summary>
	/// Chance of a enerbeam power-up appearing on the track; its value is read through GetValue.
	/// </summary>
	public class EnerbeamChanceBehaviour : BaseSpriteBehaviour
	{
	}
}
