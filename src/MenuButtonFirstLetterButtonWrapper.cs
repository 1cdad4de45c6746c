/*
 * Keeps a button label's colored first letter in step with the button. The letter is colored while
 * the button is interactable and uncolored while it is pressed, and it is restored on release or
 * exit. LateUpdate polls the button each frame and reapplies the label only when interactability
 * changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class MenuButtonFirstLetterButtonWrapper: MonoBehaviour, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private CommonButton _button;
        [SerializeField] private LocalizableLabel _localizableLabel;
        /// <summary>
        /// The last interactable state that was seen, so the label is rebuilt only on a change.
        /// </summary>
        private bool _prevState;

        public void OnPointerExit(PointerEventData eventData)
        {
            // Pointer events are ignored on a non-interactable button, so its label stays
            // uncolored.
            if (!_button.IsInteractable)
                return;
            _localizableLabel.ColoredFirstLetter = true;
            // Reapplying the current Label makes ColoredFirstLetter take effect.
            _localizableLabel.ChangeLabel(_localizableLabel.Label);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if(!_button.IsInteractable)
                return;
            _localizableLabel.ColoredFirstLetter = false;
            _localizableLabel.ChangeLabel(_localizableLabel.Label);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if(!_button.IsInteractable)
                return;
            _localizableLabel.ColoredFirstLetter = true;
            _localizableLabel.ChangeLabel(_localizableLabel.Label);
        }

        /// <summary>
        /// Syncs the label immediately on enable, before the first LateUpdate.
        /// </summary>
        private void OnEnable()
        {
            _prevState = _button.IsInteractable;
            _localizableLabel.ColoredFirstLetter = _button.IsInteractable;
            _localizableLabel.ChangeLabel(_localizableLabel.Label);
        }

        private void LateUpdate()
        {
            if(_button.IsInteractable != _prevState)
            {
                _prevState = _button.IsInteractable;
                _localizableLabel.ColoredFirstLetter = _button.IsInteractable;
                _localizableLabel.ChangeLabel(_localizableLabel.Label);
            }
        }
    }
}
