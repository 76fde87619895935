/*
 * Tracks the score of a run per character and per criterion, and keeps run statistics. AddScore
 * and AddSpecificScoreBeforeMultipliers feed the current character's CharacterScore, which applies
 * the multipliers and stores both raw amounts and scored values. RecalculateCurrentScore then
 * re-sums all characters, so each call can report the change to FloatingScoreManager and
 * OnScoreAdded. Update turns each frame's movement into distance score and time stats while a run
 * is active and no swap is under way. Event handlers reset state at run start, add the new
 * character after a team swap, bank held rings, and at run end reward banked rings and record the
 * hi score.
 */
using System;
using UnityEngine;
using SonicDash.Utils;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.Sprites;
using SonicDash.SpriteBehaviour;
using SonicDash.Inventory;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Constants;
using SonicDash.Analytics;

namespace SonicDash.Gameplay
{
	public class Scoring : MonoSingleton<Scoring>
	{
		/// <summary>
		/// Each value's ordinal indexes the per-criterion arrays sized with EnumUtilities.GetCount,
		/// so reordering values would shift the entries of serialized tables such as the base score
		/// values.
		/// </summary>
		public enum ScoreCriteria
		{
			DistanceCovered,
			RingsCollected,
			OrbsCollected,
			EnemiesDestroyed,
			ObstacleDestroyed,
			DashPadHit,
			SpringHit,
			NearMiss,
			Combo,
			Hoop,
			Touchdown,
			Smash,
			Mine,
			BossMine
		}

		/// <summary>
		/// Accumulates one character's raw event amounts and scored values per criterion. The
		/// constructor does not use its character argument.
		/// </summary>
		public class CharacterScore
		{
			public CharacterScore(Character character)
			{
			}

			/// <summary>
			/// Scored value = quantity × scorePerQuantityUnit × ability × modifier. The modifier
			/// multiplies the doubler (2), the stage bonus, and PlayerState's global multiplier
			/// plus any equipped sprite's extra. Ability bonuses add instead. Example: 2 × 10 with
			/// the doubler on, stage 1.5, global 1 + extra 0.5, and team multipliers 1.2 and 1.1
			/// gives ability 1.3 and modifier 4.5, so 20 × 1.3 × 4.5 = 117.
			/// </summary>
			public void AddSpecific(Scoring.ScoreCriteria criteria, float quantity, float scorePerQuantityUnit)
			{
				// The raw quantity is counted before any multiplier, so GetScoringEventsAmount
				// reports events, not points.
				m_scoringEventsAmount[(int)criteria] += quantity;

				float scoreModifier = 1f;
				if(Team.Instance.CurrentCharacter.IsInScoreDoublerMode())
				{
					scoreModifier *= 2f;
				}

				// The stage bonus picked at the last tunnel multiplies its criterion while it lasts.
				if(StageScoreMultiplier.Instance != null)
				{
					scoreModifier *= StageScoreMultiplier.Instance.GetCurrentMultiplier(criteria);
				}

				SpriteInstance spriteInstance;
				GlobalMultiplierBehaviour globalMultiplier = SpriteInventory.Instance.GetEquippedBehaviour<GlobalMultiplierBehaviour>(out spriteInstance);
				
				float addMultiplier = 0f;
				if(globalMultiplier != null)
				{
					addMultiplier = globalMultiplier.GetExtraMultiplier(spriteInstance);
				}

				scoreModifier *= PlayerState.Instance.GlobalMultiplier + addMultiplier;

				float abilityMultiplier = 1f;
				if(CharacterAbilityLevels.Instance != null)
				{
					// Every filled team slot of the three adds its multiplier's excess over 1, so
					// bonuses stack additively and a multiplier of 1 adds nothing.
					for(int i = 0; i < 3; i++)
					{
						CharacterDefines.Type type = Team.Instance.GetCharacterType(i);

						if(type != CharacterDefines.Type.None)
						{
							abilityMultiplier += CharacterAbilityLevels.Instance.GetUpgradableMultiplier(type, criteria) - 1f;
						}
					}
				}

				m_scoringEventsValues[(int)criteria] += quantity * scorePerQuantityUnit * abilityMultiplier * scoreModifier;
			}

