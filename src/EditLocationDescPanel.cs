/*
 * A modal panel that shows a text field prefilled with a description and reports the outcome
 * through OnClosed. Show fills the field and activates the panel; either button hides it first,
 * then raises OnClosed with true and the edited text, or false and an empty string.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class EditLocationDescPanel : MonoBehaviour
    {
        [SerializeField]
        private Button _cancelButton;

        [SerializeField]
        private Button _okButton;

        [SerializeField]
        private InputField _locationName;

        /// <summary>
        /// The empty default delegate lets OnClosed be raised without a null check when nobody has
        /// subscribed.
        /// </summary>
        public event Action<bool, string> OnClosed = delegate { };

        public void Show(string locationDesc)
        {
            _locationName.text = locationDesc;
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Start runs only once the object is first active, so the buttons are wired after the
        /// first Show.
        /// </summary>
        private void Start()
        {
            _cancelButton.onClick.AddListener(OnCancelButtonClicked);
            _okButton.onClick.AddListener(OnOkButtonClicked);
        }

        private void OnCancelButtonClicked()
        {
            Hide();
            OnClosed(false, string.Empty);
        }

        private void OnOkButtonClicked()
        {
            Hide();
            OnClosed(true, _locationName.text);
        }
    }
}
