/*
 * Parameterless methods that forward to GuiBackgroundManager to switch the UI background to
 * default or dark.
 */
using UnityEngine;
	
namespace SonicDash.UI
{
	public class UIBackgroundHelper : MonoBehaviour
	{
		public void SetDefaultBackground()
		{
			GuiBackgroundManager.Instance.SetUIBackgroundToDefault();
		}

		public void SetDarkBackground()
		{
			GuiBackgroundManager.Instance.SetUIBackgroundToDark();
		}
	}
}
