// Stand-in for Unity's object model (Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour): only what the game's scripts call. Unity is not on these machines; Engine.cs
// runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent);
        public static void Destroy(Object obj) => Engine.Destroy(obj);

        /// <summary>
        /// Only components listed in Engine.components are searched, so GameObjects and
        /// ScriptableObjects never match, unlike Unity.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            Engine.components.OfType<T>().Where(c => !c.destroyed && (includeInactive || (c as Component).gameObject.activeInHierarchy)).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;

            bool wasActive = activeInHierarchy;
            active = value;
            Engine.Screen(name + (value ? " shown" : " hidden"));
            Engine.ActivationChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            Engine.components.Add(component);
            if (activeInHierarchy)
                Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Nothing is reported when no component has the method, whereas Unity's SendMessage by
        /// default logs an error when there is no receiver.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
                Engine.Call(component, methodName);
        }
    }

    public class Component : Object
    {
        internal bool awake, started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                bool wasActive = gameObject.activeInHierarchy;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                Engine.ActivationChanged(gameObject, wasActive);
            }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;
                if (awake && gameObject.activeInHierarchy)
                {
                    if (value)
                        Engine.Call(this, "OnEnable");
                    else
                        Engine.Disable(this, false);
                }
            }
        }

        public bool isActiveAndEnabled => isEnabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
                routine.done = true;
        }

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    }
}
