// Stand-in for the Unity engine, not the engine itself: the one scene with its GameObjects and
// components, and the player loop that the host and the tests drive one frame at a time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        // No scene is ever unloaded here, so there is nothing to keep alive.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class Component : Object
    {
        internal const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal bool awoken;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        // Unity calls its messages (Awake, Start, Update) by name, public or private.
        internal void Run(string message)
        {
            MethodInfo method = GetType().GetMethod(message, AnyInstance, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
        }

        internal void Wake()
        {
            awoken = true;
            Run("Awake");
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        // Like Unity, finds active objects only.
        public static GameObject Find(string name)
        {
            return scene.Find(go => go.activeSelf && go.name == name);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            if (activeSelf)
            {
                component.Wake();
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)components.Find(c => c is T);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (Component component in components.ToArray())
            {
                if (value && !component.awoken)
                {
                    component.Wake();
                }
            }
        }

        // Calls the method of that name on each component, with the value, or with no argument where
        // the method takes none.
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components.ToArray())
            {
                foreach (MethodInfo method in component.GetType().GetMethods(Component.AnyInstance))
                {
                    if (method.Name == methodName && method.GetParameters().Length <= 1)
                    {
                        object[] args = method.GetParameters().Length == 0 ? null : new object[] { value };
                        method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, args, null);
                        break;
                    }
                }
            }
        }
    }

    // Not Unity API: one frame of the player loop, for the host and the tests.
    public static class PlayerLoop
    {
        public static void RunFrame(int ms)
        {
            Time.Advance(ms);
            foreach (GameObject go in GameObject.scene.ToArray())
            {
                foreach (Component component in go.components.ToArray())
                {
                    if (!go.activeSelf)
                    {
                        break;
                    }
                    if (!component.started)
                    {
                        component.started = true;
                        component.Run("Start");
                    }
                    component.Run("Update");
                }
            }
        }
    }
}
