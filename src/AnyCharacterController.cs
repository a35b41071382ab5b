/*
 * Moves a CharacterController in one of two modes each frame in Update. In path mode it walks
 * toward a queued list of points; on reaching the end it clears the path and calls an optional
 * final task. In free mode it moves along X by a throttle times a speed taken from MotionSpeed,
 * pulls down by gravity, and can pin Z to a fixed value. Setting MotionThrottle above its dead
 * zone picks Rightward or Leftward as CurrentOrientation. Each orientation change restarts a
 * coroutine that turns the character's yaw to one of four fixed angles.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Tools;

using UnityEngine;

using Random = UnityEngine.Random;
using Coroutine = Tools.Coroutine;

[RequireComponent(typeof(CharacterController))]
public class AnyCharacterController: MonoBehaviour
{
    public FloatRange MotionSpeed;
    public float TurnSpeed;

    public bool AllowToStickZaxis;

    // Cache
    //		Components
    CharacterController m_CharacterController;
    //		Motion
    float m_MotionThrottle; public float MotionThrottle { get { return m_MotionThrottle; } set	{ value = Mathf.Clamp(value, -1.0f, +1.0f); if(value != m_MotionThrottle) { if(Mathf.Abs(value) < 0.1f) { m_MotionThrottle = 0.0f; } else { CurrentOrientation = (value > 0.0f ? Orientation.Rightward : Orientation.Leftward); m_MotionThrottle = value; } } } }
    /// <summary>
    /// Clamped to 0..1 and passed as the ratio to MotionSpeed.GetLerp in both movement modes.
    /// </summary>
    float m_SpeedRatio; public float SpeedRatio { get { return m_SpeedRatio; } set { value = Mathf.Clamp01(value); if(value != m_SpeedRatio) { m_SpeedRatio = value; } } }
    //		Orientation
    static readonly float[] s_OrientationAngles = new float[] { +90.0f, -90.0f, 0.0f, 180.0f };
    /// <summary>
    /// The member order is an index into s_OrientationAngles: Rightward +90, Leftward -90, Backward
    /// 0 and Forward 180 degrees of yaw.
    /// </summary>
    public enum Orientation { Rightward, Leftward, Backward, Forward };
    /// <summary>
    /// Assigning the current value does nothing. Otherwise any running turn is stopped and a new
    /// one starts toward the new angle. The MotionThrottle setter assigns this: a throttle of -0.5
    /// gives Leftward, while -0.05 only zeroes the throttle and keeps the orientation.
    /// </summary>
    Orientation m_CurrentOrientation; public Orientation CurrentOrientation { get { return m_CurrentOrientation; } set { if(value != m_CurrentOrientation) { m_PreviousOrientation = m_CurrentOrientation; m_CurrentOrientation = value; if(m_TurningCoroutine != null) { m_TurningCoroutine.Stop(); } m_TurningCoroutine = new Coroutine(this, CoroutineToTurnCharacter); m_TurningCoroutine.Start(); } } }
    Orientation m_PreviousOrientation;
    Coroutine m_TurningCoroutine;
    //		Stick
    bool m_MustStickZaxis;
    float m_StickZaxis;
    //		Path
    List<Vector3> m_FollowPath;
    public delegate void FinalTaskMethod();
    FinalTaskMethod m_FollowFinalTask;

    /// <summary>
    /// Turns the yaw by at most TurnSpeed * deltaTime degrees per frame and snaps once within 1
    /// degree. For example, TurnSpeed 360 at a delta of 0.02 turns 7.2 degrees a frame, so turning
    /// from 180 to 90 takes about 13 frames.
    /// </summary>
    IEnumerator CoroutineToTurnCharacter(Coroutine Coroutine)
    {
        float CurrentAngle = transform.localEulerAngles.y + Random.Range(-0.010f, +0.010f);
        m_CharacterController.transform.eulerAngles = new Vector3(0.0f, CurrentAngle, 0.0f);
        while(true)
        {
            float TargetAngle = s_OrientationAngles[(int)m_CurrentOrientation];
            if(Mathf.Abs(Mathf.DeltaAngle(CurrentAngle, TargetAngle)) < 1.0f)
            {
                m_CharacterController.transform.eulerAngles = new Vector3(0.0f, TargetAngle, 0.0f);
                break;
            }
            CurrentAngle = Mathf.MoveTowardsAngle(CurrentAngle, TargetAngle, TurnSpeed * Time.deltaTime);
            m_CharacterController.transform.eulerAngles = new Vector3(0.0f, CurrentAngle, 0.0f);
            yield return null;
            // The angle is read back from the transform after each frame rather than kept locally,
            // so rotation applied elsewhere, such as the path-mode Slerp, becomes the new starting
            // point.
            CurrentAngle = transform.localEulerAngles.y;
        }
    }

    /// <summary>
    /// Fails without side effects when AllowToStickZaxis is off. The pin only applies in free mode,
    /// after each Move.
    /// </summary>
    public bool StickTo(float CoordinateZ)
    {
        if(!AllowToStickZaxis) { return false; }
        m_MustStickZaxis = true;
        m_StickZaxis     = CoordinateZ;
        return true;
    }
    public bool Unstick()
    {
        if(!m_MustStickZaxis) { return false; }
        m_MustStickZaxis = false;
        return true;
    }

    /// <summary>
    /// The positions are taken at call time, because the List constructor in the other overload
    /// enumerates the Select at once.
    /// </summary>
    public bool FollowPath(IEnumerable<Transform> Path, FinalTaskMethod FinalTask = null)
    {
        return FollowPath(Path.Select((Transform Node) => Node.position), FinalTask);
    }
    /// <summary>
    /// Refuses while a path is active or when Path is null. The points are copied, so later changes
    /// to the source do not affect the walk. An empty path makes the next Update run the final task
    /// straight away.
    /// </summary>
    public bool FollowPath(IEnumerable<Vector3> Path, FinalTaskMethod FinalTask = null)
    {
        if((m_FollowPath != null) || (Path == null)) { return false; }
        m_FollowPath       = new List<Vector3>(Path);
        m_FollowFinalTask  = FinalTask;
        return true;
    }
    public bool FollowingPath { get { return (m_FollowPath != null); } }

    /// <summary>
    /// Both orientations start as Forward and m_CurrentOrientation is written directly, bypassing
    /// its setter, so no turn coroutine runs until the orientation first changes.
    /// </summary>
    void Awake()
    {
        m_FollowPath = null;
        m_FollowFinalTask = null;

        m_CharacterController      = GetComponent<CharacterController>();
        m_MotionThrottle           = 0.0f;
        m_PreviousOrientation      = Orientation.Forward;
        m_CharacterController.transform.eulerAngles = (new Vector3(0.0f, s_OrientationAngles[(int)m_PreviousOrientation], 0.0f));
        m_CurrentOrientation       = m_PreviousOrientation;
        m_TurningCoroutine         = null;
        m_MustStickZaxis           = false;
        m_StickZaxis               = 0.0f;

        m_SpeedRatio               = 0.0f;
    }
    void OnDestroy()
    {
        if(m_TurningCoroutine != null) { m_TurningCoroutine.Stop(); }
    }

    /// <summary>
    /// Path mode takes precedence. While a path is set, the throttle, gravity and Z pinning are all
    /// ignored.
    /// </summary>
    void Update()
    {
        if(m_FollowPath != null)
        {
            if(m_FollowPath.Count > 0)
            {
                Vector3 CurrentPosition = m_CharacterController.transform.position;
                Vector3 NextPoint = m_FollowPath[0];
                Vector3 Positioning = (NextPoint - CurrentPosition);
                Vector3 LocalDirection = Positioning; LocalDirection.y = 0.0f; LocalDirection.Normalize();
                // After flattening and Normalize the length is either 1 or 0, so this skips
                // turning when the next point is straight above or below, or already reached.
                if(LocalDirection.magnitude > 0.5f)
                {
                    Quaternion LookRotation = Quaternion.LookRotation(LocalDirection);
                    // Here TurnSpeed * deltaTime is a Slerp fraction, not degrees. TurnSpeed 10 at
                    // a delta of 0.02 covers 20% of the remaining rotation each frame.
                    m_CharacterController.transform.rotation = Quaternion.Slerp(m_CharacterController.transform.rotation, LookRotation, TurnSpeed * Time.deltaTime);
                }
                float Distance = Positioning.magnitude;
                if(Distance > 0.1f)
                {
                    // The step is capped at the remaining distance. For example, a speed of 4 at a
                    // delta of 0.02 gives 0.08. The direction keeps its Y part, and no gravity is
                    // applied in this mode.
                    float StepSize = Mathf.Min(MotionSpeed.GetLerp(m_SpeedRatio) * Time.deltaTime, Distance);
                    m_CharacterController.Move(Positioning.normalized * StepSize);
                }
                else
                {
                    // Within 0.1 units the character snaps onto the point and its yaw is reset to
                    // the current orientation's angle, undoing the look rotation before the point
                    // is dropped.
                    m_CharacterController.transform.position = NextPoint;
                    m_CharacterController.transform.eulerAngles = (new Vector3(0.0f, s_OrientationAngles[(int)m_CurrentOrientation], 0.0f));
                    m_FollowPath.RemoveAt(0);
                }
            }
            else
            {
                // The path and its final task are cleared before that task runs, so that it may
                // start a new path with a final task of its own.
                m_FollowPath = null;
                FinalTaskMethod FinalTask = m_FollowFinalTask;
                m_FollowFinalTask = null;
                if(FinalTask != null) { FinalTask(); }
            }
        }
        else
        {
            Vector3 Motion = Vector3.zero;
            // For example, a throttle of 0.5 and a speed of 4 give 2 units per second along X.
            Motion += (Vector3.right * (m_MotionThrottle * MotionSpeed.GetLerp(m_SpeedRatio)));
            // Gravity is added as a fixed velocity rather than accumulated. Clearing Z keeps free
            // movement in the X/Y plane.
            Motion += Physics.gravity; Motion.z = 0.0f;
            m_CharacterController.Move(Motion * Time.deltaTime);
            // Z is overwritten on the transform after Move, so the pin is not subject to
            // collision.
            if(m_MustStickZaxis)
            {
                Vector3 ModifiedPosition = m_CharacterController.transform.position;
                ModifiedPosition.z = m_StickZaxis;
                m_CharacterController.transform.position = ModifiedPosition;
            }
        }
    }
}
