/*
 * Shows the total item weight of a mercenary and, while hovered or focused by navigation, shows an
 * inventory weight tooltip and the hover background. Initialize must run before the tooltip
 * appears, because the tooltip is built from the stored mercenary. Disabling clears the mercenary
 * and hides any tooltip this panel opened.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN {
    public class InventoryWeightPanel : Navigable, IPointerEnterHandler, IPointerExitHandler {
        [SerializeField]
        private Image _bg = default!;
        [SerializeField]
        private TextMeshProUGUI _weightValue = default!;
        [SerializeField]
        private Sprite _normalBg = default!;
        [SerializeField]
        private Sprite _hoverBg = default!;

        private Mercenary _mercenary = default!;
        /// <summary>
        /// Records whether this panel opened the tooltip, so the tooltip is built once per hover
        /// and HideTooltip is called only for a tooltip this panel created.
        /// </summary>
        private bool _createdTooltip;

        public void Initialize(Mercenary merc) {
            _mercenary = merc;
            _weightValue.text = FormatHelper.ToWeight(merc.CreatureData.GetItemsWeight());
        }

        /// <summary>
        /// Navigation focus reuses the pointer handlers, so focus and hover behave the same way.
        /// </summary>
        public override void Select() {
            OnPointerEnter(null);
        }

        public override void Diselect() {
            OnPointerExit(null);
        }

        protected override void OnDisable() {
            base.OnDisable();

            _mercenary = null!;
            SetTooltip(false);
            _bg.sprite = _normalBg;
        }

        public void SetTooltip(bool visible) {
            if(visible && !_createdTooltip) {
                _createdTooltip = true;
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildInventoryWeightTooltip(_mercenary);
            }

            if(!visible && _createdTooltip) {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
                _createdTooltip = false;
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            SetTooltip(true);
            _bg.sprite = _hoverBg;
        }

        public void OnPointerExit(PointerEventData eventData) {
            SetTooltip(false);
            _bg.sprite = _normalBg;
        }
    }
}
