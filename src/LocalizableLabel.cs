/*
 * Shows a localized string on the sibling TextMeshPro component and keeps it current. Start,
 * SetRawText and language-change events each pass the text through the same optional steps:
 * first-letter uppercase, first-letter colour, full uppercase, then <br> conversion. Each path
 * then refreshes the font and size for the label's context. _cachedLang records the language the
 * text was last built for, so a language event repaints only when the language really changed.
 * Large-text setting changes refresh only the font and size.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class LocalizableLabel : MonoBehaviour
    {
        public string Label => _label;
        /// <summary>
        /// Looks up the component on first use and caches it. Until this getter has run,
        /// _textMeshPro stays null, which the event handlers use to tell that nothing has been
        /// displayed yet.
        /// </summary>
        public TMPro.TextMeshProUGUI Text
        {
            get
            {
                if (_textMeshPro == null)
                {
                    _textMeshPro = GetComponent<TMPro.TextMeshProUGUI>();
                }

                return _textMeshPro;
            }
        }

        public bool ColoredFirstLetter { set => _coloredFirstLetter = value; }

        [SerializeField] private Color _firstLetterColor = Color.white;
        [SerializeField] private string _label;
        [SerializeField] private bool _convertBrToNewLine;
        [SerializeField] private bool _coloredFirstLetter;
        [SerializeField] private bool _forceUpperCase;
        [SerializeField] private bool _firstLetterUpperCase;
        [SerializeField] private TextContext _labelContext;

        /// <summary>
        /// Language the current text was built for; compared in OnLangChanged to skip repainting
        /// when the language is unchanged.
        /// </summary>
        private Localization.Lang _cachedLang;
        private TMPro.TextMeshProUGUI _textMeshPro;

        public void ChangeLabel(string label)
        {
            _label = label;
            SetRawText(Localization.Get(_label));
        }

        /// <summary>
        /// Applies the same formatting as Start to text the caller has already localized. When
        /// called directly rather than through ChangeLabel, _label keeps its old key, so a later
        /// language change replaces this text with that key's translation.
        /// </summary>
        public void SetRawText(string localizedText)
        {
            if (_firstLetterUpperCase)
            {
                localizedText = FormatHelper.FirstLetterToUpperCase(localizedText);
            }

            if (_coloredFirstLetter)
            {
                localizedText = FormatHelper.ColorFirstLetter(localizedText, _firstLetterColor);
            }

            if (_forceUpperCase)
            {
                localizedText = localizedText.ToUpperInvariant();
            }

            if (_convertBrToNewLine)
            {
                localizedText = FormatHelper.ConvertBrToNewLine(localizedText);
            }

            _cachedLang = Singleton<Localization>.Instance.CurrentLang;
            // Going through the Text getter here is what fills _textMeshPro, which the next line
            // reads directly; swapping these two lines would pass null on the first call.
            Text.text = localizedText;
            Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
        }

        private void Awake()
        {
            // Subscribes in Awake rather than Start, so a label that exits Start early on an empty
            // key still gets language and large-text events.
            Singleton<Localization>.Instance.OnLangChanged += OnLangChanged;
            SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged += OnLargeTextChanged;
        }

        private void OnDestroy()
        {
            // Unsubscribes from a singleton only when its instance is non-null, so teardown does
            // not dereference a missing singleton.
            if (Singleton<Localization>.Instance != null)
            {
                Singleton<Localization>.Instance.OnLangChanged -= OnLangChanged;
            }

            if (SingletonMonoBehaviour<GameSettings>.Instance != null)
            {
                SingletonMonoBehaviour<GameSettings>.Instance.OnLargeTextChanged -= OnLargeTextChanged;
            }
        }

        private void Start()
        {
            // With no key there is nothing to look up. The component then stays uncached until
            // SetRawText runs, and both event handlers ignore events until then.
            if (string.IsNullOrEmpty(_label))
            {
                return;
            }

            _cachedLang = Singleton<Localization>.Instance.CurrentLang;
            var localizedText = Localization.Get(_label);

            if (_firstLetterUpperCase)
            {
                localizedText = FormatHelper.FirstLetterToUpperCase(localizedText);
            }

            if (_coloredFirstLetter)
            {
                localizedText = FormatHelper.ColorFirstLetter(localizedText, _firstLetterColor);
            }

            if (_forceUpperCase)
            {
                localizedText = localizedText.ToUpperInvariant();
            }

            if (_convertBrToNewLine)
            {
                localizedText = FormatHelper.ConvertBrToNewLine(localizedText);
            }

            Text.text = localizedText;
            Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
        }

        private void OnLangChanged()
        {
            // A null _textMeshPro means the text was never set, so there is nothing to refresh.
            if (_cachedLang == Singleton<Localization>.Instance.CurrentLang || _textMeshPro == null)
            {
                return;
            }

            _cachedLang = Singleton<Localization>.Instance.CurrentLang;
            // Text set through SetRawText without a key has nothing to relocalize, so only the
            // font is refreshed.
            if (string.IsNullOrEmpty(_label))
            {
                Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
                return;
            }

            var localizedText = Localization.Get(_label);

            if (_firstLetterUpperCase)
            {
                localizedText = FormatHelper.FirstLetterToUpperCase(localizedText);
            }

            if (_coloredFirstLetter)
            {
                localizedText = FormatHelper.ColorFirstLetter(localizedText, _firstLetterColor);
            }

            if (_forceUpperCase)
            {
                localizedText = localizedText.ToUpperInvariant();
            }

            if (_convertBrToNewLine)
            {
                localizedText = FormatHelper.ConvertBrToNewLine(localizedText);
            }

            Text.text = localizedText;
            Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
        }

        private void OnLargeTextChanged()
        {
            // Only the font and size depend on the large-text setting, so the text itself is left
            // unchanged.
            if (_textMeshPro == null)
            {
                return;
            }

            Localization.ActualizeFontAndSize(_textMeshPro, _labelContext);
        }
    }
}
