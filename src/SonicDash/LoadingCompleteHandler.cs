/*
 * When the splash screen is entered, queues the age gate dialog only if the age limit manager
 * reports that no age has been set.
 */
using Lorsalio;
using UnityEngine;

using SonicDash.UI;
using SonicDash.AgeLimit;

namespace SonicDash
{
	public class LoadingCompleteHandler : MonoBehaviour
	{
		public void EnteredSplashScreen()
		{
			if (MonoSingleton<AgeLimitManager>.Instance.AgeNotSet)
			{
				DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.age_gate);
			}
		}
	}
}
