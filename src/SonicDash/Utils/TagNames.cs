using UnityEngine;

namespace SonicDash.Utils
{
/// <summary>
/// Strings must match the tag names set up in the project exactly, including spaces.
/// </summary>
public class TagNames
{
	/// <summary>
	/// The first seven are Unity's built-in tags.
	/// </summary>
	public const string Untagged = "Untagged";
    public const string Respawn = "Respawn";
    public const string Finish = "Finish";
    public const string EditorOnly = "EditorOnly";
    public const string MainCamera = "MainCamera";
    public const string Player = "Player";
    public const string GameController = "GameController";

	/// <summary>
	/// Tags here contain spaces, unlike CharacterRoot or InboxBanner; lookups must use the exact
	/// spelling.
	/// </summary>
	public const string MenuCamera = "Menu Camera";				// Instance of 3D menu camera

	public const string MenuRoot = "Menu Root";					// Parent of all 3D menu objects
	public const string DialogRoot = "Dialog Root";				// Parent of all dialog objects
	public const string OverlayRoot = "Overlay Root";			// Parent of all visual overlay components (e.g. tweener, RMA, etc.)

	public const string BackgroundCamera = "Background Camera";	// Instance of camera to render 2D background sprites
	public const string DialogCamera = "Dialog Camera";			// Instance of camera to render UI

    public const string CharacterRoot = "CharacterRoot";        // Main parent for the players character
    public const string SpriteRoot = "SpriteRoot";              // Root for all sprites

    // Pools / Cloning
    public const string RankingLeaderboardEntry = "Ranking Leaderboard Entry"; // Root for leaderboard entries
    public const string RankingPrizeBoxEntry = "Ranking Prize Box Entry";     // Root for prize box entries
    public const string EventBanner = "Event Banner";                         // Root for event banners
    public const string InboxBanner = "InboxBanner";                          // Root for inbox banners
    public const string SpriteDatabase = "SpriteDatabase";                    // Root for sprite database
    public const string SpritePacks = "SpritePacks";                          // Root for sprite packs
    public const string AchievementMenuEntry = "Achievement Menu Entry";      // Root for achievement menu entries
}
}
