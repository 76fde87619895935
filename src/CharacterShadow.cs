/*
 * Places a shadow object under the character each late frame: at the character's x and z, at the
 * track runner's height, turned to the runner's orientation and pushed slightly toward the main
 * camera. Its child renderers are switched off while the runner is over a gap or the character
 * hibernates.
 */
using System;
using UnityEngine;
using SonicDash.Track;

public class CharacterShadow : MonoBehaviour
{
    [SerializeField]
    public SonicDash.Player.Character m_character;

    private bool m_renderShadow = false;
    private Renderer[] m_renderers = null;

    public float m_shadowBias = 0.1f;

	void Start()
    {
        m_renderers = gameObject.GetComponentsInChildren<Renderer>();
	}

    /// <summary>
    /// Renderers are touched only when the requested state differs from the cached one; since
    /// m_renderShadow starts false, a first call with false leaves them as they are.
    /// </summary>
    void EnableRenderer(bool value)
    {
        if (value == m_renderShadow)  	//  no change needed
        {
            return;
        }

        if (m_renderers != null)
            for (int i = 0; i < m_renderers.Length; ++i)
            {
                m_renderers[i].enabled = value;
            }

        m_renderShadow = value;
    }
	
	void LateUpdate()
	{
        if (m_character.TrackRunner == null || null == Camera.main)
        {
            return;
        }

        //hide shadow
        if( m_character.TrackRunner.isOverGap() || m_character.Hibernate)
        {
            EnableRenderer(false);
        }
        else
        {
            EnableRenderer(true);
        }

        // Calculate an offset along the camera vector so there isn't Z fighting
        Vector3 position = m_character.RenderableGameObject.transform.position;
        position.y = m_character.TrackRunner.Position.y;
        Vector3 source = Camera.main.gameObject.transform.position - position;
        source.Normalize();

        // The shadow sits m_shadowBias units from the character point along the line to the
        // camera, e.g. 0.1 units with the default.
        gameObject.transform.position = position + (source * m_shadowBias);
        gameObject.transform.rotation = m_character.TrackRunner.Orientation;
	}
}
