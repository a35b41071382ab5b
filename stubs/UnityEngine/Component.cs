// Stand-in for the Unity engine (which can't be had here): Component, MonoBehaviour with its
// messages and coroutines, and Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public sealed class Coroutine
    {
        internal IEnumerator m_Routine;
        internal int m_StartFrame;
    }

    public class MonoBehaviour : Component
    {
        static Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool m_Awoken;
        internal bool m_Started;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        /// <summary>The first step runs at once; each `yield return null` waits for the next frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var Handle = new Coroutine { m_Routine = routine, m_StartFrame = Time.frameCount };
            m_Coroutines.Add(Handle);
            Step(Handle);
            return Handle;
        }

        public void StopCoroutine(Coroutine routine) { m_Coroutines.Remove(routine); }

        internal void StepCoroutines()
        {
            foreach (Coroutine Handle in m_Coroutines.ToArray())
            {
                if ((Handle.m_StartFrame < Time.frameCount) && m_Coroutines.Contains(Handle)) Step(Handle);
            }
        }

        void Step(Coroutine Handle)
        {
            if (!Handle.m_Routine.MoveNext()) m_Coroutines.Remove(Handle);
        }

        /// <summary>Calls the method of that name up the class chain, private ones included; an exception is logged, as the engine does.</summary>
        internal void Send(string Message)
        {
            if (!s_Messages.TryGetValue((GetType(), Message), out MethodInfo Method))
            {
                for (Type Type = GetType(); (Method == null) && (Type != typeof(MonoBehaviour)); Type = Type.BaseType)
                {
                    Method = Type.GetMethod(Message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                s_Messages[(GetType(), Message)] = Method;
            }
            try { Method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
            catch (Exception Error) { Console.Error.WriteLine(Error); }
        }
    }

    /// <summary>
    /// Only rotation about y is modelled. A child's position is its parent's position plus its local
    /// position: the parent's rotation and scale are ignored.
    /// </summary>
    public class Transform : Component
    {
        internal List<Transform> m_Children = new List<Transform>();
        Transform m_Parent;

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1.0f, 1.0f, 1.0f);
        public Vector3 position
        {
            get { return (m_Parent == null) ? localPosition : m_Parent.position + localPosition; }
            set { localPosition = (m_Parent == null) ? value : value - m_Parent.position; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }
        public Vector3 localEulerAngles { get { return eulerAngles; } set { eulerAngles = value; } }

        /// <summary>The local position is kept under the new parent.</summary>
        public Transform parent
        {
            get { return m_Parent; }
            set
            {
                Detach();
                m_Parent = value;
                if (value == null) GameObject.s_Roots.Add(gameObject); else value.m_Children.Add(this);
            }
        }

        internal void Detach()
        {
            if (m_Parent == null) GameObject.s_Roots.Remove(gameObject); else m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }
    }
}
