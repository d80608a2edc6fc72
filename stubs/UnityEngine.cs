// Stand-in for the engine (UnityEngine): only the members that the plug-in, the game's stand-in,
// the example and the tests call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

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

    public class Component
    {
        public Transform transform;
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject
    {
        private readonly List<Component> components = new List<Component>();
        private readonly Transform transform = new Transform();

        // Like the engine, a new component is awake before it is handed back.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { transform = transform };
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components)
            {
                Call(component, methodName);
            }
        }

        // Message methods are often private, so they are looked up as the engine does, by name.
        private static void Call(Component component, string methodName)
        {
            MethodInfo method = component.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(component, null);
        }
    }
}
