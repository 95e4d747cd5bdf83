// Stand-in for Febucci's Text Animator, not the real thing: no effects; the typewriter reveals letters over time.
using TMPro;
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
        internal string Text = "";
        internal int VisibleLetters;

        public bool allLettersShown => VisibleLetters >= Text.Length;

        internal void SetText(string text, int visibleLetters)
        {
            Text = text ?? "";
            VisibleLetters = visibleLetters;
            var tmp = GetComponent<TMP_Text>();
            if (tmp) tmp.text = Text;
        }
    }

    public class TextAnimatorPlayer : MonoBehaviour
    {
        /// <summary>Seconds between two letters of the typewriter.</summary>
        private const float LetterDelay = 0.03f;

        private TextAnimator _textAnimator;
        private float _elapsed;

        public TextAnimator textAnimator
        {
            get
            {
                if (!_textAnimator)
                    _textAnimator = GetComponent<TextAnimator>() ?? gameObject.AddComponent<TextAnimator>();
                return _textAnimator;
            }
        }

        /// <summary>Sets the text and starts typing it from the first letter.</summary>
        public void ShowText(string text)
        {
            _elapsed = 0;
            textAnimator.SetText(text, 0);
        }

        public void SkipTypewriter() => textAnimator.VisibleLetters = textAnimator.Text.Length;

        private void Update()
        {
            if (textAnimator.allLettersShown) return;
            _elapsed += Time.deltaTime;
            textAnimator.VisibleLetters = Mathf.Min(textAnimator.Text.Length, (int)(_elapsed / LetterDelay));
        }
    }
}
