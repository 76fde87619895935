/*
 * Reacts to the player character's trigger contacts with track objects. Initialise copies a
 * capsule and a sphere collider from shared default parameters onto the character and registers
 * one handler per object type on a visitor. OnTriggerEnter then looks for a Visitable component on
 * the touched object and lets it dispatch to the matching handler. The handlers apply scoring,
 * stats, movement triggers, kills and damage, and their outcome depends on the character's state:
 * invincibility, dashing, shield, smash mode, resurrection and the tutorial. Initialise must run
 * before any other member, since all of them use the character or the visitor.
 */
using UnityEngine;
using System;
using System.Reflection;
using SonicDash.Objects;
using SonicDash.Utils;
using SonicDash.Track;
using SonicDash.FTUE;
using SonicDash.Gameplay;
using SonicDash.Analytics;
using SonicDash.Boss;

namespace SonicDash.Player.Components
{
	[System.Serializable]
	public class TrackCollisionController
	{
		public enum Control
		{
			None = 0,
			Player
		}

		/// <summary>
		/// Only Hard is built in this file, for hard-density obstacles.
		/// </summary>
		public enum Result
		{
			None = 0,
			Hard,
			Soft,
			Bounce,
		}

		public struct CollisionData
		{
			public Result m_result;
			public Collider m_collider;
		}

		public struct EnemyCollisionData
		{
			public Enemy m_enemy;
			public Collider m_collider;
		}

		/// <summary>
		/// One instance is shared by all handlers. Its Collider is overwritten just before each
		/// dispatch, so a handler reads the collider of the contact being handled.
		/// </summary>
		private class TriggerEnterVisitor : Visitor
		{
			public TriggerEnterVisitor()
			{
			}

			public Collider Collider
			{
				get;
				set;
			}
		}

		/// <summary>
		/// The previous spring is reset when a new one is hit, so at most one spring is held here
		/// at a time.
		/// </summary>
		Spring 		m_lastSpring 				= null;
		Character 	m_character 				= null;
		/// <summary>
		/// These are the copies added to the character's GameObject. The Enable methods keep at
		/// most one of them enabled, and a null copy is skipped.
		/// </summary>
		Collider	m_stardardCollider			= null;
		Collider	m_rollingCollider			= null;
		TriggerEnterVisitor m_collisionVisitor	= null;

		public TrackCollisionController()
		{
		}
		
		/// <summary>
		/// The character is stored before CopyColliders, because the copies are added to its
		/// GameObject. EnableStandardCollider then reads its near-miss detector.
		/// </summary>
		public void Initialise(Character character)
		{
			m_character				= character;
			CopyColliders();
			EnableStandardCollider();

			m_collisionVisitor = new TriggerEnterVisitor();
			m_collisionVisitor.AddVisitor(typeof(Spring)			, OnTriggerEnter_Spring );
			m_collisionVisitor.AddVisitor(typeof(PowerUp)			, OnTriggerEnter_Powerup );
			m_collisionVisitor.AddVisitor(typeof(Dashpad)			, OnTriggerEnter_Dashpad );
			m_collisionVisitor.AddVisitor(typeof(Hoop)				, OnTriggerEnter_Hoop );
			m_collisionVisitor.AddVisitor(typeof(Enemy)				, OnTriggerEnter_Enemy );
			m_collisionVisitor.AddVisitor(typeof(OverlayTrigger)	, OnTriggerEnter_Overlay );
			m_collisionVisitor.AddVisitor(typeof(RewindCheckpoint)	, OnTriggerEnter_RewindCheckPoint );
			m_collisionVisitor.AddVisitor(typeof(SlowdownCheckpoint), OnTriggerEnter_SlowdownCheckpoint );
			m_collisionVisitor.AddVisitor(typeof(EnemyAttack)		, OnTriggerEnter_EnemyAttack );
			m_collisionVisitor.AddVisitor(typeof(Splitter) 			, OnTriggerEnter_Splitter );
			m_collisionVisitor.AddVisitor(typeof(ObstacleCollision) , OnTriggerEnter_Obstacle );
			m_collisionVisitor.AddVisitor(typeof(BossInteractableMineController), OnTriggerEnter_InteractableBossMine);
			m_collisionVisitor.AddVisitor(typeof(BossPermanentMineController), OnTriggerEnter_PermanentBossMine);
		}

		public void Reset()
		{
			EnableStandardCollider();
		}

