/*
 * Shows a help panel with three tabs (general, tips, FAQ) that swap the localized text in one
 * scrollable label. Each tab handler fills the label, applies the current language's font and
 * size, then resizes the content and returns the scroll to the top. The screen opens on the
 * general tab, and the back button leaves it through the UI stack.
 */
using System.Text;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None)]
    public class HelpScreen : MonoBehaviour
    {
        [SerializeField] private ScrollRect _scroll = null;
        [SerializeField] private TextMeshProUGUI _text = null;
        [SerializeField] private ContentSizeFitter _contentSizeFitter = null;
        [SerializeField] private CommonScrollBar _scrollBar = null;
        [SerializeField] private CommonButton _generalButton = null;
        [SerializeField] private CommonButton _tipsButton = null;
        [SerializeField] private CommonButton _faqButton = null;
        [SerializeField] private CommonButton _backButton = null;

        /// <summary>
        /// Subscribes the buttons and sets custom navigation links: down from any tab button
        /// reaches the scroll bar, the back button reaches it by up or right, and up from the
        /// scroll bar returns to the general button.
        /// </summary>
        private void Awake()
        {
            _generalButton.OnClick += GeneralButtonOnClick;
            _tipsButton.OnClick += TipsButtonOnClick;
            _faqButton.OnClick += FaqButtonOnClick;
            _backButton.OnClick += BackButtonOnClick;

            _generalButton.AddCustomTransition(Direction.Down, _scrollBar);
            _tipsButton.AddCustomTransition(Direction.Down, _scrollBar);
            _faqButton.AddCustomTransition(Direction.Down, _scrollBar);
            _backButton.AddCustomTransition(Direction.Up, _scrollBar);
            _backButton.AddCustomTransition(Direction.Right, _scrollBar);

            _scrollBar.AddCustomTransition(Direction.Up, _generalButton);
        }

        /// <summary>
        /// Every time the screen is shown it resets to the general tab and gives it focus; the
        /// handler ignores its sender, so passing null is harmless.
        /// </summary>
        private void OnEnable()
        {
            GeneralButtonOnClick(null, 1);
            UI.Navigation.Select(_generalButton);
        }

        private void GeneralButtonOnClick(CommonButton obj, int clickCount)
        {
            _text.text = FormatHelper.ConvertBrToNewLine(Localization.Get("ui.settings.help.general_content"));
            Localization.ActualizeFontAndSize(_text, TextContext.None);

            // Forces the size fitter to recompute height for the new text right away, so the
            // scroll position set next applies to the final content size.
            _contentSizeFitter.SetLayoutVertical();
            // A normalized position of (0, 1) is the top-left corner, so each tab opens scrolled
            // to its start.
            _scroll.normalizedPosition = new Vector2(0, 1);
        }

        private void TipsButtonOnClick(CommonButton obj, int clickCount)
        {
            // Here the scroll resets before the content is rebuilt, unlike the other two tabs.
            _scroll.normalizedPosition = new Vector2(0, 1);
            UpdateTipsContent();

            _contentSizeFitter.SetLayoutVertical();
        }

        private void FaqButtonOnClick(CommonButton obj, int clickCount)
        {
            _text.text = FormatHelper.ConvertBrToNewLine(Localization.Get("ui.settings.help.faq_content"));
            Localization.ActualizeFontAndSize(_text, TextContext.None);

            _contentSizeFitter.SetLayoutVertical();
            _scroll.normalizedPosition = new Vector2(0, 1);
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back(false);
        }

        /// <summary>
        /// Builds the tips text from the localization keys stored as values in the trigger table,
        /// in its iteration order. Each tip is followed by a line break and an empty line, so two
        /// tips "A" and "B" become A, blank, B, blank.
        /// </summary>
        private void UpdateTipsContent()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var pair in StoryTriggers.TriggerIdToTag)
            {
                string tip = Localization.Get(pair.Value);
                sb.AppendLine(tip);
                sb.AppendLine();
            }
            _text.text = FormatHelper.ConvertBrToNewLine(sb.ToString());
            Localization.ActualizeFontAndSize(_text, TextContext.None);
        }
    }
}
