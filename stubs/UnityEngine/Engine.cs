// Stand-in for the Unity engine (which can't be had here): the frame loop the host runs, time,
// input, randomness, logging, gizmos (drawing nothing: no renderer is rebuilt), player prefs,
// assets and attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The host's call: one frame of the given length.</summary>
    public static class Engine
    {
        public static void RunFrame(float Seconds)
        {
            Time.frameCount += 1;
            Time.deltaTime = Seconds;
            Time.time += Seconds;
            MonoBehaviour[] Behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour Behaviour in Behaviours.Where(Behaviour => !Behaviour.m_Started && Behaviour.gameObject.activeInHierarchy))
            {
                Behaviour.m_Started = true;
                Behaviour.Send("Start");
            }
            Send(Behaviours, "Update");
            foreach (MonoBehaviour Behaviour in Behaviours.Where(Behaviour => Behaviour.gameObject.activeInHierarchy)) Behaviour.StepCoroutines();
            Send(Behaviours, "LateUpdate");
            // OnDrawGizmos goes to every active behaviour each frame here, whereas Unity calls it
            // only in the editor, when gizmos are drawn.
            Send(Behaviours, "OnDrawGizmos");
            Input.s_PressedButtons.Clear();
        }

        static void Send(MonoBehaviour[] Behaviours, string Message)
        {
            foreach (MonoBehaviour Behaviour in Behaviours) if (Behaviour.gameObject.activeInHierarchy) Behaviour.Send(Message);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>Axes and buttons as the host sets them.</summary>
    public static class Input
    {
        static Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static HashSet<string> s_PressedButtons = new HashSet<string>();

        public static float GetAxis(string axisName) { return s_Axes.TryGetValue(axisName, out float Value) ? Value : 0.0f; }
        public static bool GetButtonDown(string buttonName) { return s_PressedButtons.Contains(buttonName); }

        public static void SetAxis(string axisName, float value) { s_Axes[axisName] = value; }
        /// <summary>The button is down during the next frame.</summary>
        public static void PressButton(string buttonName) { s_PressedButtons.Add(buttonName); }
    }

    public static class Random
    {
        static System.Random s_Generator = new System.Random();

        public static void InitState(int seed) { s_Generator = new System.Random(seed); }
        /// <summary>
        /// This never returns maxInclusive, because NextDouble stays below 1; Unity's float Range
        /// can return either bound.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (float)s_Generator.NextDouble() * (maxInclusive - minInclusive); }
        public static int Range(int minInclusive, int maxExclusive) { return (maxExclusive > minInclusive) ? s_Generator.Next(minInclusive, maxExclusive) : minInclusive; }
    }

    public static class Debug
    {
        public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    /// <summary>Kept in memory for the process.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, float> s_Floats = new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) { return s_Floats.TryGetValue(key, out float Value) ? Value : defaultValue; }
        public static void SetFloat(string key, float value) { s_Floats[key] = value; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { RequiredType = requiredComponent; }
        public Type RequiredType { get; }
    }
}