		/// <summary>
		/// This only runs while at least one copy is missing. If the collidables object lacks a
		/// capsule or a sphere, that field stays null.
		/// </summary>
		private void CopyColliders()
		{
			if( (null == m_stardardCollider) || (null == m_rollingCollider) )
			{
				if(CharacterDefaultParameters.Instance.m_characterCollidables != null)
				{
					CapsuleCollider standardCollider = CharacterDefaultParameters.Instance.m_characterCollidables.GetComponent<CapsuleCollider>();
					if(standardCollider != null)
					{
						m_stardardCollider	= CopyComponent(standardCollider, m_character.gameObject);
					}
					
					SphereCollider rollingCollider = CharacterDefaultParameters.Instance.m_characterCollidables.GetComponent<SphereCollider>();
					if(rollingCollider != null)
					{
						m_rollingCollider	= CopyComponent(rollingCollider, m_character.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// The copy has the original's runtime type. Writable properties are copied first, and any
		/// that throw are skipped silently. Fields are copied after that. Because of DeclaredOnly,
		/// only members declared on that exact type are copied, not ones inherited from base
		/// classes such as Collider.
		/// </summary>
		T CopyComponent<T>(T original, GameObject destination) where T : Component
		{
			System.Type type = original.GetType();
			var dst = (Component)destination.AddComponent(type);
			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			PropertyInfo[] properties = type.GetProperties(flags);
			foreach (PropertyInfo prop in properties)
			{
				if(prop.CanWrite)
				{
					try
					{
						prop.SetValue(dst, prop.GetValue(original, null), null);
					} catch { }
				}
			}
			FieldInfo[] fi = type.GetFields(flags);
			foreach (FieldInfo f in fi)
			{
				f.SetValue(dst, f.GetValue(original));
			}
			return dst as T;
		}

		public void EnableStandardCollider()
		{
		 	// This uses UnityEngine.Object's bool conversion, which is false for null and for
		 	// destroyed objects alike.
		 	if(m_stardardCollider)
			{
				m_stardardCollider.enabled = true;
			}
			if(m_rollingCollider)
			{
				m_rollingCollider.enabled = false;
			}
			if (m_character.NearMissDetector != null)
			{
				m_character.NearMissDetector.SetShapeRunning();
			}
		}

		public void EnableRollingCollider()
		{
		 	if(m_stardardCollider)
			{
				m_stardardCollider.enabled = false;
			}
			if(m_rollingCollider)
			{
				m_rollingCollider.enabled = true;
			}
			// As in EnableStandardCollider, the near-miss shape is switched only when a detector exists.
			if (m_character.NearMissDetector != null)
			{
				m_character.NearMissDetector.SetShapeRolling();
			}
		}

		/// <summary>
		/// Unlike the Enable methods, this leaves the near-miss detector shape as it is.
		/// </summary>
		public void DisableAllColliders()
		{
			if(m_stardardCollider)
			{
				m_stardardCollider.enabled = false;
			}
			if(m_rollingCollider)
			{
				m_rollingCollider.enabled = false;
			}
		}

		/// <summary>
		/// Contacts are ignored in the dead state, and objects without a Visitable component are
		/// ignored too.
		/// </summary>
		public void OnTriggerEnter(Collider collider)
		{
			if(m_character.MainTrackMovementController.IsDeadState)
				return;

			Visitable visitedElement = collider.gameObject.GetComponent(typeof(Visitable)) as Visitable;
			if(visitedElement != null)
			{
				m_collisionVisitor.Collider = collider;
				visitedElement.Accept( m_collisionVisitor );
			}
		}	

		/// <summary>
		/// Only Rails and Main targets trigger a jump; any other target type skips straight to the
		/// recalculation. Either way the runner is repositioned on the target track from the
		/// character's current position, with any lane allowed.
		/// </summary>
		private void OnTriggerEnter_Spring(Visitable element, Visitor visitor)
		{
			Spring spring = (Spring)element;
			if(m_lastSpring != null)
			{
				m_lastSpring.Reset();
			}

			Track.Track.Type targetType = spring.TargetLevel;
			m_lastSpring = spring;
			MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.SpringHit, 1.0f);
			MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedSpring, 1);

			if(targetType == Track.Track.Type.Rails)
			{
				m_character.MainTrackMovementController.TriggerJumpToRails();
			}
			else if(targetType == Track.Track.Type.Main)
			{
				m_character.MainTrackMovementController.TriggerSpringJump();
			}
			Track.Track targetTrack = Track.TracksManager.Instance.GetTrack(targetType);
			m_character.TrackRunner.RecalculatePosition(targetTrack, m_character.transform.position, TrackPiece.Lane.Any);

			// A directional spring carries the runner to its target itself; track movement is
			// off until the spring reports the traversal finished.
			if(spring.SpringType == Spring.Type.Directional)
			{
				m_character.RemoveMainTrackMovementController(targetType);
				spring.BounceObject(m_character.gameObject);
			}
		}

		/// <summary>
		/// The CollectedPowerup stat counts only the ability pickups: Enerbeam, Magnet, Shield and
		/// ScoreDoubler. Small and large ring bundles score 10 and 20 rings instead. Collect is
		/// called for every type, including types not matched here.
		/// </summary>
		private void OnTriggerEnter_Powerup(Visitable element, Visitor visitor)
		{
			PowerUp powerup = (PowerUp)element;
			bool abilityUsed = false;

			if(powerup.PowerUpType == PowerUp.Type.Enerbeam)
			{
				m_character.MainTrackMovementController.TriggerJumpToEnerbeam();
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedEnerbeam, 1);
				abilityUsed = true;
			}
			else if(powerup.PowerUpType == PowerUp.Type.Magnet)
			{
				m_character.SetMagnetMode(true, Magnetizer.MagneticObject.Rings);
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedMagnet, 1);
				abilityUsed = true;
			}
			else if(powerup.PowerUpType == PowerUp.Type.RingsSmall)
			{
				m_character.AnimationController.SmallRingsCollect();
				MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, 10F);
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsBundleSmallCollected, 1);
			}
			else if(powerup.PowerUpType == PowerUp.Type.RingsLarge)
			{
				m_character.AnimationController.LargeRingsCollect();
				MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, 20F);
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsBundleBigCollected, 1);
			}
			else if(powerup.PowerUpType == PowerUp.Type.Shield)
			{
				m_character.SetShieldMode(true);
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedShield, 1);
				abilityUsed = true;
			}
			else if(powerup.PowerUpType == PowerUp.Type.RedStarRing)
			{
				m_character.AnimationController.RSRCollect();
				MonoSingleton<PowerUpManager>.Instance.RSRCollected();
			}
			else if(powerup.PowerUpType == PowerUp.Type.ScoreDoubler)
			{
				m_character.SetScoreDoublerMode(true);
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedScoreDoubler, 1);
				abilityUsed = true;
			}

			if(abilityUsed)
				MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedPowerup, 1);
			
			powerup.Collect();
		}

		private void OnTriggerEnter_Dashpad(Visitable element, Visitor visitor)
		{
			MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.DashPadHit, 1.0f);

			m_character.MainTrackMovementController.TriggerDashpadding();
			MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedDashpad, 1);
		}

		private void OnTriggerEnter_Hoop(Visitable element, Visitor visitor)
		{
			MonoSingleton<Scoring>.Instance.AddScore(Scoring.ScoreCriteria.Hoop, 1.0f);

			m_character.AnimationController.Hooped();
			MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.EnteredHoop, 1);
		}

		/// <summary>
		/// The checks run in order. Resurrection ignores the contact. Smash mode kills the enemy.
		/// Dashing or a shield also kills it, but the smash animation plays only without a shield,
		/// and the shield breaks only if the character is vulnerable and unprotected against this
		/// enemy. Invincibility ignores the contact. Otherwise a vulnerable, unprotected character
		/// takes a soft hit, and in every other case the enemy dies. For example, a shielded
		/// character that is not vulnerable kills the enemy and keeps its shield.
		/// </summary>
		private void OnTriggerEnter_Enemy(Visitable element, Visitor visitor)
		{
			Enemy enemy = (Enemy)element;

			if(m_character.MainTrackMovementController.IsResurrecting())
			{
				return;
			}
			Telemetry.SetLastCollidedHazard(enemy.m_kind.ToString());

			if(m_character.IsInSmashMode())
			{
				HLEventDispatch.GenerateEvent("OnEnemyAttacked", enemy);
				
				enemy.Kill();
				TriggerKillPFXOfRightEnemy(enemy);
				m_character.AnimationController.TriggerSmashModeKill();
			}
			else if(MonoSingleton<Dashing>.Instance.IsDashing || m_character.IsInShieldMode())
			{
				HLEventDispatch.GenerateEvent("OnEnemyAttacked", enemy);

				enemy.Kill();
				TriggerKillPFXOfRightEnemy(enemy);
				
				if(!m_character.IsInShieldMode())
				{
					m_character.AnimationController.TriggerSmashModeKill();
				}
				// Only destroy the shield and show the PFX if the enemy is going to deal damage in any way.
				if(m_character.MainTrackMovementController.isVulnerabletoEnemies() && !m_character.ProtectedAgainst(enemy))
				{
					m_character.BreakShield();
				}
			}
			else if(m_character.IsDebugInvincible() || m_character.Invincibility.Invincible)
			{
				return;
			}
			else
			{
				if(m_character.MainTrackMovementController.isVulnerabletoEnemies() && !m_character.ProtectedAgainst(enemy))
				{
					m_character.TakeSoftHit(false);
				}
				else
				{
					HLEventDispatch.GenerateEvent("OnEnemyAttacked", enemy);

					enemy.Kill();
					TriggerKillPFXOfRightEnemy(enemy);
				}
			}
		}

		private void OnTriggerEnter_Overlay(Visitable element, Visitor visitor)
		{
			OverlayTrigger overlayTrigger = (OverlayTrigger)element;

			overlayTrigger.Trigger();
		}

		private void OnTriggerEnter_RewindCheckPoint(Visitable element, Visitor visitor)
		{
			RewindCheckpoint rewindCheckpoint = (RewindCheckpoint)element;

			rewindCheckpoint.OnPlayerEnter();
		}

		private void OnTriggerEnter_SlowdownCheckpoint(Visitable element, Visitor visitor)
		{
			SlowdownCheckpoint slowdownCheckpoint = (SlowdownCheckpoint)element;

			slowdownCheckpoint.OnPlayerEnter();
		}

		/// <summary>
		/// Any lane switch in progress is cancelled first, so it cannot carry on after the forced
		/// move.
		/// </summary>
		private void OnTriggerEnter_Splitter(Visitable element, Visitor visitor)
		{
			Splitter splitter = (Splitter)element;

			m_character.TrackRunner.CancelSwitch();
			m_character.TrackRunner.ForceMoveToLane(splitter.LaneToGo);
		}

		/// <summary>
		/// Telemetry reads the parent's name, so the collision object is expected to have a parent
		/// transform. It is also recorded before the input check, which means hazards are logged
		/// even when the contact is then ignored.
		/// </summary>
		private void OnTriggerEnter_Obstacle(Visitable element, Visitor visitor)
		{
			ObstacleCollision obstacle = (ObstacleCollision)element;

			Telemetry.SetLastCollidedHazard(obstacle.transform.parent.name);

			if(!m_character.EnableInput)
			{
				//Ignore the collision if the character is in dead state.
				return;
			}

			if(m_character.Invincibility.Invincible || m_character.IsDebugInvincible())
			{
				// Do nothing
			}
			else if(MonoSingleton<FTUEManager>.Instance.GameplayTutorialInProgress)
			{
				//Ignore the collision if the player is in the first level.
			}
			else if(MonoSingleton<Dashing>.Instance.IsDashing || m_character.IsInShieldMode())
			{
				// When dashing without a shield, only the smash animation plays. With a shield,
				// the shield breaks unless the character is protected against this obstacle type,
				// and an obstacle with no TrackObstacle always breaks it. In both cases the
				// obstacle itself is killed.
				TrackObstacle obstacleData = obstacle.gameObject.GetComponentInParent<TrackObstacle>();
			
				if(!m_character.IsInShieldMode())
				{
					m_character.AnimationController.TriggerSmashModeKill();
				}
				else if(obstacleData == null || (!m_character.ProtectedAgainst(obstacleData.m_type)))
				{
					m_character.BreakShield();
				}

				if(obstacleData != null)
				{
					obstacleData.Kill(true);

					if(obstacleData.m_type == TrackObstacle.Type.Mine)
					{
						m_character.AnimationController.TriggerKillMine();
					}
				}
			}
			else 
				if(obstacle.Type == ObstacleCollision.Density.Hard)
			{
				if(m_character.IsAlive)
				{
					CollisionData collisionData;
					collisionData.m_result		= Result.Hard;
					collisionData.m_collider 	= m_collisionVisitor.Collider;
					m_character.MainTrackMovementController.OnCollisionEnter(collisionData);
				}
			}
			else if(obstacle.Type == ObstacleCollision.Density.Soft)
			{
				//The mine kills the player. To detect if it is a mine, we check the type of obstacle in the track.
				//The mine is simply an obstacle with a set of ObstacleCollision with the soft density. Every other obstacle is
				//hard density.
				TrackObstacle obstacleData = obstacle.gameObject.GetComponentInParent<TrackObstacle>();

				// A soft obstacle without TrackObstacle data always deals the soft hit. Only a
				// mine is killed here.
				if (obstacleData == null || !m_character.ProtectedAgainst(obstacleData.m_type))
				    m_character.TakeSoftHit(false);
				
				if(obstacleData != null)
				{
					//only the mine should render the trackObstacle as soft.
					if (obstacleData.m_type == TrackObstacle.Type.Mine)
					{
						obstacleData.Kill(false);
						m_character.AnimationController.TriggerKillMine();
					}
				}
			}
		}

		/// <summary>
		/// A non-vulnerable character attacks the mine regardless of CanTakeSoftDamage. A
		/// vulnerable character is hurt only when CanTakeSoftDamage allows it; otherwise nothing
		/// happens.
		/// </summary>
		private void OnTriggerEnter_InteractableBossMine(Visitable element, Visitor visitor)
		{
			BossInteractableMineController bossMine = (BossInteractableMineController)element;

			if(m_character.MainTrackMovementController.isVulnerabletoEnemies())
			{
				if (CanTakeSoftDamage())
				{
					m_character.TakeSoftHit(false);
					m_character.AnimationController.TriggerKillMine();
					bossMine.OnHitCharacter();
				}
			}
			else
			{
				bossMine.OnAttackedByCharacter();
			}
		}

		/// <summary>
		/// There is no vulnerability check here, so a permanent mine can only hurt the character
		/// and is never attacked by it.
		/// </summary>
		private void OnTriggerEnter_PermanentBossMine(Visitable element, Visitor visitor)
		{
			BossPermanentMineController bossMine = (BossPermanentMineController)element;

			if (CanTakeSoftDamage())
			{
				m_character.TakeSoftHit(false);
				m_character.AnimationController.TriggerKillMine();
				bossMine.OnHitCharacter();
			}
		}

		/// <summary>
		/// The order is input, invincibility, tutorial, dashing, shield, then resurrection. Unlike
		/// the obstacle handler, a shield blocks the damage here without being broken.
		/// </summary>
		private bool CanTakeSoftDamage()
		{
			if(!m_character.EnableInput)
			{
				//Ignore the collision if the character is in dead state.
				return false;
			}

			if(m_character.Invincibility.Invincible || m_character.IsDebugInvincible())
			{
				// Do nothing
				return false;
			}

			if(MonoSingleton<FTUEManager>.Instance.GameplayTutorialInProgress)
			{
				//Ignore the collision if the player is in the first level.
				return false;
			}

			if(MonoSingleton<Dashing>.Instance.IsDashing)
			{
				// player dashing
				return false;
			}

			if(m_character.IsInShieldMode())
			{
				// shield mode
				return false;
			}

			if(m_character.MainTrackMovementController.IsResurrecting())
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Enemy kinds not listed here play no kill effect.
		/// </summary>
		private void TriggerKillPFXOfRightEnemy(Enemy enemy)
		{
			switch(enemy.m_kind)
			{
			case Enemy.Kind.MotoBug:
				m_character.AnimationController.TriggerKillMotoBug();
				break;

			case Enemy.Kind.Crab:
				m_character.AnimationController.TriggerKillCrab();
				break;

			case Enemy.Kind.Bee:
			case Enemy.Kind.BeeWithAttack:
				m_character.AnimationController.TriggerKillBee();
				break;
			}
		}

		/// <summary>
		/// Apart from during resurrection, the attack is always destroyed and its effect played
		/// before damage is decided. The damage is then avoided by invincibility, smash mode,
		/// dashing or BuzzBomber protection; a shield alone does not avoid it here.
		/// </summary>
		private void OnTriggerEnter_EnemyAttack(Visitable element, Visitor visitor)
		{
			EnemyAttack enemyAttack = (EnemyAttack)element;

			Telemetry.SetLastCollidedHazard("EnemyAttack");

			if(m_character.MainTrackMovementController.IsResurrecting())
			{
				return;
			}

			enemyAttack.Kill();
			m_character.AnimationController.TriggerKillBeeAttack();

			if(m_character.IsDebugInvincible() || m_character.Invincibility.Invincible || m_character.IsInSmashMode() || MonoSingleton<Dashing>.Instance.IsDashing 
				|| m_character.ProtectedAgainst(Gameplay.ProtectionAbility.ThreatType.BuzzBomber))
			{
				return;
			}
			else
			{
				m_character.TakeSoftHit(false);
			}
		}
	}
}
