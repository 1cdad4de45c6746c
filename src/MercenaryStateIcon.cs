/*
 * Shows a mercenary's cloning, healing or training state as an icon whose filled copy grows with
 * the progress of that process. On hover or navigation selection it shows a tooltip with the state
 * name and the remaining time. Initialize stores the mercenary and the clock that the hover
 * handler later reads. OnDisable hides any tooltip and drops both references.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MercenaryStateIcon : Navigable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _filledIcon;
        [SerializeField] private Image _selectionBorder;
        [SerializeField] private Sprite _cloningSprite;
        [SerializeField] private Sprite _cloningFilledSprite;
        [SerializeField] private Sprite _healingSprite;
        [SerializeField] private Sprite _healingFilledSprite;
        [SerializeField] private Sprite _trainingSprite;
        [SerializeField] private Sprite _trainingFilledSprite;

        /// <summary>
        /// Starts true; the owning panel switches it with SetInteractable according to its mode.
        /// </summary>
        private bool _interactable = true;
        private Mercenary _mercenary;
        private SpaceTime _spaceTime;
        /// <summary>
        /// Tracks whether this icon opened the shared simple-text tooltip. Exit then hides only a
        /// tooltip this icon showed, and repeated enter calls do not open it twice.
        /// </summary>
        private bool _createdTooltip;

        public override bool IsInteractable => _interactable;

        public void Initialize(SpaceTime spaceTime, Mercenary mercenary)
        {
            _mercenary = mercenary;
            _spaceTime = spaceTime;

            // State None matches no case and leaves the previous sprites in place.
            switch (mercenary.State)
            {
                case MercenaryState.Cloning:
                    _icon.sprite = _cloningSprite;
                    _filledIcon.sprite = _cloningFilledSprite;
                    break;
                case MercenaryState.Healing:
                    _icon.sprite = _healingSprite;
                    _filledIcon.sprite = _healingFilledSprite;
                    break;
                case MercenaryState.Training:
                    _icon.sprite = _trainingSprite;
                    _filledIcon.sprite = _trainingFilledSprite;
                    break;
            }

            if (mercenary.State != MercenaryState.None)
            {
                // Progress is the elapsed share of the state's duration. For a state running from
                // minute 0 to minute 600, at minute 150 the remaining 450 over a total of 600
                // gives a fill of 1 - 0.75 = 0.25.
                var spendTime = mercenary.StateEndTime - spaceTime.Time;
                var totalTime = mercenary.StateEndTime - mercenary.StateStartTime;
                var filled = 1 - (spendTime.TotalMinutes / totalTime.TotalMinutes);

                _filledIcon.fillAmount = (float) filled;
            }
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

        public void OnPointerEnter(PointerEventData eventData)
        {
            _selectionBorder.gameObject.SetActive(true);

            // The selection border shows for any state, but a mercenary with no running state gets
            // no tooltip.
            if (_mercenary.State == MercenaryState.None)
            {
                return;
            }

            if (!_createdTooltip)
            {
                var stateKey = string.Empty;
                switch (_mercenary.State)
                {
                    case MercenaryState.Cloning:
                        stateKey = "ui.label.cloning";
                        break;
                    case MercenaryState.Healing:
                        stateKey = "ui.label.healing";
                        break;
                    case MercenaryState.Training:
                        stateKey = "ui.label.training";
                        break;
                }

                _createdTooltip = true;
                // Remaining time is computed from the stored SpaceTime when the pointer enters,
                // not in Initialize, so it is current each time the tooltip opens.
                var spendTime = FormatHelper.ToLocalizedDaysAndHours(_mercenary.StateEndTime - _spaceTime.Time);
                var text = Localization.Get(stateKey) + System.Environment.NewLine +
                           FormatHelper.WrapInColor(spendTime, Colors.White);

                TooltipFactory.Instance.ShowSimpleTextTooltip(text);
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

            // Reusing the exit handler hides the border and any open tooltip before the references
            // are cleared.
            OnPointerExit(null);
            _mercenary = null;
            _spaceTime = null;
        }
    }
}
