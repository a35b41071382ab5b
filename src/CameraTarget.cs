using UnityEngine;

/// <summary>
/// The point a camera follows: the position of a component's object.
/// </summary>
public class CameraTarget
{
    Transform m_Transform;
    public Vector3 Position { get { return m_Transform.position; } }

    CameraTarget(Transform Transform)
    {
        m_Transform = Transform;
    }

    public static CameraTarget GetTarget(Component Component) { return new CameraTarget(Component.transform); }
}
