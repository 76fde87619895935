using UnityEngine;
using System.Collections.Generic;
using SonicDash.Analytics;
using SonicDash.Gameplay;
using SonicDash.Utils;
using SonicDash.Player;
using SonicDash.Track;

namespace SonicDash.Objects
{
	/// <summary>
	/// Represents enemies which if they are collided with will cause the player to take damage
	/// </summary>
	public class Enemy : MonoBehaviour, Visitable
	{
		// Which type of enemy this is, we pool all enemies separately per kind and change their meshes etc based on this
		public enum Kind
		{
			Bee,
			Crab,
			MotoBug,
			BeeWithAttack
		}

		// The kind of enemy this is
		public Kind m_kind;
		
		// MotoBug pool - static for all MotoBug
		private static nwPrefabPool.PoolIdentifier s_motoBugPool;

		// Bee pool - static for all Bee
		private static nwPrefabPool.PoolIdentifier s_beePool;
		
		// Crab pool - static for all Crab
		private static nwPrefabPool.PoolIdentifier s_crabPool;

		// Bee w/ Attack pool - static for all Bee
		private static nwPrefabPool.PoolIdentifier s_beeWithAttackPool;

		// List of all enemies currently spawned - used for collision checking ect
		private static List<Enemy> s_enemyList;

		// movable
		private TrackMovable m_movable;

		// false if the machine was approaching the character previously
		private bool m_previousMovableWasMovingAwayFromCharater;

		// track object
		private TrackObject m_trackObject;

		// Cached animator
		private Animator m_animator;

		private bool m_animatorStarted;

		private EnemyAttack m_eAttack;

		// An optional point to use as the smash effect explosion.  The position of the enemies renderer transform is used if there is no point specified.
		[SerializeField]
		private GameObject m_smashExplosionPoint;

		#region Visitor

		/// <summary>
		/// Visitor pattern - called when we need to visit an enemy
		/// </summary>
		/// <param name="vistior">The visitor which wants to visit us</param>
		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		#endregion

		/// <summary>
		/// Gets the explosion point for this enemy
		/// </summary>
		/// <returns>The game object representing the point to use</returns>
		public GameObject GetExplosionPoint()
		{
			if(m_smashExplosionPoint != null)
			{
				return m_smashExplosionPoint;
			}
            else if (m_animator != null)
			{
				return m_animator.gameObject;
			}

			return null;
		}
		
		/// <summary>
		/// Initalize
		/// </summary>
		void Awake()
		{
			// Create the enemy list if it's not already been created
			if(s_enemyList == null)
			{
			    s_enemyList = new List<Enemy>(32);
			}

			m_trackObject = GetComponent<TrackObject>();
		}
		
		/// <summary>
		/// Static method for spawning an Enemy. Allows pooling/prefab management to work with this object without ever having to get the pools.
		/// </summary>
		/// <param name="source">The source of the Enemy with all the information we require about it</param>
		/// <param name="prefabPool">The manager with the Enemy pool</param>
		/// <param name="parent">The parent to attach the enemy to</param>
		/// <returns>The Enemy representing the spawned object</returns>
		public static Enemy Spawn(Enemy source, nwPrefabPool prefabPool, Transform parent)
		{
			// Grab the pools if we don't already have them
			if(s_beePool == null)
			{
				s_beePool = prefabPool.GetPool("EnemyBee");
			}

			if(s_crabPool == null)
			{
				s_crabPool = prefabPool.GetPool("EnemyCrab");
			}
			
			if(s_motoBugPool == null)
			{
				s_motoBugPool = prefabPool.GetPool("EnemyMotoBug");
			}

			if (s_beeWithAttackPool == null)
			{
				s_beeWithAttackPool = prefabPool.GetPool("EnemyBeeWithAttack");
			}
			
			// Grab the pool we need to spawn from
			nwPrefabPool.PoolIdentifier kindPool = null;
			switch(source.m_kind)
			{
				case Kind.Bee:
					kindPool = s_beePool;
					break;

				case Kind.Crab:
					kindPool = s_crabPool;
					break;

				case Kind.MotoBug:
					kindPool = s_motoBugPool;
					break;

				case Kind.BeeWithAttack:
					kindPool = s_beeWithAttackPool;
					break;
			}
			
			// Spawn the enemy and grab the component
			Enemy theEnemy = prefabPool.Spawn(kindPool).GetComponent<Enemy>();

			theEnemy.transform.parent			= parent;
			theEnemy.transform.localPosition	= Vector3.zero;
			theEnemy.transform.localRotation	= Quaternion.identity;

			// The attack child starts inactive. Update activates it once the character is within
			// its preload range.
			if (source.m_kind == Kind.BeeWithAttack)
			{
				var attack = theEnemy.GetComponentsInChildren<EnemyAttack>(true);
				if (attack.Length > 0)
				{
					theEnemy.m_eAttack = attack[0];
					theEnemy.m_eAttack.gameObject.SetActive(false);
				}
			}
			
			// Every spawn adds the enemy to the shared list. Kill or Clear must remove it, or
			// range queries keep finding a recycled object.
			s_enemyList.Add(theEnemy);
			
			theEnemy.m_movable = theEnemy.GetComponent<TrackMovable>();
			// The animator is cached per spawn because GetExplosionPoint and DistanceActivated
			// rely on it.
			theEnemy.m_animator = theEnemy.GetComponentInChildren<Animator>();
			// Reset so a reused pooled enemy plays its activation trigger again.
			theEnemy.m_animatorStarted = false;

			// Return spawned enemy - sometimes other components need to know this
			return theEnemy;
		}

