/*
 * Empty project slot that reacts to both mouse and keyboard or gamepad navigation. Navigation
 * selection and confirm are routed into the same hover and click handlers, with null event data. A
 * click plays the button sound and raises ActionSlotClicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MELLAFEN
{
    public class MagnumEmptyProjectPanel : Navigable, IPointerClickHandler
    {
        [SerializeField] private CommonHover _hover;

        /// <summary>
        /// Starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event System.Action ActionSlotClicked = () => { };

        public override void Select()
        {
            _hover.OnPointerEnter(null);
        }

        public override void Diselect()
        {
            _hover.OnPointerExit(null);
        }

        public override void EvaluateConfirm()
        {
            OnPointerClick(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            ActionSlotClicked();
        }
    }
}
