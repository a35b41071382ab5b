using UnityEngine;

/// <summary>
/// A range of values, from Minimum to Maximum.
/// </summary>
[System.Serializable]
public class FloatRange
{
    public float Minimum;
    public float Maximum;

    public float GetLerp(float t) { return Mathf.Lerp(Minimum, Maximum, t); }
    public float Clamp(float Value) { return Mathf.Clamp(Value, Minimum, Maximum); }
    public float GetRandomValue() { return Random.Range(Minimum, Maximum); }
}
