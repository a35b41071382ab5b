using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A room of the station: hidden until discovered, then using and making resources while
/// activated.
/// </summary>
public class RoomController: MonoBehaviour
{
    public MachineController Machine;
    public Transform[] ExplorerTargets;
    public App.ResourceTimeUpdaterDefinition[] Consumptions;
    public App.ResourceTimeUpdaterDefinition[] Productions;

    bool m_IsActivated; public bool IsActivated { get { return m_IsActivated; } }
    App.ResourceUpdater m_ResourceUpdater;
    Tools.DelayedTaskManager m_DelayedTaskManager;

    /// <summary>
    /// Shows the room at once, so its doors can open, and activates it once Duration has passed.
    /// </summary>
    public void Discover(float Duration)
    {
        gameObject.SetActive(true);
        m_DelayedTaskManager.Start(Duration, () => { m_IsActivated = true; });
    }

    public void UpdateIncrements(Dictionary<App.Resource, float> ResourceValueIncrements)
    {
        m_ResourceUpdater.UpdateIncrements(ResourceValueIncrements, Consumptions, Productions, 1.0f);
    }

    void Awake()
    {
        m_IsActivated = false;
        m_ResourceUpdater = new App.ResourceUpdater();
        m_DelayedTaskManager = new Tools.DelayedTaskManager(this);
    }
}
