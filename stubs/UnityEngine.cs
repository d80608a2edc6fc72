// Stand-in for the engine (UnityEngine): only the members that are called.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;

        public static float Distance(Vector3 a, Vector3 b)
        {
            return MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }
    }

    public static class Time
    {
        // The engine's clock in seconds; the host moves it on between frames.
        public static float time;
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class MonoBehaviour
    {
        public Transform transform;
    }

    public class GameObject
    {
        private readonly List<MonoBehaviour> components = new();
        private readonly Transform transform = new();

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T { transform = transform };
            components.Add(component);
            SendTo(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName)
        {
            components.ForEach(component => SendTo(component, methodName));
        }

        // Message methods are often private, so they are found by name as the engine does.
        private static void SendTo(MonoBehaviour component, string methodName)
        {
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
        }
    }
}
