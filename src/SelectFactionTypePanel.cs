/*
 * Clickable entry for choosing an alliance. Initialize stores the alliance id and fills the
 * caption and icon from its record. A click, or confirm from navigation, raises OnClicked with the
 * panel so the listener can read AllianceId. Navigation Select and Diselect drive the hover
 * component as pointer enter and exit.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class SelectFactionTypePanel : Navigable, IPointerClickHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private CommonHover _hover;

        public event Action<SelectFactionTypePanel> OnClicked = (a) => { };
        public string AllianceId { get; private set; }

        public void Initialize(AllianceRecord allianceRecord)
        {
            AllianceId = allianceRecord.Id;
            // The caption comes from the alliance's proxyname localization key.
            _caption.text = Localization.Get("alliance." + allianceRecord.Id + ".proxyname");
            var allianceDescriptor = allianceRecord.ContentDescriptor as AllianceDescriptor;
            _icon.sprite = allianceDescriptor.ProxyNormalIcon;
            Localization.ActualizeFontAndSize(_caption, TextContext.None);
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
