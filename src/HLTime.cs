using System;

/// <summary>
/// The game's clock: device time (UTC) until the server has been contacted, then the server's
/// time carried forward by the device clock. IsTrustedTime says whether it has been corrected.
/// </summary>
public static class HLTime
{
	/// <summary>
	/// A moment of HLTime, with whether it came from the server-corrected clock. Public settable
	/// properties so the player state's reflection can save and restore it.
	/// </summary>
	public class HLDateTime
	{
		public DateTime CurrentTime { get; set; }

		public bool IsTrustedTime { get; set; }

		public HLDateTime()
		{
			CurrentTime = DateTime.UtcNow;
		}

		public HLDateTime(DateTime time, bool trusted)
		{
			CurrentTime = time;
			IsTrustedTime = trusted;
		}
	}

	static TimeSpan s_serverOffset = TimeSpan.Zero;

	public static bool ServerContacted { get; private set; }

	public static bool IsTrustedTime { get; private set; }

	public static HLDateTime GetCurrentTime()
	{
		return new HLDateTime(DateTime.UtcNow + s_serverOffset, IsTrustedTime);
	}

	/// <summary>Called when the server reports its time (UTC): later readings follow it.</summary>
	public static void SetServerTime(DateTime serverTimeUtc)
	{
		s_serverOffset = serverTimeUtc - DateTime.UtcNow;
		ServerContacted = true;
		IsTrustedTime = true;
	}
}
