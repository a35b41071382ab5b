/*
 * Slides this object between its local position at Awake (t = 0) and that position plus
 * OpenedDeltaPosition (t = 1).
 */
using Tools;

using UnityEngine;

public class DoorAnimator_A: MonoBehaviour, IStepAnimator
{
    public Vector3 OpenedDeltaPosition;

    Vector3 m_ClosedPosition;
    Vector3 m_OpenedPosition;

    public void ApplyAnimationStep(float t)
    {
        transform.localPosition = Vector3.Lerp(m_ClosedPosition, m_OpenedPosition, t);
    }

    void Awake()
    {
        m_ClosedPosition = transform.localPosition;
        m_OpenedPosition = m_ClosedPosition + OpenedDeltaPosition;
    }
}
