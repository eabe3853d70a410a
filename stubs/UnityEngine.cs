// Stand-in for the Unity engine: the UnityEngine members that the game and example/ call, doing
// for real what the game relies on. It is not Unity; it renders nothing and has no scene file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines) { }
    }

    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Clones the object with its children and components under parent. As in Unity, only
        /// public and [SerializeField] fields are copied; references into the cloned hierarchy
        /// point at the clones, and all else starts empty.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var clones = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(original, clones);

            foreach (var pair in clones)
            {
                if (pair.Key is Component && pair.Key is not Transform)
                {
                    CopyFields(pair.Key, pair.Value, clones);
                }
            }

            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent, false);
            return clone;
        }

        /// <summary>
        /// This stub only detaches the object from its parent. Unity destroys the object and its
        /// components.
        /// </summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).transform.SetParent(null, false);
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> clones)
        {
            var clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            clones[original] = clone;
            clones[original.transform] = clone.transform;

            foreach (var component in original.components.Where(c => c is not Transform))
            {
                clones[component] = clone.Add((Component)Activator.CreateInstance(component.GetType()));
            }

            for (int i = 0; i < original.transform.childCount; i++)
            {
                CloneTree(original.transform.GetChild(i).gameObject, clones).transform.SetParent(clone.transform, false);
            }

            return clone;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> clones)
        {
            for (var type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && Serialized(field.FieldType))
                    {
                        field.SetValue(to, Copy(field.GetValue(from), clones));
                    }
                }
            }
        }

        private static bool Serialized(Type type)
        {
            if (type.IsArray)
            {
                return Serialized(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                return type.GetGenericTypeDefinition() == typeof(List<>) && Serialized(type.GetGenericArguments()[0]);
            }

            // Unity serializes what is [Serializable], as the runtime marks it, and references to its objects.
#pragma warning disable SYSLIB0050
            return type.IsSerializable || typeof(Object).IsAssignableFrom(type);
#pragma warning restore SYSLIB0050
        }

        private static object Copy(object value, Dictionary<Object, Object> clones)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return clones.TryGetValue(obj, out var clone) ? clone : obj;
                case Delegate call:
                    // A listener wired in the scene follows its target into the clone.
                    return call.Target is Object target && clones.TryGetValue(target, out var newTarget)
                        ? Delegate.CreateDelegate(call.GetType(), newTarget, call.Method)
                        : call;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Copy(array.GetValue(i), clones), i);
                    }
                    return arrayCopy;
                case IList list:
                    var listCopy = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(Copy(item, clones));
                    }
                    return listCopy;
                case string:
                    return value;
            }

            Type type = value.GetType();
            if (!type.IsClass)
            {
                return value;
            }

            object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, clones);
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
        }

        public Transform transform { get; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            return Add(new T());
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Only the flag changes here. Unity also calls OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
        }

        internal T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public sealed class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// The argument is ignored, since this stub keeps no positions. Unity would recompute the
        /// transform.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine at once up to its first yield; the rest runs on the simulated clock
        /// (Time.Step).
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine, this);
            coroutine.Resume();
            return coroutine;
        }

        /// <summary>
        /// Stops the coroutines started on this behaviour that wait on the clock.
        /// </summary>
        public void StopAllCoroutines()
        {
            Coroutine.waiting.RemoveAll(entry => entry.coroutine.owner == this);
        }
    }

    public sealed class Coroutine
    {
        internal static readonly List<(float time, Coroutine coroutine)> waiting = new List<(float, Coroutine)>();

        private readonly IEnumerator routine;
        internal readonly MonoBehaviour owner;
        private Coroutine waiter;
        private bool done;

        internal Coroutine(IEnumerator routine, MonoBehaviour owner)
        {
            this.routine = routine;
            this.owner = owner;
        }

        internal void Resume()
        {
            if (!routine.MoveNext())
            {
                done = true;
                waiter?.Resume();
            }
            else if (routine.Current is Coroutine other && !other.done)
            {
                other.waiter = this;
            }
            else
            {
                // Here yield null, or anything other than WaitForSeconds or an unfinished
                // Coroutine, waits zero simulated seconds. Unity waits for the next frame.
                waiting.Add((Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0), this));
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This stub's clock moves only in Step. Unity's advances every frame.
        /// </summary>
        public static float time { get; private set; }

        /// <summary>
        /// Stand-in only: moves the simulated clock to the next time a coroutine waits for and
        /// resumes every coroutine due then. Returns false when none waits.
        /// </summary>
        public static bool Step()
        {
            if (Coroutine.waiting.Count == 0)
            {
                return false;
            }

            time = Coroutine.waiting.Min(entry => entry.time);
            var due = Coroutine.waiting.Where(entry => entry.time == time).ToList();
            Coroutine.waiting.RemoveAll(entry => entry.time == time);

            foreach (var entry in due)
            {
                entry.coroutine.Resume();
            }

            return true;
        }
    }

    [Serializable]
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color green => new Color(0, 1, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color black => new Color(0, 0, 0, 1);
    }

    /// <summary>
    /// A blank placeholder: no art ships, so a sprite is only its name.
    /// </summary>
    public sealed class Sprite : Object { }

    public static class Application
    {
        public static event System.Action quitting;

        public static void Quit()
        {
            quitting?.Invoke();
        }
    }
}
