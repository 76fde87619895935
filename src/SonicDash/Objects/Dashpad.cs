using UnityEngine;
using SonicDash.Utils;

namespace SonicDash.Objects
{
	/// <summary>
	/// A dashpad object
	/// </summary>
	public class Dashpad : MonoBehaviour, Visitable
	{
		/// <summary>
		/// Used to identify the pool in the pool manager used to spawn these dashpads
		/// </summary>
		private static nwPrefabPool.PoolIdentifier s_dashpadPool = null;
		
		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}
		
		/// <summary>
		/// Method for spawning a Dash pad. Allows pooling/prefab management to work with this object without ever having to get the pools.
		/// </summary>
		/// <param name="source">The source of the dashpad with all the information we require about it</param>
		/// <param name="prefabPool">The manager with the dashpad pool</param>
		/// <param name="parent">The parent to attach the Dashpad to</param>
		/// <returns>The Dashpad representing the spawned object</returns>
		public static Dashpad Spawn(Dashpad source, nwPrefabPool prefabPool, Transform parent)
		{
			// The pool id is looked up once, and the prefabPool passed on that first call wins.
			if (s_dashpadPool == null)
			{
				s_dashpadPool = prefabPool.GetPool("Dashpad");
			}

			Dashpad newDpad = prefabPool.Spawn(s_dashpadPool).GetComponent<Dashpad>();
			
			newDpad.transform.parent		= parent;
			newDpad.transform.localPosition = Vector3.zero;
			// Pooled objects keep their old transform, so position and rotation are reset on every
			// spawn.
			newDpad.transform.localRotation = Quaternion.identity;

			return newDpad;
		}
	}
}
