/*
 * A hoverable stat tile for one faction. It shows a value text, swaps its background and icon
 * sprites on hover, and asks the shared TooltipFactory for a faction tooltip. A serialized enum
 * picks which kind of tooltip. Initialize must run first, because the hover path returns early
 * while no faction is set. Controller navigation reuses the pointer path: Select and Diselect call
 * the pointer handlers with a null event. A flag records whether this tile built a tooltip, so
 * exit hides only what enter created, and disabling runs the exit path and then drops the faction.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class FactionStatPanel : Navigable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private ShowTooltipType _showTooltipType;
        [SerializeField]
        private Image _background;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private TextMeshProUGUI _statValue;
        [SerializeField]
        private Sprite _normalBackgroundSprite;
        [SerializeField]
        private Sprite _hoverBackgroundSprite;
        [SerializeField]
        private Sprite _normalIconSprite;
        [SerializeField]
        private Sprite _hoverIconSprite;

        private Faction _faction;
        /// <summary>
        /// True from a pointer enter that built a tooltip until the next exit. It stops repeated
        /// enters from rebuilding the tooltip and stops exits from hiding a tooltip this tile never
        /// opened.
        /// </summary>
        private bool _createdTooltip;

        /// <summary>
        /// Null is passed as the event data; neither pointer handler reads it.
        /// </summary>
        public override void Select()
        {
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
        }

        public void Initialize(Faction faction)
        {
            _faction = faction;
        }

        public void ConfigureValue(string val)
        {
            _statValue.text = val;
            Localization.ActualizeFontAndSize(_statValue);
        }

        public void ConfigureValue(string line1, string line2)
        {
            // The second line is coloured and placed below the first. For example, ("12", "+3")
            // shows "12", a line break, then "+3" wrapped in the AltGreen colour.
            _statValue.text = line1 + Environment.NewLine + FormatHelper.WrapInColor(line2, Colors.AltGreen);
            Localization.ActualizeFontAndSize(_statValue);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // With no faction, no tooltip is built and the sprites stay in their normal state.
            if (_faction == null)
            {
                return;
            }

            if (!_createdTooltip)
            {
                _createdTooltip = true;

                // An enum value without a case builds nothing, yet the flag is still set and the
                // hover sprites are still applied.
                switch (_showTooltipType)
                {
                    case ShowTooltipType.Stations:
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionStationsTooltip(_faction);
                        break;
                    case ShowTooltipType.Power:
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionPowerTooltip(_faction);
                        break;
                    case ShowTooltipType.TechLevel:
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionTechLevelTooltip(_faction);
                        break;
                    case ShowTooltipType.Reputation:
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionReputationTooltip(_faction);
                        break;
                    case ShowTooltipType.Diplomacy:
                        SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFactionDiplomacyTooltip(_faction);
                        break;
                }
            }

            _background.sprite = _hoverBackgroundSprite;
            _icon.sprite = _hoverIconSprite;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }

            // The flag is reset even when no tooltip was open, so the next enter will build one
            // again.
            _createdTooltip = false;

            _background.sprite = _normalBackgroundSprite;
            _icon.sprite = _normalIconSprite;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Hides any open tooltip and restores the normal sprites before the faction is
            // cleared. After re-enabling, Initialize must be called again before hover does
            // anything.
            OnPointerExit(null);
            _faction = null;
        }

        public enum ShowTooltipType
        {
            Stations,
            Power,
            TechLevel,
            Reputation,
            Diplomacy
        }
    }
}
