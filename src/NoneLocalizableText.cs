/*
 * Keeps a TextMeshPro label's font and size matched to the language and the large-text setting for
 * its text context, without changing the text. The size is applied on every enable and again when
 * the large-text setting changes.
 */
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class NoneLocalizableText : MonoBehaviour
    {
        [SerializeField] private TextContext _labelContext;
        private TextMeshProUGUI _textMeshPro;

        private void Awake()
        {
            GameSettings.Instance.OnLargeTextChanged += OnLargeTextChanged;
        }

        private void OnDestroy()
        {
            if (GameSettings.Instance != null)
            {
                GameSettings.Instance.OnLargeTextChanged -= OnLargeTextChanged;
            }
        }

        private void OnEnable()
        {
            if (_textMeshPro == null)
            {
                _textMeshPro = GetComponent<TextMeshProUGUI>();
            }
            Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
        }

        private void OnLargeTextChanged()
        {
            // Skips the update until the first OnEnable has fetched the label.
            if (_textMeshPro == null)
            {
                return;
            }

            Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
        }
    }
}
