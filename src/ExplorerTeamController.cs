/*
 * Holds one value and one state for each entry in Data.Resources, matched by array position.
 * ResetResources draws random starting values; UpdateResource adds increments. Both run values
 * through the entry's ValidateValue and GetState. Change events fire after the new value is
 * stored. UpdateIncrements passes the consumption and production definitions and the current
 * explorer count to a ResourceUpdater. Awake must create that updater before the first reset.
 */
using System.Collections.Generic;

using UnityEngine;

public class ExplorerTeamController: MonoBehaviour
{
    public ExplorerTeamData Data;

    float[] m_ResourceValues;
    App.ResourceState[] m_ResourceStates;
    public int ResourceCount { get { return Data.Resources.Length; } }
    /// <summary>
    /// Any out-of-range index gives NaN, including the -1 that GetResourceIndex returns for an
    /// unlisted resource.
    /// </summary>
    public float this[int ResourceIndex] { get { return ((ResourceIndex >= 0) && (ResourceIndex < m_ResourceValues.Length)) ? m_ResourceValues[ResourceIndex] : float.NaN; } }
    public float this[App.Resource Resource] { get { return this[GetResourceIndex(Resource)]; } }

    public delegate void OnResourceValueChangedMethod(App.Resource Resource, float PreviousValue, float NewValue);
    public event OnResourceValueChangedMethod OnResourceValueChanged;
    public delegate void OnResourceStateChangedMethod(App.Resource Resource, App.ResourceState PreviousState, App.ResourceState NewState);
    public event OnResourceStateChangedMethod OnResourceStateChanged;

    public int GetResourceIndex(App.Resource Resource)
    {
        // If a resource is listed twice, the first entry wins, here and in UpdateResource.
        for(int i = 0, c = ResourceCount; i < c; ++i) { if(Data.Resources[i].Resource == Resource) { return i; } }
        return -1;
    }

    App.ResourceUpdater m_ResourceUpdater;
    public void UpdateIncrements(Dictionary<App.Resource, float> ResourceValueIncrements)
    {
        float ExplorerCount = this[App.Resource.ExplorerCount];
        // Does nothing when the team lists no ExplorerCount resource, since its value then reads
        // as NaN.
        if(!float.IsNaN(ExplorerCount)) { m_ResourceUpdater.UpdateIncrements(ResourceValueIncrements, Data.Consumptions, Data.Productions, ExplorerCount); }
    }

    public void ResetResources()
    {
        m_ResourceUpdater.Reset();
        m_ResourceValues = new float[Data.Resources.Length];
        m_ResourceStates = new App.ResourceState[m_ResourceValues.Length];
        for(int i = 0; i < m_ResourceValues.Length; ++i)
        {
            // The random initial value is validated like any later update, so the configured range
            // cannot bypass ValidateValue.
            m_ResourceValues[i] = Data.Resources[i].ValidateValue(Data.Resources[i].InitialValue.GetRandomValue());
            m_ResourceStates[i] = Data.Resources[i].GetState(m_ResourceValues[i]);
        }
        // After a reset every resource is reported once, with the previous value equal to the new
        // one, so listeners can initialise. All value events fire before any state event.
        if(OnResourceValueChanged != null) { for(int i = 0; i < m_ResourceValues.Length; ++i) { OnResourceValueChanged(Data.Resources[i].Resource, m_ResourceValues[i], m_ResourceValues[i]); } }
        if(OnResourceStateChanged != null) { for(int i = 0; i < m_ResourceValues.Length; ++i) { OnResourceStateChanged(Data.Resources[i].Resource, m_ResourceStates[i], m_ResourceStates[i]); } }
    }

    public bool UpdateResource(App.Resource Resource, float IncrementValue)
    {
        for(int i = 0; i < m_ResourceValues.Length; ++i)
        {
            if(Data.Resources[i].Resource == Resource)
            {
                float PreviousValue = m_ResourceValues[i];
                App.ResourceState PreviousState = m_ResourceStates[i];
                float NewValue = Data.Resources[i].ValidateValue(m_ResourceValues[i] + IncrementValue);
                App.ResourceState NewState = Data.Resources[i].GetState(NewValue);
                bool HasChanged = (NewValue != PreviousValue);
                bool HasStateChanged = (NewState != PreviousState);
                // Values are stored before the events fire, so a handler reading the indexer sees
                // the new value. Each event fires only if its part actually changed.
                m_ResourceValues[i] = NewValue;
                m_ResourceStates[i] = NewState;
                if(HasChanged && (OnResourceValueChanged != null)) { OnResourceValueChanged(Resource, PreviousValue, NewValue); }
                if(HasStateChanged && (OnResourceStateChanged != null)) { OnResourceStateChanged(Resource, PreviousState, NewState); }
                return true;
            }
        }
        // Returns false when the resource is not in Data.Resources, leaving everything unchanged.
        return false;
    }

    void Awake()
    {
        m_ResourceUpdater = new App.ResourceUpdater();
        ResetResources();
    }
}
