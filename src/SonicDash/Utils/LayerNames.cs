namespace SonicDash.Utils
{
	/// <summary>
	/// Holds Unity layer names as string constants so that code can refer to a layer without
	/// repeating literals. Each value must match the project's layer name exactly.
	/// </summary>
	public class LayerNames
	{
		public const string Default = "Default";

		public const string TransparentFX = "TransparentFX";

		/// <summary>
		/// Several values, like this one, contain spaces and so differ from their identifiers.
		/// </summary>
		public const string IgnoreRaycast = "Ignore Raycast";

		public const string Water = "Water";

		public const string UI = "UI";

		public const string Track = "Track";

		public const string DebugUI = "Debug UI";

		public const string MenuUI = "Menu UI";

		public const string Player = "Player";

		public const string BackgroundUI = "Background UI";

		public const string ParticlesUI = "Particles UI";

		public const string DialogUI = "Dialog UI";

		public const string Boot = "Boot";

		public const string Character = "Character";
	}
}