			/// <summary>
			/// Follows the same pipeline as AddSpecific, but the per-unit score comes from
			/// Scoring's base value table for the criterion.
			/// </summary>
			public void Add(Scoring.ScoreCriteria criteria, float quantity)
			{
				m_scoringEventsAmount[(int)criteria] += quantity;
				
				float scoreModifier = 1f;
				if(Team.Instance.CurrentCharacter.IsInScoreDoublerMode())
				{
					scoreModifier *= 2f;
				}

				// The stage bonus picked at the last tunnel multiplies its criterion while it lasts.
				if(StageScoreMultiplier.Instance != null)
				{
					scoreModifier *= StageScoreMultiplier.Instance.GetCurrentMultiplier(criteria);
				}

				SpriteInstance spriteInstance;
				GlobalMultiplierBehaviour globalMultiplier = SpriteInventory.Instance.GetEquippedBehaviour<GlobalMultiplierBehaviour>(out spriteInstance);

				float addMultiplier = 0f;
				if(globalMultiplier != null)
				{
					addMultiplier = globalMultiplier.GetExtraMultiplier(spriteInstance);
				}

				scoreModifier *= PlayerState.Instance.GlobalMultiplier + addMultiplier;
				
				float abilityMultiplier = 1f;
				if(CharacterAbilityLevels.Instance != null)
				{
					for(int i = 0; i < 3; i++)
					{
						CharacterDefines.Type type = Team.Instance.GetCharacterType(i);
						
						if(type != CharacterDefines.Type.None)
						{
							abilityMultiplier += CharacterAbilityLevels.Instance.GetUpgradableMultiplier(type, criteria) - 1f;
						}
					}
				}

				m_scoringEventsValues[(int)criteria] += quantity * Scoring.Instance.GetBaseScoreValue(criteria) * abilityMultiplier * scoreModifier;
			}

			public int GetScoringEventsAmount(ScoreCriteria criteria)
			{
				// Amounts can be fractional, such as ring quantities scaled by a sprite
				// multiplier, so they are rounded here.
				return Mathf.RoundToInt(m_scoringEventsAmount[(int)criteria]);
			}

			public void ResetScore(ScoreCriteria criteria)
			{
				m_scoringEventsAmount[(int)criteria] = 0f;
				m_scoringEventsValues[(int)criteria] = 0f;
			}

			public int GetScore(int criteria)
			{
				// Each criterion is floored on its own, so TotalScore can lose fractions: values
				// 2.6 and 3.7 total 5, not 6.
				return Mathf.FloorToInt(m_scoringEventsValues[criteria]);
			}

			public int TotalScore()
			{
				int total = 0;
				for(int i = 0; i < m_scoringEventsValues.Length; i++)
				{
					total += GetScore(i);
				}

				return total;
			}

			private float[] m_scoringEventsAmount = new float[EnumUtilities.GetCount<ScoreCriteria>()];
			private float[] m_scoringEventsValues = new float[EnumUtilities.GetCount<ScoreCriteria>()];
		}

		private const string BestScoreProperty = "Best_Score";
		private const string ExperiencePointsProperty = "Experience_Points";

		
		/// <summary>
		/// The arguments are the criterion as passed in, the quantity after any ring multiplier,
		/// and the change in the total score.
		/// </summary>
		public event Action<ScoreCriteria, float, int> OnScoreAdded = delegate { };

		#region Member Variables

		[SerializeField]
		private float[] m_baseScoreValues = new float[EnumUtilities.GetCount<ScoreCriteria>()];
		public int m_maxRingsBankingMultiplier = 5;		// Maximum multiplier on ring banking

