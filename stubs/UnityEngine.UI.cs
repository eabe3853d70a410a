// Stand-in for the Unity engine: the UnityEngine.UI and UnityEngine.Events members that the game and
// example/ call. It is not Unity; a click comes from Button.Click, which the host calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        // The listeners wired in the scene, which are serialized; those added at run time are not.
        [SerializeField] private List<UnityAction> persistentCalls = new List<UnityAction>();
        private readonly List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            calls.Add(call);
        }

        /// <summary>
        /// Removes the listeners added at run time; the persistent ones stay.
        /// </summary>
        public void RemoveAllListeners()
        {
            calls.Clear();
        }

        /// <summary>
        /// Stand-in only: wires a listener as the scene would.
        /// </summary>
        public void AddPersistentListener(UnityAction call)
        {
            persistentCalls.Add(call);
        }

        public void Invoke()
        {
            // A listener may remove listeners while this runs, so a copy of the list is called.
            foreach (var call in persistentCalls.Concat(calls).ToList())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        /// <summary>
        /// Stand-in only: a click as the event system gives it; nothing happens unless the button
        /// is active in the hierarchy and interactable. Returns whether it was clicked.
        /// </summary>
        public bool Click()
        {
            if (!gameObject.activeInHierarchy || !interactable)
            {
                return false;
            }

            onClick.Invoke();
            return true;
        }
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }
}
