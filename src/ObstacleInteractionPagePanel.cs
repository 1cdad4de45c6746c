/*
 * Shows one page tab for an obstacle interaction: a button with a localized caption that is
 * highlighted when its id is the current page. A click raises OnClicked with this tab's id.
 * RefreshCurrent re-marks the tab for any chosen id.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ObstacleInteractionPagePanel : MonoBehaviour
    {
        [SerializeField] private CommonButton _button;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private Image _yellowBorder;
        [SerializeField] private Color _yellowColor;
        [SerializeField] private Color _captionNormalColor;
        [SerializeField] private Color _captionFirstLetterColor;

        private string _id;
        private string _tag;
        private bool _isCurrent;

        public void Initialize(string id, string tag, bool current)
        {
            _id = id;
            _tag = tag;

            // _id must be set first, because RefreshCurrent compares against it.
            RefreshCurrent(current ? _id : null);
        }

        public void RefreshCurrent(string currentId)
        {
            // A null currentId marks the tab as not current; Initialize passes null for a tab that
            // is not current.
            _isCurrent = _id.Equals(currentId);

            // The current tab's button is disabled, so the page already open cannot be picked
            // again.
            _button.SetInteractable(!_isCurrent);

            if (_isCurrent)
            {
                _yellowBorder.enabled = true;
                _caption.color = _yellowColor;
                _caption.text = Localization.Get(_tag);
            }
            else
            {
                _yellowBorder.enabled = false;
                _caption.color = _captionNormalColor;
                _caption.text = FormatHelper.ColorFirstLetter(Localization.Get(_tag), _captionFirstLetterColor);
                // Calls the button's exit handler so that no hover look stays on a tab that has
                // just stopped being current.
                _button.OnPointerExit(null);
            }

            Localization.ActualizeFontAndSize(_caption, TextContext.None);
        }

        private void Start()
        {
            _button.OnClick += ButtonOnClick;
        }

        private void ButtonOnClick(CommonButton obj, int clickCount)
        {
            OnClicked(_id);
        }

        public event Action<string> OnClicked = _ => { };
    }
}
