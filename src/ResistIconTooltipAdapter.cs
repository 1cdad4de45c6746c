/*
 * Wraps a ResistIcon with extra labels for tooltips: a value label, the equipped item's value and
 * a colored arrow comparing the two. The list overload initializes the icon and rounds the current
 * and equipped percents for the key. It then picks Higher, Lower or None and styles the arrow and
 * value color to match. The float overload labels only negative values. OnDisable resets the
 * color, the padding and the extra labels, so a reused adapter starts from the default look.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ResistIconTooltipAdapter : MonoBehaviour
    {
        [SerializeField] private ResistIcon _resistIcon;
        [SerializeField] private Image _deltaArrow;
        [SerializeField] private TextMeshProUGUI _value;
        [SerializeField] private TextMeshProUGUI _equippedValue;
        [SerializeField] private Sprite _redArrowSprite;
        [SerializeField] private Sprite _greenArrowSprite;
        [SerializeField] private HorizontalLayoutGroup _horLayoutGroup;

        /// <summary>
        /// True once the list overload has shown the equipped value, until OnDisable hides it.
        /// </summary>
        public bool IsEquippedValueShowing => _equippedValue.gameObject.activeSelf;

        public void Initialize(string resist, List<DmgResist> currentResists, List<string> immunities = null,
            List<DmgResist> equippedResists = null)
        {
            var comparisonType = TooltipProperty.ComprasionType.None;
            _resistIcon.Initialize(resist, currentResists, immunities);
            // Without equipped resistances there is nothing to compare, so the type stays None and
            // the arrow is hidden below.
            if (equippedResists != null)
            {
                int current = Mathf.RoundToInt(currentResists.FirstOrDefault(r => r.damage == resist).resistPercent);
                int equipped = Mathf.RoundToInt(equippedResists.FirstOrDefault(r => r.damage == resist).resistPercent);

                // Example: current 20 against equipped 35 gives Lower, a red arrow and a light red
                // value; 35 against 20 gives Higher and green.
                if (current < equipped)
                {
                    comparisonType = TooltipProperty.ComprasionType.Lower;
                }
                else if (current > equipped)
                {
                    comparisonType = TooltipProperty.ComprasionType.Higher;
                }

                _equippedValue.text = equipped.ToString();
                // Hidden only when both values round to zero.
                _equippedValue.gameObject.SetActive(equipped != 0 || current != 0);
                // The icon hides its own count at zero. So when equipped has a value and the
                // current one is 0, this label shows "0" and the drop stays visible.
                if (equipped != 0 && current == 0)
                {
                    _value.enabled = true;
                    _value.text = "0";
                }
                else
                {
                    _value.enabled = false;
                }
            }
            else
            {
                _equippedValue.gameObject.SetActive(false);
            }

            switch (comparisonType)
            {
                case TooltipProperty.ComprasionType.Higher:
                    _deltaArrow.gameObject.SetActive(true);
                    _deltaArrow.sprite = _greenArrowSprite;
                    _value.color = Colors.Green;
                    break;
                case TooltipProperty.ComprasionType.Lower:
                    _deltaArrow.gameObject.SetActive(true);
                    _deltaArrow.sprite = _redArrowSprite;
                    _value.color = Colors.LightRed;
                    break;
                case TooltipProperty.ComprasionType.None:
                    _value.color = Colors.White;
                    _deltaArrow.gameObject.SetActive(false);
                    break;
            }

            // fix for bad looking vertical line
            _horLayoutGroup.padding.right = _deltaArrow.gameObject.activeSelf ? -1 : 0;
        }

        public void Initialize(string resist, float val)
        {
            _resistIcon.Initialize(resist, val);
            // Only negative values get a label, rounded and in light red; for example, -12.4 shows
            // "-12". Positive values rely on the icon's own count.
            if (val < 0)
            {
                _value.color = Colors.LightRed;
                _value.enabled = true;
                _value.text = Mathf.RoundToInt(val).ToString();
            }
            else
            {
                _value.enabled = false;
            }
        }

        private void OnDisable()
        {
            // in case If Deactivating in germs (gray colored instead of white)
            _value.color = Colors.White;

            // in case of deactivate while showing (padding reduces it gaph by half)
            _horLayoutGroup.padding.right = 0;

            _equippedValue.gameObject.SetActive(false);
            _deltaArrow.gameObject.SetActive(false);
        }
    }
}
