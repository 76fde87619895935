using System;
using System.Collections.Generic;
using UnityEngine;

using SonicDash.Constants;
using SonicDash.Inventory;
using SonicDash.Progress;
using SonicDash.Sprites;

//Defines a specific struct
public class PlayerStateStruct : Attribute		//Attributes are used to identify the existence of a defined struct
{
	public PlayerStateStruct() { }
}

namespace SonicDash
{
	//! \brief Player state object used in the game.
	//!
	//! This class can be used to read out the state of the PlayerState.
	//!
	//! \note This class is _NOT_ derived from MonoSingleton! Access it using it's static Instance property.
	//!
	//! The PlayerState contains the state of the gameplay related asspects of the game
	//!
	public class PlayerState
	{
		/// <summary>
		/// Indexed by the enum's underlying value, so this lookup only lines up while the
		/// CharacterDefines.Type members keep their default sequential values from zero.
		/// </summary>
		readonly string[] CharacterNames = System.Enum.GetNames (typeof (CharacterDefines.Type));

		public PlayerState ()
		{
			CharacterStates = new Dictionary<string, CharacterState> ();
			Stats = new Dictionary<string, long> ();
			CharacterSlots = new int[3];
			SpriteSlots = new int[3];
			SpriteSlotUnlocks = new int[3];
			FTUEState = new Dictionary<string, int> ();
			SpriteInventoryState = new List<PackedSpriteState> ();
			EnteredEvents = new List<int> ();
			this.Inventory = new Dictionary<string, int> ();
			DialogManager = new Dictionary<string, string> ();
			TargettedOfferImpressionID = 0;
			TargettedOfferPurchaseID = 0;
			CurrentTargettedOffer = null;
			TargettedOfferImpressionHistory = new Dictionary<string, int> ();
			TargettedOfferPurchaseHistory = new Dictionary<string, int> ();
			LocalInboxItems = new List<InboxManager.InboxItem> ();
			ClaimedRemoteInboxItems = new List<long> ();
			FTUEActionsTriggered = new List<string> ();
			NotificationsEnabled = new Dictionary<string, bool> ();
			AchievementProgress = new Dictionary<string, float> ();
		}

		private static PlayerState m_instance = null;
		public static PlayerState Instance
		{
			get
			{
				return m_instance;
			}
		}
		
		/// <summary>
		/// Api Version. Increases when we need the API to be patched for the player state object to work
		/// </summary>
		public int ProfileAPIVersion
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Development version, increases each time we need to make a change to the profile
		/// </summary>
		public int ProfileDevelopmentVersion
		{
			get;
			private set;
		}

		//Used to keep track of the players XP | Level is now calculated from this so has no getter.
		public int XP
		{
			get;
			private set;
		}

		//Derived level, uses XP and settings specified in ProgressLadderConfig
		public int GetXPLevel
		{
			get { return MonoSingleton<ProgressLadderManager>.Instance.GetLevelForXp( XP ); }
		}

		//! What we see on the progress ladder, is not necessarily the actual value of XP 
		public int ProgressLadderAnimatedXPAmount
		{
			get;
			private set;
		}

		//First starting XP Amount displayed on the progress ladder when a run begins
		public int ProgressLadderFirstXPAmount
		{
			get;
			private set;
		}

		//Multiplier applied to all XP earnings
		public float GlobalMultiplier
		{
			get;
			private set;
		}

		//Count of rings the player possesses
		public int Rings
		{
			get;
			private set;
		}

		//Users Red Star Ring total
		public int RedStarRings
		{
			// The total is the sum of the two pools. SpendRedStarRings draws the free pool first,
			// so the split matters for later purchases.
			get { return RedStarRingsFree + RedStarRingsPurchased; }
		}

		//Count of free red star rings the player possesses
		public int RedStarRingsFree
		{
			get;
			private set;
		}

		//Count of purchased red star rings the player possesses
		public int RedStarRingsPurchased
		{
			get;
			private set;
		}

		//Count of tickets the player possesses
		public int Tickets
		{
			get;
			private set;
		}
		
		//Track a date for each ticket refresh
		public System.DateTime LastTicketRefresh
		{
			get;
			private set;
		}

		//Track a date when we last watched a video for tickets
		public System.DateTime LastWatchedTicketAd
		{
			get;
			private set;
		}

		//Track the amount of times we have watched an ad
		public int NumTicketAdsUsed
		{
			get;
			private set;
		}

		//User States
		//Track the date of the last sprite drop refresh
		public HLTime.HLDateTime LastSpriteDropRefresh
		{
			get;
			private set;
		}

		//! \brief Retrieves the state of the character object.
		//!
		//! Retrieves the state of the character object.
		//!
		//! \param character the character object for which the get the state.
		//! \returns state of the character object.
		public CharacterState GetCharacterState (CharacterDefines.Type character)
		{
			// A character with no stored entry gets a new default CharacterState, never null. That
			// object is not added to CharacterStates, so changes to it are not kept.
			CharacterState charState;
			// The key is the enum name taken from CharacterNames, which matches the
			// character.ToString() key used by SetCharacterState.
			if (CharacterStates.TryGetValue (CharacterNames [(int)character], out charState))
			{
				return charState;
			}

			return new CharacterState ();
		}