		/// <summary>
		/// Kills the enemy and updates the score and stats.
		/// </summary>
		public void Kill()
		{
			// Removed before deactivation, so queries running later in this frame no longer see
			// it.
			s_enemyList.Remove(this);

			Scoring.Instance.AddScore(Scoring.ScoreCriteria.EnemiesDestroyed, 1);
			gameObject.SetActive(false);
			PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.EnemiesDestroyed, 1);

			switch(m_kind)
			{
			case Kind.Bee:
			// A bee with an attack counts toward the same bee stat.
			case Kind.BeeWithAttack:
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.BeeDestroyed, 1);
				break;
			case Kind.Crab:
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CrabDestroyed, 1);
				break;
			case Kind.MotoBug:
				PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.MotoBugDestroyed, 1);
				break;
			}
		}

		#region Static Methods

		/// <summary>
		/// Static method for killing any enemies which are within a certain distance of the specified position.
		/// </summary>
		/// <param name="charPosition">The position to kill from</param>
		/// <param name="distance">The distance to kill (in units)</param>
		/// <returns>The amount of enemies which were killed</returns>
		public static int KillOverDistance(Vector3 charPosition, float distance)
		{
			float distanceSq = distance * distance;
			// Targets are gathered first because Kill removes from s_enemyList, and removing
			// inside the first loop would skip entries.
			List<Enemy> enemiesToKill = new List<Enemy>(32);

			Vector3 diff;
			for(int i = 0; i < s_enemyList.Count; i++)
			{
				diff = charPosition - s_enemyList[i].transform.position;
			    
			    // The strict comparison means an enemy exactly at the distance is not killed.
			    if(diff.sqrMagnitude < distanceSq)
			    {
			        enemiesToKill.Add(s_enemyList[i]);
			    }
			}

			for(int i = 0; i < enemiesToKill.Count; i++)
			{
				enemiesToKill[i].Kill();
			}

			return enemiesToKill.Count;
		}

		/// <summary>
		/// Static method for getting all enemies within a certain distance, and only ones on the specified lane.
		/// </summary>
		/// <param name="charPosition">The center of the sphere collision</param>
		/// <param name="distance">The distance from the center of the sphere we want to check in</param>
		/// <param name="lane">The lane the enemies need to be on, lane = Any for all lanes</param>
		/// <param name="enemies">The list which will be populated</param>
		public static void GetEnemyWithinDistance(Vector3 charPosition, float distance, TrackPiece.Lane lane, out List<Enemy> enemies)
		{
			float distanceSq = distance * distance;
			enemies = new List<Enemy>(32);

			Vector3 diff;
			for(int i = 0; i < s_enemyList.Count; i++)
			{
				diff = charPosition - s_enemyList[i].transform.position;
				
				if(diff.sqrMagnitude < distanceSq)
				{
					if(lane == TrackPiece.Lane.Any ||
					   s_enemyList[i].m_trackObject.m_lane == lane)
					{
						enemies.Add(s_enemyList[i]);
					}
				}
			}
		}

		/// <summary>
		/// Returns the closest enemy of a specific type within a sphere around the current position
		/// Also returns the distance to the closest enemy
		/// </summary>
		/// <param name="charPosition">Position the search will start</param>
		/// <param name="distance">Max distance to search for the closest enemy</param>
		/// <param name="enemyKind">Type of enemy we want to get</param>
		/// <param name="lane">Lane the character is currently</param>
		/// <param name="closestDistance">Distance to the enemy</param>
		/// <returns>Closest enemy of the desired kind or null if none was found</returns>
		public static Enemy GetClosestEnemyOfType(Vector3 charPosition, float distance, Enemy.Kind enemyKind, TrackPiece.Lane lane, out float closestDistance)
		{
			// A zero arc direction turns off the angle test, so this is a plain nearest search.
			return GetClosestEnemyOfTypeInArc(charPosition, Vector3.zero, 0.0f, distance, enemyKind, lane, out closestDistance);
		}

		public static Enemy GetClosestEnemyOfTypeInArc(Vector3 charPosition, Vector3 arcDir, float arcAngle, float distance, Enemy.Kind enemyKind, TrackPiece.Lane lane, out float closestDistance)
		{
			float distanceSq = distance * distance;
			closestDistance = float.MaxValue;
			Enemy selectedEnemy = null;
			
			for (int i = 0; i < s_enemyList.Count; ++i)
			{
				if (s_enemyList[i].m_kind != enemyKind)
				{
					continue; //ignore
				}
				// Enemies without m_laneValid set are skipped.
				if (s_enemyList[i].m_trackObject.m_laneValid == false)
				{
					continue; //ignore
				}
				if (s_enemyList[i].m_trackObject.m_lane != lane && lane != TrackPiece.Lane.Any)
				{
					continue; //ignore
				}
				Vector3 diff = charPosition - s_enemyList[i].transform.position;
				// closestDistance holds a squared value inside the loop and is only square-rooted
				// at the end.
				if (diff.sqrMagnitude <= distanceSq && diff.sqrMagnitude < closestDistance)
				{
					if (arcDir != Vector3.zero)
					{
						Vector3 dir = s_enemyList[i].transform.position - charPosition;
						float angle = Vector3.Angle(dir, arcDir);
						if (angle > arcAngle)
						{
							continue; //ignore
						}
					}
					closestDistance = diff.sqrMagnitude;
					selectedEnemy = s_enemyList[i];
				}
			}
			
			// If nothing is found, this returns sqrt of float.MaxValue and a null enemy.
			closestDistance = Mathf.Sqrt(closestDistance);
			return selectedEnemy;
		}
		#endregion

		/// <summary>
		/// Clears the Enemy without "killing" it
		/// </summary>
		public void Clear()
		{
			s_enemyList.Remove(this);

			// Removing from the list without scoring lets track recycling drop an enemy without
			// counting a kill.
			if (m_kind == Kind.BeeWithAttack && m_eAttack != null)
			{
				m_eAttack.Kill();
			}
		}

		public void DistanceActivated()
		{
			if (!m_animatorStarted)
			{
				m_animator.SetTrigger("On_Activate_Distance");
				m_animatorStarted = true;
			}
		}

		void Update()
		{
			// We can have enemies in the object queue, they won't have any movable
			if(m_movable != null)
			{
				if(!m_previousMovableWasMovingAwayFromCharater &&
				   m_movable.IsMovingAwayFromCharacter == true &&
				   m_kind == Kind.MotoBug)
				{
					MonoSingleton<Team>.Instance.CurrentCharacter.AnimationController.PassedMotoBug();
				}
				m_previousMovableWasMovingAwayFromCharater = m_movable.IsMovingAwayFromCharacter;
			}
			// Runs each frame until the attack is active. The range is preload time times base
			// speed; for example 2 s at 10 units/s gives 20 units, compared squared as 400.
			if (m_eAttack != null && !m_eAttack.gameObject.activeInHierarchy && MonoSingleton<Team>.Instance != null)
			{
				if (MonoSingleton<Team>.Instance == null || MonoSingleton<Team>.Instance.CurrentCharacter == null)
					return;
				
				var character = MonoSingleton<Team>.Instance.CurrentCharacter;
				if(character == null)
					return;
				var diff = transform.position - character.CurrentPosition;
				var rangeSqr = Mathf.Pow(m_eAttack.PreLoadTime*character.CurrentBaseSpeed, 2);
				if (diff.sqrMagnitude <= rangeSqr)
				{
					m_eAttack.gameObject.SetActive(true);
					m_eAttack.Spawn();
				}
			}
		}
	}
}
