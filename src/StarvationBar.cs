/*
 * Shows a starvation meter. The fill comes from current level over max level, the level is shown
 * as text, and the bar colors follow the sign of the effect's regeneration. On hover it shows a
 * tooltip and a highlight border. Initialize is meant to be called repeatedly and caches the last
 * fill and level, so unchanged values are not rewritten.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class StarvationBar : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _starvationFilled;
        [SerializeField] private Image _starvationBgFilled;
        [SerializeField] private Image _selectedBorder;
        [SerializeField] private TextMeshProUGUI _starvationValue;

        [SerializeField] private Color _highBarColor;
        [SerializeField] private Color _mediumBarColor;
        [SerializeField] private Color _lowBarColor;
        [SerializeField] private Color _bgNormalColor;
        [SerializeField] private Color _bgLowBarColor;

        private StarvationEffect _starvationEffect;
        /// <summary>
        /// Start values that no real level matches, so the first Initialize always writes fill and
        /// text.
        /// </summary>
        private float _prevFilled = -1;
        private int _prevLevel = -999;

        private bool _createdTooltip;

        public void Initialize(StarvationEffect starvationEffect)
        {
            _starvationEffect = starvationEffect;
            // Float division; e.g. level 30 of a max of 120 fills a quarter of the bar.
            float filled = (float) starvationEffect.CurrentLevel / starvationEffect.MaxLevel;
            if (Mathf.Abs(_prevFilled - filled) > Mathf.Epsilon)
            {
                _starvationFilled.fillAmount = filled;
            }

            if (_prevLevel != starvationEffect.CurrentLevel)
            {
                _starvationValue.text = starvationEffect.CurrentLevel.ToString();
            }

            // Positive regeneration uses the high color, zero uses the medium color, and negative
            // uses the low color together with the low background.
            int regen = starvationEffect.CalcRegen();
            if (regen > 0)
            {
                _starvationFilled.color = _highBarColor;
                _starvationBgFilled.color = _bgNormalColor;
            }
            else if (regen == 0)
            {
                _starvationFilled.color = _mediumBarColor;
                _starvationBgFilled.color = _bgNormalColor;
            }
            else
            {
                _starvationFilled.color = _lowBarColor;
                _starvationBgFilled.color = _bgLowBarColor;
            }

            _prevFilled = filled;
            _prevLevel = starvationEffect.CurrentLevel;
        }


        public void OnPointerEnter(PointerEventData eventData)
        {
            // No toggle guards this panel's tooltip, so hovering always builds one.
            _createdTooltip = true;
            TooltipFactory.Instance.BuildStarvationTooltip(_starvationEffect);
            _selectedBorder.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                TooltipFactory.Instance.HideTooltip();
            }

            _createdTooltip = false;
            _selectedBorder.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // Closes any tooltip this bar opened before dropping the effect reference.
            OnPointerExit(null);
            _starvationEffect = null;
        }

        private void OnDisable()
        {
            OnPointerExit(null);
        }
    }
}