		//! dictionary containing the current Character states
		public Dictionary<string, CharacterState> CharacterStates
		{
			get;
			private set;
		}
		
		//! dictionary containing the current stats data
		public Dictionary<string, long> Stats
		{
			get;
			private set;
		}

		// VIP subscription data
		public System.DateTime VipSubscriptionDate
		{
			get;
			private set;
		}

		//How long is the vip subscription for
		public int VipDurationHours
		{
			get;
			private set;
		}

		//How many vip subscriptions have been purchased
		public int VipPurchases
		{
			get;
			private set;
		}
		
		// FTUE
		[System.Obsolete( "Use FTUEManager instead" )]
		public Dictionary<string, int> FTUEState
		{
			get;
			private set;
		}
		
		public int FTUEMission
		{
			get;
			private set;
		}

		public int ChainAMission
		{
			get;
			private set;
		}

		public int ChainBMission
		{
			get;
			private set;
		}

		public int ChainAMissionProgress
		{
			get;
			private set;
		}

		public int ChainBMissionProgress
		{
			get;
			private set;
		}

		//Stores how many times a chain A mission has been generated and not completed
		public int ChainAMissionRuns
		{
			get;
			private set;
		}

		//Stores how many times a chain B mission has been generated and not completed
		public int ChainBMissionRuns
		{
			get;
			private set;
		}

		[System.Obsolete( "Use FTUEManager instead" )]
		public int EnerbeamTutorialComplete
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use FTUEManager instead" )]
		public int JunctionTutorialComplete
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use FTUEManager instead" )]
		public int GameplayTutorialComplete
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use FTUEManager instead" )]
		public bool KnucklesTutorialComplete
		{
			get;
			private set;
		}
		
		//! ingame character slot positions
		public int[] CharacterSlots
		{
			get;
			private set;
		}
		
		//! ingame sprite slot positions
		public int[] SpriteSlots
		{
			get;
			private set;
		}
		
		//! sprite slot unlocked states (0 = locked, 1 = unlocked)
		public int[] SpriteSlotUnlocks
		{
			get;
			private set;
		}
		
		//! \brief Gets the character in the specified slot.
		//!
		//! \param slotNum Number of the slot, starting with 0.
		//! \returns Character in the specified slot.
		public CharacterDefines.Type GetCharacterSlot (int slotNum)
		{
			// Only the upper bound is checked; an index of zero or more past the end gives None,
			// while a negative index reaches the array access.
			return ( slotNum < CharacterSlots.Length ) ? (CharacterDefines.Type)CharacterSlots [slotNum] : CharacterDefines.Type.None;
		}
		
		//! \brief Gets the inventory index for a sprite slot
		//!
		//! This returns the inventory index of the sprite in a given slot. Returns -1 if there is no valid sprite
		//! in a slot. For example, if in slot 0 there is a sprite in sprite inventory list position 7, this function
		//! would return 7 for slot 0. 
		//!
		//! The value returned from this is an index into SpriteInventoryState.
		//!
		//! \param slotNum index of the slot to be checked.
		//! \returns Position of the sprite that occupies a particular slot or -1 if nothing is in the slot.
		//!
		public int GetSpriteInventoryIndexInSlot ( int slotNum )
		{
			int retVal = -1;	//This now matches the -1 define for an empty slot

			// Out-of-range slots, negative ones included, report -1, the same value
			// SetSpriteInventory stores for an empty slot.
			if ( slotNum >= 0 && slotNum < SpriteSlots.Length )
				retVal = SpriteSlots[ slotNum ];

			return retVal;
		}

		//! \brief Gets the slot number for a sprite inventory index
		//!
		//! This returns the slot that holds the sprite at a particular inventory index. Returns -1 if the inventory
		//! index is not found in a valid slot. 
		//!
		//! The value returned from this is a slot number. For example, slots are indexed sequentially starting at 0.
		//! So if the sprite inventory index to be checked is in the 3rd available slot, then the result returned
		//! would be "2" as 2 is the index of the third item in the slots
		//!
		//! The value passed in to this function should be an index into SpriteInventoryState.
		//!
		//! \param inventoryIndex The index of the sprite inventory item. 
		//! \returns The index of the slot the sprite lives in.
		//!
		public int GetSlotForSpriteInventoryIndex( int inventoryIndex)
		{
			int retVal = -1;	//This now matches the -1 define for an empty slot

			// The first matching slot wins. Passing -1 finds the first empty slot, if any.
			for ( int i = 0; i < SpriteSlots.Length; ++i )
				if ( SpriteSlots[ i ] == inventoryIndex )
				{
					retVal = i;
					break;
				}

			return retVal;
		}

