// Stand-in for Unity's UI controls (UnityEngine.UI Selectable, Button, Toggle). Nothing routes pointer input to
// them: the host clicks a Button with button.onClick.Invoke() and flips a Toggle with toggle.isOn = !toggle.isOn.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        // Unity copies a serialized event into each clone; the engine's shallow copy shares it, so the first
        // use on a clone gives the clone an event of its own that starts with the same listeners.
        protected T OwnEvent<T>(ref T unityEvent) where T : UnityEventBase, new()
        {
            if (!ReferenceEquals(unityEvent.Owner, this))
            {
                T copy = new T();
                copy.Listeners.AddRange(unityEvent.Listeners);
                copy.Owner = this;
                unityEvent = copy;
            }

            return unityEvent;
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => OwnEvent(ref m_OnClick);
            set => m_OnClick = value;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged
        {
            get => OwnEvent(ref m_OnValueChanged);
            set => m_OnValueChanged = value;
        }

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }

                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }
    }
}
