/*
 * Shows a faction's full description in a window. Configure fills in the name, portrait and
 * summary straight away and stores the localization key of the long description. OnEnable turns
 * that key into text each time the window is shown. The close button only raises
 * OnManualCloseWindow, so the listener does the actual hiding.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    [UIView(GameLoopGroup.Space)]
    public class FactionDescriptionWindow : MonoBehaviour, IProcessable
    {
        public event Action OnManualCloseWindow = () => { };

        [SerializeField] private TextMeshProUGUI _factionName;
        [SerializeField] private PortraitView _portraitView;
        [SerializeField] private TextMeshProUGUI _summary;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private ContentSizeFitter _contentSizeFitter;
        [SerializeField] private CommonButton _closeButton;

        [Inject] private readonly MagnumProgression _magnumProgression;
        private string _descTag;

        /// <summary>
        /// Per-frame processing is handed to the FactionsScreen, so its decision on interrupting
        /// also applies to this window.
        /// </summary>
        public void Process(out bool interruptProcessing)
        {
            UI.Get<FactionsScreen>().Process(out interruptProcessing);
        }

        public void Configure(Faction faction)
        {
            // Turning the portrait object off before setting the portrait and on again afterwards
            // puts it through a disable/enable cycle, even when it was already active.
            _portraitView.gameObject.SetActive(false);
            _portraitView.SetPortrait(faction.Portrait);
            _portraitView.gameObject.SetActive(true);
            _factionName.text = FormatHelper.ColorFirstLetter(Localization.Get($"faction.{faction.Id}.name"), Colors.White);
            _summary.text = Localization.Get($"faction.{faction.Id}.shortdesc");
            // Only the key is stored here, and OnEnable looks up the text, so Configure must run
            // before the window is enabled.
            _descTag = $"faction.{faction.Id}.desc";
            if (_magnumProgression.GetDepartment<ProxyCorpDepartment>().ProxyFactionId == faction.Id)
            {
                _factionName.text += " (" + Localization.Get("ui.label.magnum_proxy") + ")";
            }

            Localization.ActualizeFontAndSize(_factionName, TextContext.WindowCaption);
            Localization.ActualizeFontAndSize(_summary, TextContext.LongText);
        }

        private void Awake()
        {
            _closeButton.OnClick += CloseButtonOnClick;
        }

        private void OnEnable()
        {
            _scrollRect.normalizedPosition = Vector2.up;
            _description.text = _descTag.Get().ConvertBrToNewLine();
            Localization.ActualizeFontAndSize(_description, TextContext.LongText);
            // Forces the fitter to resize the content now, after the new text is set, instead of
            // waiting for the next layout pass.
            _contentSizeFitter.SetLayoutVertical();
        }

        private void OnDisable()
        {
            _portraitView.gameObject.SetActive(false);
        }

        private void CloseButtonOnClick(CommonButton arg1, int arg2)
        {
            OnManualCloseWindow();
        }
    }
}
