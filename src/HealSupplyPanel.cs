/*
 * Shows one heal-supply entry with an item's localized name, count and icon. Hovering, or
 * selecting it through navigation, lights the border and opens the item's tooltip. Clicking, or
 * confirming through navigation, switches to the apply-mode background and passes the item id to
 * the listener. The Navigable overrides call the pointer handlers with null event data, so the
 * handlers must not read it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class HealSupplyPanel : Navigable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField]
        private Image _itemIcon;

        [SerializeField]
        private Image _borderImage;

        [SerializeField]
        private Image _background;

        [SerializeField]
        private TextMeshProUGUI _itemCaption;

        [SerializeField]
        private TextMeshProUGUI _itemCount;

        [SerializeField]
        private Sprite _normalBackgroundSprite;

        [SerializeField]
        private Sprite _applyMedBackgroundSprite;

        private IHealSupplyListener _listener;
        private string _itemId;
        private BasePickupItem _firstItem;
        private bool _createdTooltip;

        public override void Select()
        {
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        /// <summary>
        /// items must contain at least one item; the first one supplies the icon and tooltip. The
        /// count shown is actualCount, not items.Count.
        /// </summary>
        public void Initialize(IHealSupplyListener listener, string itemId, List<BasePickupItem> items, int actualCount)
        {
            _listener = listener;
            _itemId = itemId;
            _firstItem = items[0];

            // Builds a localization key of the form "item.<id>.name".
            string name = "item." + itemId + ".name";
            string text = FormatHelper.FirstLetterToUpperCase(Localization.Get(name));
            text = FormatHelper.ColorFirstLetter(text, Colors.White);
            _itemCaption.text = text;
            Localization.ActualizeFontAndSize(_itemCaption);

            _itemCount.text = actualCount.ToString();

            _itemIcon.sprite = ItemFactory.Instance.ResolveIcon(items[0].View<ItemContentDescriptor>(), 1);
            _itemIcon.SetNativeSizeX100();

            // Resets the background so a reused panel does not keep the apply-mode look.
            _background.sprite = _normalBackgroundSprite;
        }

        public void ExitApplyMode()
        {
            _background.sprite = _normalBackgroundSprite;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _borderImage.enabled = true;

            // The flag pairs each enter with one exit, so a second enter does not build the
            // tooltip again and an exit only hides a tooltip this panel opened.
            if (!_createdTooltip)
            {
                _createdTooltip = true;
                TooltipFactory.Instance.BuildItemTooltip(_firstItem);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _borderImage.enabled = false;

            if (_createdTooltip)
            {
                _createdTooltip = false;
                TooltipFactory.Instance.HideTooltip();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The apply-mode background stays until ExitApplyMode or the next Initialize.
            _background.sprite = _applyMedBackgroundSprite;
            _listener.OnApplySupply(this, _itemId);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _listener = null;
            _firstItem = null;
            // Turns off the border and hides a tooltip left open by a hover or selection when the
            // panel is disabled.
            OnPointerExit(null);
        }
    }
}
