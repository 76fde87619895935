/*
 * Data-only component storing two material arrays and a suffix string for other code.
 */
namespace SonicDash.Utils
{
	public class MultiExporterMaterials : UnityEngine.MonoBehaviour
	{
		public UnityEngine.Material[] m_originalMaterials;
		public UnityEngine.Material[] m_replacementMaterials;
		public string m_suffix = string.Empty;
	}
}
