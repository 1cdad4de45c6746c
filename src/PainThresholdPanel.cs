/*
 * Shows a pain threshold as a number and an animated icon. The icon's sprite set (green, yellow or
 * red) depends on how much of the threshold remains. On hover, it can also show a tooltip with a
 * highlight border. Initialize is meant to be called repeatedly: _prevValue and _prevColor cache
 * what was last applied, so text and sprites are only rewritten when they change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class PainThresholdPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI _painValue;
        [SerializeField] private Image _selectedBorder;
        [SerializeField] private UiFrameAnimator _painAnimator;
        [SerializeField] private bool _showTooltip;

        [SerializeField] private Sprite[] _greenThreshold;
        [SerializeField] private Sprite[] _yellowThreshold;
        [SerializeField] private Sprite[] _redThreshold;

        private PainThreshold _painThreshold;
        private bool _createdTooltip;

        /// <summary>
        /// Last applied band: 0 green, 1 yellow, 2 red; -1 makes the first Initialize always set
        /// sprites.
        /// </summary>
        private int _prevColor = -1;
        private int _prevValue = -1;

        public void Initialize(PainThreshold painThreshold)
        {
            // Remaining share of the threshold; e.g. Percent 30 gives 70, which is compared
            // against the global yellow and red limits in that order.
            float val = (100 - painThreshold.Percent);
            _painThreshold = painThreshold;
            if (_painValue != null && _prevValue != painThreshold.CurrentLevel)
            {
                _prevValue = painThreshold.CurrentLevel;
                _painValue.text = _prevValue.ToString();
            }

            if (val > Data.Global.PainThresholdYellowPercent)
            {
                // Same band as last time: keep the current sprites and only restart the animation
                // if it has stopped.
                if (_prevColor == 0)
                {
                    if (!_painAnimator.IsPlaying)
                    {
                        _painAnimator.Play();
                    }

                    return;
                }

                _painAnimator.SetSprites(_greenThreshold);
                _prevColor = 0;
            }
            else if (val > Data.Global.PainThresholdRedPercent)
            {
                if (_prevColor == 1)
                {
                    if (!_painAnimator.IsPlaying)
                    {
                        _painAnimator.Play();
                    }

                    return;
                }

                _painAnimator.SetSprites(_yellowThreshold);
                _prevColor = 1;
            }
            else
            {
                if (_prevColor == 2)
                {
                    if (!_painAnimator.IsPlaying)
                    {
                        _painAnimator.Play();
                    }

                    return;
                }

                // A remaining share at or below the red limit uses the red sprites.
                _painAnimator.SetSprites(_redThreshold);
                _prevColor = 2;
            }

            if (!_painAnimator.IsPlaying)
            {
                _painAnimator.Play();
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_showTooltip)
            {
                return;
            }

            // Remembers that this panel built the tooltip, so exit only hides a tooltip it opened.
            _createdTooltip = true;
            TooltipFactory.Instance.BuildPainThresholdTooltip(_painThreshold);
            _selectedBorder.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_showTooltip)
            {
                return;
            }

            if (_createdTooltip)
            {
                TooltipFactory.Instance.HideTooltip();
            }

            _createdTooltip = false;
            _selectedBorder.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // The handler ignores its event data, so null works here; it closes the tooltip and
            // border when the panel is hidden mid-hover.
            OnPointerExit(null);
        }
    }
}
