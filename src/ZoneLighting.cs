using UnityEngine;

/// <summary>
/// One lighting rig: the ambient light and fog of a zone (or the tunnel), and the clouds shown
/// while the runner is high up on rails or an enerbeam.
/// </summary>
public class ZoneLighting : MonoBehaviour
{
    [SerializeField]
    private Color m_ambientLight = new Color(0.2f, 0.2f, 0.2f, 1.0f);

    [SerializeField]
    private bool m_fog;

    [SerializeField]
    private Color m_fogColour = new Color(0.5f, 0.5f, 0.5f, 1.0f);

    [SerializeField]
    private GameObject m_clouds;

    /// <summary>
    /// Makes this rig's settings the scene's; the clouds start hidden.
    /// </summary>
    public void Activate()
    {
        RenderSettings.ambientLight = m_ambientLight;
        RenderSettings.fog = m_fog;
        RenderSettings.fogColor = m_fogColour;
        SetCloudsActive(false);
    }

    public void SetCloudsActive(bool active)
    {
        if (m_clouds != null)
        {
            m_clouds.SetActive(active);
        }
    }
}
