/*
 * Fast-access icon for one department. Initialize stores the department and whether its perk is
 * bought, then RefreshVisual sets the tooltip, the normal or locked icon, the shadow, the cooldown
 * fade and the panel's resting sibling position. Hover or navigation selection moves the panel to
 * the top of the draw order, shows the border and hides the shadow; leaving reverses this.
 * Clicking an active and available department runs its action and then repaints.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class MagnumPerkFastAccessPanel : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISnapTooltipToRightCorner
    {
        [SerializeField] private Image _icon;
        [SerializeField] private Image _hoverBorder;
        [SerializeField] private Image _shadow;
        [SerializeField] private GameObject _cooldownFade;
        [SerializeField] private MagnumPerkTooltipHandler _magnumPerkTooltipHandler;
        /// <summary>
        /// Resting position in the parent, restored whenever hover ends or the panel is repainted.
        /// </summary>
        [SerializeField] private int _defaultSiblingIndex;

        /// <summary>
        /// Set only by Initialize, so RefreshVisual keeps using the purchase state from that call.
        /// </summary>
        private bool _isPerkPurchased;
        private MagnumDepartment _department;

        public override bool IsInteractable => _department.IsAvailableAtTheMoment;

        public override void Select()
        {
            OnPointerEnter(null);
            _magnumPerkTooltipHandler.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
            _magnumPerkTooltipHandler.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        public void Initialize(MagnumDepartment magnumDepartment, bool isPerkPurchased)
        {
            _isPerkPurchased = isPerkPurchased;
            _department = magnumDepartment;
            _hoverBorder.gameObject.SetActive(false);

            RefreshVisual();
        }

        public void RefreshVisual()
        {
            // The perk record is found by the department record's id, and its descriptor must be a
            // MagnumPerkDescriptor, otherwise the cast throws.
            var record = Data.MagnumPerks.GetRecord(_department.Record.Id, true);
            var descriptor = (MagnumPerkDescriptor)record.ContentDescriptor;
            var isUnavailable = !_department.IsAvailableAtTheMoment;

            _magnumPerkTooltipHandler.Initialize(
                Data.MagnumPerks.GetRecord(record.Id, true),
                _isPerkPurchased,
                false,
                false);

            _icon.sprite = isUnavailable ? descriptor.FastActionLockedIcon : descriptor.FastActionIcon;

            if (_shadow != null)
            {
                // The shadow is optional; every use of it checks for null.
                _shadow.gameObject.SetActive(true);
            }

            // Repainting also puts the panel back at its resting position, even while it is
            // hovered.
            transform.SetSiblingIndex(_defaultSiblingIndex);

            // Recomputed on every repaint, so the fade shows the cooldown as it is after a click.
            _cooldownFade.gameObject.SetActive(_department.IsOnCooldown());
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_department.IsActiveDepartment() || !_department.IsAvailableAtTheMoment)
            {
                return;
            }

            // A false result means the department did not apply the action, which plays the
            // empty-attack sound. The panel repaints either way.
            if (!_department.InvokeRequestAction())
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
            }

            RefreshVisual();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Drawing last lets the hover border sit over neighbouring panels.
            transform.SetAsLastSibling();
            _hoverBorder.gameObject.SetActive(true);
            if (_shadow != null)
            {
                _shadow.gameObject.SetActive(false);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            transform.SetSiblingIndex(_defaultSiblingIndex);

            if (_shadow != null)
            {
                _shadow.gameObject.SetActive(true);
            }

            _hoverBorder.gameObject.SetActive(false);
        }

    }
}
