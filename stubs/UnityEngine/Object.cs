// Stand-in for the Unity engine (which can't be had here): Object, with Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null); }

        /// <summary>
        /// Copies the object with its children and components. Public fields are copied; those that
        /// point into the original's hierarchy point to the copy's counterparts. The local position
        /// is kept under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject Source = (original as GameObject) ?? ((Component)(Object)original).gameObject;
            var Map = new Dictionary<Object, Object>();
            GameObject Copy = CloneTree(Source, Map);
            Copy.name = Source.name + "(Clone)";
            foreach (var Pair in Map.Where(Pair => (Pair.Key is Component) && !(Pair.Key is Transform)).ToArray())
            {
                for (Type Type = Pair.Key.GetType(); (Type != typeof(MonoBehaviour)) && (Type != typeof(Component)); Type = Type.BaseType)
                {
                    foreach (FieldInfo Field in Type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)) Field.SetValue(Pair.Value, Remap(Field.GetValue(Pair.Key), Map));
                }
            }
            Copy.transform.parent = parent;
            Copy.AwakeTree();
            return (T)Map[original];
        }

        /// <summary>Only game objects are destroyed; their components get OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            var Target = (GameObject)obj;
            Target.DestroyTree();
            Target.transform.Detach();
        }

        /// <summary>Every component of type T on the active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_Roots.ToArray().SelectMany(Root => Root.GetComponentsInChildren<T>()).ToArray();
        }

        static GameObject CloneTree(GameObject Source, Dictionary<Object, Object> Map)
        {
            var Copy = new GameObject(Source.name);
            Copy.m_ActiveSelf = Source.activeSelf;
            Map[Source] = Copy;
            Map[Source.transform] = Copy.transform;
            Copy.transform.localPosition = Source.transform.localPosition;
            Copy.transform.rotation = Source.transform.rotation;
            Copy.transform.localScale = Source.transform.localScale;
            foreach (Component Original in Source.m_Components.Where(Original => !(Original is Transform)))
            {
                var Clone = (Component)Activator.CreateInstance(Original.GetType());
                Copy.Attach(Clone);
                Map[Original] = Clone;
            }
            foreach (Transform Child in Source.transform.m_Children) CloneTree(Child.gameObject, Map).transform.parent = Copy.transform;
            return Copy;
        }

        static object Remap(object Value, Dictionary<Object, Object> Map)
        {
            if ((Value is Object) && Map.TryGetValue((Object)Value, out Object Counterpart)) return Counterpart;
            if (Value is Object[] Array)
            {
                var Copy = (Object[])Array.Clone();
                for (int i = 0; i < Copy.Length; ++i) Copy[i] = (Object)Remap(Copy[i], Map);
                return Copy;
            }
            return Value;
        }
    }
}
