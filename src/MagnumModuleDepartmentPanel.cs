/*
 * Panel for one department of a module. Initialize stores the progression and department, paints
 * the panel, and repaints it on every PerksUpdated until disabled. A department counts as active
 * only when IsActiveDepartment() is true and it is available now. Active panels show the
 * department icon, a white name and a yellow description. Inactive ones show a placeholder or
 * locked icon with red and light-red text. Clicking asks the department to run its action and
 * plays an empty-attack sound when the action is not applied.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumModuleDepartmentPanel : Navigable, IPointerClickHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private CommonHover _hover;
        [SerializeField] private TMPro.TextMeshProUGUI _caption;
        [SerializeField] private TMPro.TextMeshProUGUI _desc;
        [SerializeField] private Sprite _noDepartmentSprite;
        [SerializeField] private MagnumPerkTooltipHandler _magnumPerkTooltipHandler;

        private MagnumDepartment _magnumDepartment;
        private MagnumProgression _magnumSpaceship;

        /// <summary>
        /// Navigation skips this panel unless the department is both active and available now.
        /// </summary>
        public override bool IsInteractable => _magnumDepartment.IsActiveDepartment() && _magnumDepartment.IsAvailableAtTheMoment;

        public override void Select()
        {
            _magnumPerkTooltipHandler.OnPointerEnter(null);
            _hover.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _magnumPerkTooltipHandler.OnPointerExit(null);
            _hover.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        public void Initialize(MagnumProgression magnumSpaceship, MagnumDepartment magnumDepartment)
        {
            _magnumSpaceship = magnumSpaceship;
            _magnumDepartment = magnumDepartment;

            RefreshVisual();

            // Subscribes after the first paint; OnDisable removes the handler. Initialize must run
            // before the panel is disabled, because OnDisable reads _magnumSpaceship.
            _magnumSpaceship.PerksUpdated += RefreshVisual;
        }

        public void RefreshVisual()
        {
            var isActiveDepartment = _magnumDepartment.IsActiveDepartment() && _magnumDepartment.IsAvailableAtTheMoment;

            // The tooltip is rebuilt on each refresh, so the purchased flag follows the
            // progression's current state.
            _magnumPerkTooltipHandler.Initialize(
                _magnumDepartment.Record,
                _magnumSpaceship.IsPerkPurchased(_magnumDepartment.Record.Id),
                false,
                false);

            // Inactive panels get no hover effect and no tooltip.
            _hover.enabled = isActiveDepartment;
            _magnumPerkTooltipHandler.enabled = isActiveDepartment;

            if (isActiveDepartment)
            {
                _icon.sprite = _magnumDepartment.Descriptor.Icon;
                // The name key is built from the record id. For example, id "shield" gives
                // "mgperk.shield.name".
                _caption.text = FormatHelper.WrapInColor(Localization.Get("mgperk." + _magnumDepartment.Record.Id + ".name"), Colors.White);
                _desc.text = FormatHelper.WrapInColor(FormatHelper.FirstLetterToUpperCase(_magnumDepartment.GetDescription()), Colors.Yellow);
            }
            else
            {
                // An available but inactive department shows the empty-slot sprite and the "no
                // device" text. An unavailable one shows its locked icon and the "not available"
                // text.
                _icon.sprite = _magnumDepartment.IsAvailableAtTheMoment ? _noDepartmentSprite : _magnumDepartment.Descriptor.LockedIcon;
                _caption.text = FormatHelper.WrapInColor(Localization.Get("mgperk." + _magnumDepartment.Record.Id + ".name"), Colors.LightRed);
                _desc.text = FormatHelper.WrapInColor(FormatHelper.FirstLetterToUpperCase(Localization.Get(_magnumDepartment.IsAvailableAtTheMoment ? "ui.label.no_device" : "ui.label.not_available")), Colors.Red);
            }

            // Text was replaced above, so the font and size are applied again for the current
            // language.
            Localization.ActualizeFontAndSize(_caption, TextContext.None);
            Localization.ActualizeFontAndSize(_desc, TextContext.None);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // This check does not look at IsAvailableAtTheMoment. Navigation is gated by
            // IsInteractable, but a pointer click on an active yet unavailable department still
            // reaches the action.
            if (_magnumDepartment.IsActiveDepartment() == false)
            {
                return;
            }

            var isActionApplied = _magnumDepartment.InvokeRequestAction();
            // The description is repainted from the department's state after the action, so it
            // turns red if the action left the department inactive.
            _desc.text = FormatHelper.WrapInColor(FormatHelper.FirstLetterToUpperCase(_magnumDepartment.GetDescription()), _magnumDepartment.IsActiveDepartment() ? Colors.Yellow : Colors.Red);
            if (!isActionApplied)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _magnumSpaceship.PerksUpdated -= RefreshVisual;
        }
    }
}
