/*
 * Holds a machine's data asset and its on or off flag. It adds the data's consumptions and
 * productions, at factor 1, into a caller's increment table through timers it creates in Awake.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A room's machine, off at start.
/// </summary>
public class MachineController: MonoBehaviour
{
    public MachineData Data;

    bool m_IsActivated; public bool IsActivated { get { return m_IsActivated; } set { m_IsActivated = value; } }
    App.ResourceUpdater m_ResourceUpdater;

    public void UpdateIncrements(Dictionary<App.Resource, float> ResourceValueIncrements)
    {
        m_ResourceUpdater.UpdateIncrements(ResourceValueIncrements, Data.Consumptions, Data.Productions, 1.0f);
    }

    void Awake()
    {
        m_IsActivated = false;
        // Each machine has its own updater, so two rooms sharing one MachineData still keep
        // separate timers.
        m_ResourceUpdater = new App.ResourceUpdater();
    }
}
