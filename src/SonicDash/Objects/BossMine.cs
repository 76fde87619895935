using System;
using UnityEngine;
using SonicDash.Utils;
using Object = UnityEngine.Object;
using SonicDash.Boss;

namespace SonicDash.Objects
{
	/// <summary>
	/// A mine object
	/// </summary>
	public class BossMine : MonoBehaviour, Visitable
	{
		/// <summary>
		/// The types of mine available
		/// </summary>
		public enum MineType
		{
			Permanent,
			Interactable
		}

		/// <summary>
		/// The type of mine this object represents.
		/// </summary>
		[SerializeField]
		private MineType m_type;

		/// <summary>
		/// Getter for the type of this object
		/// </summary>
		public MineType Type
		{
			get { return m_type; }
		}

		/// <summary>
		/// Used to identify the pool in the pool manager used to spawn these mines
		/// </summary>
		private static nwPrefabPool.PoolIdentifier s_bossMinePool = null;

		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		/// <summary>
		/// Keeps the boss's mine position list in step when pooled mines are deactivated.
		/// </summary>
		void OnDisable()
		{
			if (MonoSingleton<BossLoader>.Instance != null && MonoSingleton<BossLoader>.Instance.CurrentBoss != null)
			{
				MonoSingleton<BossLoader>.Instance.CurrentBoss.RemoveMinePosition(this);
			}
		}

		/// <summary>
		/// Static method for spawning a Boss mine. Allows pooling/prefab management to work with this object without ever having to get the pools.
		/// </summary>
		/// <param name="source">The source of the mine with all the information we require about it</param>
		/// <param name="prefabPool">The manager with the mine pool</param>
		/// <param name="parent">The parent to attach the mine to</param>
		/// <returns>The BossMine representing the spawned object</returns>
		public static BossMine Spawn(BossMine source, nwPrefabPool prefabPool, Transform parent)
		{
			// The pool id is cached from the first call, so every later prefabPool argument is
			// ignored for the lookup.
			s_bossMinePool = s_bossMinePool ?? prefabPool.GetPool("BossMine");

			var newMine = prefabPool.Spawn(s_bossMinePool).GetComponent<BossMine>();
			// Parents the mine before setting local values, so the source's local pose is applied
			// relative to the new parent.
			var trans = newMine.transform;
			newMine.transform.parent = parent;
			trans.localPosition = source.transform.localPosition;
			trans.localRotation = source.transform.localRotation;
			// Pooled instances are reused, so the type must be copied on every spawn.
			newMine.m_type = source.Type;

			// The mine is registered only if a boss is active, so without a boss it is left out of
			// the boss position list.
			if(MonoSingleton<BossLoader>.Instance.CurrentBoss != null)
			{
				MonoSingleton<BossLoader>.Instance.CurrentBoss.AddMinePosition(newMine);
			}

			return newMine;
		}
	}
}
