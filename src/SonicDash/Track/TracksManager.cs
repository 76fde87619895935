/*
 * Generates and maintains an endless run track: a main track plus optional rails and enerbeam side
 * tracks, with scenic pieces placed alongside. Update reads the current character's track,
 * segment, piece and lane each frame. It advances speed and difficulty, sends tunnel enter and
 * exit events, despawns passed segments, and raises junction and ground-rail flags on timers. The
 * SpawnTrack coroutine consumes those flags through CreateNextSegment and keeps the main track
 * topped up to its visible count. That path also starts a side track when the newest main segment
 * carries a spring or enerbeam power-up, and turns forks into tunnels. Zone changes and junctions
 * rebase every object around the first main segment, and ResetTrack ends the spawn loop so
 * RequestResetRunning can clear all run state and spawn a fresh track.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using SonicDash.Player;
using SonicDash.Objects;
using SonicDash.Constants;
using SonicDash.Templates;
using SonicDash.Boss;
using SonicDash.FTUE;
using SonicDash.Utils;
using SonicDash.Gameplay;

namespace SonicDash.Track
{
	/// <summary>
	/// Singleton MonoBehaviour that responds to HLEventDispatch events through the Event_ handlers
	/// below, each named after the event it registers for in Start.
	/// </summary>
	public class TracksManager : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Start rather than Awake, so it is still null for any code that reads it
		/// before this component's Start runs.
		/// </summary>
		public static TracksManager Instance
		{
			get;
			private set;
		}

		/// <summary>
		/// Sentinel meaning no side track is active, stored in the side-track start and end
		/// segment-number fields and in the last processed fork number.
		/// </summary>
		public const int NoSegment = -1;
		/// <summary>
		/// Only compared against the pending difficulty in the debug auto-reset path of
		/// UpdateSpeedAndDifficulty.
		/// </summary>
		public static int MaxDifficultyLevel = 10;
		/// <summary>
		/// SpawnTrack writes a new stage number here at each step, so the value shows how far the
		/// spawning coroutine has got; nothing in this class reads it.
		/// </summary>
		public static int TrackBugTracker = 0;

		static private float s_trackLevelHeight = 2.0f; // magic number for the height between track levels
		public static float TrackLevelHeight
		{
			get { return s_trackLevelHeight; }
		}

		/// <summary>
		/// Indexed by (int)Track.Type throughout, so the inspector array must hold one track per
		/// enum member, in enum order.
		/// </summary>
		[SerializeField]
		private Track[] m_tracks = new Track[System.Enum.GetNames(typeof(Track.Type)).Length];
		[SerializeField]
		private List<ScenicSegment> m_scenicTrack = new List<ScenicSegment>();
		[SerializeField]
		private int[] m_numSegmentsVisible = new int[System.Enum.GetNames(typeof(Track.Type)).Length];
		/// <summary>
		/// Passed to RemoveTunnelSegmentsUntil when the tunnel exit is generated.
		/// </summary>
		[SerializeField]
		private int m_numSegmentsVisibleInTunnel = 4;
		/// <summary>
		/// Added to the main visible count while the gameplay tutorial runs, so BuildScenic keeps
		/// more scenic pieces behind the player.
		/// </summary>
		[SerializeField]
		private int m_numSegmentsVisibleExtraBehindDuringFTUE = 8;
		/// <summary>
		/// Vertical offset added to the power-up position to place the enerbeam track above the
		/// ground.
		/// </summary>
		[SerializeField]
		private float m_enerbeamHeightAboveGround = 30.0f;
		/// <summary>
		/// This value and m_enerbeamSafeLandingAfter are z distances from the end of the enerbeam
		/// track. They are used to clear placeables from the main track where the player lands.
		/// </summary>
		[SerializeField]
		private float m_enerbeamSafeLandingBefore = 15.0f;
		[SerializeField]
		private float m_enerbeamSafeLandingAfter = 45.0f;
		/// <summary>
		/// Same role as the enerbeam landing distances, but measured from the end of the rails
		/// track.
		/// </summary>
		[SerializeField]
		private float m_railsSafeLandingBefore = 15.0f;
		[SerializeField]
		private float m_railsSafeLandingAfter = 45.0f;
		[SerializeField]
		private TrackGenerator[] m_trackGenerators = new TrackGenerator[System.Enum.GetNames(typeof(Track.Type)).Length]; // ground, air and enerbeam
		/// <summary>
		/// Bounds in seconds for the random interval that CalculateTimeNextJunction adds to the
		/// junction timer.
		/// </summary>
		[SerializeField]
		private float m_minTimeBeforeJuntcions;
		[SerializeField]
		private float m_maxTimeBeforeJuntcions;
		/// <summary>
		/// Once this many non-split junctions have been chosen, UpdateJunctionTimer forces the next
		/// junction to be a ForkSplit section.
		/// </summary>
		[SerializeField]
		private int m_maxJunctionsBeforeForceChangeZone;
		/// <summary>
		/// Bounds in seconds for the random interval that CalculateTimeNextGroundRails adds to the
		/// ground-rails timer.
		/// </summary>
		[SerializeField]
		private float m_minTimeBeforeGroundRails;
		[SerializeField]
		private float m_maxTimeBeforeGroundRails;
		[SerializeField]
		private TemplateSection m_tunnelSection = null;
		[SerializeField]
		private TemplateSection m_startSection = null;
		[SerializeField]
		private TemplateSection m_FTUESection = null;
		[SerializeField]
		private TemplateSection m_junctionFTUESection = null;
		[SerializeField]
		private TemplateSection m_KnucklesTutorial = null;
		[SerializeField]
		private TemplateSection m_shadowTutorial = null;
		[SerializeField]
		private TemplateSection m_bossTutorial = null;
		/// <summary>
		/// Seconds spent at MaxDifficultyLevel before the debug auto-run resets progress; read only
		/// when m_debugAutoRunResetDiffAndAutoSelectChar is set.
		/// </summary>
		[SerializeField]
		private float m_timeAfterMaxDifficultyBeforeReset;
		
		/// <summary>
		/// Fraction of the current segment the character must pass before several things happen:
		/// the previous segment despawns, a fork is processed, or a pending team swap starts.
		/// </summary>
		[SerializeField]
		float m_segmentRatioToDespawnPrevious;
		[SerializeField]
		private ScenicGenerator m_scenicGenerator = null;
		[SerializeField]
		private Vector3 m_relativePointToSpawnRails = new Vector3(0, 25f, 22.5f);
		[SerializeField]
		private bool m_debugQuickJunctions = false;
		public bool m_debugAutoRunResetDiffAndAutoSelectChar = false;
		public TrackGeneratorTemplates m_shadowEventTemplates;

		 // have the ordered sections been assigned for any track generator
		bool[] m_areTracksOrdered = new bool[System.Enum.GetNames(typeof(Track.Type)).Length];

		/// <summary>
		/// Both timers accumulate Time.deltaTime, and the "next" values are absolute thresholds on
		/// the same scale rather than countdowns. A junction is due when m_junctionsTimer reaches
		/// m_timeNextJunction.
		/// </summary>
		double m_junctionsTimer = 0;
		double m_timeNextJunction = 0; // how long until next big one
		
		double m_groundRailsTimer = 0;
		double m_timeNextGroundRails = 0; // how long until next rail

		/// <summary>
		/// Counts junctions chosen since the last ForkSplit; UpdateJunctionTimer compares it with
		/// m_maxJunctionsBeforeForceChangeZone.
		/// </summary>
		int m_numJunctionsBeforeForcedChange;
		bool m_isNextJunctionForced;
		/// <summary>
		/// Set by UpdateJunctionTimer and cleared by PrepareGenerationForJunction, which runs
		/// inside the next main-track CreateNextSegment.
		/// </summary>
		bool m_isNextSectiontJunction;

		/// <summary>
		/// Set when a fork sends the player into a tunnel and cleared by GenerateTunnelExit. While
		/// set, junction and ground-rail flags are not raised.
		/// </summary>
		bool m_isNextSectionTunnel;
		bool m_isNextSectionGroundRails;
		/// <summary>
		/// Remembers whether the last observed segment was a tunnel, so enter and exit events fire
		/// only on a change.
		/// </summary>
		bool m_previousSegmentWasTunnel;

		/// <summary>
		/// m_running gates Update. m_loading pauses generation and despawning during a zone change.
		/// m_spawning keeps the SpawnTrack loop alive. m_generatingTrack tells ChangeZone a
		/// generation pass is in progress.
		/// </summary>
		bool m_running = false;
		bool m_loading = false;
		bool m_spawning = false;
		bool m_generatingTrack = false;
		bool m_resetToOriginPending = false;

		int m_zoneIndexAfterReset;
		string[] m_zonesAfterReset;

		/// <summary>
		/// Segment number of the last fork handled by HandleTunnelSpawning, so each fork is counted
		/// and acted on only once.
		/// </summary>
		int m_lastForkProcesedSegmentNumber = NoSegment;

		/// <summary>
		/// Main-track segment number the newest segment must reach before TryBuildScenic places
		/// another scenic piece.
		/// </summary>
		int m_nextScenicNeededSegmentNumber = 0;

		Track.Type m_currentTrackType;
		Track m_currentTrack;
		TrackSegment m_currentSegment;
		TrackPiece m_currentPiece;
		TrackPiece.Lane? m_currentLane;

		TrackSegment m_previousSegment;

		/// <summary>
		/// Requested length in segments of the current rails and enerbeam tracks. The completed
		/// flags become true once the built track length equals that request.
		/// </summary>
		int m_railTrackToSpawn = 0;
		bool m_railTrackCompleted = false;
		int m_enerbeamTrackToSpawn = 0;
		bool m_enerbeamTrackCompleted = false;
		/// <summary>
		/// Enerbeams started this run; the first one resets the enerbeam generator, and later ones
		/// start its next section.
		/// </summary>
		int m_enerbeamCount = 0;

		/// <summary>
		/// Main-track segment numbers where the active side track begins and roughly ends (start
		/// plus requested length), or NoSegment when none is active.
		/// </summary>
		int m_railTrackStartAtMainTrackSegment = NoSegment;
		int m_railTrackAproxEndsAtMainTrackSegment = NoSegment;
		int m_enerbeamTrackStartAtMainTrackSegment = NoSegment;
		int m_enerbeamTrackAproxEndAtMainTrackSegment = NoSegment;

		/// <summary>
		/// Set when a fork leads into a tunnel. UpdateCharacterSwap clears it after sending
		/// StartTeamSwap.
		/// </summary>
		bool m_isCharacterSwapPending;

		public static bool GeneratingFromEditor { get; set; }

		public bool IsRunning
		{
			get { return m_running; }
		}

		public bool IsLoading
		{
			get { return m_loading; }
		}

		public bool IsGenerating
		{
			get { return m_generatingTrack; }
		}

		public bool IsReadyForRun
		{
			get;
			private set;
		}

		public Track GetTrack(Track.Type trackType)
		{
			return m_tracks[(int)trackType];
		}

		/// <summary>
		/// Uses the rotation of the track type's generator transform as that track's orientation.
		/// </summary>
		public Quaternion GetTrackRotation(Track.Type trackType)
		{
			Transform rot = m_trackGenerators[(int)trackType].transform;
			return rot.rotation;
		}

		public TrackGenerator GetTrackGenerator(Track.Type trackType)
		{
			return m_trackGenerators[(int)trackType];
		}

		/// <summary>
		/// Without an active enerbeam, allowed only if no rail track is active. With one, allowed
		/// only once the next main segment number passes the enerbeam's end. Example: enerbeam
		/// starts at 20 with length 5 and the last main segment is 24: 25 &gt; 25 is false; when
		/// the last segment is 25, 26 &gt; 25 is true.
		/// </summary>
		public bool CanSpawnRail()
		{
			if (m_enerbeamTrackStartAtMainTrackSegment == NoSegment)
			{
				return (m_railTrackStartAtMainTrackSegment == NoSegment);
			}

			int currentSegment = m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber + 1;
			if (currentSegment > m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirror of CanSpawnRail with the roles swapped: no active rails means allowed only if no
		/// enerbeam is active; otherwise allowed only past the rail track's end.
		/// </summary>
		public bool CanSpawnEnerbeam()
		{
			if (m_railTrackStartAtMainTrackSegment == NoSegment)
			{
				return (m_enerbeamTrackStartAtMainTrackSegment == NoSegment);
			}

			int currentSegment = m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber + 1;
			if (currentSegment > m_railTrackStartAtMainTrackSegment + m_railTrackToSpawn)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Once set, the ordered flag stays set as far as this class goes. It stops
		/// CreateNextSegment from inserting junctions or ground rails on that track, and it is
		/// passed to each generator Reset.
		/// </summary>
		public void SetOrderedGameplayForTrack(Track.Type trackType, TemplateSection[] sections, bool forceNow, bool resetToBeginning)
		{
			m_trackGenerators[(int)trackType].SetGenerationToOrdered(sections, forceNow, resetToBeginning);
			m_areTracksOrdered[(int)trackType] = true;
		}

		/// <summary>
		/// Estimates the seconds until the character reaches the far end point of the newest main
		/// segment. Example: end z 300, character z 120, speed 30 gives 6. It returns 0 when speed
		/// is zero or the main track is empty.
		/// </summary>
		public float GuesstimateExtraProgressAtGenerationPoint()
		{
			float speed = TrackResourcesManager.Instance.GetSpeedDescriptor().GetSpeed();
			float extraProgress = 0.0f;
			if(speed != 0.0f && m_tracks[(int)Track.Type.Main].m_segments.Count > 0)
			{
				float finalZCoord = m_tracks[(int)Track.Type.Main].m_segments[m_tracks[(int)Track.Type.Main].m_segments.Count - 1].EndPoints[1].Location.z;
				float characterZCoord = Team.Instance.CurrentCharacter.CurrentPosition.z;
				extraProgress = (finalZCoord - characterZCoord) / speed;
			}
			return extraProgress;
		}

		/// <summary>
		/// The speed descriptor's progress level counts from zero, so adding 1 gives a difficulty
		/// from 1 upward.
		/// </summary>
		public int GetDifficultyAtCharacterPoint()
		{
			float ratioToComplete;
			return TrackResourcesManager.Instance.GetSpeedDescriptor().GetProgressLevel( out ratioToComplete ) + 1;
		}

		/// <summary>
		/// Difficulty the player will have on reaching the newest segment, which
		/// UpdateSpeedAndDifficulty passes to TrackGenerator.ChangeDifficulty so new segments match
		/// it.
		/// </summary>
		public int GetDifficultyAtNextNegmentGenerationPoint()
		{
			float ratioToComplete;
			return TrackResourcesManager.Instance.GetSpeedDescriptor().GetProgressLevelWithExtraProgress( GuesstimateExtraProgressAtGenerationPoint(), out ratioToComplete ) + 1;
		}

		/// <summary>
		/// Queues a Knuckles or Shadow tutorial section if requested, otherwise the generator's
		/// standard tunnel exit. It then clears the tunnel flag, resets the forced-junction count
		/// and trims tunnel segments down to m_numSegmentsVisibleInTunnel relative to the player's
		/// segment.
		/// </summary>
		public void GenerateTunnelExit(TrackSegment playerSegment, bool useKnucklesTutorial, bool useShadowTutorial)
		{
			if(useKnucklesTutorial)
			{
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_KnucklesTutorial, 1, false, true, true );
			}
			else if(useShadowTutorial)
			{
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_shadowTutorial, 1, false, true, true );
			}
			else
			{
				m_trackGenerators[(int)Track.Type.Main].GenerateTunnelExit();
			}
			m_isNextSectionTunnel = false;

			m_numJunctionsBeforeForcedChange = 0;
			m_tracks[(int)Track.Type.Main].RemoveTunnelSegmentsUntil(m_numSegmentsVisibleInTunnel, playerSegment);
		}

		public Vector3 GetRelativePointToSpawnRails()
		{
			return m_relativePointToSpawnRails;
		}

		public int GetNumSegmentsVisibleForTrack(Track.Type tracktype)
		{
			return m_numSegmentsVisible[(int)tracktype];
		}

		#region MonoBehaviour
		void Awake()
		{
			// Resources.LoadAll runs synchronously before the yield, so m_forkSections is filled
			// within the first coroutine step and is ready for SelectRandomJunctionIndex.
			StartCoroutine( LoadTemplates() ); // Optimization focus. Try to load the junctions in this Awake (or something before the actual loading) instead of loading when the loading begins.
		}

		void Start()
		{
			Instance = this;

			HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("StartRunning", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("EndRunning", this, HLEventDispatch.Priority.Highest);
			HLEventDispatch.RegisterInterest("ChangeZone", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);

			// Both thresholds start as a random interval from zero, matching the zeroed timers.
			m_timeNextJunction = CalculateTimeNextJunction( 0);
			m_timeNextGroundRails = CalculateTimeNextGroundRails( 0);
		}

		// to be improved, we only load "normal" juntions now just to let it be loaded the junction for the outtro track change zone transition. 
		TemplateSection[] m_forkSections;
		IEnumerator LoadTemplates()
		{
			string path = "Track/Junctions";
			m_forkSections = Resources.LoadAll<TemplateSection>( path );
			yield return null;
		}

		float m_pendingDifficulty = 1.0f;
		float m_maxDifficultyResetTimer = 0;
		void Update()
		{
			// Nothing advances before StartRunning or after EndRunning, and nothing advances while
			// the character is dead, so timers and difficulty freeze.
			if (!m_running)
			{
				return;
			}
			
			Character currentCharacter = Team.Instance.CurrentCharacter;
			if (currentCharacter == null)
			{
				return;
			}
			
			if (currentCharacter.MainTrackMovementController.IsDeadState)
			{
				return; // halt whole generation & progress (opting not to use Time.timeScale = 0 as too global affects)
			}
			
			// Runs before the current segment and piece are refreshed below, so it judges tunnel
			// and energy state from the previous frame's values.
			UpdateSpeedAndDifficulty();

			m_currentTrack = currentCharacter.CurrentTrack;
			m_currentSegment = currentCharacter.CurrentSegment;
			m_currentPiece = currentCharacter.CurrentPiece;
			
			if (m_currentSegment == null || m_currentPiece == null)
			{
				return; //still gathering info -- try something else to conclude if needed
			}
			
			m_currentTrackType = m_currentTrack.TrackType;
			m_currentLane = currentCharacter.CurrentLane;

			// Order matters: tunnel events, despawning and swap checks all use the state refreshed
			// above, and the junction timer must see the current piece type.
			UpdateTunnelEnterAndExit();

			UpdateDespawning();

			UpdateCharacterSwap();

			UpdateJunctionTimer( );

			UpdateGroundRailsTimer();
		}

		private void UpdateSpeedAndDifficulty()
		{
			// Speed progress grows only outside tunnel pieces and energy segments, when not
			// dashing and with no gameplay tutorial running. It also pauses while a boss is loaded
			// with its tutorial pending, and while a team of more than one waits on the junction
			// tutorial.
			if( m_currentPiece != null && m_currentSegment != null && 
				m_currentPiece.PieceType != TrackPiece.Type.Tunnel &&
				m_currentSegment.SegmentType != TrackSegment.Type.Energy &&
				!Dashing.Instance.IsDashing &&
				!FTUEManager.Instance.GameplayTutorialInProgress )
			{
				// increase game speed
				if( !BossLoader.Instance.IsBossLoaded() || !FTUEManager.Instance.ShowBossTutorial )
				{
					if( CharacterLoader.Instance.PendingTeamSize() <= 1 || !FTUEManager.Instance.ShowJunctionTutorial )
					{
						TrackResourcesManager.Instance.GetSpeedDescriptor().IncreaseProgress(Time.deltaTime);
					}
				}
			}

			// In editor generation, a non-negative override level pins progress to that level
			// every frame.
			if( GeneratingFromEditor && TrackResourcesManager.Instance.GetSpeedDescriptor().m_overrideLevel >= 0 )
			{
				TrackResourcesManager.Instance.GetSpeedDescriptor().SetProgressToLevel( TrackResourcesManager.Instance.GetSpeedDescriptor().m_overrideLevel, false );
			}

			int pendingDifficulty = GetDifficultyAtNextNegmentGenerationPoint();

			// Difficulty is forwarded to TrackGenerator only when the rounded value changes, not
			// every frame.
			if( pendingDifficulty != m_pendingDifficulty )
			{
				#region DEBUG
				if( m_debugAutoRunResetDiffAndAutoSelectChar && pendingDifficulty == MaxDifficultyLevel)
					m_maxDifficultyResetTimer = m_timeAfterMaxDifficultyBeforeReset;
				#endregion

				m_pendingDifficulty = pendingDifficulty;
				TrackGenerator.ChangeDifficulty( pendingDifficulty );
			}
			#region DEBUG
			else if( m_debugAutoRunResetDiffAndAutoSelectChar && pendingDifficulty == MaxDifficultyLevel )
			{
				m_maxDifficultyResetTimer -= Time.deltaTime;
				if( m_maxDifficultyResetTimer < 0.0f )
				{
					m_maxDifficultyResetTimer = 0;
					TrackResourcesManager.Instance.GetSpeedDescriptor().ResetProgress();
				}
			}
			#endregion
		}

		private void UpdateTunnelEnterAndExit()
		{
			bool currentIsTunnel = false;
			// Runs only on a segment change. The first segment seen after a reset (previous null)
			// only records itself, so no event fires for it.
			if (m_previousSegment != m_currentSegment)
			{
				if (m_previousSegment != null && m_currentSegment != null)
				{
					currentIsTunnel = (m_currentSegment.SegmentType == TrackSegment.Type.Tunnel); // assuming segments only transition to a tunnel/no-tunnel
					
					// Send the corresponding event
					if (!m_previousSegmentWasTunnel && currentIsTunnel)
					{
						HLEventDispatch.GenerateEvent("EnterTunnel");
					}
					else if (m_previousSegmentWasTunnel && !currentIsTunnel)
					{
						HLEventDispatch.GenerateEvent("ExitTunnel");
					}
					m_previousSegmentWasTunnel = currentIsTunnel;
				}
				m_previousSegment = m_currentSegment;
			}
		}

		private bool CanDespawn()
		{
			if(m_loading)
				return false;

			// Never despawns while the player is on the first main segment, because that is the
			// one that would go.
			if(m_currentSegment == m_tracks[(int)m_currentTrackType].m_segments[0])
				return false;

			// During the tutorial one extra segment is kept behind the player. Otherwise the
			// player must pass m_segmentRatioToDespawnPrevious of the current segment first.
			if(FTUEManager.Instance.GameplayTutorialInProgress)
			{
				if(m_currentSegment == m_tracks[(int)m_currentTrackType].m_segments[1])
					return false;
			}
			else if(Team.Instance.CurrentCharacter.CurrentSegmentProgression < m_segmentRatioToDespawnPrevious)
				return false;

			return true;
		}

		private bool CanDespawnRails()
		{
			if(m_currentTrackType == Track.Type.Rails)
				return true;
			else if(m_railTrackStartAtMainTrackSegment > NoSegment && m_currentTrackType == Track.Type.Main && m_currentSegment.SegmentNumber > m_railTrackStartAtMainTrackSegment)
				return true;
			return false;
		}

		private bool CanDespawnEnerbeam()
		{
			if(m_currentTrackType == Track.Type.Enerbeam)
				return true;
			else if(m_enerbeamTrackStartAtMainTrackSegment > NoSegment && m_currentTrackType == Track.Type.Main && m_currentSegment.SegmentNumber > m_enerbeamTrackStartAtMainTrackSegment )
				return true;
			return false;
		}

		/// <summary>
		/// Each frame that despawning is allowed removes at most one segment from each track. Side
		/// tracks are handled before the main track.
		/// </summary>
		private void UpdateDespawning()
		{
			if(CanDespawn())
			{
				if(CanDespawnRails())
				{
					if(m_tracks[(int)Track.Type.Rails].m_segments.Count > 0)
						m_trackGenerators[(int)Track.Type.Rails].DespawnFirstSegment();
					else
					{
						// An emptied side track clears its start and end markers, which lets
						// CanSpawnRail, CanSpawnEnerbeam and CheckForRailsAndEnerbeams start a new
						// one.
						m_railTrackStartAtMainTrackSegment = NoSegment;
						m_railTrackAproxEndsAtMainTrackSegment = NoSegment;
					}
				}
				
				if(CanDespawnEnerbeam())
				{
					if(m_currentTrackType == Track.Type.Main)
					{
						// Back on the main track, the requested enerbeam length is cut to what has
						// been built. The completion check then holds, and the generation guard
						// stops adding beam segments the player can no longer reach.
						m_enerbeamTrackToSpawn = Math.Min( m_enerbeamTrackToSpawn, m_tracks[( int )Track.Type.Enerbeam].TrackLength);
						m_enerbeamTrackCompleted = false;
					}
					if(m_tracks[(int)Track.Type.Enerbeam].m_segments.Count > 0)
						m_trackGenerators[(int)Track.Type.Enerbeam].DespawnFirstSegment();
					else
					{
						m_enerbeamTrackStartAtMainTrackSegment = NoSegment;
						m_enerbeamTrackAproxEndAtMainTrackSegment = NoSegment;
					}
				}
				
				m_trackGenerators[(int)Track.Type.Main].DespawnFirstSegment();
			}
		}

		private void UpdateCharacterSwap()
		{
			Character currentCharacter = Team.Instance.CurrentCharacter;

			//if we have a team swap pending then when our piece is the tunnel we can trigger the swap
			if (m_isCharacterSwapPending && currentCharacter.CurrentPiece != null && currentCharacter.CurrentPiece.PieceType == TrackPiece.Type.Tunnel && currentCharacter.CurrentSegmentProgression >= m_segmentRatioToDespawnPrevious)
			{
				HLEventDispatch.GenerateEvent("StartTeamSwap");
				m_isCharacterSwapPending = false;
			}
		}

		private void UpdateJunctionTimer( )
		{
			// In a tunnel the timer is frozen and the threshold is redrawn each frame from it, so
			// a fresh random interval starts when the player leaves.
			if( m_currentPiece.PieceType == TrackPiece.Type.Tunnel )
			{
				m_timeNextJunction = CalculateTimeNextJunction( m_junctionsTimer );
			}
			else
			{
				// count down
				if( !FTUEManager.Instance.GameplayTutorialInProgress && CharacterLoader.Instance.LoadedTeamSize() > 1 && !BossLoader.Instance.IsBossLoaded() )
				{
					m_junctionsTimer += Time.deltaTime;
				}
			}

			// The flag stays raised until the next main segment is generated. When enough
			// non-split junctions have passed, the counter resets and the coming junction is
			// marked as forced.
			if( m_junctionsTimer >= m_timeNextJunction && !m_isNextSectionTunnel )
			{
				if( m_numJunctionsBeforeForcedChange >= m_maxJunctionsBeforeForceChangeZone )
				{
					// force a change junction
					m_isNextJunctionForced = true;
					m_numJunctionsBeforeForcedChange = 0;
				}

				m_isNextSectiontJunction = true;
			}
		}

		private void UpdateGroundRailsTimer() // This is only for ground rails
		{
			// Unlike the junction timer, this one advances regardless of team size, tutorial or
			// boss.
			if(m_currentPiece.PieceType != TrackPiece.Type.Tunnel)
			{
				// count down
				m_groundRailsTimer += Time.deltaTime;
			}
			else
			{
				m_isNextSectionGroundRails = false;
				m_timeNextGroundRails = CalculateTimeNextGroundRails( m_groundRailsTimer );
			}

			// Ground rails are never flagged while a tunnel or junction is pending, so a junction
			// takes precedence.
			if( m_groundRailsTimer >= m_timeNextGroundRails && !m_isNextSectionTunnel && !m_isNextSectiontJunction && !m_isNextSectiontJunction)
			{	
				m_isNextSectionGroundRails = true;
			}
		}

		

		private bool GeneratorsAreReady()
		{
			for (int i = 0; i < m_trackGenerators.Length; ++i)
			{
				if (!m_trackGenerators[i].IsLoaded)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Waits for generators and track resources, resets generators, builds the start section
		/// and queues any tutorial section, then fills the main track. Afterwards it loops until
		/// m_spawning is cleared by ResetTrack, and finally calls RequestResetRunning, which starts
		/// a new SpawnTrack.
		/// </summary>
		private IEnumerator SpawnTrack(bool blocking)
		{
			// bit of extra breathing space/time, otherwise scenic at runtime started too late
			// due to being up at the same time as the track resource manager caching & merging meshes etc
			yield return null;

			// wait until all generators are ready
			while (!GeneratorsAreReady())
			{
				yield return null;
			}
			
			// need to load resources for track
			while (!TrackResourcesManager.IsLoaded)
			{
				yield return null;
			}

			TrackBugTracker = 1;
			for (int i = 0; i < m_trackGenerators.Length; ++i)
			{
				if (!m_trackGenerators[i].IsLoaded)
				{
					yield return null;
				}
				m_trackGenerators[i].Reset(m_areTracksOrdered[i]);
			}
	
			TrackBugTracker = 2;

			m_spawning = true;

			#region FIRST_SEGMENTS
			if (!GeneratingFromEditor)
			{
				// First Start Section
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_startSection, 1, true, true, true  );
				// One segment per template segment of the start section, so the whole ordered
				// start section is built first.
				for(int i = 0; i < m_startSection.m_templateSegments.Length; ++i )
				{
					yield return StartCoroutine(CreateNextSegment(Track.Type.Main, TrackPiece.Lane.Middle, blocking)); // Start section contains an ordered template section
				}

				TrackBugTracker = 3;

				// Only one follow-up section is queued here: the gameplay tutorial takes priority,
				// then the boss tutorial, then a Knuckles or Shadow tutorial chosen by the second
				// team slot, read from PlayerState or the special line-up.
				if( FTUEManager.Instance.GameplayTutorialInProgress )
				{
					TrackBugTracker = 4;
					m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_FTUESection, 1, true, true, true );
					TrackBugTracker = 5;
				}
				else
				{
					TrackBugTracker = 6;
					if( BossLoader.Instance.IsBossLoaded() )
					{
						TrackBugTracker = 7;
						if(FTUEManager.Instance.ShowBossTutorial)
							m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_bossTutorial, 1, true, true, true );
					}
					else if( !CharacterLoader.Instance.SpecialLineUp )
					{
						TrackBugTracker = 8;
						if(PlayerState.Instance.GetCharacterSlot(1) == CharacterDefines.Type.Knuckles && FTUEManager.Instance.ShowKnucklesTutorial)
						{
							m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_KnucklesTutorial, 1, true, true, true );
						}
						else if(PlayerState.Instance.GetCharacterSlot(1) == CharacterDefines.Type.Shadow && FTUEManager.Instance.ShowShadowTutorial)
						{
							m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_shadowTutorial, 1, true, true, true );
						}
					}
					else
					{
						TrackBugTracker = 9;
						if(CharacterLoader.Instance.GetSpecialSetupSlots[1] == ( int )CharacterDefines.Type.Knuckles && FTUEManager.Instance.ShowKnucklesTutorial)
						{
							m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_KnucklesTutorial, 1, true, true, true );
						}
						else if(CharacterLoader.Instance.GetSpecialSetupSlots[1] == ( int )CharacterDefines.Type.Shadow && FTUEManager.Instance.ShowShadowTutorial)
						{
							m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_shadowTutorial, 1, true, true, true );
						}
					}
				}
			}

			TrackBugTracker = 10;

			// Starts at 1, adding visible-count minus one segments after the start section.
			// Example: a 3-segment start section and a visible count of 8 give 10 segments before
			// the run is marked ready.
			for (int i = 1; i < m_numSegmentsVisible[(int)Track.Type.Main]; ++i)
			{
				yield return StartCoroutine(CreateNextSegment(Track.Type.Main, TrackPiece.Lane.Middle, blocking));
			}
			#endregion
			TrackBugTracker = 11;

			yield return null;
	
			IsReadyForRun = true;

			// Only the initial fill may block; every later segment is generated non-blocking.
			blocking = false;
	
			TrackBugTracker = 12;
			while (m_spawning)
			{
				TrackBugTracker = 13;
				// The origin reset waits for the end of the frame and is retried on later passes
				// until IsSafeToPerformReset allows it.
				if (m_resetToOriginPending)
				{
					TrackBugTracker = 14;
					if (IsSafeToPerformReset())
					{
						TrackBugTracker = 15;
						yield return new WaitForEndOfFrame();
						PerformResetToOrigin();
					}
				}

				TrackBugTracker = 16;
				if (!m_loading)
				{
					TrackBugTracker = 17;
					m_generatingTrack = true;
	
					TrackBugTracker = 18;
					int requiredVisibleSegments = m_numSegmentsVisible[(int)Track.Type.Main];
					int actualSegments = m_tracks[(int)Track.Type.Main].m_segments.Count;

					TrackBugTracker = 19;
					// Uses <=, so the track is topped up to one past the visible count. Example:
					// visible 8 with 8 present generates a ninth.
					if (actualSegments <= requiredVisibleSegments)
					{
						TrackBugTracker = 20;
						yield return StartCoroutine(CreateNextSegment(Track.Type.Main, TrackPiece.Lane.Middle, blocking));
	
						TrackBugTracker = 21;
						// Rails count as complete once the built length equals the requested
						// length. While the player rides them, placeables near the landing z on
						// the newest main segment are cleared, using the after distance and the
						// before distance in turn.
						if (m_tracks[(int)Track.Type.Rails].TrackLength == m_railTrackToSpawn)
						{
							m_railTrackCompleted = true;
						}
	
						TrackBugTracker = 22;
						if (m_currentTrack != null && m_currentTrack.TrackType == Track.Type.Rails && m_railTrackCompleted)
						{
							Track mainTrack = m_tracks[(int)Track.Type.Main];
							Track railsTrack = m_tracks[(int)Track.Type.Rails];
							int mainLength = mainTrack.m_segments.Count;
							int railsLength = railsTrack.m_segments.Count;
							Vector3 position = new Vector3(0, 0, railsTrack.m_segments[railsLength-1].EndPoints[1].Location.z);
	
							TrackBugTracker = 23;
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength-1], position, m_railsSafeLandingAfter, true, false);
							TrackBugTracker = 24;
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength-1], position, m_railsSafeLandingBefore, false, true);
							TrackBugTracker = 25;
						}
	
						TrackBugTracker = 26;
						if (m_tracks[(int)Track.Type.Enerbeam].TrackLength == m_enerbeamTrackToSpawn)
						{
							m_enerbeamTrackCompleted = true;
						}
	
						TrackBugTracker = 27;
						if (m_currentTrack != null && m_currentTrack.TrackType == Track.Type.Enerbeam && m_enerbeamTrackCompleted)
						{
							TrackBugTracker = 28;
							Track mainTrack = m_tracks[(int)Track.Type.Main];
							Track beamTrack = m_tracks[(int)Track.Type.Enerbeam];
							int mainLength = mainTrack.m_segments.Count;
							int beamLength = beamTrack.m_segments.Count;
							Vector3 position = new Vector3(0, 0, beamTrack.m_segments[beamLength-1].EndPoints[1].Location.z);
	
							TrackBugTracker = 29;
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength-1], position, m_enerbeamSafeLandingAfter, true, false);
							TrackBugTracker = 30;
							mainTrack.BanishPlaceablesAround(mainTrack.m_segments[mainLength-1], position, m_enerbeamSafeLandingBefore, false, true);
						}

						TrackBugTracker = 31;
						// Segments created during a dash are passed to HideObjectsWhenDashing like
						// the rest of the track.
						if( Dashing.Instance.IsDashing )
						{
							TrackBugTracker = 32;
							m_tracks[( int )Track.Type.Main].HideObjectsWhenDashing( false );
						}
					}

					//Create rails if needed
					TrackBugTracker = 33;
					// A side track grows by at most one segment per pass, only while below its
					// visible cap and below its requested length, and only once it has a start
					// segment above zero.
					if (m_tracks[(int)Track.Type.Rails].m_segments.Count < m_numSegmentsVisible[(int)Track.Type.Rails] && m_railTrackStartAtMainTrackSegment > 0)
					{
						TrackBugTracker = 34;
						if (m_tracks[(int)Track.Type.Rails].TrackLength < m_railTrackToSpawn)
						{
							TrackBugTracker = 35;
							yield return StartCoroutine(CreateNextSegment(Track.Type.Rails, TrackPiece.Lane.Middle, blocking));
						}
					}
	
					//Create enerbeam if needed
					TrackBugTracker = 36;
					if (m_tracks[(int)Track.Type.Enerbeam].m_segments.Count < m_numSegmentsVisible[(int)Track.Type.Enerbeam] && m_enerbeamTrackStartAtMainTrackSegment > 0)
					{
						TrackBugTracker = 37;
						if (m_tracks[(int)Track.Type.Enerbeam].TrackLength < m_enerbeamTrackToSpawn)
						{
							TrackBugTracker = 38;
							yield return StartCoroutine(CreateNextSegment(Track.Type.Enerbeam, TrackPiece.Lane.Middle, blocking));
						}
					}
					
					TrackBugTracker = 38;
					// Runs every pass, even when no segment was created, so a fork the player has
					// just crossed is still handled.
					yield return StartCoroutine( HandleTunnelSpawning( blocking ) );
	
					m_generatingTrack = false;
				}
				TrackBugTracker = 39;
				// Each pass waits for a fixed update, so generation runs at most once per physics
				// step.
				yield return new WaitForFixedUpdate();
			}
			TrackBugTracker = 40;
			RequestResetRunning();
		}

		private IEnumerator HandleTunnelSpawning( bool blocking )
		{
			// Each fork is handled once, and only after the character passes the despawn ratio
			// within it.
			if(m_currentSegment == null)
				yield break;

			//Handle the case where we've just happened to pass a fork but we haven't hit the key tracker due to "go to tunnel" situations.

			// if we've hit junction which should trigger the tunnel section, then prepare for that
			if (m_currentSegment.IsFork() && m_lastForkProcesedSegmentNumber != m_currentSegment.SegmentNumber)
			{
				//only count progress half way through the segment to avoid instant kills, ensure the "go to tunnel" from TrackRunner has fired
				if (Team.Instance.CurrentCharacter.CurrentSegmentProgression >= m_segmentRatioToDespawnPrevious)
				{
					//increment the number of tunnel sections hit.
					PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Junctions, 1);

					// The exit lane is Left or Right only when the player is in that lane on a
					// fork type that branches that way (ForkSplit and Fork3 branch both ways);
					// otherwise it stays Middle.
					TrackPiece.Lane forkLane = TrackPiece.Lane.Middle;

					switch ( m_currentPiece.PieceLane )
					{
						case TrackPiece.Lane.Left:
						{
							switch ( m_currentSegment.SegmentType )
							{
								case TrackSegment.Type.ForkLeft:
								case TrackSegment.Type.ForkSplit:
								case TrackSegment.Type.Fork3:
								{
									forkLane = TrackPiece.Lane.Left;
									Team.Instance.CurrentCharacter.TrackRunner.SetToMiddleLaneOnNextSegment = true;
									break;
								}
							}

							break;
						}

						case TrackPiece.Lane.Middle:
						{
							break;
						}

						case TrackPiece.Lane.Right:
						{
							switch ( m_currentSegment.SegmentType )
							{
								case TrackSegment.Type.ForkRight:
								case TrackSegment.Type.ForkSplit:
								case TrackSegment.Type.Fork3:
								{
									forkLane = TrackPiece.Lane.Right;
									Team.Instance.CurrentCharacter.TrackRunner.SetToMiddleLaneOnNextSegment = true;
									break;
								}
							}

							break;
						}
					}

					int nextPieceIndex = m_tracks[(int)Track.Type.Main].m_segments.IndexOf(m_currentSegment) + 1;
					// A tunnel starts only from an outer lane whose entry in GoingToTunnel is set.
					// Everything generated after the current segment is then removed, and the
					// tunnel's first segment is generated straight away from the exit lane.
					if (m_currentSegment.GoingToTunnel[(int)m_currentLane.Value] && m_currentLane != TrackPiece.Lane.Middle)
					{
						m_isNextSectionTunnel = true;
						m_isCharacterSwapPending = true;
						m_isNextSectionGroundRails = false;
						m_timeNextGroundRails = CalculateTimeNextGroundRails( m_groundRailsTimer );

						RemoveSegmentsFromTrack(Track.Type.Main, nextPieceIndex);
						m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_tunnelSection, 0, true, true, true );

						Pair<TemplateSection, TemplateSegment> generatedPair = new Pair<TemplateSection, TemplateSegment>();
	
						// Generate the first piece of it
						yield return StartCoroutine( m_trackGenerators[(int)Track.Type.Main].GenerateNextSegment( forkLane, generatedPair, false, blocking ) );

						// Refresh character SplineComputers to let it float or snap to the new track
						Team.Instance.CurrentCharacter.TrackRunner.FindNextSpline( m_currentTrack );

						//start the coins flying across the rings as soon as the tunnel starts generating.
						HLEventDispatch.GenerateEvent("StartBankRings");
					}

					// Recorded even when no tunnel was triggered, so the same fork is not counted
					// twice.
					m_lastForkProcesedSegmentNumber = m_currentSegment.SegmentNumber;
				}
			}
		}

		/// <summary>
		/// Counts the given segment plus those after it; e.g. index 3 in a 10-segment track gives
		/// 7. Returns 0 if the segment is not on the main track.
		/// </summary>
		private int NumberOfSegmentsAheadOnMainTrack(TrackSegment segment)
		{
			List<TrackSegment> list = m_tracks[(int)Track.Type.Main].m_segments;
			for(int i = 0; i < list.Count; ++i )
			{
				if(list[i] == segment)
					return list.Count - i;
			}
			return 0;
		}

		/// <summary>
		/// Returns the segment's index, i.e. how many segments lie before it, or 0 if it is not
		/// found.
		/// </summary>
		private int NumberOfSegmentsBehindOnMainTrack(TrackSegment segment)
		{
			List<TrackSegment> list = m_tracks[(int)Track.Type.Main].m_segments;
			for(int i = 0; i < list.Count; ++i )
			{
				if(list[i] == segment)
					return i;
			}
			return 0;
		}

		private void PrepareGenerationForJunction()
		{
			// The timers are rescheduled and a reset to origin is requested before the early
			// returns. Single-character teams and players on an enerbeam therefore skip the
			// junction, but the timing still restarts.
			m_timeNextJunction = CalculateTimeNextJunction( m_junctionsTimer );
			m_isNextSectiontJunction = false;

			m_timeNextGroundRails = CalculateTimeNextGroundRails( m_groundRailsTimer );

			m_resetToOriginPending = true;

			bool isSinglePlayer = CharacterLoader.Instance.PendingTeamSize() <= 1;
			if(isSinglePlayer)
				return;

			bool isBusy = Team.Instance.CurrentCharacter.isOnEnerbeam();
			if(isBusy)
				return;

			// The junction tutorial section is queued, and the next junction is pushed to infinity
			// so no random junction follows until a reset.
			if( FTUEManager.Instance.ShowJunctionTutorial )
			{
				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_junctionFTUESection, 1, false, true, true );
				m_timeNextJunction = double.PositiveInfinity;
			}
			else
			{
				int selected = SelectRandomJunctionIndex( m_isNextJunctionForced );

				m_trackGenerators[(int)Track.Type.Main].SetGenerationToSpecific( m_forkSections[selected], 1, false, true, true );
			}
		}

		/// <summary>
		/// When forced, only sections whose junction is ForkSplit are candidates, so at least one
		/// such section must be loaded. Choosing a split resets the counter and the forced flag;
		/// any other choice increments the counter.
		/// </summary>
		private int SelectRandomJunctionIndex( bool forcedChange )
		{
			List<int> junctionIndexList = new List<int>();
			for( int i = 0; i < m_forkSections.Length; ++i )
			{
				if( forcedChange )
				{
					if( m_forkSections[i].ContainsJuntion() == TrackSegment.Type.ForkSplit )
					{
						junctionIndexList.Add( i );
					}
				}
				else
					junctionIndexList.Add( i );	// all types are allowed
			}

			// Select Random
			int selectedIndex = junctionIndexList[UnityEngine.Random.Range( 0, junctionIndexList.Count )];

			// reset back to split count when we've selected a split junction
			if( m_forkSections[selectedIndex].ContainsJuntion() == TrackSegment.Type.ForkSplit)
			{
				m_isNextJunctionForced = false;
				m_numJunctionsBeforeForcedChange = 0;
			}
			else
				m_numJunctionsBeforeForcedChange +=1;

			return selectedIndex;
		}

		private void PrepareGenerationForGroundRails()
		{
			// Ground rails are requested only when the main generator is not on, and not about to
			// switch to, a specific section. The threshold goes to infinity either way until a
			// tunnel or junction redraws it.
			if( m_trackGenerators[(int)Track.Type.Main].CurrentGenerationType != TrackGenerator.GenerationType.SpecificSection && m_trackGenerators[(int)Track.Type.Main].NextGenerationType != TrackGenerator.GenerationType.SpecificSection )
				m_trackGenerators[(int)Track.Type.Main].GenerateGroundRails();

			m_isNextSectionGroundRails = false;
			m_timeNextGroundRails = double.PositiveInfinity;
		}

		/// <summary>
		/// Gaps are restricted when the main track length is within one of a side track's end
		/// segment and the player is on or heading to that side track. Example: enerbeam start 20,
		/// length 6 gives end 26, so lengths 25 to 27 qualify.
		/// </summary>
		private void SetupSafeLandingZoneForGaps(Track.Type trackType, out bool restrictGaps)
		{
			restrictGaps = false;
			// Calculates if gaps must be limited
			if(trackType == Track.Type.Main && Team.Instance.CurrentCharacter != null)
			{
				// If enerbeam track is about to end or we're at the last segment, limit gap size.
				if(m_enerbeamTrackStartAtMainTrackSegment != NoSegment)
				{
					int enerbeamEnd = m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn;
					if(m_tracks[(int)Track.Type.Main].TrackLength >= enerbeamEnd - 1 && m_tracks[(int)Track.Type.Main].TrackLength <= enerbeamEnd + 1)
					{
						if(Team.Instance.CurrentCharacter.isOnEnerbeam() || Team.Instance.CurrentCharacter.MainTrackMovementController.IsJumpingToEnerbeam()
							|| m_currentSegment == null || m_currentSegment.SegmentNumber <= m_enerbeamTrackStartAtMainTrackSegment)
						{
							restrictGaps = true;
						}
					}
				}

				// If rail track is about to end or we're at the last segment, limit gap size.
				if(m_railTrackStartAtMainTrackSegment != NoSegment)
				{
					int railEnd = m_railTrackStartAtMainTrackSegment + m_railTrackToSpawn;
					if(m_tracks[(int)Track.Type.Main].TrackLength >= railEnd - 1 && m_tracks[(int)Track.Type.Main].TrackLength <= railEnd + 1 )
					{
						if(m_currentTrackType == Track.Type.Rails || m_currentSegment == null
							|| m_currentSegment.SegmentNumber <= m_railTrackStartAtMainTrackSegment)
						{
							restrictGaps = true;
						}
					}
				}
			}

		}

		/// <summary>
		/// Inspects only the newest main segment, and at most one side track starts from it. A
		/// rails spring needs no active rails and a segment past the enerbeam's end; an enerbeam
		/// needs no rails found here, no active enerbeam and a segment past the rail end. Unused
		/// springs and power-ups are deactivated.
		/// </summary>
		private void CheckForRailsAndEnerbeams()
		{
			// Only the Ground is being used as reference to put the rails and Enerbeam track as children in the hierarchy.
			bool foundRails = false;
			TrackSegment trackSegment = m_tracks[(int)Track.Type.Main].GetLastSegment();
			
			if(trackSegment != null)
			{
				Spring spring = trackSegment.GetSpringGoingOtherTrackInSegment(Track.Type.Rails);
				if (spring != null && m_railTrackStartAtMainTrackSegment == NoSegment && trackSegment.SegmentNumber > m_enerbeamTrackAproxEndAtMainTrackSegment)
				{
					SpawnRailTrack(spring);
					foundRails = true;
				}
				else if (spring != null)
				{
					spring.gameObject.SetActive(false);
				}
				
				PowerUp powerUp = trackSegment.FindPowerupInSegment(PowerUp.Type.Enerbeam);
				if (powerUp != null)
				{
					if (!foundRails && m_enerbeamTrackStartAtMainTrackSegment == NoSegment && trackSegment.SegmentNumber > m_railTrackAproxEndsAtMainTrackSegment)
					{
						SpawnEnerbeamTrack(m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber, powerUp.transform);
					}
					else
					{
						powerUp.gameObject.SetActive(false);
					}
				}
			}
		}

		private void SpawnRailTrack(Spring spring)
		{
			m_tracks[(int)Track.Type.Rails].Clear();
			// The side track is tied to the main segment after the newest one, and its approximate
			// end is that start plus the spring's segment count.
			m_railTrackStartAtMainTrackSegment = m_tracks[(int)Track.Type.Main].GetLastSegment().SegmentNumber + 1;
			m_railTrackToSpawn = spring.NumSegmentsToSpawn;
			m_railTrackAproxEndsAtMainTrackSegment = m_railTrackStartAtMainTrackSegment + m_railTrackToSpawn;
			m_railTrackCompleted = false;
			
			if(spring.SectionToSpawn != null)
			{
				m_trackGenerators[(int)Track.Type.Rails].SetGenerationToSpecific(spring.SectionToSpawn, 1, true, true, true);
			}
			else
			{
				m_trackGenerators[(int)Track.Type.Rails].StartNextSection();
			}
			
			m_tracks[(int)Track.Type.Rails].transform.position = spring.GetEndOfSpringBounce().Location;
			Quaternion fall = spring.GetEndOfSpringBounce().Orientation;
			// Keeps yaw and roll of the bounce end orientation and drops pitch, so the rails track
			// stays level.
			fall = Quaternion.Euler(0, fall.eulerAngles.y, fall.eulerAngles.z);
			m_tracks[(int)Track.Type.Rails].transform.rotation = fall;
		}

		private void SpawnEnerbeamTrack(int startSegment, Transform powerUpTransform)
		{
			int segmentToSpawnFrom = startSegment;
			// Skips the spawn if an enerbeam already starts at this main segment.
			if (m_enerbeamTrackStartAtMainTrackSegment != segmentToSpawnFrom + 1)
			{
				Character character = Team.Instance.CurrentCharacter;
                // NOTE, using the team setup instead of the character list is only valid due to the fact that we only ever start runs with 3 characters, and not swapping mid-run
				int numSegmentsToSpawn = (character != null) ? character.CalcEnerbeamTrackLength() : CharacterDefaultParameters.Instance.m_enerbeamControllerParameters.m_enerbeamMinLength;
				m_tracks[(int)Track.Type.Enerbeam].Clear();
				m_enerbeamTrackStartAtMainTrackSegment = segmentToSpawnFrom + 1;
				m_enerbeamTrackToSpawn = numSegmentsToSpawn;
				m_enerbeamTrackAproxEndAtMainTrackSegment = m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn;
				m_enerbeamTrackCompleted = false;
				
				Vector3 spawnPoint = powerUpTransform.position;
				spawnPoint.y += m_enerbeamHeightAboveGround;
				// Moves the start ahead along the main track by launch time plus pull time
				// multiplied by current speed. Example: 0.5 s + 1.0 s at speed 40 moves it 60
				// units forward.
				if (character != null)
				{
					Quaternion rotation = GetTrackRotation(Track.Type.Main);
					Vector3 aheadFromMainTrack = rotation * Vector3.forward;
					float addedTime = character.EnerbeamLaunchTime + character.EnerbeamInitialPullTime;
					float addedLength = addedTime * character.MainTrackMovementController.TrackRunner.CurrentSpeed;
					spawnPoint += (aheadFromMainTrack * addedLength);
				}
				
				Quaternion fall = powerUpTransform.rotation;
				fall = Quaternion.Euler(0, fall.eulerAngles.y, fall.eulerAngles.z);
				m_tracks[(int)Track.Type.Enerbeam].transform.position = spawnPoint;
				m_tracks[(int)Track.Type.Enerbeam].transform.rotation = fall;
				
				// The first enerbeam of a run restarts the generator; later ones continue with its
				// next section.
				if (m_enerbeamCount == 0)
				{
					m_trackGenerators[(int)Track.Type.Enerbeam].Reset(m_areTracksOrdered[(int)Track.Type.Enerbeam]);
				}
				else
				{
					m_trackGenerators[(int)Track.Type.Enerbeam].StartNextSection();
				}
				m_enerbeamCount++;
			}
		}

		private IEnumerator CreateNextSegment(Track.Type trackType, TrackPiece.Lane lane, bool blocking)
		{
			//Calculates if gaps must be limited
			bool restrictGaps = false;
			// Gap restriction and side-track checks run before generation, using the track as it
			// stands before this segment is added.
			SetupSafeLandingZoneForGaps(trackType, out restrictGaps);
			
			if(trackType == Track.Type.Main)
			{
				CheckForRailsAndEnerbeams();
			}
			
			// A pending junction takes priority over ground rails, and neither is applied when the
			// main track runs an ordered sequence.
			if (m_isNextSectiontJunction && trackType == Track.Type.Main && !m_areTracksOrdered[(int)Track.Type.Main])
			{
				PrepareGenerationForJunction();
			}
			else if (m_isNextSectionGroundRails && trackType == Track.Type.Main && !m_areTracksOrdered[(int)Track.Type.Main])
			{
				PrepareGenerationForGroundRails();
			}
		
			TrackGenerator generator = m_trackGenerators[(int)trackType];
			
			Pair<TemplateSection, TemplateSegment> generatedPair = new Pair<TemplateSection, TemplateSegment>();
			yield return StartCoroutine(generator.GenerateNextSegment(lane, generatedPair, restrictGaps, blocking));

			// Only main-track segments get scenic and the OnSegmentSpawned event; enerbeam
			// segments send their own event, and rails send none.
			if(trackType == Track.Type.Main)
			{
				yield return StartCoroutine(TryBuildScenic(generatedPair.First, blocking));
				HLEventDispatch.GenerateEvent("OnSegmentSpawned");
			}
			else if(trackType == Track.Type.Enerbeam)
			{
				HLEventDispatch.GenerateEvent("OnEnerbeamSegmentSpawned");
			}
		}

		private IEnumerator TryBuildScenic(TemplateSection currentTemplateSection, bool blocking)
		{
			TrackSegment lastSegment = m_tracks[(int)Track.Type.Main].GetLastSegment();
			// No scenic is placed for tunnel sections, and none until the newest segment number
			// reaches the stored threshold.
			if (lastSegment.SegmentNumber >= m_nextScenicNeededSegmentNumber && currentTemplateSection != m_tunnelSection )
			{
				yield return StartCoroutine(BuildScenic(lastSegment, currentTemplateSection, blocking));
			}
		}

		IEnumerator BuildScenic(TrackSegment lastSegment, TemplateSection currentTemplateSection, bool blocking)
		{
			ScenicSegment.Type? forcedScenicSegmentType = null;
			if( currentTemplateSection != null )
			{
				// A junction in the section decides the scenic type: left and right forks become
				// turns, and split and three-way forks become a fork piece.
				switch( currentTemplateSection.ContainsJuntion() )
				{
				case TrackSegment.Type.ForkLeft:
					forcedScenicSegmentType = ScenicSegment.Type.TurnLeft;
					break;
				case TrackSegment.Type.ForkRight:
					forcedScenicSegmentType = ScenicSegment.Type.TurnRight;
					break;
				case TrackSegment.Type.ForkSplit:
				case TrackSegment.Type.Fork3:
				forcedScenicSegmentType = ScenicSegment.Type.Fork;
					break;
				} 
			}

			int numberOfScenicSegmentsToCover;
			// Segment 0 always gets the Start scenic, which covers 6 segments; every other scenic
			// covers 4.
			if( lastSegment.SegmentNumber == 0 )
			{
				forcedScenicSegmentType = ScenicSegment.Type.Start;
				numberOfScenicSegmentsToCover = 6;
			}
			else
			{
				if(currentTemplateSection != null && forcedScenicSegmentType != null)
				{
					numberOfScenicSegmentsToCover = 4;
				}
				else
				{
					numberOfScenicSegmentsToCover = 4;
				}
			}

			// Counts how many segments the existing scenic pieces cover, using 6 for Start and 4
			// for any other type.
			int numVisibleSegmentsRequired = m_numSegmentsVisible[(int)Track.Type.Main] + ( FTUEManager.Instance.GameplayTutorialInProgress ? m_numSegmentsVisibleExtraBehindDuringFTUE : 0 );
			int totalSegmentsCoveredOutsideTunnel = 0;
			for (int i = 0; i < m_scenicTrack.Count; i++)
			{
				if(m_scenicTrack[i].m_type == ScenicSegment.Type.Straight)
				{
					totalSegmentsCoveredOutsideTunnel += 4;
				}
				else if(m_scenicTrack[i].m_type == ScenicSegment.Type.Start)
				{
					totalSegmentsCoveredOutsideTunnel += 6;
				}
				else
				{
					totalSegmentsCoveredOutsideTunnel += 4;
				}
			}
			
			ScenicSegment unneededScenic = null;
			// Trims the oldest pieces while coverage exceeds the visible count plus 6. Example:
			// visible 8 gives a limit of 14; Start plus three Straights covers 18, so Start is
			// removed, leaving 12. The first removed piece is kept aside for reuse, and any
			// further ones are despawned.
			while (totalSegmentsCoveredOutsideTunnel > numVisibleSegmentsRequired + 6) // 4 standard + 2 for complex scenics
			{
				if(m_scenicTrack[0].m_type == ScenicSegment.Type.Straight)
				{
					totalSegmentsCoveredOutsideTunnel -= 4;
				}
				else if(m_scenicTrack[0].m_type == ScenicSegment.Type.Start)
				{
					totalSegmentsCoveredOutsideTunnel -= 6;
				}
				else
				{
					totalSegmentsCoveredOutsideTunnel -= 4;
				}
				
				if (unneededScenic == null)
				{
					unneededScenic = m_scenicTrack[0];
				}
				else
				{
					m_scenicGenerator.DespawnScenic(m_scenicTrack[0]);
				}
				
				m_scenicTrack.RemoveAt(0);
			}
			
			// With no forced type, the enum's zero value is requested.
			ScenicSegment.Type finalRequiredType = forcedScenicSegmentType.GetValueOrDefault();
			ScenicSegment scenic = null;
			// The held-back piece is reused only if its type matches the one needed; otherwise a
			// new piece is fetched and the old one despawned.
			if (unneededScenic != null && unneededScenic.m_type == finalRequiredType)
			{
				scenic = unneededScenic;
				unneededScenic = null;
			}
			else
			{
				scenic = m_scenicGenerator.GetNextScenicSegment(finalRequiredType);
			}
			
			scenic.transform.position = lastSegment.transform.position;
			scenic.transform.rotation = lastSegment.transform.rotation;

			if (unneededScenic != null)
			{
				// In non-blocking mode a fixed update passes before the unused piece is despawned.
				if(!blocking)
				{
					yield return new WaitForFixedUpdate(); // HACK: Let the track slide along past the unused scenic
				}
				m_scenicGenerator.DespawnScenic(unneededScenic);
			}
			
			m_scenicTrack.Add(scenic);
			scenic.gameObject.SetActive( true );
		
			// The next scenic is due once the track reaches this segment plus the number of
			// segments this piece covers.
			m_nextScenicNeededSegmentNumber = lastSegment.SegmentNumber + numberOfScenicSegmentsToCover;
		}
		
		private double CalculateTimeNextJunction( double currentTime )
		{
			// add some random time to remaining time
			double t = currentTime + UnityEngine.Random.Range( m_minTimeBeforeJuntcions, m_maxTimeBeforeJuntcions );
			
			// return it 
			return t;
		}

		private double CalculateTimeNextGroundRails( double currentTime )
		{
			// add some random time to remaining time
			double t = currentTime + UnityEngine.Random.Range( m_minTimeBeforeGroundRails, m_maxTimeBeforeGroundRails );
			
			// return it 
			return t;
		}

		
		private IEnumerator ChangeZone()
		{
			// m_loading pauses generation passes and despawning; waiting on m_generatingTrack lets
			// any pass already running finish before the track is torn down.
			m_loading = true;
		
			while (m_generatingTrack)
			{
				yield return null;
			}
		
			// Everything before the tunnel, plus all scenic, is discarded before the zone swap.
			// The next zone is then loaded, and the remaining track is rebased to the origin.
			m_tracks[(int)Track.Type.Main].DespawnEverythingBeforeTunnel();
			m_scenicTrack.Clear();
			m_scenicGenerator.Unload();
		
			yield return StartCoroutine(TrackResourcesManager.Instance.UnLoadZone());
			yield return null;
			int nextZone = TrackResourcesManager.Instance.GetNextZone();
			yield return StartCoroutine(TrackResourcesManager.Instance.LoadZone(nextZone, TrackResourcesManager.Instance.CurrentZones));
		
			yield return new WaitForEndOfFrame();
		
			PerformResetToOrigin();
		
			m_loading = false;
		}
		
		private bool IsSafeToPerformReset()
		{
			// wait to reset until tunnel enerbeam has despawned
			if (m_tracks[(int)Track.Type.Rails].m_segments.Count > 0)
			{
				return false;
			}
			if (m_tracks[(int)Track.Type.Enerbeam].m_segments.Count > 0)
			{
				return false;
			}
			
			Character character = Team.Instance.CurrentCharacter;
			if (character)
			{
				if (character.MainTrackMovementController.IsSpringJumping || character.MainTrackMovementController.IsFallingState || character.MainTrackMovementController.IsJumpingToEnerbeam())
				{
					return false;
				}
				if (character.TrackRunner.ChangingLanes)
				{
					return false;
				}
			}
		
			// okay to go ahead and reset
			return true;
		}
		
		/// <summary>
		/// Multiplies every segment, section and scenic piece by the inverse of the first main
		/// segment's transform. That segment lands at the origin with no rotation, and everything
		/// keeps its place relative to it. The main track must not be empty.
		/// </summary>
		private void PerformResetToOrigin()
		{
			Track track = m_tracks[(int)Track.Type.Main];
			Transform originalBase = track.m_segments[0].transform;
			Matrix4x4 inverseMatrix = originalBase.worldToLocalMatrix;
			for(int i = 0; i < m_tracks.Length; ++i)
			{
				for (int j = 0; j < m_tracks[i].m_segments.Count; j++)
				{
					TrackSegment child = m_tracks[i].m_segments[j];
					Matrix4x4 newChildMatrix = inverseMatrix * child.transform.localToWorldMatrix;
					child.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newChildMatrix);
					child.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newChildMatrix);
					// End points are rebuilt from the new transform so later distance and position
					// checks use the moved positions.
					child.GenerateEndPoints();
				}
				for (int j = 0; j < m_tracks[i].m_sections.Count; j++)
				{
					TrackSection child = m_tracks[i].m_sections[j];
					Matrix4x4 newChildMatrix = inverseMatrix * child.transform.localToWorldMatrix;
					child.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newChildMatrix);
					child.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newChildMatrix);
				}
			}
			for (int i = 0; i < m_scenicTrack.Count; i++)
			{
				ScenicSegment child = m_scenicTrack[i];
				Matrix4x4 newChildMatrix = inverseMatrix * child.transform.localToWorldMatrix;
				child.transform.position = Vector3Extensions.ExtractTranslationFromMatrix(ref newChildMatrix);
				child.transform.rotation = QuaternionExtensions.ExtractRotationFromMatrix(ref newChildMatrix);
			}
			// Sends the same inverse matrix so listeners can move their own objects consistently.
			HLEventDispatch.GenerateEvent("ResetToOrigin", inverseMatrix);
			
			m_resetToOriginPending = false;
		}

		private void RemoveSegmentsFromTrack(Track.Type track, int initialSegmentIndex)
		{
			// Removes from the end down to the given index, so indices not yet visited stay valid
			// as segments are removed.
			for(int i = m_tracks[(int)track].m_segments.Count -1; i >= initialSegmentIndex; --i)
			{
				m_tracks[(int)track].DespawnSegmentAtIndex(i);
			}
		}
		#endregion

		#region Event Functions

		private void Event_InitialGameLoadComplete()
		{
			IsReadyForRun = false;

			// Progress is reset before the first spawn, so the first segments use the lowest
			// difficulty.
			TrackResourcesManager.Instance.GetSpeedDescriptor().ResetProgress();

			StartCoroutine(SpawnTrack(false));

			// execute after everything initialized
			GameObjectDestroyer[] destroyers = gameObject.GetComponentsInChildren<GameObjectDestroyer>(true);
			// Runs after the spawn coroutine is started; destroyers among the children, including
			// inactive ones, each evaluate once.
			for( int i = 0; i < destroyers.Length; ++i )
			{
				if( destroyers[i] != null )
					destroyers[i].Evaluate();
			}
		}

		private void Event_PlayerStateLoadComplete(PlayerState state)
		{
		}

		private void Event_StartRunning()
		{
			m_running = true;
			// A new run counts enerbeams from zero, so the first one resets its generator.
			m_enerbeamCount = 0;
		}

		private void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			m_running = false;
			// Clearing the pending reset stops SpawnTrack from rebasing after the run ends.
			m_resetToOriginPending = false;
		}
		
		private void Event_ChangeZone()
		{
			StartCoroutine(ChangeZone());
		}
		#endregion

		/// <summary>
		/// Requests a track reset (as things like enerbeams may not be safe to reset with yet)
		/// Calls event "ResetRunning" when this is acted upon
		/// </summary>
		private void RequestResetRunning()
		{
			// Reached when the SpawnTrack loop ends. It returns every timer, flag and side-track
			// marker to its start value, resets difficulty and progress, despawns all scenic and
			// resets each generator, then starts the zone check and a new spawn.
			IsReadyForRun = false;

			m_junctionsTimer = 0;
			m_timeNextJunction = CalculateTimeNextJunction( 0 );
			m_groundRailsTimer = 0;
			m_timeNextGroundRails = CalculateTimeNextGroundRails( 0 );

			m_running = false;
			m_loading = false;
			
			m_previousSegment = null;
			m_previousSegmentWasTunnel = false;
			
			m_isNextSectiontJunction = false;
			m_isNextSectionTunnel = false;
			m_isNextSectionGroundRails = false;
			m_isCharacterSwapPending = false;

			m_numJunctionsBeforeForcedChange = 0;
			m_isNextJunctionForced = false;
			
			m_lastForkProcesedSegmentNumber = NoSegment;
			m_railTrackStartAtMainTrackSegment = NoSegment;
			m_railTrackAproxEndsAtMainTrackSegment = NoSegment;
			m_enerbeamTrackStartAtMainTrackSegment = NoSegment;
			m_enerbeamTrackAproxEndAtMainTrackSegment = NoSegment;
			
			m_nextScenicNeededSegmentNumber = 0;
			
			m_pendingDifficulty = 1.0f;
			TrackGenerator.ChangeDifficulty( 1.0f );
			
			TrackResourcesManager.Instance.GetSpeedDescriptor().ResetProgress();
			
			m_enerbeamCount = 0;
			
			m_maxDifficultyResetTimer = 0;

			for(int i = 0; i < m_scenicTrack.Count; ++i )
			{
				m_scenicGenerator.DespawnScenic( m_scenicTrack[i] );
			}
			
			m_scenicTrack.Clear();
			
			for( int i = 0; i < m_trackGenerators.Length; ++i )
			{
				m_trackGenerators[i].Reset( m_areTracksOrdered[i] );
			}

			StartCoroutine(ChangeZonesIfNeededAndSpawnTrack());
		}

		private IEnumerator ChangeZonesIfNeededAndSpawnTrack()
		{
			bool needReset = true;

			// Skipped when ResetTrack has not stored a zone list. If the current zone is in the
			// list, the list is rebased around it without reloading; otherwise the zone at the
			// stored index is loaded.
			if( m_zonesAfterReset != null )
			{
				for (int i = 0; i < m_zonesAfterReset.Length; ++i)
				{
					if (m_zonesAfterReset[i].Equals(TrackResourcesManager.Instance.CurrentZoneID))
					{
						TrackResourcesManager.Instance.RebaseZone(i, m_zonesAfterReset);
						needReset = false;
						break;
					}
				}

				if (needReset)
				{
					yield return StartCoroutine( TrackResourcesManager.Instance.UnLoadZone() );
					yield return StartCoroutine( TrackResourcesManager.Instance.LoadZone( m_zoneIndexAfterReset, m_zonesAfterReset ) );
				}
			}

			// ResetRunning is sent before the new track spawns, and this spawn blocks for its
			// initial fill.
			HLEventDispatch.GenerateEvent("ResetRunning");
			yield return StartCoroutine(SpawnTrack(true));
		}

		/// <summary>
		/// for "next track".
		/// (NOT FINAL AT THE MOMENT - ONLY FOR 'PHYSICAL SPAWNING/POOLING')
		/// </summary>
		private IEnumerator DeactivatePlaceablesOnMainTrack()
		{
			// After two seconds, deactivates placeables on the first main segments: the enerbeam
			// length plus two, capped at the track's segment count. A rail track that starts
			// before the enerbeam ends is cleared.
			yield return new WaitForSeconds(2);

			int numToEmpty = Mathf.Min(m_enerbeamTrackToSpawn + 2, m_tracks[(int)Track.Type.Main].m_segments.Count);
			for(int i = 0; i < numToEmpty; ++i)
			{
				m_tracks[(int)Track.Type.Main].m_segments[i].DeactivatePlaceables();
			}

			if (m_railTrackStartAtMainTrackSegment > NoSegment)
			{
				if (m_railTrackStartAtMainTrackSegment < (m_enerbeamTrackStartAtMainTrackSegment + m_enerbeamTrackToSpawn))
				{
					m_tracks[(int)Track.Type.Rails].Clear();
					m_railTrackStartAtMainTrackSegment = NoSegment;
				}
			}
		}
		
		
		public void RemovePlaceablesNearEndOfEnerbeam()
		{
			// Acts only while an enerbeam exists and is fully built. Both distances are added to
			// the beam's last z; e.g. z 500 with 15 and 45 passes 515 and 545 to every main
			// segment.
			if (m_enerbeamTrackStartAtMainTrackSegment > NoSegment)
			{
				if (m_tracks[(int)Track.Type.Enerbeam].TrackLength == m_enerbeamTrackToSpawn)
				{
					//find position of last enerbeam segment
					TrackSegment enerbeamSegment = m_tracks[(int)Track.Type.Enerbeam].GetLastSegment();
					float enerbeamLastZ = enerbeamSegment.EndPoints[1].Location.z;
					float despawnPointBefore = enerbeamLastZ + m_enerbeamSafeLandingBefore;
					float despawnPointAfter = enerbeamLastZ + m_enerbeamSafeLandingAfter;
					
					for (int i = 0; i < m_tracks[(int)Track.Type.Main].m_segments.Count; ++i)
					{
						m_tracks[(int)Track.Type.Main].m_segments[i].RemovePlaceables(despawnPointBefore, despawnPointAfter);
					}
				}
			}
		}
		
	/// <summary>
	/// ordered setup persists across "NEXT RUN" (as this function resets the order setup)
	/// </summary>
		public void ResetTrack(int zoneIndex = 0, string[] zones = null, bool useStandardTemplates = true)
		{
			// Clearing m_spawning makes the SpawnTrack loop exit on its next check and call
			// RequestResetRunning, which reads the zone index and list stored here. A null zone
			// list means the normal zones.
			m_spawning = false;

			m_zoneIndexAfterReset = zoneIndex;
			m_zonesAfterReset = zones == null ? TrackResourcesManager.s_normalZones : zones;
			
			if (useStandardTemplates)
			{
				TracksManager.Instance.GetTrackGenerator(Track.Type.Main).UseStandardTemplates(true);
			}
		}
	}
}
