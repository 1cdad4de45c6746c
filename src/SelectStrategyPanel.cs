/*
 * Clickable entry for choosing a faction strategy, built like the alliance panel. Initialize keeps
 * the id, a click or navigation confirm raises OnClicked with the panel, and Select and Diselect
 * forward to the hover component.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SelectStrategyPanel : Navigable, IPointerClickHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private CommonHover _hover;
        [SerializeField] private Sprite _expansion;
        [SerializeField] private Sprite _scouting;
        [SerializeField] private Sprite _defense;

        public event Action<SelectStrategyPanel> OnClicked = (a) => { };
        public string StrategyId { get; private set; }

        public void Initialize(string strategyId)
        {
            StrategyId = strategyId;
            // The caption key uses the record's Tag, while the icon below is chosen by the id
            // string itself.
            var strategyRecord = Data.FactionStrategies.GetRecord(StrategyId);
            _caption.text = Localization.Get(
                "strategy." + strategyRecord.Tag + ".name");
            Localization.ActualizeFontAndSize(_caption, TextContext.None);
            // Only the ids "Expansion", "Scouting" and "Defense" have sprites; any other id,
            // including a different casing, clears the icon.
            switch (strategyId)
            {
                case "Expansion":
                    _icon.sprite = _expansion;
                    break;
                case "Scouting":
                    _icon.sprite = _scouting;
                    break;
                case "Defense":
                    _icon.sprite = _defense;
                    break;
                default:
                    _icon.sprite = null;
                    break;
            }
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClicked(this);
        }

        public override void Select()
        {
            _hover.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _hover.OnPointerExit(null);
        }
    }
}