		//! \brief Determines if a sprite slot is unlocked or not
		//!
		//! Determines if the sprite slot at slotNum is currently unlocked or not
		//!
		//! \param slotNum The index of the slot that is being checked.
		//! \returns true if the slot is unlocked otherwise false
		//!
		public bool GetSpriteSlotUnlocked( int slotNum )
		{
			bool retVal = false;
			// Only the upper bound is checked, so a negative slot reaches the array access.
			if (slotNum >= SpriteSlotUnlocks.Length)
				return false;
			
			retVal = (SpriteSlotUnlocks [slotNum] > 0) ? true : false;
			return retVal;
		}

		/// <summary>
		/// When the last reward was claimed.  Used in Your Scores rewards calculation.
		/// </summary>
		public HLTime.HLDateTime LastClaimDate
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Which day (based on the Your Scores Reward setting set in ServerSettings) was last claimed.
		/// </summary>
		public int LastClaimedDay
		{
			get;
			private set;
		}
		
		//! Character Unlock state
		public int CharacterUnlocks
		{
			get;
			private set;
		}

		//! Best score state
		public int BestScore
		{
			get;
			private set;
		}

		//! Best score snap shot data
		public long BestScoreSnapShotPlayerData1
		{
			get;
			private set;
		}

		//! Best score snap shot data
		public long BestScoreSnapShotPlayerData2
		{
			get;
			private set;
		}

		public int NumUnlockedSpriteInventorySlots
		{
			get;
			private set;
		}

		//! list of sprites in our inventory
		public List<PackedSpriteState> SpriteInventoryState
		{
			get;
			private set;
		}

		//! \brief Ids of the events that have been entered by the player.
		public List<int> EnteredEvents
		{
			get;
			private set;
		}

		//! The time of the first event play.
		public System.DateTime FirstEventPlayTime
		{
			get;
			private set;
		}

		//! Dictionary containing the users inventory item id mapped to a amount
		public Dictionary<string, int> Inventory
		{ get; private set; }

		//! Returns the amount of the given inventory item the player owns, or 0 if none.
		public int GetInventoryCount ( string inventoryID )
		{
			int count;
			if ( Inventory.TryGetValue ( inventoryID, out count ) )
				return count;

			return 0;
		}

		//! A local list of claimable inbox items
		public List<InboxManager.InboxItem> LocalInboxItems
		{ get; private set; }

		//! The next id to be used when generating a new inbox item.
		public long NextInboxId
		{ get; private set; }

		//! A list of remote inbox messages that have been claimed.
		public List<long> ClaimedRemoteInboxItems
		{ get; private set; }

		//! A list of triggered events which flag when certain scenarios occur within the FTUE
		public List<string> FTUEActionsTriggered
		{ get; private set; }
		
		/// <summary>
		/// Player settings properties
		/// </summary>
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool SpriteNotificationEnabled
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool TicketNotificationEnabled
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool NewEventNotificationEnabled
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool EventNearlyOverNotificationEnabled
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool EventOverNotificationEnabled
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool PlayReminderNotificationEnabled
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use IsNotificationEnabled instead" )]
		public bool FriendsNotificationEnabled
		{
			get;
			private set;
		}

		//The player has responded to the prompt for a notification (either accepting or denying) so we don't prompt again
		[System.Obsolete( "Use HasNotificationBeenRequested instead" )]
		public bool SeenEventNearlyOverPopup
		{
			get;
			private set;
		}
		
		[System.Obsolete( "Use HasNotificationBeenRequested instead" )]
		public bool SeenTicketsOverPopup
		{
			get;
			private set;
		}

		[System.Obsolete( "Use HasNotificationBeenRequested instead" )]
		public bool SeenEventRewardPopup
		{
			get;
			private set;
		}

		//! Stores wheter each different notification is enabled
		public Dictionary<string, bool> NotificationsEnabled { get; private set; }

		//! Used to get whether the push notification type is on or off
		public bool IsPushNotificationEnabled()
		{
			bool enabled;
			// No entry means the player has never answered, and that is read as disabled.
			if( NotificationsEnabled.TryGetValue( PushNotificationTypeString, out enabled ) )
				return enabled;

			return false;
		}

		//! Get whether a certain type of notification is enabled
		public bool IsNotificationEnabled( NotificationManager.NotificationType notificationType)
		{
			bool enabled;
			if( NotificationsEnabled.TryGetValue( notificationType.ToString(), out enabled ) )
				return enabled;

			return false;
		}

		//! Check whether the player has been prompted about a notification type
		public bool HasNotificationBeenRequested( NotificationManager.NotificationType notificationType )
		{
			// An entry, true or false, means the player has answered the prompt, so a declined
			// notification still counts as requested.
			return NotificationsEnabled.ContainsKey( notificationType.ToString() );
		}

		//! Check whether the device notification prompt has been shown
		public bool DeviceNotificationPromptShown { get; private set; }

