// Stand-in for the Unity engine (headless, not Unity): UnityEvents, the event system and the UI
// widgets the scripts use. Setting a widget's value fires its event as Unity's setters do.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // a call wired in the scene (the inspector's list): target, method and an optional fixed argument
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> wired = new List<PersistentCall>();

        // what the scene's inspector would wire
        public void AddPersistentListener(Object target, string methodName) =>
            wired.Add(new PersistentCall { target = target, methodName = methodName });
        public void AddPersistentListener(Object target, string methodName, object argument) =>
            wired.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });

        protected void InvokePersistent(object[] eventArgs)
        {
            foreach (var call in wired.ToArray())
            {
                if (call.target == null) continue;
                // The first public method with that name and at most one parameter is taken,
                // whatever its parameter type, unlike Unity, which matches a persistent call by
                // its stored argument types.
                var method = call.target.GetType().GetMethods().First(m => m.Name == call.methodName && m.GetParameters().Length <= 1);
                object[] args = method.GetParameters().Length == 0 ? new object[0] : call.hasArgument ? new[] { call.argument } : eventArgs;
                method.Invoke(call.target, args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (var l in listeners.ToArray()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (var l in listeners.ToArray()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public class PointerEventData { }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        void OnEnable() => current = this;
        // true while the host has the pointer over a UI element
        public bool IsPointerOverGameObject() => Engine.hoveredUI != null && Engine.hoveredUI.activeInHierarchy;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [SerializeField] Color tint = Color.white;
        public Color color { get => tint; set => tint = value; }
    }

    public class Text : Graphic
    {
        [SerializeField] string content = "";
        public string text { get => content; set => content = value; }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite picture;
        public Sprite sprite { get => picture; set => picture = value; }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] bool isInteractable = true;
        public bool interactable { get => isInteractable; set => isInteractable = value; }
    }

    public class Button : Selectable
    {
        [SerializeField] UnityEvent clicked = new UnityEvent();
        public UnityEvent onClick => clicked;
    }

    public class InputField : Selectable
    {
        [Serializable] public class TextEvent : UnityEvent<string> { }
        [SerializeField] string content = "";
        [SerializeField] Graphic hint;
        [SerializeField] TextEvent editEnded = new TextEvent();
        public string text { get => content; set => content = value ?? ""; }
        public Graphic placeholder { get => hint; set => hint = value; }
        public TextEvent onEndEdit => editEnded;
    }

    public class Slider : Selectable
    {
        [Serializable] public class ValueEvent : UnityEvent<float> { }
        /// <summary>
        /// These are plain fields, so changing the range or wholeNumbers leaves value as it was,
        /// unlike Unity, whose setters clamp and round value again.
        /// </summary>
        public float minValue;
        public float maxValue = 1;
        public bool wholeNumbers;
        [SerializeField] float setting;
        [SerializeField] ValueEvent changed = new ValueEvent();
        public ValueEvent onValueChanged => changed;
        public float value
        {
            get => setting;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == setting) return;
                setting = v;
                changed.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class ChoiceEvent : UnityEvent<int> { }
        [SerializeField] List<OptionData> choices = new List<OptionData>();
        [SerializeField] int setting;
        [SerializeField] ChoiceEvent changed = new ChoiceEvent();
        public List<OptionData> options { get => choices; set => choices = value; }
        public ChoiceEvent onValueChanged => changed;
        public int value
        {
            get => setting;
            set
            {
                int v = Math.Max(0, Math.Min(value, choices.Count - 1));
                if (v == setting) return;
                setting = v;
                changed.Invoke(v);
            }
        }
        public void ClearOptions()
        {
            choices.Clear();
            setting = 0;
        }
        public void AddOptions(List<string> options) => choices.AddRange(options.Select(o => new OptionData(o)));
    }

    public class LayoutElement : MonoBehaviour
    {
        [SerializeField] float preferred;
        public float preferredHeight { get => preferred; set => preferred = value; }
    }
}
