/*
 * Tracks first-time-user and tutorial progress as two 32-bit phase masks, active and completed,
 * stored in PlayerState and written through PlayerStateWriter blocks. Completing a phase clears
 * its active bit, sets its completed bit and switches on any follow-up phases configured in
 * m_phaseSequences. Completions requested mid-run are held in m_pendingCompletedPhases and written
 * when the run ends. Mask changes are announced with the OnPhaseStart and OnPhaseComplete events
 * that FTUESequence listens for. Start registers for the game events handled by the Event_
 * methods, which seed new profiles, upgrade old profile versions and lock controls during the
 * gameplay tutorial; FTUE telemetry step IDs are queued until posted into PlayerState.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SonicDash.Analytics;
using SonicDash.Inventory;
using SonicDash.Constants;
using SonicDash.Missions;
using SonicDash.Player;
using SonicDash.Utils;

namespace SonicDash.FTUE
{
	public class FTUEManager : MonoSingleton<FTUEManager>
	{
		/// <summary>
		/// Flags enum: FTUE steps use the low bits and tutorials start at bit 20, so any set of
		/// phases fits in one int mask like the ones stored in PlayerState.
		/// </summary>
		[System.Flags]
		public enum Phase
		{
			FTUE_Start						= 0x00000001,
			FTUE_Inbox_First_Prize			= 0x00000002,
			FTUE_Character_Purchase			= 0x00000004,
			FTUE_Run_With_Second_Character	= 0x00000008,
			FTUE_Sprite_Get_First_Drop		= 0x00000010,
			FTUE_Sprite_Equip_First_sprite	= 0x00000020,
			FTUE_Run_With_Sprite			= 0x00000040,
			FTUE_Sprite_Get_Second_Drop		= 0x00000080,
			FTUE_Events						= 0x00000100,
			
			Tutorial_Gameplay 				= 0x00100000,
			Tutorial_Knuckles 				= 0x00200000,
			Tutorial_Junction 				= 0x00400000,
			Tutorial_Enerbeam 				= 0x00800000,
			Tutorial_Shadow   				= 0x01000000,
			Tutorial_Boss   				= 0x02000000,
		}

		/// <summary>
		/// One configured transition: when a completed phase overlaps m_completedPhase,
		/// CompletePhaseImmediately ORs m_phasesToActivate into the active mask; several entries
		/// may fire for one completion.
		/// </summary>
		[System.Serializable]
		class PhaseSequenceStep
		{
			[BitMask(typeof(Phase))]
			[SerializeField] int m_phasesToActivate = 0;
			[SerializeField] Phase m_completedPhase = Phase.FTUE_Start;
			public Phase GetCompletedPhase()
			{
				return m_completedPhase;
			}
			public int GetPhasesToActivate()
			{
				return m_phasesToActivate;
			}
		}

		/// <summary>
		/// Event names raised after the phase masks change.
		/// </summary>
		public const string OnPhaseStart = "OnPhaseStart";
		public const string OnPhaseComplete = "OnPhaseComplete";

		/// <summary>
		/// Scanned in order by CompletePhaseImmediately; an empty array means completing a phase
		/// activates nothing new.
		/// </summary>
		[SerializeField] PhaseSequenceStep[] m_phaseSequences;
		[SerializeField] float m_dashMultiplier = 10f;
		[BitMask(typeof(Phase))]
		[SerializeField] int m_intialActiveFTUEPhases = 0;
		[BitMask(typeof(Phase))]
		[SerializeField] int m_phasesThatRequireServer = 0;
		[SerializeField] int m_intialRedRingBalance = 5;
		[SerializeField] FTUEActionTelemetryEvent m_firstRunDeathTelemetry;
		[SerializeField] FTUEActionTelemetryEvent m_purchase3rdCharacterTelemetry;
		[SerializeField] int m_initialGoldRingBalance;
		/// <summary>
		/// Phases completed during a run, kept out of PlayerState until Event_EndRunning writes
		/// them; IsPhaseComplete already counts them as done.
		/// </summary>
		private BitFlags32 m_pendingCompletedPhases = 0x00000000;
		/// <summary>
		/// Set by ReplayTutorial so GameplayTutorialInProgress stays true after the gameplay phase
		/// is done; cleared by TutorialCompletedThisRun.
		/// </summary>
		private bool m_replayingTutorial = false;

		/// <summary>
		/// Saved active mask filtered for queries. Offline, server-only phases are removed; online,
		/// pending completions are removed instead. Example online: saved 0x00100001 with
		/// Tutorial_Gameplay (0x00100000) pending gives 0x00000001.
		/// </summary>
		public int ActivePhases
		{
			get
			{
				int activePhases = PlayerState.Instance.ActiveFTUEPhases;
				if (!ServerDispatch.IsOnline)
				{
					return activePhases & ~m_phasesThatRequireServer;
				}
				activePhases &= ~m_pendingCompletedPhases.ToInt();
				return activePhases;
			}
		}

		/// <summary>
		/// Step IDs logged this session but not yet written to PlayerState by PostTelemetryEvents;
		/// kept across sessions by the property store handlers.
		/// </summary>
		public List<string> m_pendingTelemetryEvents = new List<string>();

		public bool GameplayTutorialInProgress
		{
			get
			{
				return (IsPhaseActive(Phase.Tutorial_Gameplay) && !IsPhaseComplete(Phase.Tutorial_Gameplay)) ||
						m_replayingTutorial;
			}
		}

		/// <summary>
		/// Each Show flag needs the phase active and not complete, pending completions included, so
		/// a tutorial finished mid-run stops showing at once.
		/// </summary>
		public bool ShowEnerbeamTutorial
		{
			get
			{
				return IsPhaseActive(Phase.Tutorial_Enerbeam) && !IsPhaseComplete(Phase.Tutorial_Enerbeam);
			}
		}

		public bool ShowJunctionTutorial
		{
			get
			{
				return IsPhaseActive(Phase.Tutorial_Junction) && !IsPhaseComplete(Phase.Tutorial_Junction);
			}
		}

		public bool ShowKnucklesTutorial
		{
			get
			{
				return IsPhaseActive(Phase.Tutorial_Knuckles) && !IsPhaseComplete(Phase.Tutorial_Knuckles);
			}
		}

		public bool ShowShadowTutorial
		{
			get
			{
				return IsPhaseActive(Phase.Tutorial_Shadow) && !IsPhaseComplete(Phase.Tutorial_Shadow);
			}
		}

		public bool ShowBossTutorial
		{
			get
			{
				return IsPhaseActive(Phase.Tutorial_Boss) && !IsPhaseComplete(Phase.Tutorial_Boss);
			}
		}

		/// <summary>
		/// Input locks set by Event_StartRunning during the gameplay tutorial and cleared by
		/// Event_EndRunning and SkipFTUETutorials.
		/// </summary>
		public bool LeftDisabled
		{
			get;
			set;
		}

		public bool RightDisabled
		{
			get;
			set;
		}

		public bool JumpDisabled
		{
			get;
			set;
		}

		public bool RollDisabled
		{
			get;
			set;
		}

		protected void Start()
		{
			HLEventDispatch.RegisterInterest("EndRunning", this);
			HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
			HLEventDispatch.RegisterInterest("OnUnlockCharacter", this);
            HLEventDispatch.RegisterInterest("StartRunning", this);
			HLEventDispatch.RegisterInterest("PlayerStateMigrated", this);
			HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);

			HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
			HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
		}

		/// <summary>
		/// Checked every frame outside a run: while the inbox-prize phase is active and the local
		/// inbox is empty, FTUE mission 0's reward is awarded again, so it repeats until an item
		/// arrives or the phase ends.
		/// </summary>
		private void Update()
		{
			//Safety check to make sure PlayerState isn't null. There is a case in Tutorial: Gameplay where 
			//PlayerState isn't initialized properly and it is null causing an exception on the next frame. An inbox item shouldn't be awarded 
			//at this step so exit gracefully if the player state isn't set
			if(MonoSingleton<GameFlow>.Instance!=null 
				&& !MonoSingleton<GameFlow>.Instance.RunInProgress
				&& PlayerState.Instance!=null 
				&& IsPhaseActive(Phase.FTUE_Inbox_First_Prize)
				&& PlayerState.Instance.LocalInboxItems.Count == 0)
			{
				using (PlayerStateWriter writer = new PlayerStateWriter("FTUE Inbox Safety Check "))
				{
					Mission mission = MissionManager.Instance.GetFTUEMission(0);
					if (mission != null)
					{
						mission.AwardReward(writer);
					}
				}
			}
		}

		/// <summary>
		/// No-op unless the phase is active and not yet complete; mid-run the bit is only queued,
		/// so a second call in the same run finds it complete and does nothing.
		/// </summary>
		public void CompletePhase(Phase phase)
		{
			if (IsPhaseActive(phase) &&
				!IsPhaseComplete(phase))
			{
				if (MonoSingleton<GameFlow>.Instance.RunInProgress)
				{
					m_pendingCompletedPhases.set((int)phase);
				}
				else
				{
					using (PlayerStateWriter writer = new PlayerStateWriter("Completing FTUE stage"))
					{
						CompletePhaseImmediately(phase, writer);
					}
				}
			}
		}

		/// <summary>
		/// Reads both masks from PlayerState.Instance, moves the phase bit from active to
		/// completed, then activates follow-ups; since follow-ups are set after the clear, an entry
		/// may re-activate the same phase. Example: an entry {completed FTUE_Start, activate
		/// FTUE_Inbox_First_Prize} turns active 0x1 into 0x2 and completed 0 into 0x1. OnPhaseStart
		/// is raised only when some entry matched.
		/// </summary>
		public void CompletePhaseImmediately(Phase phase, PlayerStateWriter writer)
		{
			BitFlags32 activePhases = (BitFlags32)(PlayerState.Instance.ActiveFTUEPhases);
			BitFlags32 completedPhases = (BitFlags32)(PlayerState.Instance.CompletedFTUEPhases);
			activePhases.set((int)phase, false);
			completedPhases.set((int)phase);
			bool newSetActivated = false;
			for (int i = 0; i < m_phaseSequences.Length; i++)
			{
				if ((m_phaseSequences[i].GetCompletedPhase() & phase) != 0)
				{
					int mask = m_phaseSequences[i].GetPhasesToActivate();
					activePhases.set(mask);
					newSetActivated = true;
				}
			}
			writer.PlayerState.SetCompletedFTUEPhases(completedPhases.ToInt());
			writer.PlayerState.SetActiveFTUEPhases(activePhases.ToInt());
			// The red ring top-up checks the new active mask before the events fire.
			FTUEHackSafetyNet(writer, activePhases);
			HLEventDispatch.GenerateEvent(OnPhaseComplete);
			if (newSetActivated)
			{
				HLEventDispatch.GenerateEvent(OnPhaseStart);
			}
		}

		/// <summary>
		/// ORs a mask into the saved active mask without checking completion, applies the red ring
		/// top-up and raises OnPhaseStart every time.
		/// </summary>
		public void ActivatePhases(int mask, PlayerStateWriter writer)
		{
			BitFlags32 activePhases = (BitFlags32)(PlayerState.Instance.ActiveFTUEPhases);
			activePhases.set(mask);
			writer.PlayerState.SetActiveFTUEPhases(activePhases.ToInt());
			FTUEHackSafetyNet(writer, activePhases);
			HLEventDispatch.GenerateEvent(OnPhaseStart);
		}

		/// <summary>
		/// While the character purchase phase is active, tops red star rings up to 30: with 12
		/// rings it adds 18, with 30 or more it adds nothing.
		/// </summary>
		public void FTUEHackSafetyNet(PlayerStateWriter writer, BitFlags32 activePhases)
		{
			if(activePhases.isSet((int)Phase.FTUE_Character_Purchase) &&
				PlayerState.Instance.RedStarRings < 30)
			{
				writer.PlayerState.AddFreeRedStarRings(30 - PlayerState.Instance.RedStarRings);
			}
		}

		/// <summary>
		/// Both active checks use the filtered ActivePhases, so offline server-only phases and
		/// pending completions read as inactive.
		/// </summary>
		public bool IsAnyPhaseActive(Phase phases)
		{
			BitFlags32 activePhases = ActivePhases;
			return activePhases.isAnySet((int)phases);
		}

		public bool IsPhaseActive(Phase phase)
		{
			BitFlags32 activePhases = ActivePhases;
			return activePhases.isSet((int)phase);
		}

		/// <summary>
		/// Returns false and writes nothing when the phase is already active or complete; otherwise
		/// sets its bit and raises OnPhaseStart.
		/// </summary>
		public bool ActivatePhase(PlayerStateWriter writer, Phase phase)
		{
			if (IsPhaseActive(phase))
			{
				return false;
			}
			if (IsPhaseComplete(phase))
			{
				return false;
			}
			// Starts from the saved set, so offline-hidden or pending-complete bits are
			// kept in what gets written.
			BitFlags32 activePhases = (BitFlags32)(PlayerState.Instance.ActiveFTUEPhases);
			activePhases.set((int)phase);
			writer.PlayerState.SetActiveFTUEPhases(activePhases.ToInt());
			HLEventDispatch.GenerateEvent(OnPhaseStart);
			return true;
		}

		/// <summary>
		/// Completion checks merge the saved mask with pending mid-run completions.
		/// </summary>
		public bool IsAnyPhaseComplete(Phase phases)
		{
			BitFlags32 completedPhases = (BitFlags32)(PlayerState.Instance.CompletedFTUEPhases);
			return completedPhases.isAnySet((int)phases) || m_pendingCompletedPhases.isAnySet((int)phases);
		}

		public bool IsPhaseComplete(Phase phase)
		{
			BitFlags32 completedPhases = (BitFlags32)(PlayerState.Instance.CompletedFTUEPhases);
			return completedPhases.isSet((int)phase) || m_pendingCompletedPhases.isSet((int)phase);
		}

		/// <summary>
		/// FTUE counts as active until FTUE_Run_With_Sprite is completed, pending included; later
		/// phases such as the second sprite drop or events don't affect it.
		/// </summary>
		public bool IsFTUEActive()
		{
			return !IsPhaseComplete(Phase.FTUE_Run_With_Sprite);
		}

		public bool IsEventFTUEComplete()
		{
			return IsPhaseComplete(Phase.FTUE_Events);
		}

		/// <summary>
		/// Calls to this method are dropped unless the DEBUG_FTUE symbol is defined, per the
		/// Conditional attribute.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG_FTUE")]
		public static void Log(object message)
	    {
	    }

		public bool GetIsReplayingTutorial()
		{
			return m_replayingTutorial;
		}

		/// <summary>
		/// Clears the replay flag first; an active gameplay phase is then completed, deferred to
		/// run end when a run is in progress.
		/// </summary>
		public void TutorialCompletedThisRun()
		{
			m_replayingTutorial = false;
			if (IsPhaseActive(Phase.Tutorial_Gameplay))
			{
				CompletePhase(Phase.Tutorial_Gameplay);
			}
		}

		public float GetDashMultiplier()
		{
			return m_dashMultiplier;
		}

		/// <summary>
		/// Restores the new-profile phase masks, FTUE team, FTUE mission 0 and character unlocks in
		/// one writer, then raises both events after the writer block ends so listeners re-check
		/// every phase.
		/// </summary>
		public void ResetFTUETutorials()
		{
			using (PlayerStateWriter writer = new PlayerStateWriter("ResettingFTUETutorials"))
			{
				writer.PlayerState.SetActiveFTUEPhases(m_intialActiveFTUEPhases);
				writer.PlayerState.SetCompletedFTUEPhases(0);
				CharacterLoader.Instance.SetupFTUETeam();
				MissionManager.Instance.SetFTUEMission(0, writer);
				CharacterUnLocks.Instance.ResetCharacterUnlocks(writer);
			}

			HLEventDispatch.GenerateEvent(OnPhaseComplete);
			HLEventDispatch.GenerateEvent(OnPhaseStart);
		}

		public void ReplayTutorial()
		{
			m_replayingTutorial = true;
		}

		/// <summary>
		/// Re-enables all input, clears every active phase, marks all 32 bits complete with -1 and
		/// sets FTUE mission -1, then raises both events.
		/// </summary>
		public void SkipFTUETutorials()
		{
			LeftDisabled = false;
			RightDisabled = false;
			JumpDisabled = false;
			RollDisabled = false;

			using (PlayerStateWriter writer = new PlayerStateWriter("skipping tutorials"))
			{
				writer.PlayerState.SetActiveFTUEPhases(0);
				writer.PlayerState.SetCompletedFTUEPhases(-1);
				MissionManager.Instance.SetFTUEMission(-1, writer);
			}

			HLEventDispatch.GenerateEvent(OnPhaseComplete);
			HLEventDispatch.GenerateEvent(OnPhaseStart);

		}

		/// <summary>
		/// New profile: seeds the initial phases and the starting red and gold ring balances, and
		/// drops any pending completions.
		/// </summary>
		private void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			writer.PlayerState.SetActiveFTUEPhases(m_intialActiveFTUEPhases);
			writer.PlayerState.SetCompletedFTUEPhases(0);
			writer.PlayerState.AddFreeRedStarRings(m_intialRedRingBalance);
			writer.PlayerState.AddRings(m_initialGoldRingBalance);
			m_pendingCompletedPhases = 0x00000000;
		}

		/// <summary>
		/// Events fire first so sequences sync with the loaded masks, and the telemetry queue is
		/// cleared. Initial phases missing from both masks are then activated: initial 0x00100001
		/// with completed 0x1 and active 0 gives 0x00100000.
		/// </summary>
		private void Event_PlayerStateLoadComplete(PlayerState state)
		{
			HLEventDispatch.GenerateEvent(OnPhaseComplete);
			HLEventDispatch.GenerateEvent(OnPhaseStart);

			ClearPendingTelemetryEvents();

			int newPhases = m_intialActiveFTUEPhases;
			int completed = state.CompletedFTUEPhases;
			int active = state.ActiveFTUEPhases;

			newPhases &= ~completed;
			newPhases &= ~active;

			if (newPhases != 0)
			{
				using (PlayerStateWriter writer = new PlayerStateWriter("FTUE activate new phases"))
				{
					ActivatePhases(newPhases, writer);
				}
			}
		}

		/// <summary>
		/// Wrappers around CompletePhase for single tutorials, with the same active, incomplete and
		/// mid-run deferral rules.
		/// </summary>
		public void CompleteEnerbeamTutorial()
		{
			CompletePhase(Phase.Tutorial_Enerbeam);
		}

		public void CompleteKnucklesTutorial()
		{
			CompletePhase(Phase.Tutorial_Knuckles);
		}

		public void CompleteShadowTutorial()
		{
			CompletePhase(Phase.Tutorial_Shadow);
		}

		public void CompleteBossTutorial()
		{
			CompletePhase(Phase.Tutorial_Boss);
		}

		/// <summary>
		/// Activates the given mask first, then strips it from completed, so those phases restart
		/// whatever their prior state.
		/// </summary>
		public void DebugResetPhases(int phases)
		{
			using (PlayerStateWriter writer = new PlayerStateWriter("Debug Reset FTUE Phases"))
			{
				ActivatePhases(phases, writer);
				writer.PlayerState.SetCompletedFTUEPhases(PlayerState.Instance.CompletedFTUEPhases & ~phases);
			}
		}

		/// <summary>
		/// Restores normal time scale and input, then writes each pending completion through the
		/// run-end writer, lowest bit first, so follow-up activations apply in bit order. Example:
		/// pending 0x00100001 completes FTUE_Start, then Tutorial_Gameplay. The pending mask is
		/// cleared afterwards.
		/// </summary>
		private void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			TimeScaler.Game = 1f;
			LeftDisabled = false;
			RightDisabled = false;
			JumpDisabled = false;
			RollDisabled = false;
			if (m_pendingCompletedPhases.ToInt() != 0)
			{
				for (int i = 0; i < 32; ++i)
				{
					if (m_pendingCompletedPhases.isSet(1 << i))
					{
						CompletePhaseImmediately((Phase)(1 << i), writer);
					}
				}
			}
			m_pendingCompletedPhases = 0x00000000;
		}

		private void Event_StartRunning()
		{
			//In the case of the tutorial lets block character controls until the player has finished initialization.  The player will choose when they want to start
			if (GameplayTutorialInProgress)
			{
				JumpDisabled = true;
				RollDisabled = true;
				LeftDisabled = true;
				RightDisabled = true;
			}
			// Pending completions left from an earlier run are discarded at run start.
			m_pendingCompletedPhases = 0x00000000;
		}

		private void Event_TeamSwapCharacterSelected()
		{
			// Choosing a swap character completes the junction tutorial.
			CompletePhase(Phase.Tutorial_Junction);
		}

		/// <summary>
		/// Fires the configured telemetry only when the profile's total run count is exactly 1.
		/// </summary>
		public void FirstRunTelemetry()
		{
			long totalRuns = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile);
			if(totalRuns == 1 && m_firstRunDeathTelemetry != null)
			{
				m_firstRunDeathTelemetry.TriggerFTUEActionTelemetryEvent();
			}
		}

		/// <summary>
		/// Fires when the unlocked-character stat equals 2; the writer is not used.
		/// </summary>
		private void Event_OnUnlockCharacter(PlayerStateWriter writer)
		{
			long totalUnlockedCharacters = MonoSingleton<PlayerStats>.Instance.GetStat(PlayerStats.Stat.CharactersUnlocked_TotalProfile);
			if (totalUnlockedCharacters == 2 && m_purchase3rdCharacterTelemetry != null)
			{
				m_purchase3rdCharacterTelemetry.TriggerFTUEActionTelemetryEvent();
			}
		}

		/// <summary>
		/// Fully finished old profile: no active phases, and the fixed set of FTUE phases plus the
		/// gameplay and junction tutorials marked complete; Knuckles, Enerbeam, Shadow and Boss
		/// stay incomplete.
		/// </summary>
		private void CompleteFTUE(PlayerStateWriter writer)
		{
			writer.PlayerState.SetActiveFTUEPhases(0);

			int completedPhases = (int)(Phase.FTUE_Start |
				Phase.FTUE_Inbox_First_Prize |
				Phase.FTUE_Character_Purchase |
				Phase.FTUE_Run_With_Second_Character |
				Phase.FTUE_Sprite_Get_First_Drop |
				Phase.FTUE_Sprite_Equip_First_sprite |
				Phase.FTUE_Run_With_Sprite |
				Phase.FTUE_Sprite_Get_Second_Drop |
				Phase.FTUE_Events |
				Phase.Tutorial_Gameplay |
				Phase.Tutorial_Junction);

			writer.PlayerState.SetCompletedFTUEPhases(completedPhases);
		}

		/// <summary>
		/// Upgrades the FTUE masks when a profile moves between API versions; each branch matches
		/// one exact source and target version pair.
		/// </summary>
		private void Event_PlayerStateMigrated(PlayerStateWriter writer, PlayerState migrationState, int newVersion)
		{
			// Version 3 to 4: clears a fixed block of bits from the active mask, then swaps an
			// active FTUE_Run_With_Sprite for FTUE_Sprite_Get_Second_Drop.
			if (newVersion == 4 && migrationState.ProfileAPIVersion == 3)
            {
                writer.PlayerState.SetActiveFTUEPhases(PlayerState.Instance.ActiveFTUEPhases & ~0x00000E00);

                if ((PlayerState.Instance.ActiveFTUEPhases & (int)Phase.FTUE_Run_With_Sprite) != 0)
                {
                    writer.PlayerState.SetActiveFTUEPhases((PlayerState.Instance.ActiveFTUEPhases & ~(int)Phase.FTUE_Run_With_Sprite) | (int)Phase.FTUE_Sprite_Get_Second_Drop);
                }
			}

			// Version 2 to 3: an FTUE_Final key means everything was finished. Otherwise phases
			// restart from the initial mask and are completed in FTUE order as far as the old
			// mission index and flags show, each through CompletePhaseImmediately so follow-ups
			// activate.
			if (newVersion == 3 && migrationState.ProfileAPIVersion == 2)
			{
				bool gameplayTutorial = Convert.ToBoolean(migrationState.GameplayTutorialComplete);
				bool knucklesTutorial = migrationState.KnucklesTutorialComplete;
				bool enerbeamTutorial = Convert.ToBoolean(migrationState.EnerbeamTutorialComplete);

				if(migrationState.FTUEState.ContainsKey("FTUE_Final"))
				{
					CompleteFTUE(writer);
					return;
				}

				writer.PlayerState.SetActiveFTUEPhases(m_intialActiveFTUEPhases);
				writer.PlayerState.SetCompletedFTUEPhases(0);


				// Mission 0 or an unfinished gameplay tutorial leaves the initial phases as they
				// are.
				if (gameplayTutorial && migrationState.FTUEMission > 0)
				{
					CompletePhaseImmediately(Phase.FTUE_Start, writer);
					CompletePhaseImmediately(Phase.Tutorial_Gameplay, writer);

					if (migrationState.FTUEMission == 1)
					{
						// Any unlock bit other than Sonic's counts as a bought character; with
						// Sonic's ID n the mask clears only bit n.
						int sonicSlot = 1 << CharacterDefines.GetCharacterID(CharacterDefines.Type.Sonic);
						int exceptSonicmask = ~sonicSlot;
						if((migrationState.CharacterUnlocks & exceptSonicmask) != 0)
						{
							CompletePhaseImmediately(Phase.FTUE_Inbox_First_Prize, writer);
							CompletePhaseImmediately(Phase.FTUE_Character_Purchase, writer);
						}
						else if (migrationState.RedStarRings >= 30)
						{
							CompletePhaseImmediately(Phase.FTUE_Inbox_First_Prize, writer);
						}
						return;
					}

					CompletePhaseImmediately(Phase.FTUE_Inbox_First_Prize, writer);
					CompletePhaseImmediately(Phase.FTUE_Character_Purchase, writer);
					CompletePhaseImmediately(Phase.FTUE_Run_With_Second_Character, writer);
					CompletePhaseImmediately(Phase.Tutorial_Junction, writer);

					// Mission 2: sprite phases depend on the inventory and on the first three
					// slots, where -1 means empty.
					if(migrationState.FTUEMission == 2)
					{
						if(migrationState.SpriteInventoryState.Count > 0)
						{
							CompletePhaseImmediately(Phase.FTUE_Sprite_Get_First_Drop, writer);

							int activeSpriteSlotsUsed = 0;
							for(int i = 0; i < 3; ++i)
							{
								if(migrationState.SpriteSlots[i] != -1)
								{
									activeSpriteSlotsUsed++;
								}
							}

							if(activeSpriteSlotsUsed > 0)
							{
								CompletePhaseImmediately(Phase.FTUE_Sprite_Equip_First_sprite, writer);
							}
						}
						return;
					}

					// Later missions: all FTUE sprite phases are done, and Knuckles and Enerbeam
					// follow the old flags.
					CompletePhaseImmediately(Phase.FTUE_Sprite_Get_First_Drop, writer);
					CompletePhaseImmediately(Phase.FTUE_Sprite_Equip_First_sprite, writer);
					CompletePhaseImmediately(Phase.FTUE_Run_With_Sprite, writer);

					if (knucklesTutorial)
					{
						CompletePhaseImmediately(Phase.Tutorial_Knuckles, writer);
					}
					if (enerbeamTutorial)
					{
						CompletePhaseImmediately(Phase.Tutorial_Enerbeam, writer);
					}
				}
			}
		}

		/// <summary>
		/// Queues a step ID once; duplicates are ignored.
		/// </summary>
		public void LogFTUITelemetryEvent(string stepid)
		{
			if (!m_pendingTelemetryEvents.Contains(stepid))
			{
				m_pendingTelemetryEvents.Add(stepid);
			}
		}

		/// <summary>
		/// Counts as sent when saved in PlayerState or still queued.
		/// </summary>
		public bool HasTelemetryEventBeenSent(string stepid)
		{
			if(PlayerState.Instance.FTUEActionsTriggered.Contains(stepid))
			{
				return true;
			}

			return m_pendingTelemetryEvents.Contains(stepid);
		}

		/// <summary>
		/// Moves the queue into PlayerState through the caller's writer, then empties it.
		/// </summary>
		public void PostTelemetryEvents(PlayerStateWriter writer)
		{

			for(int i = 0; i < m_pendingTelemetryEvents.Count; i++)
			{
				writer.PlayerState.LogFTUEActionTriggered(m_pendingTelemetryEvents[i]);
			}
			ClearPendingTelemetryEvents();
		}

		public void ClearPendingTelemetryEvents()
		{
			m_pendingTelemetryEvents.Clear();
		}

		private const string FTUEEventListCount = "FTUEEventListCount";
		private const string FTUEEventListName = "FTUEEvent{0}";

		/// <summary>
		/// Writes a count plus one property per entry, named FTUEEvent0, FTUEEvent1 and so on.
		/// </summary>
		private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
		{
			propertyList.AddProperty<int>(FTUEEventListCount, m_pendingTelemetryEvents.Count);
			for (int i = 0; i < m_pendingTelemetryEvents.Count; i++)
			{
				string propertyName = string.Format(FTUEEventListName, i.ToString());
				propertyList.AddProperty<string>(propertyName, m_pendingTelemetryEvents[i]);
			}
		}

		/// <summary>
		/// Clears first, so a store without the count key leaves the queue empty; entries are read
		/// back under the same index names.
		/// </summary>
		private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
		{
			m_pendingTelemetryEvents.Clear();
			if (propertyList.PropertyValid(FTUEEventListCount))
			{
				int eventCount = propertyList.AsInt(FTUEEventListCount);
				for (int i = 0; i < eventCount; i++)
				{
					string propertyName = string.Format(FTUEEventListName, i.ToString());
					m_pendingTelemetryEvents.Add(propertyList.AsString(propertyName));
				}
			}
		}
	}
}