		/// <summary>
		/// The key is built once per instance and reused by IsPushNotificationEnabled.
		/// </summary>
		private readonly string PushNotificationTypeString = NotificationManager.NotificationType.PushNotifications.ToString(); //Stop the overhead of marshalling this enum value to a string every game start

		
		// Volume
		public float MusicVolume
		{
			get;
			private set;
		}
		
		public float SFXVolume
		{
			get;
			private set;
		}
		
		
		//RedStarRings SpawnRules
		public HLTime.HLDateTime LastDaySpawnedRSR
			{ get; private set; }
		public int NumRSRCollectedToday
			{ get; private set; }
		
		// Achievements
		public Dictionary<string, float> AchievementProgress
		{
			get;
			private set;
		}
		
		//Settings For VIP Upsell behaviour
		public int PlayersAge
		{ get; private set; }
		public HLTime.HLDateTime PlayersAgeDateSet
		{ get; private set; }

		public System.DateTime CurrentVipUpsellEventDate
		{ get; private set; }
		public int CurrentVipUpsellEventCounter
		{ get; private set; }

		public System.DateTime CurrentVipUpsellDailyDate
		{ get; private set; }
		public int CurrentVipUpsellDailyCounter
		{ get; private set; }
		
		//App Rated
		public bool AppRated
			{ get; private set; }
		public string AppRatedVersion
			{ get; private set; }
		
		public int CompletedFTUEPhases
			{ get; private set; }

		public int ActiveFTUEPhases
			{ get; private set; }
		
		public bool FacebookLoginRewarded
			{ get; private set; }


		//Unlockable dialog strings
		public Dictionary<string, string> DialogManager { get; private set; }

		//Promo Code Offers
		public int TargettedOfferImpressionID { get; private set; }
		public int TargettedOfferPurchaseID { get; private set; }
		public string CurrentTargettedOffer { get; private set; }
		public Dictionary<string, int> TargettedOfferImpressionHistory { get; private set; }
		public Dictionary<string, int> TargettedOfferPurchaseHistory { get; private set; }
		
		//! Update the local state from the network state.
		//!
		//! This class replaces the current PlayerState object with the contents of the player state sent from the server.
		//! This copied version is then used by all other systems in the game to emulate the state in the server.
		//!
		//! \note The game should never directly modify the State on this class, it should obtain a editable copy (as another
		//!       instance of PlayerState.EditablePlayerState) to facilitate the modification, then have this class write that 
		//!       class to the state.
		//!
		//! \returns true if the profile's development version is the current one
		public static
		bool Submit (PlayerStateDictionary dictionary)
		{
			// A fresh instance is filled from the server data and only then published as Instance,
			// so readers never see a half-built profile from this path.
			PlayerState state = new PlayerState ();
			PlayerStateDictionary.ToPlayerState (dictionary, state);

			// Instance is set before the creation and migration events fire, so handlers reached
			// through those events can read PlayerState.Instance and get this new profile.
			PlayerState.m_instance = state;

			// An API version of zero marks a profile that has never been created; it is stamped
			// with the current API version 5 and development version 1, so the migration loop
			// below does nothing for it.
			if ( state.ProfileAPIVersion == 0 )
			{
				using ( PlayerStateWriter tran = new PlayerStateWriter ( "StateCreationTransactionName" ) )
				{
					HLEventDispatch.GenerateEvent ( "PlayerStateCreated", tran );
					state.ProfileAPIVersion = 5;
					state.ProfileDevelopmentVersion = 1;
				}
			}

			//Will go through an iteration of while again if there are more profile upgrades to be done
			while( state.ProfileAPIVersion < 5 )
			{
				using ( PlayerStateWriter tran = new PlayerStateWriter ( "StateMigrationTransactionName" ) )
				{
					int newAPIVersion = state.ProfileAPIVersion + 1;
					HLEventDispatch.GenerateEvent ( "PlayerStateMigrated", tran, state, newAPIVersion );
					state.ProfileAPIVersion = newAPIVersion;
				}
			}

			// This event comes before "PlayerStateLoadComplete" so that fixes made here are
			// already in place when the load-complete listeners read the profile.
			HLEventDispatch.GenerateEvent( "PlayerStatePreLoadCompleteCheck", state );		//Invocations of events fired from this call can modify the profile

			//Tell everyone to update after the transactions are applied
			HLEventDispatch.GenerateEvent ( "PlayerStateLoadComplete", state );				//Invocations of events fired from this call shouldn't modify the profile. If they do a migration transaction should be in use

			// Only the development version is checked here; a profile with any other development
			// version still loads, and the caller gets false.
			return state.ProfileDevelopmentVersion == 1;
		}

		public
		class EditablePlayerState
		{
			PlayerState m_playerState;
			
			public
			EditablePlayerState (PlayerState playerState)
			{
				m_playerState = playerState;
			}
			
			public
			PlayerState Instance
			{
				get { return m_playerState; }
			}

