/*
 * Colours one progress-ladder panel from a list of per-state colour sets. One of the three Set
 * methods first fills m_colours: from the manager's master defaults, from a character's own list,
 * or from the defaults with key-image tints set for a feature. SetColourMode then picks the entry
 * for a given element state and applies its colours, gradient ends, background sprite, and
 * key-image tint and material to the panel's images. SetColourMode reads m_colours without a null
 * check, so one of the setters, or an outside assignment, must run before it.
 */
using System;
using System.Collections.Generic;
using Lorsalio.UI;
using SonicDash.Player.Components;
using SonicDash.Progress;
using UnityEngine;
using UnityEngine.UI;

public class ProgressLadderColours : MonoBehaviour
{
    [SerializeField] private Image                        m_cornerEdgeSprite;
    [SerializeField] private Image                        m_cornerInnerSprite;
    [SerializeField] private Image                        m_cornerFillSprite;
    [SerializeField] private Lorsalio.UI.Gradient        m_cornerFillShadowGradient;
    [SerializeField] private Lorsalio.UI.Gradient        m_backgroundGradient;
    [SerializeField] private Image                        m_backgroundSprite;
    [SerializeField] private Image                        m_BorderTopSprite;
    [SerializeField] private Image                        m_BorderBottomSprite;
    /// <summary>
    /// Each entry pairs an element state with a colour set; SetColourMode uses the first entry
    /// whose state matches.
    /// </summary>
    [NonSerialized]  public  List<ProgressLadderMasterColours.ProgressLadderPanelColoursListElement> m_colours;
    /// <summary>
    /// Fetched from ProgressLadderManager the first time a default-based setter needs it, then
    /// reused.
    /// </summary>
    [NonSerialized]  public  ProgressLadderMasterColours  m_masterColours;

    public void SetDefaultColours()
    {
        if (m_masterColours == null)
        {
            m_masterColours = ProgressLadderManager.Instance.GetMasterColours();
        }
        m_colours = m_masterColours.GetDefaultPanelColours();
    }

    public void SetColoursFromCharacter(TeamSwapCharacterInformation characterInfo)
    {
        // Uses the character's list as it is and leaves m_masterColours untouched.
        m_colours = characterInfo.m_progressLaddderPanelColours;
    }

    public void SetColoursFromFeature(UnlockableFeature featureInfo)
    {
        if (m_masterColours == null)
        {
            m_masterColours = ProgressLadderManager.Instance.GetMasterColours();
        }
        m_colours = m_masterColours.GetDefaultPanelColours();
        
        // Changes the tint on the entries that GetDefaultPanelColours returned. NotStarted gets
        // the feature's silhouette tint, and Complete and Active get white. Any other state keeps
        // its existing tint.
        for (int i = 0; i < m_colours.Count; ++i)
        {
            switch (m_colours[i].state)
            {
                case ProgressLadderDisplayItem.ElementState.NotStarted:
                {
                    m_colours[i].colours.m_keyImageTint = featureInfo.m_keyImageSilhouetteTint;
                    break;
                }   
                case ProgressLadderDisplayItem.ElementState.Complete:
                case ProgressLadderDisplayItem.ElementState.Active:
                {
                    m_colours[i].colours.m_keyImageTint = Color.white;
                    break;
                }
            }
        }
    }
        
    /// <summary>
    /// A null image argument is skipped, and so is any serialized image left unassigned. If no
    /// entry matches the state, nothing is changed and the panel keeps whatever colours it had
    /// before.
    /// </summary>
    public void SetColourMode(ProgressLadderDisplayItem.ElementState state, Image characterSprite, Image featureSprite)
    {
        ProgressLadderMasterColours.ProgressLadderPanelColoursListElement pLadderPanelColours = null;
        for (int i = 0; i < m_colours.Count; ++i)
        {
            if (m_colours[i].state == state)
            {
                pLadderPanelColours = m_colours[i];
                break;
            }
        }
        
        if (pLadderPanelColours != null)
        {
            if (m_cornerEdgeSprite) m_cornerEdgeSprite.color = pLadderPanelColours.colours.m_cornerEdgeColour;
            if (m_cornerInnerSprite) m_cornerInnerSprite.color = pLadderPanelColours.colours.m_cornerInnerColour;
            // The fill takes the inner colour, and the shadow gradient below runs from the edge
            // colour to the inner colour.
            if (m_cornerFillSprite) m_cornerFillSprite.color = pLadderPanelColours.colours.m_cornerInnerColour;
            if (m_cornerFillShadowGradient) m_cornerFillShadowGradient.StartColour = pLadderPanelColours.colours.m_cornerEdgeColour;
            if (m_cornerFillShadowGradient) m_cornerFillShadowGradient.EndColour = pLadderPanelColours.colours.m_cornerInnerColour;
            if (m_backgroundGradient) m_backgroundGradient.StartColour = pLadderPanelColours.colours.m_backgroundFadeStart;
            if (m_backgroundGradient) m_backgroundGradient.EndColour = pLadderPanelColours.colours.m_backgroundFadeEnd;
            if (m_backgroundSprite) m_backgroundSprite.sprite = pLadderPanelColours.colours.m_backgroundTexture;
            if (m_BorderTopSprite) m_BorderTopSprite.color = pLadderPanelColours.colours.m_borderColour;
            if (m_BorderBottomSprite) m_BorderBottomSprite.color = pLadderPanelColours.colours.m_borderColour;
            if (characterSprite)
            {
                characterSprite.color = pLadderPanelColours.colours.m_keyImageTint;
                characterSprite.material = pLadderPanelColours.colours.m_keyImageShader;
            }
            if (featureSprite)
            {
                featureSprite.color = pLadderPanelColours.colours.m_keyImageTint;
                featureSprite.material = pLadderPanelColours.colours.m_keyImageShader;
            }
        }
    }
}
