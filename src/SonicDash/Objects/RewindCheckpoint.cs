using UnityEngine;
using SonicDash.FTUE;
using SonicDash.Utils;

namespace SonicDash.Objects
{
	/// <summary>
	/// A tutorial marker on the track: passing it rewinds the tutorial message cycler that
	/// advanced last, so its message shows again.
	/// </summary>
	public class RewindCheckpoint : MonoBehaviour, Visitable
	{
		private static nwPrefabPool.PoolIdentifier s_rewindCheckpointPool = null;

		public void Accept(Utils.Visitor vistior)
		{
			vistior.Visit(this);
		}

		public static RewindCheckpoint Spawn(RewindCheckpoint source, nwPrefabPool prefabPool, Transform parent)
		{
			if (s_rewindCheckpointPool == null)
			{
				s_rewindCheckpointPool = prefabPool.GetPool("RewindCheckpoint");
			}

			RewindCheckpoint checkpoint = prefabPool.Spawn(s_rewindCheckpointPool).GetComponent<RewindCheckpoint>();
			checkpoint.transform.parent = parent;
			checkpoint.transform.localPosition = Vector3.zero;
			checkpoint.transform.localRotation = Quaternion.identity;

			return checkpoint;
		}

		public void OnPlayerEnter()
		{
			HLEventDispatch.GenerateEvent(FTUETutorialMessageCycler.rewind_tutorial_message);
		}
	}
}
