using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    /// <summary>
    /// The faction's alliance icon in the faction window: the alliance's proxy icon for the
    /// player's proxy faction, the independent icon otherwise. Hovering opens the faction type
    /// tooltip and a click raises OnClick.
    /// </summary>
    public class FactionTypeIcon : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite _independentSprite;

        private Faction _faction;
        private bool _showedTooltip;

        public event Action OnClick = () => { };

        public void Initialize(Faction faction, bool isProxy)
        {
            _faction = faction;
            var alliance = isProxy ? Data.Alliances.GetRecord(faction.CurrentAlliance) : null;
            _icon.sprite = alliance != null
                ? (alliance.ContentDescriptor as AllianceDescriptor).ProxyNormalIcon
                : _independentSprite;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClick();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_faction != null)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionTypeTooltip(_faction);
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
