/*
 * Opens a door by feeding a progress value from 0 to 1 to every IStepAnimator among its children.
 * Open animates over m_OpeningDuration through a coroutine. ForceOpen jumps straight to fully open
 * and calls SimulateExit on each SensorDetector on this object. The two flags stop a door from
 * opening twice.
 */
using System.Collections;

using Tools;

using UnityEngine;

using Coroutine = Tools.Coroutine;

public class DoorController: MonoBehaviour
{
    public App.ConnectionDirection Direction;
    
    public DoorData Data;
                    
    public Transform[] PathUpward;
    public Transform[] PathDownward;

    bool m_IsOpened; public bool IsOpened { get { return m_IsOpened; } }
    bool m_IsOpening; public bool IsOpening { get { return m_IsOpening; } }
    /// <summary>
    /// The value passes through Data.OpeningDuration.Clamp. It only affects openings started later,
    /// because the coroutine reads the duration once when it starts.
    /// </summary>
    float m_OpeningDuration; public float OpeningDuration { get { return m_OpeningDuration; } set { m_OpeningDuration = Data.OpeningDuration.Clamp(value); } }
    Coroutine m_OpeningCoroutine;
    IStepAnimator[] m_Animators;

    public bool Open()
    {
        if(m_IsOpened || m_IsOpening) { return false; }
        m_IsOpening = true;
        m_OpeningCoroutine = new Coroutine(this, CoroutineToOpenDoor);
        m_OpeningCoroutine.Start();
        return true;
    }

    /// <summary>
    /// Works even mid-opening: the running coroutine is stopped first so it cannot keep writing
    /// progress afterwards.
    /// </summary>
    public bool ForceOpen()
    {
        if(m_IsOpened) { return false; }
        if(m_OpeningCoroutine != null)
        {
            m_OpeningCoroutine.Stop();
            m_OpeningCoroutine = null;
        }
        SetDoorOpening(1.0f);
        m_IsOpening = false;
        m_IsOpened = true;
		foreach(SensorDetector Detector in GetComponents<SensorDetector>()) { Detector.SimulateExit(); }
        return true;
    }

    IEnumerator CoroutineToOpenDoor(Coroutine Coroutine)
    {
        float StartTime = Time.time;
        float EndTime = StartTime + m_OpeningDuration;
        while(Time.time < EndTime)
        {
            // For example, with a duration of 2, half a second in gives t = 0.25. A zero duration
            // skips the loop entirely.
            float t = Mathf.InverseLerp(StartTime, EndTime, Time.time);
            SetDoorOpening(t);
            yield return null;
        }
        // The loop exits before t reaches 1, so this final call puts the door exactly at fully
        // open.
        SetDoorOpening(1.0f);
        m_IsOpening = false;
        m_IsOpened = true;
    }

    void SetDoorOpening(float t)
    {
        t = Mathf.Clamp01(t);
        foreach(IStepAnimator StepAnimator in m_Animators) { StepAnimator.ApplyAnimationStep(t); }
    }

    void Awake()
    {
        // Reads a difficulty ratio from PlayerPrefs, defaulting to 0.5, and uses it as the ratio
        // into the opening-duration range.
        float DifficultyRatio = PlayerPrefs.GetFloat("Global Difficulty Ratio", 0.5f);

        m_IsOpened = false;
        m_IsOpening = false;
        m_OpeningCoroutine = null;
        // Animators are gathered once here. Children added later are never driven.
        m_Animators = GetComponentsInChildren<IStepAnimator>();

        m_OpeningDuration = Data.OpeningDuration.GetLerp(DifficultyRatio);
    }
    void OnDestroy()
    {
        if(m_OpeningCoroutine != null) { m_OpeningCoroutine.Stop(); }
    }
}
