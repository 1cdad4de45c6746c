// Stands in for TextMesh Pro's TMP_InputField: the shared text entry with a TMP text component, character validation and selection positions (the caret is the shared text entry's).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : TextEntryField
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [SerializeField] private TMP_Text _textComponent;

        public OnValidateInput onValidateInput { get; set; }

        public TMP_Text textComponent
        {
            get => _textComponent;
            set => _textComponent = value;
        }

        public int selectionAnchorPosition { get; set; }

        public int selectionFocusPosition { get; set; }

        public void SetGlobalFontAsset(TMP_FontAsset fontAsset)
        {
            if (_textComponent != null)
            {
                _textComponent.font = fontAsset;
            }
        }

        protected override char Validate(string current, int index, char added)
        {
            return onValidateInput != null ? onValidateInput(current, index, added) : added;
        }

        // The caret follows the end of new text, as typing leaves it.
        protected override void OnTextSet()
        {
            if (_textComponent != null)
            {
                _textComponent.text = text;
            }
            caretPosition = selectionAnchorPosition = selectionFocusPosition = text.Length;
        }
    }
}
