/*
 * Applies state-specific colours to the images of a reward item. SetDefaultColours or
 * SetColoursFromCharacter chooses the colour list. SetColourMode then finds the first list entry
 * whose state matches and copies its colours, and the prize box material, onto whichever images
 * are assigned. One of the two setters must run first, because SetColourMode reads m_colours
 * without a null check.
 */
using System;
using System.Collections.Generic;
using SonicDash.Player.Components;
using SonicDash.Progress;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RewardColours : MonoBehaviour
{
	[SerializeField]
	private Image m_edgeSprite;

	[SerializeField]
	private Image m_innerSprite;

	[SerializeField]
	private Image m_dropShadowSprite;

	[SerializeField]
	private Image m_prizeBoxImage;

	[NonSerialized]
	public List<ProgressLadderMasterColours.ProgressLadderRewardColoursListElement> m_colours;

	[NonSerialized]
	public ProgressLadderMasterColours m_masterColours;

	public void SetDefaultColours()
	{
		if (m_masterColours == null)
		{
			// Looked up lazily from the ProgressLadderManager singleton, then cached for later
			// calls.
			m_masterColours = MonoSingleton<ProgressLadderManager>.Instance.GetMasterColours();
		}
		m_colours = m_masterColours.GeDefaultRewardColours();
	}

	public void SetColoursFromCharacter(TeamSwapCharacterInformation characterInfo)
	{
		m_colours = characterInfo.m_progressLaddderRewardColours;
	}

	public void SetColourMode(ProgressLadderDisplayItem.ElementState state)
	{
		ProgressLadderMasterColours.ProgressLadderRewardColoursListElement progressLadderRewardColoursListElement = null;
		// Linear search; the first entry with a matching state wins, and later duplicates are
		// ignored.
		for (int i = 0; i < m_colours.Count; i++)
		{
			if (m_colours[i].state == state)
			{
				progressLadderRewardColoursListElement = m_colours[i];
				break;
			}
		}
		// When no entry matches, every image keeps its current colour and material.
		if (progressLadderRewardColoursListElement != null)
		{
			// Unity's bool conversion is false for unassigned or destroyed images, so those are
			// skipped.
			if ((bool)m_edgeSprite)
			{
				m_edgeSprite.color = progressLadderRewardColoursListElement.colours.m_edgeColour;
			}
			if ((bool)m_innerSprite)
			{
				m_innerSprite.color = progressLadderRewardColoursListElement.colours.m_innerColour;
			}
			if ((bool)m_dropShadowSprite)
			{
				m_dropShadowSprite.color = progressLadderRewardColoursListElement.colours.m_dropShadowColour;
			}
			if ((bool)m_prizeBoxImage)
			{
				m_prizeBoxImage.material = progressLadderRewardColoursListElement.colours.m_prizeBoxMaterial;
				m_prizeBoxImage.color = progressLadderRewardColoursListElement.colours.m_prizeBoxTint;
			}
		}
	}
}
