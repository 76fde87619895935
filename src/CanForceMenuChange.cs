/*
 * Decides whether a menu change may be forced now. It allows one only when no dialog page is
 * showing, the first-time-user flow is off and no run is in progress.
 */
using UnityEngine;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.UI;
using SonicDash.Constants;
using SonicDash.Gameplay;
using SonicDash.Missions;
using SonicDash.Audio;
using SonicDash.Player;

public class CanForceMenuChange
{
	public static bool ShouldChangeMenu()
	{
		bool changeMenu = true;
		changeMenu &= (DialogSystem.Instance.CurrentPage == null);
		changeMenu &= !FTUEManager.Instance.IsFTUEActive();
		changeMenu &= !GameFlow.Instance.RunInProgress;
		
		return changeMenu;
	}
}
