/*
 * Shows a shared simple text tooltip while the pointer is over this element, and hides it on exit
 * or when the element is disabled. The IsShowedTooltip flag lets enter and exit act once each, so
 * repeated events neither show it twice nor hide a tooltip this handler did not show.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class HintTooltipHandler : UnityEngine.MonoBehaviour, ITooltipHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public bool IsShowedTooltip { get; private set; }
        [UnityEngine.SerializeField] private string _tagToShow;
        /// <summary>
        /// When true, the tag is shown as it is instead of passed through Localization.Get.
        /// </summary>
        [UnityEngine.SerializeField] private bool _rawValue = false;

        [UnityEngine.SerializeField]
        private Image _selectedBorder;

        public void SetTag(string tag)
        {
            _tagToShow = tag;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {        
            if (IsShowedTooltip == false)
            {
                IsShowedTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(_rawValue ? _tagToShow : Localization.Get(_tagToShow));
            }

            if (_selectedBorder != null)
                _selectedBorder.gameObject.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (IsShowedTooltip == true)
            {
                IsShowedTooltip = false;
                // Hiding is skipped when no factory instance exists.
                if (SingletonMonoBehaviour<TooltipFactory>.Instance != null)
                    SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
            }

            if (_selectedBorder != null)
                _selectedBorder.gameObject.SetActive(false);
        }

        private void OnDisable()
        {
            // Runs the exit path with a null event, which that path never reads, so disabling the
            // element also hides its tooltip and border.
            OnPointerExit(null);
        }

    }
}
