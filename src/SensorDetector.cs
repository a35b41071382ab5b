using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Tells every listener when an emitter comes within Radius or leaves it.
/// </summary>
public class SensorDetector: MonoBehaviour
{
    public float Radius;

    public delegate void OnAnySensorEventMethod(SensorEmitter Emitter, SensorDetector Detector);
    public static event OnAnySensorEventMethod OnAnyEnter;
    public static event OnAnySensorEventMethod OnAnyExit;

    List<SensorEmitter> m_EmittersInside;

    /// <summary>
    /// Each emitter inside exits and is forgotten, so one still inside enters again on the next
    /// frame.
    /// </summary>
    public void SimulateExit()
    {
        SensorEmitter[] Emitters = m_EmittersInside.ToArray();
        m_EmittersInside.Clear();
        foreach(SensorEmitter Emitter in Emitters) { if(OnAnyExit != null) { OnAnyExit(Emitter, this); } }
    }

    void Awake()
    {
        m_EmittersInside = new List<SensorEmitter>();
    }

    void Update()
    {
        foreach(SensorEmitter Emitter in SensorEmitter.Emitters)
        {
            bool IsInside = (Vector3.Distance(Emitter.transform.position, transform.position) < Radius);
            if(IsInside == m_EmittersInside.Contains(Emitter)) { continue; }
            if(IsInside)
            {
                m_EmittersInside.Add(Emitter);
                if(OnAnyEnter != null) { OnAnyEnter(Emitter, this); }
            }
            else
            {
                m_EmittersInside.Remove(Emitter);
                if(OnAnyExit != null) { OnAnyExit(Emitter, this); }
            }
        }
    }
}
