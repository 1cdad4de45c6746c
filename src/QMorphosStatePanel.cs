/*
 * Shows the current Qmorphos stage name and value, with a hover tooltip for the normal case. When
 * the state's counter is glitched it shows an echo panel instead, and in a safe zone a fixed
 * safe-zone panel. Nothing here clears _safeZone once InitializeSafeZone sets it. From then on,
 * Initialize, the tooltip and language refreshes do nothing. The stage label is relocalized when
 * the stage changes and when the language changes; the panel listens for language changes from
 * Awake to OnDestroy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class QMorphosStatePanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI _stage;
        [SerializeField] private TextMeshProUGUI _val;
        [SerializeField] private GameObject _qmorposStagePanel;
        [SerializeField] private GameObject _safeZonePanel;
        [SerializeField] private GameObject _echoPanel;

        /// <summary>
        /// Id of the stage whose label is shown; starts empty so the first Initialize always writes
        /// the label.
        /// </summary>
        private string _prevStage = string.Empty;
        private QmorphosRecord _state;
        private int _currentVal;
        private bool _safeZone;
        private Difficulty _difficulty;
        
        private bool _createdTooltip;

        public void Initialize(int val, QmorphosRecord state, Difficulty difficulty)
        {
            if (_safeZone)
            {
                return;
            }
            
            _difficulty = difficulty;
            _state = state;
            _currentVal = val;
            // A glitched counter closes any open tooltip and shows only the echo panel; the stage
            // and value labels keep their previous text.
            if (state.GlitchedCounter)
            {
                OnPointerExit(null);
                _echoPanel.gameObject.SetActive(true);
                return;
            }

            _echoPanel.gameObject.SetActive(false);
            if (!_prevStage.Equals(state.Id))
            {
                _stage.text = Localization.Get("ui.qmorphos.stage." + state.StageLocTag);
                Localization.ActualizeFontAndSize(_stage, TextContext.None);
                _prevStage = state.Id;
            }

            // The value is rewritten on every call, using the number text context.
            _val.text = val.ToString();
            Localization.ActualizeFontAndSize(_val, TextContext.NormalNumbers);
        }

        public void InitializeSafeZone()
        {
            _safeZonePanel.gameObject.SetActive(true);
            _echoPanel.gameObject.SetActive(false);
            _qmorposStagePanel.gameObject.SetActive(false);
            _safeZone = true;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_safeZone || _state == null || _state.GlitchedCounter)
            {
                return;
            }
            
            // The tooltip is built at most once per hover; OnPointerExit resets the flag.
            if (!_createdTooltip)
            {
                _createdTooltip = true;
                TooltipFactory.Instance.BuildQmorphTooltip(_currentVal, _state, _difficulty);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                TooltipFactory.Instance.HideTooltip();
                _createdTooltip = false;
            }
        }

        private void Awake()
        {
            Localization.Instance.OnLangChanged += OnLangChanged;
        }

        private void OnDisable()
        {
            // Clearing _state keeps hover and language refresh from using stale data until
            // Initialize runs again.
            _state = null;
            OnPointerExit(null);
        }

        private void OnDestroy()
        {
            Localization.Instance.OnLangChanged -= OnLangChanged;
        }

        private void OnLangChanged()
        {
            // The subscription lasts through disabled periods, so panels that are inactive,
            // uninitialized or in safe-zone mode skip the refresh.
            if (!gameObject.activeSelf || _state == null || _safeZone)
            {
                return;
            }
            
            _stage.text = Localization.Get("ui.qmorphos.stage." + _state.StageLocTag);
            Localization.ActualizeFontAndSize(_stage, TextContext.None);
        }
    }
}
