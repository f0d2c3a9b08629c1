// Stand-in for TextMesh Pro's UI text (TMPro.TextMeshProUGUI, TextAlignmentOptions): holds its text and settings, draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only three of TextMesh Pro's alignment values.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft,
        MidlineLeft,
        Midline
    }

    public class TextMeshProUGUI : MaskableGraphic
    {
        [SerializeField]
        private string m_text = string.Empty;

        [SerializeField]
        private float m_fontSize = 36f;

        [SerializeField]
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }
    }
}
