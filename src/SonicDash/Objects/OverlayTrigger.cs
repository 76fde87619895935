/*
 * Places pooled tutorial markers that ask the overlay system to show their configured page when
 * triggered. Spawn looks up the "OverlayTrigger" pool once, caches it for later spawns, then takes
 * an object from it and sets it at its parent's origin.
 */
using UnityEngine;
using SonicDash.UI;
using SonicDash.Utils;

namespace SonicDash.Objects
{
	/// <summary>
	/// A tutorial marker on the track: running into it shows its overlay page.
	/// </summary>
	public class OverlayTrigger : MonoBehaviour, Visitable
	{
		private static nwPrefabPool.PoolIdentifier s_overlayTriggerPool = null;

		[SerializeField]
		private OverlayPageIdentifier m_overlay;

		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		public static OverlayTrigger Spawn(OverlayTrigger source, nwPrefabPool prefabPool, Transform parent)
		{
			if (s_overlayTriggerPool == null)
			{
				s_overlayTriggerPool = prefabPool.GetPool("OverlayTrigger");
			}

			OverlayTrigger trigger = prefabPool.Spawn(s_overlayTriggerPool).GetComponent<OverlayTrigger>();
			// The page is the only field copied from the source template.
			trigger.m_overlay = source.m_overlay;
			trigger.transform.parent = parent;
			trigger.transform.localPosition = Vector3.zero;
			trigger.transform.localRotation = Quaternion.identity;

			return trigger;
		}

		public void Trigger()
		{
			OverlaySystem.Instance.ShowPage(m_overlay);
		}
	}
}
