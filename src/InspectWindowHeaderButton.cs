/*
 * Implements one tab button in an inspect window header. Clicking or confirming it makes it the
 * active tab, shows its page and deactivates the other buttons listed with it. Hovering swaps in
 * the active sprites, and leaving restores the sprites that match the stored selection. Navigation
 * focus is shown only by the border and does not change the selection state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN {
    public class InspectWindowHeaderButton : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler {
        [SerializeField]
        private Image _background = default!;
        [SerializeField]
        private Image _icon = default!;
        [SerializeField]
        private Image _selectedBorder = default!;
        [SerializeField]
        private GameObject _relatedPage = default!;
        [SerializeField]
        private List<InspectWindowHeaderButton> _otherButtons = new List<InspectWindowHeaderButton>();
        [SerializeField]
        private Sprite _inactiveBgSprite = default!;
        [SerializeField]
        private Sprite _activeBgSprite = default!;
        [SerializeField]
        private Sprite _inactiveIconSprite = default!;
        [SerializeField]
        private Sprite _activeIconSprite = default!;

        private bool _isSelected;

        public bool IsSelected => _isSelected;

        /// <summary>
        /// Each event starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action OnSelected = () => { };
        public event Action OnUnselected = () => { };
        public event Action OnSilentSelected = () => { };

        /// <summary>
        /// Navigation focus only toggles the border; the tab's selection state and page stay as
        /// they are.
        /// </summary>
        public override void Select() {
            _selectedBorder.gameObject.SetActive(true);
        }

        public override void Diselect() {
            _selectedBorder.gameObject.SetActive(false);
        }

        public override void EvaluateConfirm() {
            // Confirm goes through the click path, so it plays the click sound and selects with
            // callbacks; the click path never reads the null event data.
            OnPointerClick(null);
        }

        /// <summary>
        /// Changes state without raising OnSelected or OnUnselected, then raises OnSilentSelected,
        /// even when val is false.
        /// </summary>
        public void SelectSilent(bool val = true) {
            Select(val, false);
            OnSilentSelected();
        }

        public void OnPointerClick(PointerEventData eventData) {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            Select(true);
        }

        public void OnPointerEnter(PointerEventData eventData) {
            RefreshVisual(true);
        }

        public void OnPointerExit(PointerEventData eventData) {
            RefreshVisual(_isSelected);
        }

        protected override void OnEnable() {
            base.OnEnable();
            RefreshVisual(_isSelected);
        }

        public void Select(bool val, bool sendCallbacks = true) {
            _isSelected = val;

            RefreshVisual(_isSelected);
            _relatedPage.gameObject.SetActive(val);

            // Only selecting propagates to the other buttons. They are deselected with callbacks,
            // so they raise OnUnselected even when this call is silent. Deselecting this button
            // does not reactivate any other.
            if(_isSelected) {
                for(int i = 0; i < _otherButtons.Count; i++) {
                    var otherButton = _otherButtons[i];
                    // The skip keeps a list that contains this button from undoing its own
                    // selection straight away.
                    if(otherButton != this)
                        otherButton.Select(false);
                }
            }

            if(!sendCallbacks)
                return;

            if(_isSelected)
                OnSelected();
            else {
                OnUnselected();
            }
        }

        private void RefreshVisual(bool active) {
            if(active) {
                _icon.sprite = _activeIconSprite;
                _background.sprite = _activeBgSprite;
            }
            else {
                _icon.sprite = _inactiveIconSprite;
                _background.sprite = _inactiveBgSprite;
            }
        }
    }
}
