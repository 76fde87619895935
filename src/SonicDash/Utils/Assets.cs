using System;
using UnityEngine;

namespace SonicDash.Utils
{
	public class Assets
	{
		/// <summary>
		/// Resources.Load paths are relative to a Resources folder.
		/// </summary>
		private static string AssetResourcePath = "Assets";
		
		// Attempts to find an assset definition ScriptableObject. Resources path lookup. Returns NULL if not found.
		public static T Load<T>()
			where T : ScriptableObject
		{
			T objectFound = null;
	
			// Outside play mode this always returns null.
			if (Application.isPlaying)
			{
				// Object lookup, at runtime only.
				string objectResourcePath = GetResourcePath<T>();
				// Loaded as a ScriptableObject and then cast, so a missing asset or one of another
				// type gives null.
				objectFound = Resources.Load(objectResourcePath, typeof(ScriptableObject)) as T; // Asset instance, if not already loaded
			}
			else
			{
				// In the editor, not playing, we should probably not do this lookup.
			}
			return objectFound;
		}
		
		/// <summary>
		/// The asset must be named after the full type name, namespace included, e.g.
		/// "Assets/Namespace.TypeName".
		/// </summary>
		public static string GetResourcePath<T>()
			where T : ScriptableObject
		{
			// Asset resource lookup.
			return string.Format("{0}/{1}", AssetResourcePath, typeof(T).ToString()); // Name my ScriptableObject instance prefab the same as the type.
		}
	}
}
