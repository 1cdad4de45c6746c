/*
 * Shows a weapon warning from a localization tag, with a looping fade between full and half
 * opacity while it is shown. Initialize with an empty tag hides the block, stops the fade and
 * restores full opacity. The stored tag lets OnLangChanged retranslate the text while the block is
 * enabled.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
    public class WeaponHudWarningBlock : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private CanvasGroup _canvasGroup;

        private Tweener _fadeTweener;
        private string _tag;

        private void OnEnable()
        {
            Localization.Instance.OnLangChanged += OnLangChanged;
        }

        private void OnDisable()
        {
            Localization.Instance.OnLangChanged -= OnLangChanged;
        }

        private void OnLangChanged()
        {
            if (!string.IsNullOrEmpty(_tag))
            {
                _text.text = FormatHelper.FirstLetterToUpperCase(Localization.Get(_tag));
                Localization.ActualizeFontAndSize(_text, TextContext.None);
            }
        }

        public void Initialize(string text)
        {
            _tag = text;
            if (string.IsNullOrEmpty(text))
            {
                _fadeTweener?.Kill();
                _fadeTweener = null;
                _canvasGroup.alpha = 1f;
                // Deactivating also runs OnDisable, which drops the language subscription;
                // SetActive(true) below restores it through OnEnable.
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            _text.text = FormatHelper.FirstLetterToUpperCase(Localization.Get(text));
            Localization.ActualizeFontAndSize(_text, TextContext.None);
            
            if (_fadeTweener == null)
            {
                // Created once and reused while the warning stays shown; each leg fades toward
                // half opacity over 0.55 seconds, and the yoyo loop repeats without end.
                _fadeTweener = _canvasGroup.DOFade(.5f, .55f).SetLoops(-1, LoopType.Yoyo);
            }
        }
    }
}
