namespace SonicDash.Track
{
	/// <summary>
	/// Measures the track is laid out by.
	/// </summary>
	public static class TrackSettings
	{
		/// <summary>
		/// Side of one cell of the grid templates are built on: one lane wide (TrackPiece.Width).
		/// </summary>
		public const float GridSize = 1.6f;
	}
}