		/// <summary>
		/// Cached total over all characters. It is rebuilt only by RecalculateCurrentScore and is
		/// zeroed at run start.
		/// </summary>
		private int m_currentScore			= 0;

		public bool NewBestScore { get; private set; }
		public int PreviousBestScore { get; private set; }

		public int CurrentHeldRings { get; private set; }

		/// <summary>
		/// Fractions of a millisecond and of a distance unit are carried between frames, so no time
		/// or distance is lost to flooring.
		/// </summary>
		private float m_pendingTime			        = 0f;
		private float m_pendingDistance				= 0f;

		private bool m_swapping						= false;
		private bool m_running						= false;

		/// <summary>
		/// Indexed by CharacterDefines.Type ordinal. A null entry marks a character that has no
		/// score entry yet this run.
		/// </summary>
		private CharacterScore[] m_preRunCharacterScores = new CharacterScore[Enum.GetValues(typeof(CharacterDefines.Type)).Length];
		private CharacterScore[] m_characterScores	= new CharacterScore[Enum.GetValues(typeof(CharacterDefines.Type)).Length];

		private TeamSnapshot m_startingTeamSnapshot   = null;

		#endregion

		public void ResetCurrentHeldRings()
		{
			CurrentHeldRings = 0;
		}

		public int GetTotalScore()
		{
			return m_currentScore;
		}

		/// <summary>
		/// Sums the floored value of one criterion across every character that has an entry.
		/// </summary>
		public int GetTotalScoreFromCriteria(ScoreCriteria criteria)
		{
			int total = 0;
			for(int i = 0; i < m_characterScores.Length; ++i)
			{
				if(m_characterScores[i] != null)
				{
					total += m_characterScores[i].GetScore((int)criteria);
				}
			}
			
			return total;
		}

		public int GetCharacterScore(CharacterDefines.Type character)
		{
			if(m_characterScores[(int)character] != null)
			{
				return m_characterScores[(int)character].TotalScore();
			}

			return 0;
		}

		public int GetCharacterScoreComponent(CharacterDefines.Type character, ScoreCriteria criteria)
		{
			if(m_characterScores[(int)character] != null)
			{
				return m_characterScores[(int)character].GetScore((int)criteria);
			}
			
			return 0;
		}

		public bool CurrentScoreIsBestScore()
		{
			return (m_currentScore == BestScore());
		}

		public TeamSnapshot GetStartingTeamSnapshot()
		{
			return m_startingTeamSnapshot;
		}

		/// <summary>
		/// Unlike AddScore, this does not create the current character's entry, so it relies on
		/// AddCurrentCharacter having run at run start or after a swap. The returned delta is the
		/// change in the floored total, so it can differ from the value just added.
		/// </summary>
		public int AddSpecificScoreBeforeMultipliers(ScoreCriteria criteria, float quantity, float scorePerQuantityUnit)
		{
			int previousScore = m_currentScore;

			m_characterScores[(int)Team.Instance.CurrentCharacterType].AddSpecific(criteria, quantity, scorePerQuantityUnit);

			RecalculateCurrentScore();
			int scoreDelta = m_currentScore - previousScore;

			FloatingScoreManager.Instance.ShowScore(scoreDelta, criteria);
			OnScoreAdded(criteria, quantity, scoreDelta);

			return scoreDelta;
		}

