/*
 * On each OnGroundSlam while Knuckles is the current character, every enemy within range is killed
 * after a delay that grows with its distance. This spreads the smash outward as a wave that
 * reaches the edge of the range after m_affectWaveTime. Each kill spawns a pooled effect at the
 * enemy's explosion point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SonicDash.Track;
using SonicDash.Objects;
using SonicDash.Player;
using System;

namespace SonicDash.Gameplay
{

	public class KnucklesSmashController : MonoBehaviour
	{
		/// <summary>
		/// Static, so all instances share the pool found on the first instance whose Start runs.
		/// </summary>
		private static nwPrefabPool m_effectPool = null;
		private static nwPrefabPool.PoolIdentifier m_effectPoolId;

		[SerializeField]
		private GameObject m_effectToSpawn;
		[SerializeField]
		private float m_affectDistance = 15.0f;
		[SerializeField]
		private float m_affectWaveTime = 1.0f; //How much time the knuckles abiliy lasts to finish destroying all enemies in the park

		public void Start()
		{
			if (m_effectPool == null)
			{
				m_effectPool = GetComponent<nwPrefabPool>();
				m_effectPoolId = m_effectPool.GetPool("smash_enemy");
			}

			HLEventDispatch.RegisterInterest("OnGroundSlam", this);
		}
		
		private void Event_OnGroundSlam()
		{
			if(Team.Instance.CurrentCharacterType != Constants.CharacterDefines.Type.Knuckles)
			{
				return;
			}
			
			List<Enemy> enemiesLeft = null;
			Enemy.GetEnemyWithinDistance(Team.Instance.CurrentCharacter.CurrentPosition, m_affectDistance, TrackPiece.Lane.Any, out enemiesLeft);
			// Seconds per unit of distance; e.g. a wave time of 1 over a distance of 15 gives
			// 1/15, so an enemy 6 units away dies after 0.4 seconds.
			float timeToKill = m_affectWaveTime / m_affectDistance;
			
			for(int i = 0; i < enemiesLeft.Count; ++i)
			{
				float distance = (enemiesLeft[i].transform.position - Team.Instance.CurrentCharacter.CurrentPosition).magnitude;
				float time = distance * timeToKill;
				StartCoroutine(KillEnemy(enemiesLeft[i], time, m_effectToSpawn, m_effectPool, m_effectPoolId));
			}
		}
		
		private IEnumerator KillEnemy(Enemy enemy, float time, GameObject prefab, nwPrefabPool pool, nwPrefabPool.PoolIdentifier poolId)
		{
			yield return new WaitForSeconds(time);
			
			// The enemy may have been disabled during the delay; if so, no effect is spawned and
			// it is not killed again.
			if(enemy.isActiveAndEnabled)
			{			
				GameObject effect = pool.Spawn(poolId);
				effect.transform.position = enemy.GetExplosionPoint().transform.position;
				m_effectPool.Despawn(effect, 3);
				enemy.Kill();
			}
		}

		private void OnDestroy()
		{
			HLEventDispatch.UnregisterInterest("OnGroundSlam", this);
		}
	}
}
