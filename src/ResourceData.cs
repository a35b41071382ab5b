using UnityEngine;

/// <summary>
/// Asset describing a resource: its bounds, its initial value and the thresholds of its states.
/// </summary>
[CreateAssetMenu(fileName = "Resource Data", menuName = "Data/Resource")]
public class ResourceData: ScriptableObject
{
    public App.Resource Resource;
    public string ShortName;
    public FloatRange Bounds;
    public FloatRange InitialValue;
    public float WarningThreshold;
    public float DeadThreshold;

    public float ValidateValue(float Value) { return Bounds.Clamp(Value); }

    public App.ResourceState GetState(float Value)
    {
        if(Value <= DeadThreshold) { return App.ResourceState.Dead; }
        if(Value <= WarningThreshold) { return App.ResourceState.Warning; }
        return App.ResourceState.Normal;
    }

    /// <summary>
    /// 0 above the warning threshold, rising to 1 at the dead one.
    /// </summary>
    public float GetWarningLevel(float Value) { return Mathf.InverseLerp(WarningThreshold, DeadThreshold, Value); }
}
