// Stand-in for TextMesh Pro's input field (TMPro.TMP_InputField): holds its text and settings; it is focused while selected.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>Nothing is typed here: onValidateInput and the limits are held for whoever types.</summary>
    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField]
        private string m_Text = string.Empty;

        [SerializeField]
        private int m_CharacterLimit;

        [SerializeField]
        private bool m_ReadOnly;

        [SerializeField]
        private bool m_HideMobileInput;

        public OnValidateInput onValidateInput { get; set; }

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = value < 0 ? 0 : value; }
        }

        public bool readOnly
        {
            get { return m_ReadOnly; }
            set { m_ReadOnly = value; }
        }

        public bool shouldHideMobileInput
        {
            get { return m_HideMobileInput; }
            set { m_HideMobileInput = value; }
        }

        public bool isFocused
        {
            get
            {
                var system = EventSystem.current;
                return system != null && system.currentSelectedGameObject == gameObject;
            }
        }

        /// <summary>
        /// Here activation is only Select; the TextMesh Pro field also starts editing, with caret
        /// and on-screen keyboard, on its next update.
        /// </summary>
        public void ActivateInputField()
        {
            Select();
        }
    }
}
