/*
 * Shows a mercenary's backpack as a selectable icon, choosing a sprite by whether the inventory
 * holds anything. Hover or selection shows a border and a text tooltip, which gives the equipment
 * weight or a "no items" label. Click and confirm both raise OnClicked. Disabling the icon clears
 * the mercenary and hides the tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MercenaryBackpackIcon: Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public event Action OnClicked = () => { };

        [SerializeField] private Image _icon;
        [SerializeField] private Image _background;
        [SerializeField] private Image _selectionBorder;
        [SerializeField] private Sprite _normalSprite;
        [SerializeField] private Sprite _noItemsSprite;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _noItemsBgSprite;

        private Mercenary _mercenary;
        private bool _createdTooltip = false;
        private bool _interactable = true;
        /// <summary>
        /// Reports the flag set through SetInteractable, which is true by default.
        /// </summary>
        public override bool IsInteractable => _interactable;

        public void Initialize(Mercenary mercenary)
        {
            _mercenary = mercenary;
            // A null mercenary counts as having no items.
            var hasItems = mercenary != null && mercenary.CreatureData.Inventory.Empty == false;
            _icon.sprite = hasItems ? _normalSprite : _noItemsSprite;
            _background.sprite = hasItems ? _normalBgSprite : _noItemsBgSprite;
        }

        public void SetInteractable(bool interactable)
        {
            _interactable = interactable;
        }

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

        public void OnPointerClick(PointerEventData eventData)
        {
            OnClicked();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _selectionBorder.gameObject.SetActive(true);
            if (_createdTooltip == false)
            {
                // Recomputed from the current inventory instead of reusing the value from
                // Initialize. A null mercenary falls into the "no items" branch.
                var hasItems = _mercenary != null && _mercenary.CreatureData.Inventory.Empty == false;
                _createdTooltip = true;
                if (hasItems)
                {
                    // The localized caption is lowercased, its first letter is uppercased, and the
                    // formatted total item weight is appended after a space.
                    var header = FormatHelper.FirstLetterToUpperCase(Localization.Get("ui.caption.equipmentweight").ToLower()) + " " + FormatHelper.ToWeight(_mercenary.CreatureData.GetItemsWeight());
                    TooltipFactory.Instance.ShowSimpleTextTooltip(header);
                }
                else
                {
                    TooltipFactory.Instance.ShowSimpleTextTooltip(Localization.Get("ui.label.no_items"));
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _selectionBorder.gameObject.SetActive(false);
            if (_createdTooltip)
            {
                _createdTooltip = false;
                TooltipFactory.Instance.HideSimpleTextTooltip();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // The mercenary is cleared, so a hover before the next Initialize shows the "no items"
            // tooltip.
            _mercenary = null;
            OnPointerExit(null);
        }
    }
}
