/*
 * Shows whether a mercenary has a class, using sprite pairs for the "class" and "no class" cases.
 * Hover or selection shows a border and a text tooltip, which gives the localized class name or a
 * "no class" label. Click and confirm both raise OnClicked. Disabling the icon clears the
 * mercenary and hides the tooltip.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MercenaryClassIcon: Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public event Action OnClicked = () => { };

        [SerializeField] private Image _icon;
        [SerializeField] private Image _background;
        [SerializeField] private Image _selectionBorder;
        [SerializeField] private Sprite _normalSprite;
        [SerializeField] private Sprite _noClassSprite;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _noClassBgSprite;

        private Mercenary _mercenary;
        private bool _createdTooltip;
        private bool _interactable = true;
        public override bool IsInteractable => _interactable;

        public void Initialize(Mercenary mercenary)
        {
            _mercenary = mercenary;
            // A class counts only when MercClassId is neither null nor empty. A null mercenary
            // counts as having no class.
            var hasClass = mercenary != null && string.IsNullOrEmpty(mercenary.MercClassId) == false;
            _icon.sprite = hasClass ? _normalSprite : _noClassSprite;
            _background.sprite = hasClass ? _normalBgSprite : _noClassBgSprite;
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
                // Re-evaluated from the current mercenary at hover time.
                var hasClass = _mercenary != null && !string.IsNullOrEmpty(_mercenary.MercClassId);
                _createdTooltip = true;
                if (hasClass)
                {
                    // The class name key has the form "class.<id>.name".
                    var classNameLoc = Localization.Get("class." + _mercenary.MercClassId + ".name");
                    TooltipFactory.Instance.ShowSimpleTextTooltip(classNameLoc);
                }
                else
                {
                    TooltipFactory.Instance.ShowSimpleTextTooltip(Localization.Get("ui.label.noclass"));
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
            // The mercenary is cleared, so a hover before the next Initialize shows the "no class"
            // label.
            _mercenary = null;
            OnPointerExit(null);
        }
    }
}
