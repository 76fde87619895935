/*
 * Gives each game event a single string name held in a constant, so code that raises an event and
 * code that registers interest in it spell it the same way. Every value equals its constant's
 * identifier. InboxManager, for example, registers interest in OnInboxMessagesFetched and
 * OnInboxMessagesHasNewMessage through HLEventDispatch and raises OnInboxMessageClaimed.
 */
namespace SonicDash.Constants
{
    /// <summary>
    /// Being const, these values are copied into calling code at compile time, so changing one
    /// requires rebuilding every assembly that uses it.
    /// </summary>
    public class EventNames
    {
        /// <summary>
        /// The names are grouped loosely by prefix: run lifecycle, save and load, player state,
        /// team swap, pause, menus, dash and so on. Their order has no effect on their values.
        /// </summary>
        public const string StartRunning = "StartRunning";
        public const string OnPropertyStoreSave = "OnPropertyStoreSave";
        public const string OnPropertyStoreLoad = "OnPropertyStoreLoad";
        public const string InitialGameLoadCompletePreGui = "InitialGameLoadCompletePreGui";
        public const string InitialGameLoadComplete = "InitialGameLoadComplete";
        public const string EndRunning = "EndRunning";
        public const string ResetRunning = "ResetRunning";
        /// <summary>
        /// Player state names cover creation, migration, a pre-load check and load completion.
        /// </summary>
        public const string PlayerStateCreated = "PlayerStateCreated";
        public const string PlayerStateMigrated = "PlayerStateMigrated";
        public const string PlayerStatePreLoadCompleteCheck = "PlayerStatePreLoadCompleteCheck";
        public const string PlayerStateLoadComplete = "PlayerStateLoadComplete";
        public const string PlayersAgeSet = "PlayersAgeSet";
        public const string CutsceneFinished = "CutsceneFinished";
        public const string ResetToOrigin = "ResetToOrigin";
        public const string CharacterLoadingComplete = "CharacterLoadingComplete";
        /// <summary>
        /// Team swap has start, selection and end names here, with FinishTeamSwap declared
        /// separately further down.
        /// </summary>
        public const string StartTeamSwap = "StartTeamSwap";
        public const string TeamSwapCharacterSelected = "TeamSwapCharacterSelected";
        public const string EndTeamSwap = "EndTeamSwap";
        public const string StartBankRings = "StartBankRings";
        public const string OnGamePause = "OnGamePause";
        public const string OnGameUnpause = "OnGameUnpause";
        /// <summary>
        /// These cover opening and closing the whole menu system; the page-level names follow
        /// later.
        /// </summary>
        public const string MenuSystemOpened = "MenuSystemOpened";
        public const string MenuSystemClosed = "MenuSystemClosed";
        public const string OnDashFilled = "OnDashFilled";
        public const string OnDashActivated = "OnDashActivated";
        public const string OnDashEnded = "OnDashEnded";
        public const string ChangeZone = "ChangeZone";
        public const string EnterTunnel = "EnterTunnel";
        public const string ExitTunnel = "ExitTunnel";
        public const string EventDefinitionsUpdated = "EventDefinitionsUpdated";
        public const string EventDataUpdated = "EventDataUpdated";
        public const string EnterEventResponse = "EnterEventResponse";
        public const string EventPlayerRankChanged = "EventPlayerRankChanged";
        public const string OnGroundSlam = "OnGroundSlam";
        /// <summary>
        /// Either of these makes InboxManager rebuild its remote item cache from
        /// ServerDispatchMessages.
        /// </summary>
        public const string OnInboxMessagesFetched = "OnInboxMessagesFetched";
        public const string OnInboxMessagesHasNewMessage = "OnInboxMessagesHasNewMessage";
        /// <summary>
        /// InboxManager.ClaimPrize raises this with true after the remote path and false after the
        /// local path, even when no item matched the ID.
        /// </summary>
        public const string OnInboxMessageClaimed = "OnInboxMessageClaimed";
        public const string OnTicketsRefreshed = "OnTicketsRefreshed";
        public const string OnMagnetActivated = "OnMagnetActivated";
        public const string OnMagnetEnded = "OnMagnetEnded";
        /// <summary>
        /// Mission and event completion each have an On name and a Show name, declared as separate
        /// events.
        /// </summary>
        public const string OnMissionCompleted = "OnMissionCompleted";
        public const string ShowMissionCompleted = "ShowMissionCompleted";
        public const string OnEventCompleted = "OnEventCompleted";
        public const string ShowEventCompleted = "ShowEventCompleted";
        public const string OnSegmentSpawned = "OnSegmentSpawned";
        public const string OnEnerbeamSegmentSpawned = "OnEnerbeamSegmentSpawned";
        public const string OnPauseXP = "OnPauseXP";
        public const string OnPauseCounterReset = "OnPauseCounterReset";
        public const string OnRevive = "OnRevive";
        public const string OnPlayerDeath = "OnPlayerDeath";
        public const string OnUnlockCharacter = "OnUnlockCharacter";
        public const string OnUpgradeCharacter = "OnUpgradeCharacter";
        public const string OnUnlockSprite = "OnUnlockSprite";
        public const string OnEvolveSprite = "OnEvolveSprite";
        public const string OnSpriteDropRefresh = "OnSpriteDropRefresh";
        public const string OnIncreaseXPLevel = "OnIncreaseXPLevel";
        public const string OnEnemyAttacked = "OnEnemyAttacked";
        public const string FriendLeaderboardResponse = "FriendLeaderboardResponse";
        public const string FacebookRewardClaimed = "FacebookRewardClaimed";
        public const string EventDataUpToDate = "EventDataUpToDate";
        public const string AddCustomFriendResponse = "AddCustomFriendResponse";
        /// <summary>
        /// There are four page states, and the names ending in -ing and -ed are distinct events.
        /// </summary>
        public const string MenuSystemPageOpening = "MenuSystemPageOpening";
        public const string MenuSystemPageClosing = "MenuSystemPageClosing";
        public const string MenuSystemPageOpened = "MenuSystemPageOpened";
        public const string MenuSystemPageClosed = "MenuSystemPageClosed";
        public const string RemoveCustomFriendResponse = "RemoveCustomFriendResponse";
        public const string ChangeNameResponse = "ChangeNameResponse";
        public const string FinishTeamSwap = "FinishTeamSwap";
        /// <summary>
        /// The two CTNET login names close the list.
        /// </summary>
        public const string CTNETLoginComplete = "CTNETLoginComplete";
        public const string CTNETLoginStarted = "CTNETLoginStarted";
    }
}
