using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The game's shared types: connection directions, resources and their timed updates.
/// </summary>
public static class App
{
    public enum ConnectionDirection { Left, Right, Top, Bottom };
    public enum Resource { Energy, Oxygen, ExplorerCount };
    public enum ResourceState { Normal, Warning, Dead };

    public static readonly Resource[] AllResources = (Resource[])System.Enum.GetValues(typeof(Resource));

    static readonly ConnectionDirection[] s_CompatibleDirections = new ConnectionDirection[] { ConnectionDirection.Right, ConnectionDirection.Left, ConnectionDirection.Bottom, ConnectionDirection.Top };
    /// <summary>
    /// The direction of the door facing one of this direction.
    /// </summary>
    public static ConnectionDirection GetCompatible(ConnectionDirection Direction) { return s_CompatibleDirections[(int)Direction]; }

    /// <summary>
    /// Value of the resource used or made each time Period seconds have passed.
    /// </summary>
    [System.Serializable]
    public class ResourceTimeUpdaterDefinition
    {
        public Resource Resource;
        public float Value;
        public float Period;
    }

    /// <summary>
    /// Keeps one timer per definition; a timer runs only while its definition is updated.
    /// </summary>
    public class ResourceUpdater
    {
        Dictionary<ResourceTimeUpdaterDefinition, float> m_Timers = new Dictionary<ResourceTimeUpdaterDefinition, float>();

        public void Reset() { m_Timers.Clear(); }

        /// <summary>
        /// Adds Value × Factor to the resource's increment, taken away for a consumption, each time
        /// its Period has passed.
        /// </summary>
        public void UpdateIncrements(Dictionary<Resource, float> ResourceValueIncrements, ResourceTimeUpdaterDefinition[] Consumptions, ResourceTimeUpdaterDefinition[] Productions, float Factor)
        {
            UpdateIncrements(ResourceValueIncrements, Consumptions, -Factor);
            UpdateIncrements(ResourceValueIncrements, Productions, +Factor);
        }

        void UpdateIncrements(Dictionary<Resource, float> ResourceValueIncrements, ResourceTimeUpdaterDefinition[] Definitions, float Factor)
        {
            foreach(ResourceTimeUpdaterDefinition Definition in Definitions)
            {
                float Timer;
                m_Timers.TryGetValue(Definition, out Timer);
                Timer += Time.deltaTime;
                if(Timer >= Definition.Period)
                {
                    Timer -= Definition.Period;
                    ResourceValueIncrements[Definition.Resource] += Definition.Value * Factor;
                }
                m_Timers[Definition] = Timer;
            }
        }
    }
}
