namespace SonicDash.UI
{
	/// <summary>
	/// Tells the player they won VIP time: how many hours, and whether it extends VIP time
	/// already running. Its texts are bound to these values.
	/// </summary>
	public class WonVipDialog : DialogPage
	{
		public int VipHours { get; set; }

		public bool VipExtension { get; set; }
	}
}
