using UnityEngine;
using SonicDash.Track;
using SonicDash.Utils;

namespace SonicDash.Objects
{
	/// <summary>
	/// A marker placed in a template section, such as one section of a ring streak. When spawned it
	/// records its source, so RingStreak.FixUp can match the spawned copy to the streak's entry.
	/// </summary>
	public class Reference : MonoBehaviour, Visitable
	{
		private static nwPrefabPool.PoolIdentifier s_referencePool = null;

		public TrackObject TrackObject
		{
			get { return GetComponent<TrackObject>(); }
		}

		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		public static Reference Spawn(Reference source, nwPrefabPool prefabPool, Transform parent, TrackSection trackSection)
		{
			if (s_referencePool == null)
			{
				s_referencePool = prefabPool.GetPool("Reference");
			}

			Reference reference = prefabPool.Spawn(s_referencePool).GetComponent<Reference>();
			reference.transform.parent = parent;
			reference.transform.localPosition = Vector3.zero;
			reference.transform.localRotation = Quaternion.identity;
			reference.TrackObject.OnSpawned(source.gameObject, trackSection);

			return reference;
		}
	}
}
