/*
 * Perk icon button whose state is set from outside. Initialize puts it in the normal state,
 * MakeInactive dims it and blocks clicks, and MakeActive shows a yellow border. Hover or
 * navigation selection builds a perk tooltip at most once until the pointer leaves or the button
 * is disabled. Pointer clicks and navigation confirm both raise Clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumPerkParameterModifyButton : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _border;
        [SerializeField] private Image _icon;
        [SerializeField] private Sprite _borderNormalSp;
        [SerializeField] private Sprite _borderInactiveSp;
        [SerializeField] private Sprite _borderYellowSp;
        [SerializeField] private CommonHover _hover;

        /// <summary>
        /// Tracks whether this button built the tooltip that is currently shown. Exit calls
        /// HideTooltip only when it did, and repeated enters build just one tooltip.
        /// </summary>
        private bool _createdTooltip;
        private bool _interactable;
        private string _perkId;

        public event System.Action Clicked = () => { };

        public override bool IsInteractable => _interactable;

        public override void Select()
        {
            OnPointerEnter(null);
            _hover.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
            _hover.OnPointerExit(null);
        }

        /// <summary>
        /// Raises Clicked directly, without the _interactable check or the click sound that
        /// OnPointerClick applies.
        /// </summary>
        public override void EvaluateConfirm()
        {
            Clicked();
        }

        /// <summary>
        /// Resets every state field, so a reused button shows no leftover inactive or yellow state.
        /// </summary>
        public void Initialize(string perkId)
        {
            _perkId = perkId;
            _interactable = true;
            // The perk's ContentDescriptor must be a PerkDescriptor, otherwise the cast below
            // throws.
            var record = Data.Perks.GetRecord(perkId, true);
            var descriptor = (PerkDescriptor)record.ContentDescriptor;

            SetIconColor(1f);
            _icon.sprite = descriptor.Icon;
            UIHelper.SetNativeSizeX100(_icon);
            _border.sprite = _borderNormalSp;

            _hover.enabled = true;
        }

        public void MakeInactive()
        {
            // Icon alpha 0.65 marks the inactive state; the other states use alpha 1.
            SetIconColor(0.65f);
            _border.sprite = _borderInactiveSp;
            _interactable = false;
            _hover.enabled = false;
        }

        public void MakeActive()
        {
            _border.sprite = _borderYellowSp;
            SetIconColor(1f);
            _interactable = true;
            // The hover effect is turned off in the highlighted state as well as the inactive one;
            // only Initialize turns it back on.
            _hover.enabled = false;
        }

        /// <summary>
        /// Changes only the alpha channel and keeps the icon's existing tint.
        /// </summary>
        private void SetIconColor(float a)
        {
            var oldColor = _icon.color;
            oldColor.a = a;
            _icon.color = oldColor;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_interactable)
            {
                return;
            }

            Clicked();

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!_createdTooltip)
            {
                _createdTooltip = true;
                // The tooltip is built from the perk record alone, with PerkTooltipMode.Normal; no
                // other context is passed.
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildPerkTooltip(Data.Perks.GetRecord(_perkId, true), null, PerkTooltipMode.Normal, 0);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                _createdTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Hides a tooltip left open when the button is disabled while hovered.
            OnPointerExit(null);
        }
    }
}