			//! Count of free red star rings
			public
			int RedStarRingsFree
			{
				get { return m_playerState.RedStarRingsFree; }
			}

			//! Count of purchased red star rings
			public
			int RedStarRingsPurchased
			{
				get { return m_playerState.RedStarRingsPurchased; }
			}

			//! Count of gold rings
			public
			int GoldRings
			{
				get { return m_playerState.Rings; }
			}
			
			//! \brief Set a character state
			public
			void SetCharacterState (CharacterDefines.Type character, CharacterState state)
			{
				m_playerState.CharacterStates [character.ToString ()] = state;
			}
			
			//! \brief Set the entire sprite inventory state as well as the current slot positions of the sprites.
			//! \param inventory Current list of sprites in the user's inventory.
			//! \param slots Vector containing the positions(In the inventory parameter) of the sprites currently in the tray.
			//!              Positions outside the inventory leave the slot empty.
			public
			void SetSpriteInventory (List<SpriteInstance> inventory, int[] slots)
			{
				// The inventory is rebuilt from scratch, so any slot index kept elsewhere has to
				// be resolved against the new order.
				m_playerState.SpriteInventoryState.Clear ();
				
				for (int i = 0; i < inventory.Count; i++)
				{
					SpriteInstance inst = inventory [i];
					
					PackedSpriteState state;
					state = new PackedSpriteState ();
					state.Sprite = inst.Parent.Definition;
					state.PackedData = inst.PackData ();
					
					m_playerState.SpriteInventoryState.Add (state);
				}
				
				// The loop runs over the length of slots, so a caller passing more entries than
				// SpriteSlots has (3) goes past the end of SpriteSlots.
				for (int i = 0; i < slots.Length; i++)
				{
					// Only the upper bound is checked. An index at or past the new inventory count
					// becomes -1 (empty); for example, slots {0, 5, 2} over 3 sprites store {0,
					// -1, 2}.
					bool valid = slots [i] < m_playerState.SpriteInventoryState.Count;
					if (valid)
					{
						m_playerState.SpriteSlots [i] = slots [i];
					}
					else
					{
						m_playerState.SpriteSlots [i] = -1;
					}
				}
			}
			
			//! \brief Set a Notificaiton Enabled flag
			public
			void SetNotificationEnabled( NotificationManager.NotificationType notificationType, bool b )
			{
				m_playerState.NotificationsEnabled[ notificationType.ToString() ] = b;
			}

			//! \brief Set whether the notification prompt has been seen by the player
			public
			void SetDeviceNotificationPromptShown( bool b )
			{
				m_playerState.DeviceNotificationPromptShown = b;
			}

			//! \brief Set Music Volume
			public
			void SetMusicVolume (float f)
			{
				m_playerState.MusicVolume = f;
			}
			
			//! \brief Set SFX Volume
			public
			void SetSFXVolume (float f)
			{
				m_playerState.SFXVolume = f;
			}
			
			//! \brief Adds rings
			public
			void AddRings (int count)
			{
				m_playerState.Rings += count;
			}

			//! \brief Adds free red star rings. 
			public
			void AddFreeRedStarRings (int count)
			{
				m_playerState.RedStarRingsFree += count;
			}
			
			//! \brief Adds purchased red star rings. 
			public
			void AddPurchasedRedStarRings (int count)
			{
				m_playerState.RedStarRingsPurchased += count;
			}

			//! \brief Spends the given amount of red star rings. 
			//!
			//! This method will reduce free red star rings first. Only after the free rings are zero does it start
			//! deducting purchased red star rings. 
			//! \param count The amount of red star rings to spend. 
			public
			void SpendRedStarRings (int count)
			{
				//Subtract as many free rings as possible
				int freeReduceAmount = Math.Min ( count, m_playerState.RedStarRingsFree );
				m_playerState.RedStarRingsFree -= freeReduceAmount;
				
				count -= freeReduceAmount;	//Setup some more rings to spend if needed, decreases towards 0

				// There is no floor here; spending more than the total drives the purchased count
				// below zero, so callers must check RedStarRings first.
				if ( count > 0 )		//If there are purchased rings spend them as well
					m_playerState.RedStarRingsPurchased -= count;
			}
			
			//! \brief Adds tickets
			public
			void AddTickets (int count)
			{
				m_playerState.Tickets += count;
			}
			
			//! \brief Sets the number of tickets
			public
			void SetTickets (int count)
			{
				m_playerState.Tickets = count;
			}
			
			//! \brief Sets when the last ticket refresh time
			public
			void SetLastTicketRefresh (System.DateTime refreshTime)
			{
				m_playerState.LastTicketRefresh = refreshTime;
			}

			//! \brief Sets when we last watched a ticke refresh
			public
			void SetWatchedLastTicketRefresh (System.DateTime watchedTime)
			{
				// The timestamp is only set by the first ad watched since the last reset, so it
				// marks the start of the current window, not the latest watch.
				if ( m_playerState.NumTicketAdsUsed == 0 )
				{
					m_playerState.LastWatchedTicketAd = watchedTime; 
				}
				m_playerState.NumTicketAdsUsed ++;
			}

