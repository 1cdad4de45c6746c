/*
 * A two-sided switch between a left and a right option with localized captions. Toggle flips the
 * side, swaps the background sprite and caption colours, and raises OnValueChanged with the new
 * side. ToggleLeft and ToggleRight set the side and visuals without raising the event, so they can
 * set an initial state quietly. AllowToggle enables or dims the control, and pointer clicks are
 * ignored while it is off.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ToggleAllyStateButton : Navigable, IPointerClickHandler
    {
        [SerializeField] private Image _background;
        [SerializeField] private Image _selectionBorder;
        [SerializeField] private Sprite _leftSelectedBgSprite;
        [SerializeField] private Sprite _rightSelectedBgSprite;
        
        [SerializeField] private TextMeshProUGUI _leftCaption;
        [SerializeField] private TextMeshProUGUI _rightCaption;
        [SerializeField] private Color _captionInactiveColor;
        [SerializeField] private Color _captionActiveColor;
        [SerializeField] private CanvasGroup _canvasGroup;
        
        /// <summary>
        /// Defaults to Left, the first enum value; the background and caption colours are set only
        /// by ToggleLeft and ToggleRight.
        /// </summary>
        private Side _currentSide;
        
        public enum Side
        {
            Left,
            Right
        }
        
        public event Action<Side> OnValueChanged = a => { };
        private bool _interactable = true;

        public override bool IsInteractable
        {
            get => _interactable;
        }

        public override void Select()
        {
            _selectionBorder.gameObject.SetActive(true);
        }

        public override void Diselect()
        {
            _selectionBorder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Confirm from keyboard or gamepad navigation goes through the same Toggle as a click.
        /// </summary>
        public override void EvaluateConfirm()
        {
            Toggle();
        }

        public void Initialize(string leftCaptionTag, string rightCaptionTag)
        {
            _leftCaption.text = Localization.Get(leftCaptionTag);
            _rightCaption.text = Localization.Get(rightCaptionTag);
            
            Localization.ActualizeFontAndSize(_leftCaption, TextContext.None);
            Localization.ActualizeFontAndSize(_rightCaption, TextContext.None);
        }

        public void AllowToggle(bool value)
        {
            _interactable = value;
            
            _canvasGroup.interactable = value;
            // The disabled state is shown at half opacity.
            _canvasGroup.alpha = value ? 1 : 0.5f;
        }

        public void ToggleLeft()
        {
            _currentSide = Side.Left;
            _background.sprite = _leftSelectedBgSprite;
            
            _leftCaption.color = _captionActiveColor;
            _rightCaption.color = _captionInactiveColor;
        }

        public void ToggleRight()
        {
            _currentSide = Side.Right;
            _background.sprite = _rightSelectedBgSprite;
            
            _rightCaption.color = _captionActiveColor;
            _leftCaption.color = _captionInactiveColor;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks while toggling is disallowed change nothing and raise no event.
            if (!_interactable)
                return;
            Toggle();
        }

        /// <summary>
        /// Flips _currentSide and its visuals, then notifies listeners with the new side.
        /// </summary>
        private void Toggle()
        {
            if (_currentSide == Side.Left)
            {
                ToggleRight();
            }
            else
            {
                ToggleLeft();
            }

            OnValueChanged?.Invoke(_currentSide);
        }
    }
}
