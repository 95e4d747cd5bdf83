// Stand-in for TextMeshPro, not the real thing: text is kept, not drawn; sizes come from a plain monospace measure.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        /// <summary>Advance of one character and height of one line, in units of fontSize (no font is loaded).</summary>
        private const float CharWidth = 0.5f;
        private const float LineHeight = 1.2f;

        public float fontSize = 36;
        [SerializeField] protected string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        private string[] Lines => m_text.Length == 0 ? Array.Empty<string>() : m_text.Split('\n');

        private float PreferredWidth => Lines.Select(l => l.Length).DefaultIfEmpty(0).Max() * CharWidth * fontSize;
        public float preferredHeight => Lines.Length * LineHeight * fontSize;

        /// <summary>Box of the text as laid out, centred on the object.</summary>
        public Bounds bounds => new(Vector3.zero, new Vector3(PreferredWidth, preferredHeight, 0));

        /// <summary>The measure is taken when read, so there is nothing to compute beforehand.</summary>
        public void CalculateLayoutInputHorizontal()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit = new();
        public SubmitEvent onSubmit = new();
        public SelectionEvent onDeselect = new();
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;

        public override void Select()
        {
            base.Select();
            isFocused = true;
        }
    }
}