			//! \brief Sets when we last resed a ticke refresh
			public
			void ResetWatchedLastTicketRefresh (System.DateTime resetTime)
			{
				// The counter and the window start are reset together, so the next
				// SetWatchedLastTicketRefresh begins counting from this time.
				m_playerState.NumTicketAdsUsed = 0;
				m_playerState.LastWatchedTicketAd = resetTime;
			}

			//! \brief Sets the last sprite drop refresh time
			public
			void SetLastSpriteDropRefresh (HLTime.HLDateTime refreshTime)
			{
				m_playerState.LastSpriteDropRefresh = refreshTime;
			}
			
			//! \brief Adds XP, clamped to the maximum XP.
			public
			void AddXP (int count)
			{
				// The result is capped at the ladder's maximum XP; for example, with a max of
				// 1000, XP 950 plus 100 gives 1000.
				m_playerState.XP = Mathf.Min( m_playerState.XP + count, MonoSingleton<ProgressLadderManager>.Instance.GetMaxXP() );
			}
			
			//! set xp to a specific value
			public
			void SetXP (int xp)
			{
				m_playerState.XP = Mathf.Min( xp, MonoSingleton<ProgressLadderManager>.Instance.GetMaxXP() );
			}

			public
			void SetProgressLadderAnimatedXPAmount (int count)
			{
				m_playerState.ProgressLadderAnimatedXPAmount = count;
			}

			public
			void SetProgressLadderFirstXPAmount (int count)
			{
				m_playerState.ProgressLadderFirstXPAmount = count;
			}

			public
			void SetGlobalMultiplier (float amount)
			{
				m_playerState.GlobalMultiplier = amount;
			}
			
		
			//! set stat
			public
			void SetStat (string key, long value)
			{
				if (!m_playerState.Stats.ContainsKey (key))
				{	
					m_playerState.Stats.Add (key, value);
				}
				else
				{
					m_playerState.Stats [key] = value;	
				}
			}

				//! set subscription date
			public
			void SetVipSubscriptionDate (System.DateTime datetime)
			{
				m_playerState.VipSubscriptionDate = datetime;
			}

			public
			void SetVipDurationHours(int hours)
			{
				m_playerState.VipDurationHours = hours;
			}
			
			public
			void IncrementVipPurchases()
			{
				m_playerState.VipPurchases++;
			}

			//! \brief Saves the current character layout.
			//!
			//! \param characterSlots The list of characters for each slot.
			public
			void SetCharacterSlots (CharacterDefines.Type[] characterSlots)
			{
				// The loop runs over the profile's 3 slots, so the argument must have at least
				// that many entries.
				for (int index = 0; index < m_playerState.CharacterSlots.Length; index++)
				{
					m_playerState.CharacterSlots[index] = (int)characterSlots[index];
				}
			}

			//! \brief Set the amount of unlocked sprite inventory slots to a discrete value.
			//!			For server use only. Do not change client side value directly.
			//! \param numUnlockedSlots The amount of sprite inventory slots that are unlocked.
			public
			void SetNumUnlockedSpriteInventorySlots (int numUnlockedSlots)
			{
				m_playerState.NumUnlockedSpriteInventorySlots = numUnlockedSlots;
			}

			//! \brief Add the specified amount of sprite inventory slots to those already unlocked.
			//! \param numSlots The amount of sprite inventory slots to unlock.
			public
			void UnlockSpriteInventorySlots (int numSlots)
			{
				m_playerState.NumUnlockedSpriteInventorySlots += numSlots;
			}

			//! \brief Set whether the specified sprite slot is unlocked or not
			//! \param slot The index of the sprite slot
			//! \param unlocked True if the slot is unlocked otherwise false
			public
			void SetSpriteSlotUnlocked( int slot, bool unlocked )
			{
				// Out-of-range slots at or above the array length are ignored without error.
				if ( slot >= m_playerState.SpriteSlotUnlocks.Length )
					return;

				m_playerState.SpriteSlotUnlocks[ slot ] = unlocked ? 1 : 0;
			}

			///<Summary>
			///FTUE
			///</Summary>
			public
			void SetFTUEMission(int i)
			{
				m_playerState.FTUEMission = i;
			}
			

			//! \brief Sets the chain A mission
			//!
			//! This sets the chain A mission and resets the progress to 0
			public
			void SetChainAMission (int i)
			{
				// Changing the mission also clears its progress and run count, so stale progress
				// never carries over to the new mission.
				m_playerState.ChainAMission = i;
				m_playerState.ChainAMissionProgress = 0;
				m_playerState.ChainAMissionRuns = 0;
			}

			//! \brief Sets the chain B mission
			//!
			//! This sets the chain B mission and resets the progress to 0
			public
			void SetChainBMission (int i)
			{
				m_playerState.ChainBMission = i;
				m_playerState.ChainBMissionProgress = 0;
				m_playerState.ChainBMissionRuns = 0;
			}

