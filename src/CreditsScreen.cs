/*
 * Builds the credits view each time it is enabled. Pooled portrait panels are laid out under one
 * root, with spacer objects between the groups. The remaining contributors are rendered as a
 * single rich-text block, and its height is measured after the text is set. Panels and spacers
 * from the previous show are first returned to the pool or destroyed, so repeated enables never
 * stack duplicates. The measured text height then sizes the text's container and the enclosing
 * names block, and the scroll view is reset to the top. The back button only steps back in the UI
 * stack.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.None)]
    public class CreditsScreen : MonoBehaviour
    {
        /// <summary>
        /// Source of panel instances: AddPanel takes from it and OnEnable puts them back, so
        /// between shows every panel lives in the pool.
        /// </summary>
        [SerializeField] private Pool _panelsPool;
        [SerializeField] private Transform _panelsRoot;
        [SerializeField] private CommonButton _backButton;
        [SerializeField] private ScrollRect _scrollView;
        [SerializeField] private PortraitDescriptor _pechatnikovPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _lomakinPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _devyatkoPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _jyravskiPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _gusevPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _morozovPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _arslanovPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _bistricenkoPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _belanPortraitDescriptor;
        [SerializeField] private PortraitDescriptor _maslennikovPortraitDescriptor;
        /// <summary>
        /// Resized in OnEnable to the text block's final height plus 48 units.
        /// </summary>
        [SerializeField] private RectTransform _namesBlock;
        [SerializeField] private TextMeshProUGUI _iliynName;
        [SerializeField] private TextMeshProUGUI _others;
        [SerializeField] private RectTransform _othersBlock;
        /// <summary>
        /// Template cloned by AddFiller; the clones are destroyed on the next enable rather than
        /// pooled.
        /// </summary>
        [SerializeField] private GameObject _fillerPanel;

        /// <summary>
        /// Panels and fillers currently placed under the root, kept so the next OnEnable can undo
        /// exactly what the last one built.
        /// </summary>
        private readonly List<CreditsPanel> _panels = new List<CreditsPanel>();
        private readonly List<GameObject> _fillers = new List<GameObject>();

        private void Awake()
        {
            // Subscribed once in Awake rather than in OnEnable, so showing the screen repeatedly
            // does not add duplicate click handlers.
            _backButton.OnClick += BackButtonOnClick;
        }

        private void OnEnable()
        {
            // Teardown must come before rebuilding: AddPanel and AddFiller always append as last
            // sibling, so without it each enable would add another full set after the previous
            // one.
            foreach (var filler in _fillers)
            {
                Destroy(filler.gameObject);
            }

            foreach (var panel in _panels)
            {
                // Panels go back to the pool instead of being destroyed, so later enables reuse
                // the same instances.
                _panelsPool.Put(panel.gameObject, false);
            }

            // Both lists are cleared only after every item is released, so no entry is left
            // pointing at a reused or destroyed object.
            _panels.Clear();
            _fillers.Clear();

            // Call order is the visual order, because each call appends a last sibling. One filler
            // heads the group of two panels, and a second filler separates it from the group of
            // eight.
            AddFiller();
            AddPanel("person01", "https://person01.example/", _pechatnikovPortraitDescriptor);
            AddPanel("person02", "https://person02.example/", _lomakinPortraitDescriptor);

            AddFiller();
            AddPanel("person03", "https://person03.example/", _devyatkoPortraitDescriptor);
            AddPanel("person04", "https://person04.example/", _jyravskiPortraitDescriptor);
            AddPanel("person05", "https://person05.example/", _gusevPortraitDescriptor);
            // An empty URL is passed through to the panel unchanged.
            AddPanel("person06", "", _morozovPortraitDescriptor);
            AddPanel("person07", "https://person07.example/", _arslanovPortraitDescriptor);
            AddPanel("person08", "https://person08.example/", _bistricenkoPortraitDescriptor);
            AddPanel("person09", "", _belanPortraitDescriptor);
            AddPanel("person10", "https://person10.example/", _maslennikovPortraitDescriptor);
            // Name text shown outside the panel list; like the text block below, it gets its font
            // and size refreshed before layout.
            _iliynName.text = FormatHelper.FormatCreditsName(Localization.Get("ui.credits.person14.name"), Colors.White);
            
            var builder = new StringBuilder();
            // In hieroglyphic locales the bold tags are left out, so each heading is only coloured
            // and upper-cased; in other locales it is also wrapped in b tags.
            var isHieroglyphic = Localization.Instance.IsHieroglyphic;

            // Every section follows the same pattern: an optional bold open tag, a coloured
            // upper-case heading, an optional bold close tag ending the line, one line per name,
            // then a blank line before the next section.
            builder.Append(isHieroglyphic ? string.Empty : "<b>");
            builder.Append(FormatHelper.WrapInColor(Localization.Get("ui.credits.special_thanks"), Colors.AltGreen).ToUpper());
            builder.AppendLine(isHieroglyphic ? string.Empty : "</b>");
            builder.AppendLine(FormatHelper.FormatCreditsName(Localization.Get("ui.credits.person11.name"), Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName(Localization.Get("ui.credits.person12.name"), Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName(Localization.Get("ui.credits.person13.name"), Colors.White));
            builder.AppendLine();
            
            builder.Append(isHieroglyphic ? string.Empty : "<b>");
            builder.Append(FormatHelper.WrapInColor(Localization.Get("ui.credits.artists"), Colors.AltGreen).ToUpper());
            builder.AppendLine(isHieroglyphic ? string.Empty : "</b>");
            builder.AppendLine(FormatHelper.FormatCreditsName("ArtistAlpha", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("ArtistBravo", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("ArtistCharlie", Colors.White));
            builder.AppendLine();
            
            builder.Append(isHieroglyphic ? string.Empty : "<b>");
            builder.Append(FormatHelper.WrapInColor(Localization.Get("ui.credits.modders"), Colors.AltGreen).ToUpper());
            builder.AppendLine(isHieroglyphic ? string.Empty : "</b>");
            builder.AppendLine(FormatHelper.FormatCreditsName("ModderAlpha", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("ModderBravo", Colors.White));
            builder.AppendLine();

            builder.Append(isHieroglyphic ? string.Empty : "<b>");
            builder.Append(FormatHelper.WrapInColor(Localization.Get("ui.credits.wiki"), Colors.AltGreen).ToUpper());
            builder.AppendLine(isHieroglyphic ? string.Empty : "</b>");
            builder.AppendLine(FormatHelper.FormatCreditsName("EditorAlpha", Colors.White));
            builder.AppendLine();
            
            builder.Append(isHieroglyphic ? string.Empty : "<b>");
            builder.Append(FormatHelper.WrapInColor(Localization.Get("ui.credits.contentcreators"), Colors.AltGreen).ToUpper());
            builder.AppendLine(isHieroglyphic ? string.Empty : "</b>");
            builder.AppendLine(FormatHelper.FormatCreditsName("CreatorAlpha", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("CreatorBravo", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("CreatorCharlie", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("CreatorDelta", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("CreatorEcho", Colors.White));
            builder.AppendLine();

            builder.Append(isHieroglyphic ? string.Empty : "<b>");
            builder.Append(FormatHelper.WrapInColor(Localization.Get("ui.credits.voiceactors"), Colors.AltGreen).ToUpper());
            builder.AppendLine(isHieroglyphic ? string.Empty : "</b>");
            builder.AppendLine(FormatHelper.FormatCreditsName("VoiceAlpha", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("CreatorDelta", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("VoiceBravo", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("VoiceCharlie", Colors.White));
            builder.AppendLine(FormatHelper.FormatCreditsName("VoiceDelta", Colors.White));
            // The last section has no trailing blank line, so the text ends right after its final
            // name.
            builder.AppendLine(FormatHelper.FormatCreditsName("VoiceEcho", Colors.White));

            // The scroll view's width sets the text width; the height of 100 is provisional until
            // the text is measured below.
            var parentRt = _scrollView.transform as RectTransform;
            _others.rectTransform.sizeDelta = new Vector2(parentRt!.sizeDelta.x, 100);
            _others.text = builder.ToString();
            
            // Fonts are refreshed before measuring, because the font and size change the preferred
            // height.
            Localization.ActualizeFontAndSize(_iliynName);
            Localization.ActualizeFontAndSize(_others);
            
            // Forcing a mesh update makes the preferred values reflect the text just assigned
            // rather than the previous layout.
            _others.ForceMeshUpdate();
            var idealSize = _others.GetPreferredValues();
            // Final height is the preferred height plus 14. For example, a preferred height of 600
            // gives a 614-unit text rect, the same size for the others block, and 662 for the
            // names block.
            _others.rectTransform.sizeDelta = new Vector2(parentRt.sizeDelta.x, idealSize.y + 14);
            _othersBlock.sizeDelta = _others.rectTransform.sizeDelta;
            _namesBlock.sizeDelta = new Vector2(_others.rectTransform.sizeDelta.x, _others.rectTransform.sizeDelta.y + 48);
            
            // A value of 1 scrolls back to the top on every show, so a previous scroll position is
            // not kept.
            _scrollView.verticalNormalizedPosition = 1;
        }

        private void BackButtonOnClick(CommonButton obj, int clickCount)
        {
            UI.Back();
        }

        /// <summary>
        /// Takes a panel from the pool and appends it as the last child of the root. Its
        /// localization keys are built from the id: person03 yields ui.credits.person03.name, .role
        /// and .url, while the literal URL is passed separately.
        /// </summary>
        private void AddPanel(string id, string url, PortraitDescriptor portraitDescriptor)
        {
            var obj = _panelsPool.Take();
            var panel = obj.GetComponent<CreditsPanel>();
            panel.transform.SetParent(_panelsRoot, false);
            panel.transform.SetAsLastSibling();

            panel.Initialize("ui.credits." + id + ".name", "ui.credits." + id + ".role", "ui.credits." + id + ".url", url, portraitDescriptor);
            _panels.Add(panel);
        }

        private void AddFiller()
        {
            // The clone is activated explicitly, so it shows whatever the template's own active
            // state is.
            var obj = Instantiate(_fillerPanel);
            obj.gameObject.SetActive(true);
            obj.transform.SetParent(_panelsRoot, false);
            obj.transform.SetAsLastSibling();
            _fillers.Add(obj);
        }
    }
}
