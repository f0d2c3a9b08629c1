// Stand-in for Unity's UnityEngine.UI selectables (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar, InputField).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private Transition m_Transition = Transition.ColorTint;

        [SerializeField]
        private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        /// <summary>Interactable unless switched off here or by a CanvasGroup above.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (!group.interactable)
                    return false;
                if (group.ignoreParentGroups)
                    break;
            }
            return true;
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system != null)
                system.SetSelectedGameObject(gameObject);
        }
    }

    /// <summary>A click on an active, interactable button calls the onClick listeners.</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData counts as a left click here; Unity's Button reads eventData.button
            // and would throw on null.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!IsActive() || !IsInteractable())
                return;
            m_OnClick.Invoke();
        }
    }

    /// <summary>
    /// A click flips isOn. Turning a toggle on turns the other toggles of its group off; the last
    /// toggle on in a group that does not allow switching off stays on.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField]
        private bool m_IsOn;

        [SerializeField]
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value); }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group == value)
                    return;
                if (m_Group != null)
                    m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null && IsActive())
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn)
                        m_Group.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn)
                    m_Group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
                m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        internal void Set(bool value, bool sendCallback = true)
        {
            if (m_IsOn == value)
                return;

            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // When a toggle is forced back on as the group's last one, no listener runs here;
            // Unity's Toggle still calls onValueChanged with true whenever sendCallback is set.
            if (sendCallback && m_IsOn == value)
                onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As with Button, null eventData is taken as a left click; Unity would throw.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!IsActive() || !IsInteractable())
                return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
            set { m_AllowSwitchOff = value; }
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
                _toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            _toggles.Remove(toggle);
        }

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // No check that toggle belongs to this group; Unity's ToggleGroup throws
            // ArgumentException for one that does not.
            foreach (var other in _toggles.ToArray())
            {
                if (other != toggle)
                    other.Set(false, sendCallback);
            }
        }

        internal bool AnyTogglesOn()
        {
            return _toggles.Exists(t => t.isOn);
        }
    }

    /// <summary>Holds a value kept between its bounds.</summary>
    public class Slider : Selectable
    {
        [SerializeField]
        private float m_MinValue;

        [SerializeField]
        private float m_MaxValue = 1f;

        [SerializeField]
        private float m_Value;

        [SerializeField]
        private RectTransform m_FillRect;

        public float value
        {
            get { return m_Value; }
            set
            {
                // Only clamps; Unity's Slider also calls its onValueChanged listeners on a change
                // and updates the fill rect.
                m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue);
            }
        }

        public RectTransform fillRect
        {
            get { return m_FillRect; }
            set { m_FillRect = value; }
        }
    }

    /// <summary>Holds a value from 0 to 1; a change calls the onValueChanged listeners.</summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        private float m_Value;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                var v = Mathf.Clamp01(value);
                if (m_Value == v)
                    return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    /// <summary>Holds its text; it is focused while it is the selected object.</summary>
    public class InputField : Selectable
    {
        [SerializeField]
        private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public bool isFocused
        {
            get
            {
                var system = EventSystem.current;
                // Tied straight to the selected object here; Unity's InputField reports focus only
                // once input is activated, in the LateUpdate after selection.
                return system != null && system.currentSelectedGameObject == gameObject;
            }
        }
    }
}