			//! \brief Sets the current progress of the chain A mission.
			public
			void SetChainAMissionProgress( int progress )
			{
				m_playerState.ChainAMissionProgress = progress;
			}

			//! \brief Sets the current progress of the chain B mission.
			public
			void SetChainBMissionProgress( int progress )
			{
				m_playerState.ChainBMissionProgress = progress;
			}

			//! \brief Increments the number of runs we have been performed on the chain A mission
			public
			void IncChainAMissionRuns()
			{
				m_playerState.ChainAMissionRuns ++;
			}
			
			//! \brief Increments the number of runs we have been performed on the chain B mission
			public
			void IncChainBMissionRuns()
			{
				m_playerState.ChainBMissionRuns ++;
			}

			/// <summary>
			/// Stores last claim details in the Player State.
			/// </summary>
			/// <param name="claimDay">Which claim day was last claimed.</param>
			/// <param name="dateTime">When the last claim date was.</param>
			public
			void SetLastClaimDetails(int claimDay, HLTime.HLDateTime dateTime)
			{
				m_playerState.LastClaimedDay = claimDay;
				m_playerState.LastClaimDate = dateTime;
			}

			/// <summary>
			/// Stores the player highest score and the snapshot data which was written along with the highest score.
			/// </summary>
			/// <param name="i">The highest score we wish to store</param>
			/// <param name="snapShot">The snapshot data which was written along with the highest score</param>
			public
			void SetBestScore( int i, CTNetTypes.PlayerSnapshot snapShot)
			{
				m_playerState.BestScore = i;
				m_playerState.BestScoreSnapShotPlayerData1 = snapShot.PlayerData1;
				m_playerState.BestScoreSnapShotPlayerData2 = snapShot.PlayerData2;
			}

			public
			void SetCharacterUnlocks ( int characterUnlocks )
			{
				m_playerState.CharacterUnlocks = characterUnlocks;
			}

			/// <summary>
			/// Adds a given event Id to the player's list of entered events.
			/// </summary>
			/// <param name="eventId">The event that was entered.</param>
			public
			void AddEnteredEvent ( int eventId )
			{
				// Add the event ID to the list of entered events if it is not already there.
				if ( !m_playerState.EnteredEvents.Contains ( eventId ) )
          { m_playerState.EnteredEvents.Add ( eventId ); }
			}

			/// <summary>
			/// Removes a given event ID from the player's list of entered events.
			/// </summary>
			/// <param name="eventId">The event that was left.</param>
			public
			void RemoveEnteredEvent ( int eventId )
			{
				// Remove the event Id from the list of entered events (doesn't complain if it's not there).
				m_playerState.EnteredEvents.Remove ( eventId );
			}

			//! \brief Updates the player state with the time of the first event play.
			//!
			//! Updates the player state with the time of the first event play.
			//! \param time the time of the first event play
			public
			void SetFirstEventPlayTime ( System.DateTime time )
			{
				m_playerState.FirstEventPlayTime = time;
			}

			//! \brief Logs a FTUE Action to indicate that it has been performed once.
			//!
			//! Logs a FTUE Action to indicate that it has been performed once.
			//! \param name the name to be stored against this log.
			public
			bool LogFTUEActionTriggered ( string name )
			{
				// The return value tells the caller whether this is the first time the action has
				// been logged; repeat calls add nothing and return false.
				if( m_playerState.FTUEActionsTriggered.Contains( name ) )
					return false;

				m_playerState.FTUEActionsTriggered.Add( name );
				return true;
			}


			//! \brief Adds the specified count of the item with the specified ID to the player's inventory.
			//!
			//! Adds the specified count of the item with the specified ID to the player's inventory.
			//! If the inventory does not already have an entry for the specified item, an entry will be
			//! created.
			//!
			//! \param id The identifier of the inventory item.
			//! \param count The number of items to be added to the inventory.
			public
			void AddToInventory ( string id, int count )
			{
				int currentCount;
				// A missing item starts at the given count, so for a new id, AddToInventory("x",
				// 3) stores 3.
				if ( m_playerState.Inventory.TryGetValue ( id, out currentCount ) )
					{ m_playerState.Inventory [id] = currentCount + count; }
				else
					{ m_playerState.Inventory.Add ( id, count ); }
			}

			//! \brief Adds the specified inbox item to teh player's local inbox.
			//! Adds the specified inbox item to teh player's local inbox.
			//! \param item The inbox item to be added.
			public
			void AddToInbox ( InboxManager.InboxItem item )
			{ m_playerState.LocalInboxItems.Add ( item ); }

			//! \brief Removes an item with the specified index from the local inbox.
			//! Removes an item with the specified index from the local inbox.
			//! \brief index The index of the inbox item to be removed.
			public
			void RemoveFromInbox ( int index )
			{ m_playerState.LocalInboxItems.RemoveAt ( index ); }

