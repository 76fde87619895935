namespace SonicDash.Events
{
	/// <summary>
	/// One entry of an EventLeaderboard: a player, their score, league rank and the packed team
	/// snapshot (TeamSnapshot) of the run behind the score.
	/// </summary>
	public class EventLeaderboardScore
	{
		public long PlayerId { get; set; }
		public long Score { get; set; }
		public string Name { get; set; }
		public int Rank { get; set; }
		public bool Vip { get; set; }
		public long PlayerData1 { get; set; }
		public long PlayerData2 { get; set; }
	}
}
