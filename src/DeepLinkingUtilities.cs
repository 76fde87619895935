/*
 * Sends a "GoToPage" notification's pageName to the menu: at boot it replaces the default page
 * unless the first-time flow is active, otherwise it navigates at once when a menu change is
 * allowed.
 */
using SonicDash;
using SonicDash.FTUE;
using SonicDash.UI;
using System.Collections;
using UnityEngine;
using System;

public class DeepLinkingUtilities
{
	public const string GoToPageNotificationAction = "GoToPage";
	
	public static void HandleReceivedNotifications(bool booting, string action, IDictionary userInfo)
	{
		
		if (userInfo == null)
		{
			return;
		}
		
		string key = action;
		if (key == GoToPageNotificationAction)
		{
			// A missing pageName key leaves this empty, which skips both navigation branches.
			string pageName = string.Empty;
			if (userInfo.Contains("pageName"))
			{
				pageName = userInfo["pageName"].ToString();
			}
			if (booting)
			{
				if (!MonoSingleton<FTUEManager>.Instance.IsFTUEActive() && !string.IsNullOrEmpty(pageName))
				{
					// Enum.Parse throws ArgumentException when pageName names no
					// MenuPageIdentifier member.
					GuiInitializer.OverrideDefaultPage(
						(MenuPageIdentifier)
							Enum.Parse(typeof (MenuPageIdentifier), pageName));
				}
				// Boot handling always stops here, even when no override was set.
				return;
			}
			if (CanForceMenuChange.ShouldChangeMenu() && !string.IsNullOrEmpty(pageName))
			{
				MenuSystem.Instance.MoveToPage(
					(MenuPageIdentifier)
						Enum.Parse(
							typeof (MenuPageIdentifier),
							pageName),
					true,
					(PageStackSystem<MenuPage>.OnPageLoaded)null);
			}
		}
		
	}
}
