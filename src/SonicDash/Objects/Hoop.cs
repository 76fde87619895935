using UnityEngine;
using SonicDash.Utils;

namespace SonicDash.Objects
{
	/// <summary>
	/// A hoop object
	/// </summary>
	public class Hoop : MonoBehaviour, Visitable
	{
		/// <summary>
		/// Used to identify the pool in the pool manager used to spawn these hoops
		/// </summary>
		private static nwPrefabPool.PoolIdentifier s_hoopPool = null;
		
		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}
		
		/// <summary>
		/// Method for spawning a hoop. Allows pooling/prefab management to work with this object without ever having to get the pools.
		/// </summary>
		/// <param name="source">The source of the hoop with all the information we require about it</param>
		/// <param name="prefabPool">The manager with the hoop pool</param>
		/// <param name="parent">The parent to attach the Hoop to</param>
		/// <returns>The Hoop representing the spawned object</returns>
		public static Hoop Spawn(Hoop source, nwPrefabPool prefabPool, Transform parent)
		{
			// The pool id is cached once for the whole process, and the prefabPool passed on that
			// first call wins.
			if (s_hoopPool == null)
			{
				s_hoopPool = prefabPool.GetPool("ObjectHoop");
			}

			Hoop newHoop = prefabPool.Spawn(s_hoopPool).GetComponent<Hoop>();

			newHoop.transform.parent			= parent;
			newHoop.transform.localPosition		= Vector3.zero;
			// Pooled objects keep their old transform, so position and rotation are reset on every
			// spawn.
			newHoop.transform.localRotation = Quaternion.identity;

			return newHoop;
		}
	}
}
