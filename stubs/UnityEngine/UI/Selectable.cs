// Stand-in for UnityEngine.UI selectables (Unity UI): Selectable, Button, Toggle, Slider, Dropdown and InputField
// hold their state; a button's onClick calls its listeners when invoked.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private SpriteState m_SpriteState;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        public SpriteState spriteState
        {
            get { return m_SpriteState; }
            set { m_SpriteState = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;

        /// <summary>
        /// Setting isOn here only stores the value. Unity also calls onValueChanged and, when the
        /// toggle is turned on, turns off the others in its group.
        /// </summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set { m_IsOn = value; }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set { m_Group = value; }
        }
    }

    public class ToggleGroup : UIBehaviour { }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; this.value = m_Value; }
        }

        /// <summary>Kept between 0 and maxValue.</summary>
        public float value
        {
            get { return m_Value; }
            // Here the value is only stored after clamping. Unity's value setter also calls the
            // slider's onValueChanged listeners.
            set { m_Value = Mathf.Clamp(value, 0f, m_MaxValue); }
        }
    }

    public class Dropdown : Selectable
    {
        [SerializeField] private List<string> m_Options = new List<string>();
        [SerializeField] private int m_Value;

        /// <summary>The index of the chosen option, kept within the options.</summary>
        public int value
        {
            get { return m_Value; }
            set { m_Value = m_Options.Count == 0 ? 0 : System.Math.Max(0, System.Math.Min(value, m_Options.Count - 1)); }
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
