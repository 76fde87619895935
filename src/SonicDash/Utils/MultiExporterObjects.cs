/*
 * Data-only component storing one suffix string for other code to read.
 */
namespace SonicDash.Utils
{
	public class MultiExporterObjects : UnityEngine.MonoBehaviour
	{
		public string m_suffix = string.Empty;
	}
}
