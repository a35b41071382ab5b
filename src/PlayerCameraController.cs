using UnityEngine;

/// <summary>
/// Follows its target from the front, at a distance picked by the zoom, and can hold its x.
/// </summary>
public class PlayerCameraController: MonoBehaviour
{
    public FloatRange Distance;

    CameraTarget m_Target; public CameraTarget Target { get { return m_Target; } set { m_Target = value; } }
    /// <summary>
    /// 0 is the nearest, 1 the farthest.
    /// </summary>
    float m_Zoom; public float Zoom { get { return m_Zoom; } set { m_Zoom = Mathf.Clamp01(value); } }
    bool m_MustStickXaxis;
    float m_StickXaxis;

    public void StickTo(float CoordinateX)
    {
        m_MustStickXaxis = true;
        m_StickXaxis = CoordinateX;
    }
    public void Unstick()
    {
        m_MustStickXaxis = false;
    }

    void Awake()
    {
        m_Target = null;
        m_Zoom = 0.5f;
        m_MustStickXaxis = false;
        m_StickXaxis = 0.0f;
    }

    void LateUpdate()
    {
        if(m_Target == null) { return; }
        Vector3 Position = m_Target.Position + Vector3.back * Distance.GetLerp(m_Zoom);
        if(m_MustStickXaxis) { Position.x = m_StickXaxis; }
        transform.position = Position;
    }
}
