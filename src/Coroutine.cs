using System.Collections;

using UnityEngine;

namespace Tools
{
    /// <summary>
    /// A coroutine of an owner, which the method receives, so that it can be started and stopped by
    /// the one object.
    /// </summary>
    public class Coroutine
    {
        public delegate IEnumerator CoroutineMethod(Coroutine Coroutine);

        MonoBehaviour m_Owner;
        CoroutineMethod m_Method;
        UnityEngine.Coroutine m_Handle;

        public Coroutine(MonoBehaviour Owner, CoroutineMethod Method)
        {
            m_Owner = Owner;
            m_Method = Method;
            m_Handle = null;
        }

        public void Start()
        {
            m_Handle = m_Owner.StartCoroutine(m_Method(this));
        }
        public void Stop()
        {
            if(m_Handle != null) { m_Owner.StopCoroutine(m_Handle); }
            m_Handle = null;
        }
    }
}
