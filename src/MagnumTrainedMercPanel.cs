/*
 * Shows a mercenary in training with its talent perk icon, the time left and a progress bar. Its
 * cancel button raises Canceled with that mercenary. Navigation is forwarded to the cancel button,
 * and the panel also shows the mercenary tooltip while it is selected. The tooltip is guarded by a
 * flag, and it is hidden on exit or on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    using System;
    using TMPro;
    using UnityEngine.UI;

    public class MagnumTrainedMercPanel : Navigable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _caption;
        [SerializeField] private Image _progressBar;
        [SerializeField] private CommonButton _cancelButton;

        /// <summary>
        /// Starts as a no-op delegate, so cancelling with no handler attached does nothing.
        /// </summary>
        public Action<Mercenary> Canceled = m => { };

        private Mercenary _mercenary;
        private bool _createdTooltip;

        public override void Select()
        {
            _cancelButton.Select();
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _cancelButton.Diselect();
            OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            _cancelButton.EvaluateConfirm();
        }

        /// <summary>
        /// Returns the cancel button's edge point, so directional navigation aims at the button
        /// rather than the whole panel.
        /// </summary>
        public override Vector3 GetPointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            return _cancelButton.GetPointOnRectEdge(rect, dir);
        }

        public void Initialize(SpaceTime spaceTime, Mercenary mercenary)
        {
            _mercenary = mercenary;
            var perk = Data.Perks.GetRecord(mercenary.CreatureData.TalentPerk.PerkId);
            _icon.sprite = ((PerkDescriptor) perk.ContentDescriptor).Icon;
            UIHelper.SetNativeSizeX100(_icon);
            // Example: the state runs from hour 0 to hour 10 and the current time is hour 4. That
            // leaves 6 hours, against a total of 10, so progress is 1 − 0.6 = 0.4. The bar is 40%
            // full and the caption shows 6 hours.
            var time = mercenary.StateEndTime - spaceTime.Time;
            var totalTime = mercenary.StateEndTime - mercenary.StateStartTime;
            var progress = 1 - time.TotalMinutes / totalTime.TotalMinutes;
            _caption.text = FormatHelper.ToLocalizedDaysAndHours(time.TotalHours);
            Localization.ActualizeFontAndSize(_caption, TextContext.ButtonCaption);
            _progressBar.fillAmount = (float) progress;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_createdTooltip == false)
            {
                _createdTooltip = true;
                // The profile record is looked up by the mercenary's ProfileId, not by any id
                // stored on the panel.
                TooltipFactory.Instance.BuildMercenaryTooltip(_mercenary, Data.MercenaryProfiles.GetRecord(_mercenary.ProfileId));
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                _createdTooltip = false;
                TooltipFactory.Instance.HideTooltip();
            }
        }

        private void Awake()
        {
            _cancelButton.OnClick += CancelButtonOnClick;
        }

        /// <summary>
        /// Hides the tooltip if this panel opened it, so disabling the panel during a hover leaves
        /// nothing on screen.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            OnPointerExit(null);
        }

        private void CancelButtonOnClick(CommonButton arg1, int arg2)
        {
            Canceled(_mercenary);
        }
    }
}
