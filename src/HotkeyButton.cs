/*
 * A CommonButton that shows the hotkey bound to its key id through a child GameKeyPanel. While
 * enabled, it follows input mode and key binding changes. It shows the panel in keyboard-and-mouse
 * mode, or in every mode when _showWhileJoystick is set, rebuilds the panel and shifts the caption
 * to fit. Interactable changes are mirrored as a lock on the panel's icons.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class HotkeyButton : CommonButton
    {
        [SerializeField]
        private GameKeyPanel _gameKeyPanel;
        [SerializeField]
        private string _keyId;
        [SerializeField]
        private bool _showWhileJoystick;
        [SerializeField]
        private bool _alignCaption = true;

        public override string KeyId => _keyId;

        public override void SetInteractable(bool value, bool refreshVisual = true)
        {
            bool isInteractable = IsInteractable;
            base.SetInteractable(value, refreshVisual);
            // The panel is locked or unlocked only when the interactable state actually changed.
            if (IsInteractable == isInteractable)
            {
                return;
            }

            _gameKeyPanel.Lock(!value);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            InputController instance = SingletonMonoBehaviour<InputController>.Instance;
            instance.InputModeChanged += OnInputModeChanged;
            instance.KeyChanged += OnKeyChanged;
            // Applies the current mode at once, since the events only report later changes.
            OnInputModeChanged(instance.Mode);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            InputController instance = SingletonMonoBehaviour<InputController>.Instance;
            if (instance != null)
            {
                instance.InputModeChanged -= OnInputModeChanged;
                instance.KeyChanged -= OnKeyChanged;
            }
        }

        private void OnInputModeChanged(InputController.InputMode obj)
        {
            _gameKeyPanel.gameObject.SetActive(obj == InputController.InputMode.KeyboardAndMouse || _showWhileJoystick);
            if (_gameKeyPanel.gameObject.activeSelf)
            {
                _gameKeyPanel.Initialize(_keyId);
                if (_alignCaption)
                {
                    // The caption sits at offset 18 when the first icon shows a symbol and 16
                    // otherwise. With _alignCaption off, it keeps its current position while the
                    // panel is shown.
                    _captionLabel.Text.rectTransform.anchoredPosition = (_gameKeyPanel.IsSymbolHotkeyShowing ? new Vector2(18f, 0f) : new Vector2(16f, 0f));
                }
            }
            else
            {
                // With the panel hidden, the caption moves close to the left edge.
                _captionLabel.Text.rectTransform.anchoredPosition = new Vector2(4f, 0f);
            }
        }

        private void OnKeyChanged(string keyId)
        {
            // Any key change rebuilds the panel, not only a change to this button's key id.
            OnInputModeChanged(SingletonMonoBehaviour<InputController>.Instance.Mode);
        }
    }
}
