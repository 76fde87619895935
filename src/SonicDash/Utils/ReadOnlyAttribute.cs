/*
 * Empty PropertyAttribute that marks fields and carries no settings.
 */
namespace SonicDash.Utils
{
	public class ReadOnlyAttribute : UnityEngine.PropertyAttribute
	{
		public ReadOnlyAttribute()
		{
		}
	}
}
