/*
 * Switches the scene between two lighting rigs, a tunnel rig and a zone rig, in response to
 * dispatched events. Start registers for three events and clones the serialized tunnel prefab.
 * LoadZoneLighting clones a zone prefab and replaces any earlier clone. Both clones are parented
 * under this object and start inactive. The event handlers call ChangeLighting, which hides the
 * other rig, then activates the chosen one and records it in m_currentLight so SetCloudsActive can
 * forward to it.
 */
using UnityEngine;

public class LightingManager : MonoBehaviour
{

    /// <summary>
    /// Assigned in Start, so it stays null until this component's Start has run.
    /// </summary>
    public static LightingManager Instance;

    /// <summary>
    /// Starts as the prefab reference; InstantiateTunnelLighting overwrites it with the clone.
    /// </summary>
    [SerializeField]
    ZoneLighting m_tunnelLight;

    ZoneLighting m_zoneLight;

    ZoneLighting m_currentLight;

    public void LoadZoneLighting(ZoneLighting zoneLight)
    { 
        if(m_zoneLight != null)
        {
            // Only one zone clone is kept; the previous one is destroyed before the new one is
            // made.
            Destroy(m_zoneLight.gameObject.gameObject);
        }
    
        m_zoneLight = Object.Instantiate(zoneLight.gameObject).GetComponent<ZoneLighting>();
        m_zoneLight.transform.parent = transform;
        // Kept hidden until a StartRunning or TeamSwapCharacterSelected event switches lighting to
        // the zone.
        m_zoneLight.gameObject.SetActive(false);
    }

    public void SetCloudsActive(bool active)
    {
        if(m_currentLight != null)
        {
            m_currentLight.SetCloudsActive(active);
        }
    }

    // Use this for initialization
    void Start () {

        // Instance is published before registration, so it is set by the time any handler can
        // fire.
        Instance = this;
        HLEventDispatch.RegisterInterest("StartRunning", this);
        HLEventDispatch.RegisterInterest("EnterTunnel", this);
        HLEventDispatch.RegisterInterest("TeamSwapCharacterSelected", this);

        InstantiateTunnelLighting();

    }

    void InstantiateTunnelLighting()
    {
        // Calling this a second time would clone the existing clone, because the field no longer
        // holds the prefab.
        m_tunnelLight = Object.Instantiate(m_tunnelLight.gameObject).GetComponent<ZoneLighting>();
        m_tunnelLight.transform.parent = transform;
        m_tunnelLight.gameObject.SetActive(false);
    }

    void UnloadZoneLighting()
    {
        if (m_zoneLight != null)
        {
           m_zoneLight.gameObject.SetActive(false);
        }
    }

    void UnloadTunnelLighting()
    {
        m_tunnelLight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the other rig before activating the target; switching to the zone before
    /// LoadZoneLighting leaves no rig active.
    /// </summary>
    void ChangeLighting(bool toZone)
    {
        if (toZone)
        {
            UnloadTunnelLighting();
            m_currentLight = m_zoneLight;
        }
        else
        {
            UnloadZoneLighting();
            m_currentLight = m_tunnelLight;
        }

        // This is null when switching to the zone before any zone lighting was loaded.
        if (m_currentLight == null)
        {
            return;
        }

        m_currentLight.gameObject.SetActive(true);
        m_currentLight.Activate();
    }

    #region Message Handlers

    void Event_StartRunning()
    {
        ChangeLighting(true);
    }

    void Event_EnterTunnel()
    {
        ChangeLighting(false);
    }

    void Event_TeamSwapCharacterSelected()
    {
        ChangeLighting(true);
    }
#endregion
}