			//! \brief Increment the next inbox Id by 1.
			//! Increment the next inbox Id by 1.
			public
			void IncrementNextInboxId ()
			{ m_playerState.NextInboxId++; }
			
			//! \brief Record that the specified remote message has been claimed.
			//! Record that the specified remote message has been claimed.
			//! \param messageId The ID of the message that has been retrieved.
			public
			void RecordClaimedMessage ( long messageId )
			{ m_playerState.ClaimedRemoteInboxItems.Add ( messageId ); }
			
			//! \brief Remove a message with the specified index from the claimed message list.
			//! Remove a message with the specified index from the claimed message list.
			//! \param index The index of the message to be removed.
			public
			void RemoveClaimedMessage( int index )
			{ m_playerState.ClaimedRemoteInboxItems.RemoveAt ( index ); }
			
			public
			void SetLastDataSpawnedRSR ( HLTime.HLDateTime lastDaySpawned )
			{ m_playerState.LastDaySpawnedRSR = lastDaySpawned; }

			public
			void setNumRSRCollectedToday ( int count )
			{ m_playerState.NumRSRCollectedToday = count; }

			public
			void SetAchievementProgress (string achievementName, float progress)
			{
				m_playerState.AchievementProgress[achievementName] = progress;
			}

			public
			void SetPlayersAge ( int age )
			{
				m_playerState.PlayersAge = age;
				// The time of the age change is saved together with the age.
				m_playerState.PlayersAgeDateSet = HLTime.GetCurrentTime();
			}

			public
			void ResetVipUpsellEventDate( System.DateTime date )
			{
				// Moving to a new date window also sets its counter back to zero.
				m_playerState.CurrentVipUpsellEventDate = date;
				m_playerState.CurrentVipUpsellEventCounter = 0;
			}
			
			public void IncrementVipUpsellEventCounter()
			{
				m_playerState.CurrentVipUpsellEventCounter += 1;
			}

			public
			void ResetVipUpsellDailyDate( System.DateTime date )
			{
				m_playerState.CurrentVipUpsellDailyDate = date;
				m_playerState.CurrentVipUpsellDailyCounter = 0;
			}

			public void IncrementVipUpsellDailyCounter()
			{
				m_playerState.CurrentVipUpsellDailyCounter += 1;
			}
			
			public
			void SetAppRated ( string version )
			{	 	
				m_playerState.AppRated = true;
				m_playerState.AppRatedVersion = version;
			}
			
			///<Summary>
			///Modified FTUE phases, used to decide on initial camera behaviour on new ftue missions
			///</Summary>
			public
			void SetCompletedFTUEPhases( int completedPhases)
			{
				m_playerState.CompletedFTUEPhases = completedPhases;
			}
			
			public
			void SetActiveFTUEPhases( int activePhases)
			{
				m_playerState.ActiveFTUEPhases = activePhases;
			}

			//! \brief Marks the facebook sprite reward as collected to the profile
			public
			void MarkFacebookLoginRewardAsReceived()
			{
				m_playerState.FacebookLoginRewarded = true;
			}

			public
			void SetDialogManagerProperty( string key, string value )
			{
				// A null key is skipped, since a Dictionary key cannot be null; a null value is
				// stored as an empty string.
				if ( key == null ) return;
				if ( value == null ) value = string.Empty;

				m_playerState.DialogManager[ key ] = value;
			}

			//Promo Code Offers
			public
			void SetTargettedOfferImpressionID( int impressionID )
			{
				m_playerState.TargettedOfferImpressionID = impressionID;
			}
			
			public
			void SetTargettedOfferPurchaseID( int purchaseID )
			{
				m_playerState.TargettedOfferPurchaseID = purchaseID;
			}
			
			public
			void SetCurrentTargettedOffer( string productId )
			{
				m_playerState.CurrentTargettedOffer = productId;
			}
			
			public
			void IncreaseTargettedOfferImpressionHistory( string key )
			{
				int current;
				// The first impression of an offer key starts its count at 1.
				if( m_playerState.TargettedOfferImpressionHistory.TryGetValue( key, out current ) )
					m_playerState.TargettedOfferImpressionHistory[ key ] = current + 1;
				else
					m_playerState.TargettedOfferImpressionHistory.Add( key, 1 );
			}

			public
			void IncreaseTargettedOfferPurchaseHistory( string key )
			{
				int current;
				if( m_playerState.TargettedOfferPurchaseHistory.TryGetValue( key, out current ) )
					m_playerState.TargettedOfferPurchaseHistory[ key ] = current + 1;
				else
					m_playerState.TargettedOfferPurchaseHistory.Add( key, 1 );
			}
			
			public
			void ResetTargettedOfferImpressionHistory()
			{
				m_playerState.TargettedOfferImpressionHistory.Clear();
			}

			public
			void ResetTargettedOfferPurchaseHistory()
			{
				m_playerState.TargettedOfferPurchaseHistory.Clear();
			}
			
		}
	}
}
