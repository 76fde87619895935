/*
 * Maps player levels to unlockable features and their FTUE phases. Checked by level, a feature
 * counts as unlocked when its phase is active or complete in FTUEManager. Checked by localization
 * ID, it counts as unlocked when the given level reaches its m_unlockLevel. Every lookup scans
 * m_FeatureList in order, and the first match wins.
 */
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.UI;
using UnityEngine;

[System.Serializable]
public class UnlockableFeature
{
	public string m_name = string.Empty;
	public int m_unlockLevel;
	public FTUEManager.Phase m_FTUEPhaseToTrigger;
	public Sprite m_image;
	public Color m_keyImageSilhouetteTint = Color.black;
	public LanguageStringIdentifier m_localisationId;
	public MenuPageIdentifier m_showMeTargetPage;
}

public class FeatureUnlockManager : MonoSingleton<FeatureUnlockManager>
{
	[SerializeField] private List<UnlockableFeature> m_FeatureList;

	public bool TriggerUnlockForLevel(PlayerStateWriter writer, int level)
	{
		// Iterate over all our features, if we have one that matches the pushed in lavel play it
		for (int i = 0; i < m_FeatureList.Count; i++)
		{
			if (m_FeatureList[i].m_unlockLevel == level)
			{
				// Only the first feature with this level is triggered, and the result is whatever
				// ActivatePhase reports. A level with no feature returns false.
				return MonoSingleton<FTUEManager>.Instance.ActivatePhase(writer, m_FeatureList[i].m_FTUEPhaseToTrigger);
			}
		}
		return false;
	}

	public bool GetFeatureUnlockForLevel(int level, out UnlockableFeature featureData)
	{
		// Iter over checking if the level matches
		for(int i = 0; i < m_FeatureList.Count; i++)
		{
			if(m_FeatureList[i].m_unlockLevel == level)
			{
				featureData = m_FeatureList[i];
				return true;
			}
		}

		// Feature does not exist
		featureData = null;
		return false;
	}

	public bool CheckFeatureUnlockStatus(int level)
	{
		// Get the feature data
		UnlockableFeature featureData = null;
		// The bool result is ignored; a null featureData is what signals that no feature exists at
		// this level.
		GetFeatureUnlockForLevel(level, out featureData); 

		// Check it exists
		if(featureData != null)
		{
			return CheckFeatureUnlockStatus(featureData);
		}

		// Return false if it doesnt exist
		return false;
	}

	public bool CheckFeatureUnlockStatus(UnlockableFeature featureData)
	{
		if(MonoSingleton<FTUEManager>.Instance.IsPhaseActive(featureData.m_FTUEPhaseToTrigger)
			||MonoSingleton<FTUEManager>.Instance.IsPhaseComplete(featureData.m_FTUEPhaseToTrigger))
		{
			return true;
		}

		return false;
	}

	public bool CheckFeatureUnlockStatus(int level, LanguageStringIdentifier ID)
	{
		// Example: for a feature at level 5, level 7 gives true and level 4 gives false. An ID
		// with no feature yields int.MaxValue, so every level below that gives false.
		return level >= FeatureUnlockedLevel(ID);
	}


	public int FeatureUnlockedLevel(LanguageStringIdentifier ID)
	{
		UnlockableFeature m_result = m_FeatureList.Find(delegate (UnlockableFeature c) { return c.m_localisationId == ID; });
		if (m_result == null)
		{
			return int.MaxValue;
		}
		else
		{
			return m_result.m_unlockLevel;
		}
	}

	public int GetFeatureUnlockLevelByName(string name)
	{
		for (int i = 0; i < m_FeatureList.Count; i++)
		{
			if (m_FeatureList[i].m_name == name)
			{
				return m_FeatureList[i].m_unlockLevel;
			}
		}

		// -1 means no feature has this name.
		return -1;
	}
}
