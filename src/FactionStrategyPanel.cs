using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    /// <summary>
    /// Shows the faction's current strategy in the faction window; hovering opens the strategy
    /// tooltip and a click raises OnClick.
    /// </summary>
    public class FactionStrategyPanel : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private TextMeshProUGUI _strategyName;

        private Faction _faction;
        private bool _showedTooltip;

        public event Action OnClick = () => { };

        public void Initialize(Faction faction)
        {
            _faction = faction;
            _strategyName.text = string.IsNullOrEmpty(faction.CurrentStrategy)
                ? string.Empty
                : FormatHelper.GetStrategyName(faction.CurrentStrategy);
            Localization.ActualizeFontAndSize(_strategyName);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_faction != null)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionStrategyTooltip(_faction);
                _showedTooltip = true;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_showedTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
            _showedTooltip = false;
        }

        /// <summary>
        /// Closing the faction window under the pointer would otherwise leave the tooltip on screen.
        /// </summary>
        private void OnDisable()
        {
            OnPointerExit(null);
        }
    }
}
