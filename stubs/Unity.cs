// Stand-in for the Unity engine, its Input System, UI, TextMeshPro and EventSystem: plain objects
// and components, with the frame, focus and time scale that the host sets or advances.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Calls a component's OnDestroy and takes it off its GameObject.</summary>
        public static void Destroy(Object obj)
        {
            // Here destruction happens at once and only for components. Unity delays Destroy to
            // the end of the frame and also destroys GameObjects.
            if (obj is Component component && component.gameObject.components.Remove(component))
                Send(component, "OnDestroy");
        }

        internal static void Send(object target, string message) =>
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Ignores whether the GameObject is active, unlike Unity.
        /// </summary>
        public bool isActiveAndEnabled => enabled;
    }

    public class MonoBehaviour : Behaviour;

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        /// <summary>Makes the component and calls its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Send(component, "Awake");
            return component;
        }

        /// <summary>
        /// Searches only this object's own components, not its parents as Unity does.
        /// </summary>
        public T GetComponentInParent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public static class Application
    {
        public static bool isFocused = true;
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static int frameCount;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject;
    }
}

namespace UnityEngine.UI
{
    public class InputField : MonoBehaviour;
}

namespace TMPro
{
    public class TMP_InputField : UnityEngine.MonoBehaviour;
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Escape,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
    }

    public class InputControl
    {
        public InputDevice device;
    }

    public class InputDevice;

    public class Keyboard : InputDevice
    {
        public KeyControl shiftKey = new(), ctrlKey = new(), altKey = new(), leftMetaKey = new(), rightMetaKey = new();
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public bool performed;
            public InputControl control;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl : InputControl
    {
        public Key keyCode;
        public bool isPressed;
    }
}