		/// <summary>
		/// Rings and orbs first update player stats, with rings scaled by the equipped sprite
		/// multiplier. Then the current character's entry is created if needed, the score is added,
		/// and the total is re-summed to get the delta.
		/// </summary>
		public void AddScore(ScoreCriteria criteria, float quantity)
		{
			switch(criteria)
			{
				case ScoreCriteria.RingsCollected:
				{
					float ringMultiplier = 1f;
					
					// Check the ring multiplier sprite behaviour
					SpriteInstance spriteInstance;
					RingMultiplierBehaviour ringMulitiplierBehaviour = SpriteInventory.Instance.GetEquippedBehaviour<RingMultiplierBehaviour>(out spriteInstance);
					
					if(ringMulitiplierBehaviour)
					{
						ringMultiplier = ringMulitiplierBehaviour.GetMultiplier(spriteInstance);
					}
					
					quantity *= ringMultiplier;
					
					// The cast truncates: one ring with a 1.5 multiplier adds 1 held ring and 1 to
					// the stat, while the score entry still receives 1.5.
					CurrentHeldRings += (int)quantity;
				
					PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsCollected, (int)quantity);
					break;
				}
				case ScoreCriteria.OrbsCollected:
					PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.OrbsCollected, (int)quantity);
					break;
				default:
					break;
			}
			
			int previousScore = m_currentScore;

			if(m_characterScores[(int)Team.Instance.CurrentCharacterType] == null)
			{
				m_characterScores[(int)Team.Instance.CurrentCharacterType] = new CharacterScore(Team.Instance.CurrentCharacter);
			}

			/**
			 * Special case, Mines + Smashes are added as ObstacleDestroyed (so they count to "obstacles destroyed")
			 */
			if(criteria == ScoreCriteria.Smash || criteria == ScoreCriteria.Mine)
			{
				m_characterScores[(int)Team.Instance.CurrentCharacterType].Add(ScoreCriteria.ObstacleDestroyed, quantity);	
			}
			else
			{
				m_characterScores[(int)Team.Instance.CurrentCharacterType].Add(criteria, quantity);
			}
			
			RecalculateCurrentScore();
			int scoreDelta = (m_currentScore - previousScore);

			// Smash and Mine are shown and reported under their own criterion, even though their
			// score is stored under ObstacleDestroyed.
			FloatingScoreManager.Instance.ShowScore(scoreDelta, criteria);

