/*
 * Sends the Escape key, which Unity also raises for the Android back button, to registered
 * triggers in registration order. The first active trigger that handles the press stops the scan.
 */
using System.Collections.Generic;
using UnityEngine;

public class AndroidBackButtonManager : MonoSingleton<AndroidBackButtonManager>
{
    private List<AndroidBackButtonTrigger> m_triggers = new List<AndroidBackButtonTrigger>();

    public void Register(AndroidBackButtonTrigger trigger)
    {
        m_triggers.Add(trigger);
    }

    public void Unregister(AndroidBackButtonTrigger trigger)
    {
        m_triggers.Remove(trigger);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            for (int i = 0; i < m_triggers.Count; ++i)
            {
                // Disabled triggers stay registered but are skipped, so each press is handled at
                // most once.
                if ((m_triggers[i].isActiveAndEnabled) && m_triggers[i].Process())
                {
                    return;
                }
            }
        }
    }
}
