using System.Collections.Generic;
using UnityEngine;
using SonicDash.Track;
using SonicDash.Utils;

namespace SonicDash.Objects
{
	/// <summary>
	/// A power-up on the track: collected by running into it, which deactivates it until its
	/// segment despawns it back to the pool.
	/// </summary>
	public class PowerUp : MonoBehaviour, Visitable
	{
		public enum Type
		{
			RedStarRing,
			Dashpad,
			Enerbeam,
			Magnet,
			Shield,
			RingsSmall,
			RingsLarge,
			ScoreDoubler
		}

		/// <summary>
		/// One pool per power-up type, named "PowerUp" plus the type, looked up on first use.
		/// </summary>
		private static Dictionary<Type, nwPrefabPool.PoolIdentifier> s_pools = new Dictionary<Type, nwPrefabPool.PoolIdentifier>();

		[SerializeField]
		private Type m_type;

		/// <summary>
		/// Shown only on power-ups spawned on the main track.
		/// </summary>
		[SerializeField]
		private GameObject m_materialOverlay;

		public Type PowerUpType
		{
			get { return m_type; }
		}

		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		public static PowerUp Spawn(PowerUp source, nwPrefabPool prefabPool, Transform parent, bool spawnMaterialOverlay)
		{
			nwPrefabPool.PoolIdentifier pool;
			if (!s_pools.TryGetValue(source.m_type, out pool) || pool == null)
			{
				pool = prefabPool.GetPool("PowerUp" + source.m_type);
				s_pools[source.m_type] = pool;
			}

			PowerUp powerUp = prefabPool.Spawn(pool).GetComponent<PowerUp>();
			powerUp.m_type = source.m_type;
			powerUp.transform.parent = parent;
			powerUp.transform.localPosition = Vector3.zero;
			// Pooled objects keep their old transform and state, so both are reset on every spawn.
			powerUp.transform.localRotation = Quaternion.identity;
			powerUp.gameObject.SetActive(true);

			if (powerUp.m_materialOverlay != null)
			{
				powerUp.m_materialOverlay.SetActive(spawnMaterialOverlay);
			}

			return powerUp;
		}

		/// <summary>
		/// Taken by the runner: it leaves the track until despawned.
		/// </summary>
		public void Collect()
		{
			gameObject.SetActive(false);
		}
	}
}