			OnScoreAdded(criteria, quantity, scoreDelta);
		}

		public int BestScore()
		{
			return PlayerState.Instance.BestScore;
		}

		public float GetBaseScoreValue(ScoreCriteria criteria)
		{
			int id = (int)criteria;
			return (id < m_baseScoreValues.Length ? m_baseScoreValues[id] : 1f);
		}

		public float TeamScoreMultiplier()
		{
			return 1f;
		}

		protected void OnEnable()
		{
			HLEventDispatch.RegisterInterest("StartRunning", this);
			HLEventDispatch.RegisterInterest("EndRunning", this, HLEventDispatch.Priority.Highest);

			HLEventDispatch.RegisterInterest("StartTeamSwap", this);
			HLEventDispatch.RegisterInterest("EndTeamSwap", this);

			HLEventDispatch.RegisterInterest("StartBankRings", this);

			HLEventDispatch.RegisterInterest("ExitTunnel", this, HLEventDispatch.Priority.High);
		}

		protected void Update()
		{
			Team team = Team.Instance;

			// Scoring only happens between StartRunning and EndRunning. It pauses during a team
			// swap and is skipped when the character or segment is missing or the segment
			// suppresses scoring.
			if(m_running && !m_swapping && team != null && team.CurrentCharacter != null && team.CurrentCharacter.CurrentSegment != null && !team.CurrentCharacter.CurrentSegment.SuppressScoring)
			{
				float deltaDistance = MonoSingleton<Team>.Instance.CurrentCharacter.TrackRunner.CurrentSpeed *
                                      MonoSingleton<Team>.Instance.CurrentCharacter.MainTrackMovementController.SpeedMultiplier *
                                      Time.deltaTime;

                m_pendingTime += Time.deltaTime;
                
				// Time is banked in whole milliseconds: a pending 0.0167 s adds 16 ms to TimeRun
				// and carries 0.0007 s to the next frame.
				if (m_pendingTime > 0.001f)
                {
					int timeToAdd = Mathf.FloorToInt(m_pendingTime * 1000);
                    PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.TimeRun, (int)timeToAdd);
					m_pendingTime -= timeToAdd / 1000.0f; 
                }

                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.FramesDrawnRunning, 1);
				
				/**
				 * @brief Accumulate distance, and apply any whole number distances as score 
				 */
				m_pendingDistance += deltaDistance;
                // Only whole units are scored, and only once the pending value passes 1: 2.4
                // scores 2 and keeps 0.4, while exactly 1.0 waits for another frame.
                if (m_pendingDistance > 1f)
                {
                    int  distanceToAdd = Mathf.FloorToInt(m_pendingDistance);
                    AddScore(ScoreCriteria.DistanceCovered, distanceToAdd);
                    // Rail and Enerbeam distances are counted separately. Rail distance is further
                    // split by whether the current track is a rails track.
                    if (MonoSingleton<Team>.Instance.CurrentCharacter.isOnRails())
                    {
                        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RailGrindDistance, (int)distanceToAdd);

                        if (MonoSingleton<Team>.Instance.CurrentCharacter.CurrentTrack.TrackType == Track.Track.Type.Rails)
                        {
                            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RailGrindDistanceRails, (int)distanceToAdd);
                        }
                        else
                        {
                            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RailGrindDistanceGround, (int)distanceToAdd);
                        }

                    }
                    else if (MonoSingleton<Team>.Instance.CurrentCharacter.isOnEnerbeam())
                    {
                        PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.EnerbeamDistance, (int)distanceToAdd);
                    }
					PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DistanceRun, (int)distanceToAdd);
					
					// Dashing takes precedence, so distance covered while both dashing and rolling
					// counts only toward DashDistance.
					if (MonoSingleton<Dashing>.Instance.IsDashing)
					{
						PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DashDistance, (int)distanceToAdd);
					}
					else if(MonoSingleton<Team>.Instance.CurrentCharacter.MainTrackMovementController.IsRolling)
					{
						PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RollDistance, (int)distanceToAdd);
					}
					
					PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.DamageAvoidedDistance, (int)distanceToAdd);
	
                    m_pendingDistance -= distanceToAdd;
                }
				
			}
		}

		protected virtual void Start()
		{
			HLEventDispatch.RegisterInterest("PlayerStateCreated", this, HLEventDispatch.Priority.Highest);
		}

		/// <summary>
		/// Re-sums TotalScore over all characters rather than adding a delta, so the cached total
		/// always equals the sum of the floored per-criterion values.
		/// </summary>
		private void RecalculateCurrentScore()
		{
			int tempScore = 0;
			for(int i = 0; i < m_characterScores.Length; ++i)
			{
				if(m_characterScores[i] != null)
				{
					tempScore += m_characterScores[i].TotalScore();
				}
			}

			m_currentScore = tempScore;
		}

		private void BankRings()
		{
			BankRingsAmount (CurrentHeldRings);
		}

		/// <summary>
		/// Adds the amount to the RingsBanked stat and empties the held rings, whatever amount is
		/// passed.
		/// </summary>
		public void BankRingsAmount(int amount)
		{
			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsBanked, amount);
			ResetCurrentHeldRings();
		}

		/// <summary>
		/// Clears the score, both carries and every character entry. It then stores the best score
		/// from before this run, creates the first character's entry and snapshots the starting
		/// team for the hi score report.
		/// </summary>
		private void Event_StartRunning()
		{
			m_running = true;
			m_currentScore = 0;

			m_pendingDistance = 0f;
			m_pendingTime = 0f;

			for(int i = 0; i < m_characterScores.Length; ++i)
			{
				m_characterScores[i] = null;
			}

			PreviousBestScore = PlayerState.Instance.BestScore;

			AddCurrentCharacter();
			
			PreRunSnapshotCurrentCharacter();

			OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_floating_score);

			m_startingTeamSnapshot = new TeamSnapshot();
			m_startingTeamSnapshot.SnapshotCurrentTeam();
		}

		private void Event_EndRunning(PlayerStateWriter writer, string reason)
		{
			// Rings still held at the end are banked without the stage multiplier that
			// Event_StartBankRings applies.
			BankRings();

			m_running = false;
			
			// The gold ring reward uses the run's RingsBanked_Run stat rather than
			// CurrentHeldRings, which is now zero.
			var reward = new Vendor.RewardContext("GoldRing")
				{
					Quantity = (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsBanked_Run)
				};
			Vendor.Instance.RewardContent(reward, writer, null, "GoldRingsCollected");

			int score = GetTotalScore();
			var snapshot = GetStartingTeamSnapshot().toServerSnapshot();

			var scoreReport = new CTNetTypes.HiScoreReport();
			scoreReport.Score = score;
			scoreReport.Snapshot = snapshot;

			writer.AttachHiScoreData(scoreReport);
			
			// The comparison runs before SetBestScore, so PreviousBestScore keeps the old best.
			// The new best is written through the writer, not set on PlayerState directly.
			NewBestScore = (score > PlayerState.Instance.BestScore);
			
			//Submit results before broadcasting, allowing for safe UI to the results.
			if (NewBestScore)
			{
				//Set best scores
				PreviousBestScore = PlayerState.Instance.BestScore;
				writer.PlayerState.SetBestScore(score, snapshot);
			}

			if (LeaderboardsMenu.Instance != null)
			{
				LeaderboardsMenu.Instance.RequestFetchFriendsLeaderboard();
			}
		}

		private void Event_ExitTunnel()
		{
			Telemetry.A7_RunStageEnd(false);
			
			//Mark being in a new area.
			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.Stages, 1);
		}

		private void Event_StartTeamSwap()
		{
			m_swapping = true;
		}

		private void Event_EndTeamSwap()
		{
			m_swapping = false;

			AddCurrentCharacter();
		}

		private void Event_StartBankRings()
		{
			// Held rings are multiplied by the run's stage count, capped at
			// m_maxRingsBankingMultiplier: 40 rings after 3 stages with a cap of 5 bank 120, while
			// a stage count of 0 leaves nothing to bank. The animation shows at most 30 rings.
			if(CurrentHeldRings != 0)
			{
				//Apply Battery Level Multiplier (Bank more rings the further you go, up to 5x)
				CurrentHeldRings *= Math.Min(m_maxRingsBankingMultiplier, (int)PlayerStats.Instance.GetStat(PlayerStats.Stat.Stages_Run));
				
				//max cap is 30 coins
				Team.Instance.CurrentCharacter.AnimationController.BankRings(CurrentHeldRings > 30 ? 30 : CurrentHeldRings);
				OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.ingame_ringsbanked);
			}
			
			BankRings();
		}

		private void AddCurrentCharacter()
		{
			// Creates an entry only if it is missing, so a character swapped back in keeps its
			// earlier score.
			if(m_characterScores[(int)Team.Instance.CurrentCharacterType] == null)
			{
				m_characterScores[(int)Team.Instance.CurrentCharacterType] = new CharacterScore(Team.Instance.CurrentCharacter);
			}
		}

		private void PreRunSnapshotCurrentCharacter()
		{
			// Clears every pre-run entry, then creates a fresh empty one for the current
			// character.
			for(int i = 0; i < m_preRunCharacterScores.Length; ++i)
			{
				m_preRunCharacterScores[i] = null;
			}
			
			if(m_preRunCharacterScores[(int)Team.Instance.CurrentCharacterType] == null)
			{
				m_preRunCharacterScores[(int)Team.Instance.CurrentCharacterType] = new CharacterScore(Team.Instance.CurrentCharacter);
			}
		}

		private void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			// Sets the new player state's global multiplier to 1.
			writer.PlayerState.SetGlobalMultiplier(1f);
		}
	}
}
