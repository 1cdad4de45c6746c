/*
 * Renders a single clickable ammo icon with an optional count and forwards button clicks as
 * OnClicked. It also shows a tooltip while the pointer is over the slot. One Initialize overload
 * takes ammo with a count; the other takes a grenade and leaves the count untouched. If the
 * pointer is already inside when a slot is re-initialized, the tooltip is rebuilt for the new
 * record. _showedTooltip records whether HideTooltip is owed on exit or disable.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class AmmoSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public TextMeshProUGUI Count;
        public Image AmmoIcon;
        /// <summary>
        /// Starting with an empty handler lets OnPointerClick invoke the event without a null
        /// check.
        /// </summary>
        public event Action<AmmoSlot> OnClicked = _ => { };
        public CommonButton button;
        
        private BasePickupItemRecord _record;
        private BasePickupItemRecord _overrideRecord;
        private bool _pointerInside;
        private bool _showedTooltip;
        
        void Awake()
        {
            button.OnClick += OnPointerClick;
        }
        
        public void Initialize(AmmoRecord record, AmmoRecord overrideRecord, int currentAmmo)
        {
            _record = record;
            // The override is kept only when its IsImplictedAmmo flag is true; otherwise the
            // tooltip gets null.
            _overrideRecord = overrideRecord?.IsImplictedAmmo == true ? overrideRecord : null;
            Count.text = currentAmmo.ToString();
            Localization.ActualizeFontAndSize(Count, TextContext.SmallNumbers);
            var icon = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(record.ContentDescriptor as ItemContentDescriptor, record.InventoryWidthSize);
            SetAmmoIcon(icon);
            if (_pointerInside)
            {
                _showedTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildAmmoSlotTooltip(_record, _overrideRecord);
            }
        }
        
        public void Initialize(GrenadeRecord record)
        {
            _record = record;
            _overrideRecord = null;
            var icon = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(record.ContentDescriptor as ItemContentDescriptor, record.InventoryWidthSize);
            SetAmmoIcon(icon);
            if (_pointerInside)
            {
                _showedTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildAmmoSlotTooltip(record, null);
            }
        }
        
        public void SetAmmoIcon(Sprite icon)
        {
            AmmoIcon.sprite = icon;
            AmmoIcon.SetNativeSize();
            // The native size is multiplied by 100 in both axes. For example, a 0.4 by 0.2 native
            // size becomes 40 by 20.
            AmmoIcon.rectTransform.sizeDelta *= 100f;
        }
        
        public void CompactView(bool val)
        {
            Count.gameObject.SetActive(!val);
        }

        /// <summary>
        /// A disabled or destroyed slot still hides its tooltip. A null event is passed because
        /// OnPointerExit never reads it.
        /// </summary>
        void OnDisable()
        {
            _pointerInside = false;
            if (_showedTooltip)
            {
                OnPointerExit(null);
            }
        }
        
        private void OnPointerClick(CommonButton btn, int clickCount)
        {
            OnClicked(this);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            _pointerInside = true;
            _showedTooltip = true;
            SingletonMonoBehaviour<TooltipFactory>.Instance.BuildAmmoSlotTooltip(_record, _overrideRecord);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_showedTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
            _pointerInside = false;
            _showedTooltip = false;
        }
    }
}
