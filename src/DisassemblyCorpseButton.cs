/*
 * A corpse-screen button that raises OnClicked and plays a click sound when clicked or confirmed
 * through navigation. On hover or selection it swaps to the active sprites and shows a localized
 * tooltip whose key depends on the active corpse page. Navigation Select, Diselect and
 * EvaluateConfirm reuse the pointer handlers with null event data. `_createdTooltip` records
 * whether this button showed the shared simple tooltip, so the tooltip is shown once per hover and
 * hidden only when it was shown.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class DisassemblyCorpseButton : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private Image _background;
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Image _selectedBorder;
        
        [SerializeField]
        private Sprite _inactiveBgSprite;
        [SerializeField]
        private Sprite _activeBgSprite;
        
        [SerializeField]
        private Sprite _inactiveIconSprite;
        [SerializeField]
        private Sprite _activeIconSprite;

        private const string ITEMS_DISASSEMBLY = "ui.label.disassemble_corpse_items";
        private const string BODY_PARTS_DISASSEMBLY = "ui.label.amputate_corpse_slots";

        /// <summary>
        /// True while this button's tooltip is showing. Refresh and click reset it so the next
        /// hover shows the tooltip again.
        /// </summary>
        private bool _createdTooltip;
        private CorpseInspectWindow.ActiveCorpseScreenPage _activeCorpseScreenPage;
        
        /// <summary>
        /// Starts as an empty delegate so it can be invoked without a null check when nothing is
        /// subscribed.
        /// </summary>
        public event Action OnClicked = () => { };

        public override void Select()
        {
            _selectedBorder.gameObject.SetActive(true);
            // Null event data is fine here, because the pointer handlers never read it.
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _selectedBorder.gameObject.SetActive(false);
            OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        /// <summary>
        /// Deactivates the whole button when disassembly is not possible. It also stores the page
        /// that decides the tooltip key and clears any tooltip and hover visuals.
        /// </summary>
        public void Refresh(bool canDisassembly, CorpseInspectWindow.ActiveCorpseScreenPage activeCorpseScreenPage)
        {
            gameObject.SetActive(canDisassembly);

            _activeCorpseScreenPage = activeCorpseScreenPage;
            _createdTooltip = false;
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
            SetSelectedVisual(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            OnClicked();
            // The pointer is usually still inside after a click, but the tooltip stays hidden
            // until the next pointer enter.
            _createdTooltip = false;
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            SetSelectedVisual(true);
            if (!_createdTooltip)
            {
                _createdTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(Localization.Get(TooltipText()));
            }
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            SetSelectedVisual(false);
            
            if (_createdTooltip)
            {
                _createdTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
            }
        }
        
        private void SetSelectedVisual(bool value)
        {
            if (value)
            {
                _icon.sprite = _activeIconSprite;
                _background.sprite = _activeBgSprite;
            }
            else
            {
                _icon.sprite = _inactiveIconSprite;
                _background.sprite = _inactiveBgSprite;
            }
        }
        
        private string TooltipText()
        {
            // Every page except BodyParts uses the items label.
            return _activeCorpseScreenPage != CorpseInspectWindow.ActiveCorpseScreenPage.BodyParts
                ? ITEMS_DISASSEMBLY
                : BODY_PARTS_DISASSEMBLY;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Resets the sprites and hides this button's tooltip if it is disabled mid-hover or by
            // Refresh.
            OnPointerExit(null);
        }
    }
}
