/*
 * Shows a mercenary's augmentations and implants as a selectable icon. Initialize picks the sprite
 * and stores the installed augment and implant counts, and the hover tooltip uses those stored
 * counts. Hover or selection shows a border and either two count lines or a "no implants" label.
 * Click and confirm raise OnClicked, and disabling the icon clears the mercenary and hides the
 * tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MercenaryImplantsIcon: Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public event Action OnClicked = () => { };

        [SerializeField] private Image _icon;
        [SerializeField] private Image _background;
        [SerializeField] private Image _selectionBorder;
        [SerializeField] private Sprite _normalSprite;
        [SerializeField] private Sprite _noImplantsSprite;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _noImplantsBgSprite;

        private Mercenary _mercenary;
        private bool _createdTooltip = false;
        private bool _interactable = true;
        /// <summary>
        /// Counts stored by Initialize; hover reads these and does not query the mercenary again.
        /// </summary>
        private int _installedImplants;
        private int _installedAugments;
        public override bool IsInteractable => _interactable;

        public void Initialize(Mercenary mercenary)
        {
            _mercenary = mercenary;
            // Requires a non-null mercenary, because CreatureData is read directly. A non-empty
            // augmentation map, or any installed implant, selects the normal sprites.
            var hasImplants = mercenary.CreatureData.AugmentationMap.Count > 0 || AugmentationSystem.HasAnyInstalledImplants(mercenary.CreatureData);
            _icon.sprite = hasImplants ? _normalSprite : _noImplantsSprite;
            _background.sprite = hasImplants ? _normalBgSprite : _noImplantsBgSprite;
            _installedImplants = AugmentationSystem.GetInstalledImplantCount(mercenary.CreatureData);
            _installedAugments = AugmentationSystem.GetInstalledAugmentCount(mercenary.CreatureData);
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
                _createdTooltip = true;
                // Both lines are shown when either count is above zero. For example, 2 augments
                // and 0 implants shows "2" on the augment line and "0" on the implant line.
                if(_installedImplants > 0 || _installedAugments > 0)
                {
                    var augmentCountLine = FormatHelper.SafeFormat(Localization.Get("ui.label.installed_augments"), _installedAugments);
                    var implantCountLine = FormatHelper.SafeFormat(Localization.Get("ui.label.installed_implants"), _installedImplants);

                    // The augment line comes first, followed by a newline and then the implant
                    // line.
                    TooltipFactory.Instance.ShowSimpleTextTooltip(augmentCountLine + Environment.NewLine + implantCountLine);
                }
                else
                {
                    TooltipFactory.Instance.ShowSimpleTextTooltip(Localization.Get("ui.label.no_implants"));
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
            // The stored counts stay until the next Initialize; only the mercenary reference is
            // cleared.
            _mercenary = null;
            OnPointerExit(null);
        }
    }
}
