// Stands in for the engine's UnityEngine.UI.InputField (and the text-entry part shared with TMPro.TMP_InputField): text, focus, a caret, typing, Backspace/Delete and the edit events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class TextEntryField : Selectable
    {
        [Serializable]
        public class TextEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private TextEvent _onValueChanged = new TextEvent();
        [SerializeField] private TextEvent _onEndEdit = new TextEvent();
        [SerializeField] private TextEvent _onSubmit = new TextEvent();
        private bool _focused;
        private bool _activate;

        public TextEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public TextEvent onEndEdit
        {
            get => _onEndEdit;
            set => _onEndEdit = value;
        }

        public TextEvent onSubmit
        {
            get => _onSubmit;
            set => _onSubmit = value;
        }

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public bool isFocused => _focused;

        // Where typed text goes in; setting the text puts it at the end.
        public int caretPosition { get; set; }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        // As in the engine, the focus comes after the frame's keys (LateUpdate): the Return that led here does not end it.
        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
            {
                _activate = true;
            }
        }

        protected void LateUpdate()
        {
            _focused |= _activate;
            _activate = false;
        }

        public void DeactivateInputField()
        {
            if (!_focused)
            {
                return;
            }
            _focused = false;
            _onEndEdit.Invoke(_text);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            ActivateInputField();
        }

        // Typed text from the host, between frames (so a pending activation takes effect): each character passes validation and raises onValueChanged, as keystrokes do.
        internal void Type(string input)
        {
            ActivateInputField();
            LateUpdate();
            if (!_focused)
            {
                return;
            }
            foreach (char c in input)
            {
                int at = Math.Clamp(caretPosition, 0, _text.Length);
                char accepted = Validate(_text, at, c);
                if (accepted != '\0')
                {
                    SetText(_text.Insert(at, accepted.ToString()), true);
                    caretPosition = at + 1;
                }
            }
        }

        protected virtual char Validate(string current, int index, char added)
        {
            return added;
        }

        protected virtual void OnTextSet()
        {
        }

        // Return submits and ends the edit; losing the selection ends it too. Backspace and Delete take
        // out the character before and after the caret; the arrows, Home and End move the caret.
        protected void Update()
        {
            if (!_focused)
            {
                return;
            }
            int caret = Math.Clamp(caretPosition, 0, _text.Length);
            if (Input.GetKeyDown(KeyCode.Backspace) && caret > 0)
            {
                SetText(_text.Remove(caret - 1, 1), true);
                caretPosition = caret - 1;
            }
            else if (Input.GetKeyDown(KeyCode.Delete) && caret < _text.Length)
            {
                SetText(_text.Remove(caret, 1), true);
                caretPosition = caret;
            }
            else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Home) || Input.GetKeyDown(KeyCode.End))
            {
                caretPosition = Input.GetKeyDown(KeyCode.Home) ? 0 : Input.GetKeyDown(KeyCode.End) ? _text.Length
                    : Math.Clamp(caret + (Input.GetKeyDown(KeyCode.LeftArrow) ? -1 : 1), 0, _text.Length);
            }
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                _onSubmit.Invoke(_text);
                DeactivateInputField();
            }
            else if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
            {
                DeactivateInputField();
            }
        }

        protected override void OnDisable()
        {
            _focused = _activate = false;
            base.OnDisable();
        }

        private void SetText(string input, bool notify)
        {
            input = input ?? string.Empty;
            if (input == _text)
            {
                return;
            }
            _text = input;
            caretPosition = input.Length;
            OnTextSet();
            if (notify)
            {
                _onValueChanged.Invoke(input);
            }
        }
    }

    public class InputField : TextEntryField
    {
        [SerializeField] private Text _textComponent;

        public Text textComponent
        {
            get => _textComponent;
            set => _textComponent = value;
        }

        protected override void OnTextSet()
        {
            if (_textComponent != null)
            {
                _textComponent.text = text;
            }
        }
    }
}
