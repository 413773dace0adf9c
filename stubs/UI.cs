// Stand-in for Unity's UI package (UnityEngine.UI, UnityEngine.EventSystems) and UnityEvent
// (UnityEngine.Events): the components hold their values and call their listeners; nothing is drawn.
// A click comes from the example through IPointerClickHandler, as the event system would send it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToList()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<Action<T0>> listeners = new();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in listeners.ToList()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public interface IPointerClickHandler
    {
        void OnPointerClick(BaseEventData eventData);
    }

    public enum EventTriggerType { PointerClick }

    public class EventTrigger : MonoBehaviour, IPointerClickHandler
    {
        public List<Entry> triggers = new();

        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new();
        }

        public void OnPointerClick(BaseEventData eventData)
        {
            foreach (var entry in triggers.ToList())
                if (entry.eventID == EventTriggerType.PointerClick) entry.callback.Invoke(eventData);
        }
    }
}

namespace UnityEngine.UI
{
    public class Canvas : Component { }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public ButtonClickedEvent onClick = new();
        public class ButtonClickedEvent : Events.UnityEvent { }
        /// <summary>
        /// Invokes onClick on every call. Unity's Button first returns unless the click is a left
        /// click and the button is active and interactable.
        /// </summary>
        public void OnPointerClick(BaseEventData eventData) => onClick.Invoke();
    }

    public class Toggle : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new();
        public class ToggleEvent : Events.UnityEvent<bool> { }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(BaseEventData eventData) => isOn = !isOn;
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new();
        public class SliderEvent : Events.UnityEvent<float> { }

        /// <summary>A new value calls the listeners.</summary>
        public float value
        {
            get => m_Value;
            // No clamping happens here. Unity's Slider first clamps the value to
            // minValue..maxValue, which is 0 to 1 by default, and rounds it when wholeNumbers is
            // set.
            set
            {
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}
