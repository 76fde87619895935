/*
 * Runs a shadow sweep attack and chain explosions over mines and enemies, using one prefab pool
 * shared through static fields. The first Start fetches the pool from its GameObject and looks up
 * three effect pools, and later calls rely on them. BlastMine starts an explosion that kills the
 * mine, then schedules each mine and enemy within range to explode after a delay proportional to
 * its distance. Each mine reached this way spreads the blast further in turn.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using SonicDash.Objects;
using SonicDash.Track;
using SonicDash.Player;

namespace SonicDash.Gameplay
{
    public class ShadowMineSweepController : MonoSingleton<ShadowMineSweepController>
    {
        /// <summary>
        /// Static, so every instance shares the pool of the first instance whose Start ran.
        /// </summary>
        private static nwPrefabPool m_effectPool = null;

        private static nwPrefabPool.PoolIdentifier m_attackEffectPoolId = null;
        private static nwPrefabPool.PoolIdentifier m_mineEffectPoolId = null;
        private static nwPrefabPool.PoolIdentifier m_enemyEffectPoolId = null;

        [SerializeField]
        private float             m_mainEffectDistance = 15f;               // distance the main effect will travel (meters)

        [SerializeField]
        private float             m_mineExplosionDistance = 15f;            // distance the main effect will cause mine explosions (meters)

        [SerializeField]
        private float             m_mineExplosionTime = 1f;                 // time from when one disappears, to next explodes (time taken to travel m_mineDistance)

        public void Start()
        {
            if (m_effectPool == null)
            {
                m_effectPool = GetComponent<nwPrefabPool>();

                m_attackEffectPoolId = m_effectPool.GetPool("ShadowMineSweepAttack");
                m_mineEffectPoolId = m_effectPool.GetPool("WaveMineExplosion_PFX");
                m_enemyEffectPoolId = m_effectPool.GetPool("smash_enemy");
            }
        }

        public void SpawnAttack()
        {
            // Requires Start to have filled the pool fields, and the spawned prefab must carry a
            // ShadowAttack component.
            var attack = m_effectPool.Spawn(m_attackEffectPoolId).GetComponent<ShadowAttack>();
            attack.Initialize(m_mainEffectDistance);
        }

        public void DestroyAttack(ShadowAttack attack)
        {
            m_effectPool.Despawn(attack.gameObject);
        }

        public void BlastMine(TrackObstacle mine)
        {
            StartCoroutine(ExplodeMine(mine, 0, m_mineEffectPoolId));
        }

        public void BlastEnemy(Enemy enemy)
        {
            StartCoroutine(KillEnemy(enemy, 0, m_enemyEffectPoolId));
        }

        // Explode this mine (and all the mines around it), with delays based on their distance
        private System.Collections.IEnumerator ExplodeMine(TrackObstacle mine, float time, nwPrefabPool.PoolIdentifier poolId)
        {
            // A zero delay still yields once, so the blast begins no earlier than the next frame.
            yield return new WaitForSeconds(time);

            List<TrackObstacle> mines = new List<TrackObstacle>();
            List<Enemy> enemies = null;

            // A mine that is already inactive when its delay ends is skipped.
            if (mine.isActiveAndEnabled)
            {
                GameObject effect = m_effectPool.Spawn(poolId);
                effect.transform.position = mine.transform.position;
                m_effectPool.Despawn(effect, 3);

                mine.Kill(true);

                // Gives seconds per meter of spread: with 1 s over 15 m, a mine 9 m away explodes
                // 0.6 s later.
                float timeMultiplier = m_mineExplosionTime / m_mineExplosionDistance;

                MonoSingleton<Team>.Instance.CurrentCharacter.CurrentTrack.GetObstaclesNear(mine.transform.parent.GetComponent<TrackSegment>(), mine.transform.position, m_mineExplosionDistance, TrackPiece.Lane.Any, true, true, ref mines);

                // remove anything that isn't a mine
                for (int i = mines.Count - 1; i >= 0; --i)
                {
                    if (mines[i].m_type != TrackObstacle.Type.Mine)
                    {
                        mines.RemoveAt(i);
                    }
                    else
                    {
                        float distance = (mines[i].transform.position - mine.transform.position).magnitude;
                        float time2Mine = distance * timeMultiplier;

                        // Each nearby mine starts its own chain, so the blast spreads outward from
                        // every mine it reaches.
                        StartCoroutine(ExplodeMine(mines[i], time2Mine, m_mineEffectPoolId));
                    }
                }

                Enemy.GetEnemyWithinDistance(mine.transform.position, m_mineExplosionDistance, TrackPiece.Lane.Any, out enemies);

                // Enemies get the same distance-based delay as mines but do not extend the chain.
                for (int i = 0; i < enemies.Count; ++i)
                {
                    float distance = (enemies[i].transform.position - mine.transform.position).magnitude;
                    float time2Enemy = distance * timeMultiplier;

                    StartCoroutine(KillEnemy(enemies[i], time2Enemy, m_enemyEffectPoolId));
                }
            }
        }

        private System.Collections.IEnumerator KillEnemy(Enemy enemy, float time, nwPrefabPool.PoolIdentifier poolId)
        {
            yield return new WaitForSeconds(time);
            if (enemy.isActiveAndEnabled)
            {
                GameObject effect = m_effectPool.Spawn(poolId);
                // The effect appears at the enemy's explosion point rather than at its own
                // transform position.
                effect.transform.position = enemy.GetExplosionPoint().transform.position;
                m_effectPool.Despawn(effect, 3);

                enemy.Kill();
            }
        }
    }
}
