using SonicDash;
using System;
using UnityEngine;

/// <summary>
/// Helper class for providing inspector access to the Player State's properties for viewing/editing
/// any built-in reflection-based fields and properties.
/// </summary>
public class PlayerStateUIQuery : MonoBehaviour
{
	public int CloudGoldRings
	{
		get
		{
			// ConflictDictionary is null unless IsInConflict, so these getters throw outside a
			// conflict.
			var dict = PlayerStateManager.Instance.ConflictDictionary;
			// Convert.ToInt32 of the empty string for a missing key throws rather than returning
			// zero.
			return Convert.ToInt32(dict.ExtractData("Rings"));
		}

		set { } // properties must have both getter/setter
	}

	public int CloudRedStarRings
	{
		get
		{
			var dict = PlayerStateManager.Instance.ConflictDictionary;
			int redStarRingsEx = Convert.ToInt32(dict.ExtractData("RedStarRingsPurchased"));
			int redStarRingsFree = Convert.ToInt32(dict.ExtractData("RedStarRingsFree"));
			return redStarRingsFree + redStarRingsEx;
		}

		set { } // properties must have both getter/setter
	}

	public int CloudXPLevel
	{
		get
		{
			var dict = PlayerStateManager.Instance.ConflictDictionary;
			var xpValue = dict.ExtractData("XP");
			if (!string.IsNullOrEmpty(xpValue))
			{
				int xp = Convert.ToInt32(xpValue);
				// NOTE: We add one because this property is used to show something "player facing"
				int levelOffset = MonoSingleton<SonicDash.Progress.ProgressLadderManager>.Instance.GetLevelForXp(xp) + 1;
				return levelOffset;
			}
			return 0;
		}

		set { } // properties must have both getter/setter
	}

	public int DeviceGoldRings { get { return PlayerState.Instance.Rings; } set { } }
	public int DeviceRedStarRings { get { return PlayerState.Instance.RedStarRings; } set { } }
	public int DeviceXPLevel
	{
		get
		{
			// NOTE: We add one because this property is used to show something "player facing"
			int level = PlayerState.Instance.GetXPLevel + 1;
			return level;
		}

		set { } // properties must have both getter/setter
	}
}
