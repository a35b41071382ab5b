// Stand-in for the Unity engine (which can't be had here): GameObject, its components and its
// place in the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static List<GameObject> s_Roots = new List<GameObject>();
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_Destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            s_Roots.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy { get { return !m_Destroyed && m_ActiveSelf && ((transform.parent == null) || transform.parent.gameObject.activeInHierarchy); } }

        /// <summary>Activation awakes what has not been; deactivation stops the coroutines.</summary>
        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            m_ActiveSelf = value;
            // This sends no OnEnable or OnDisable, which Unity sends when activation changes.
            if (value) AwakeTree(); else StopTree();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            foreach (RequireComponent Requirement in typeof(T).GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!m_Components.Any(Requirement.RequiredType.IsInstanceOfType)) Attach((Component)Activator.CreateInstance(Requirement.RequiredType));
            }
            var Added = new T();
            Attach(Added);
            AwakeTree();
            return Added;
        }

        public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }
        public T[] GetComponents<T>() { return m_Components.OfType<T>().ToArray(); }

        /// <summary>Without includeInactive, objects whose own flag is off are skipped with their children.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var Found = new List<T>();
            CollectComponents(Found, includeInactive);
            return Found.ToArray();
        }

        void CollectComponents<T>(List<T> Found, bool includeInactive)
        {
            if (!includeInactive && !m_ActiveSelf) return;
            Found.AddRange(m_Components.OfType<T>());
            foreach (Transform Child in transform.m_Children.ToArray()) Child.gameObject.CollectComponents(Found, includeInactive);
        }

        internal void Attach(Component Added)
        {
            Added.m_GameObject = this;
            m_Components.Add(Added);
        }

        internal void AwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (MonoBehaviour Behaviour in m_Components.OfType<MonoBehaviour>().Where(Behaviour => !Behaviour.m_Awoken).ToArray())
            {
                Behaviour.m_Awoken = true;
                Behaviour.Send("Awake");
            }
            foreach (Transform Child in transform.m_Children.ToArray()) Child.gameObject.AwakeTree();
        }

        void StopTree()
        {
            foreach (MonoBehaviour Behaviour in GetComponentsInChildren<MonoBehaviour>(true)) Behaviour.m_Coroutines.Clear();
        }

        internal void DestroyTree()
        {
            if (m_Destroyed) return;
            // OnDestroy is sent at the call, while Unity's Destroy waits until after the current
            // Update loop.
            m_Destroyed = true;
            foreach (MonoBehaviour Behaviour in m_Components.OfType<MonoBehaviour>().ToArray())
            {
                Behaviour.m_Coroutines.Clear();
                if (Behaviour.m_Awoken) Behaviour.Send("OnDestroy");
            }
            foreach (Transform Child in transform.m_Children.ToArray()) Child.gameObject.DestroyTree();
        }
    }
}
