using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Tools
{
    /// <summary>
    /// Runs each task once its delay has passed, on a coroutine of the owner. Tasks may start tasks.
    /// </summary>
    public class DelayedTaskManager
    {
        public delegate void TaskMethod();

        MonoBehaviour m_Owner;
        List<KeyValuePair<float, TaskMethod>> m_Tasks;
        Coroutine m_Coroutine;

        public DelayedTaskManager(MonoBehaviour Owner)
        {
            m_Owner = Owner;
            m_Tasks = new List<KeyValuePair<float, TaskMethod>>();
            m_Coroutine = null;
        }

        public void Start(float Delay, TaskMethod Task)
        {
            m_Tasks.Add(new KeyValuePair<float, TaskMethod>(Time.time + Delay, Task));
            if(m_Coroutine == null)
            {
                m_Coroutine = new Coroutine(m_Owner, CoroutineToRunTasks);
                m_Coroutine.Start();
            }
        }

        /// <summary>
        /// Drops every pending task.
        /// </summary>
        public void Dispose()
        {
            m_Tasks.Clear();
            if(m_Coroutine != null) { m_Coroutine.Stop(); }
            m_Coroutine = null;
        }

        IEnumerator CoroutineToRunTasks(Coroutine Coroutine)
        {
            while(m_Tasks.Count > 0)
            {
                yield return null;
                // A task dropped by an earlier one in this frame is not run.
                foreach(KeyValuePair<float, TaskMethod> Task in m_Tasks.Where(Task => (Time.time >= Task.Key)).ToList())
                {
                    if(m_Tasks.Remove(Task)) { Task.Value(); }
                }
            }
            m_Coroutine = null;
        }
    }
}
