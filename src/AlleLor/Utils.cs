/*
 * Supplies device details to the game, some read from Unity's SystemInfo and some from native Java
 * helpers. Each native lookup returns a fixed default when an AndroidJavaException is thrown.
 */
using UnityEngine;
using System;//EventArgs
using System.Collections;//AndroidJavaClass

namespace AlleLor {
public class Utils {

	public static void Init() {
	}

	public static string GetDeviceId()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	/// <summary>
	/// Returns the same identifier as GetDeviceId, so there is no second source to fall back on.
	/// </summary>
	public static string GetDeviceIdBackup()
	{
		return SystemInfo.deviceUniqueIdentifier;
	}

	public static string GetDeviceLocale() {
		try {
			AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.HLUtils");
			return jc.CallStatic<string>("GetCurrentLocaleString");
		}
		catch(AndroidJavaException) {
		}
		// Default used only when the native locale lookup throws.
		return "en_US";
	}
	
	public static string GetDeviceLanguageCode() {

		try {
			AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.HLUtils");
			return jc.CallStatic<string>("GetCurrentLanguageCode");
		}
		catch(AndroidJavaException) {
		}
		return "en";
	}

	public static string GetDeviceOS()
	{
		return SystemInfo.operatingSystem;
	}
	
	public static string GetPushNotificationToken()
	{
		try {
			AndroidJavaClass jc = new AndroidJavaClass("com.dorbetor.sonicboomandroid.plugin.ActivityGame");
			return jc.CallStatic<string>("GetGCMToken");
		}
		catch(AndroidJavaException) {
		}
		// An empty token is the failure value, which IsPushNotificationTokenAvailable treats as
		// unavailable.
		return string.Empty;
	}

	public static bool IsPushNotificationTokenAvailable() {

		string token = GetPushNotificationToken();
		// Requires at least two characters, so the empty fallback counts as no token.
		return token.Length > 1;
	}



	public static void OpenAppSettings()
	{
	}

	public static bool AreNotificationsEnabled() { return true; }


    public static string GetClientCode()
    {
        // Android has no notion of iOS client codes... so we return dummy values here.
        return "0,0";
    }
}
}// namespace AlleLor
