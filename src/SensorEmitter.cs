using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Makes its object known to every SensorDetector while it lives.
/// </summary>
public class SensorEmitter: MonoBehaviour
{
    static List<SensorEmitter> s_Emitters = new List<SensorEmitter>();
    public static SensorEmitter[] Emitters { get { return s_Emitters.ToArray(); } }

    void Awake()
    {
        s_Emitters.Add(this);
    }
    void OnDestroy()
    {
        s_Emitters.Remove(this);
    }
}
