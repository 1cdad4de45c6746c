/*
 * Item icon used inside tooltip grids. Initialize resets the icon from the item's record and must
 * run before the Configure and Make methods. It hides the price panel and corner text that those
 * methods turn on, and it resets the background and tint they change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class TooltipItemIcon : MonoBehaviour
    {
        [SerializeField] private Image _bg;
        [SerializeField] private Image _icon;
        [SerializeField] private LayoutElement _layoutElement;
        [SerializeField] private Sprite _normalBg;
        [SerializeField] private Sprite _yellowBg;
        [SerializeField] private Sprite _redBg;
        [SerializeField] private PriceWithArrowPanel _priceWithArrow;
        [SerializeField] private TextMeshProUGUI _rightCornerText;
        [SerializeField] private Sprite _lockedBg;

        public LayoutElement LayoutElement => _layoutElement;

        public void Initialize(string itemId, bool lockedByReputation = false)
        {
            var record = Data.Items.GetSimpleRecord<ItemRecord>(itemId, true);
            var itemContentDescriptor = record.ItemDesc;

            // Items locked by reputation get the locked background and a half-transparent icon.
            _bg.sprite = lockedByReputation ? _lockedBg : _normalBg;
            _icon.sprite = ItemFactory.Instance.ResolveIcon(itemContentDescriptor, record.InventoryWidthSize);
            _icon.color = lockedByReputation ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
            _icon.SetNativeSizeX100();
            _priceWithArrow.gameObject.SetActive(false);
            _rightCornerText.gameObject.SetActive(false);

            // Items wider than one inventory cell get the 50-wide layout, which RewardsGrid treats
            // as wide; the rect is resized to match.
            _layoutElement.preferredWidth = record.InventoryWidthSize > 1 ? 50 : 24;
            (transform as RectTransform).sizeDelta =
                new Vector2(_layoutElement.preferredWidth, _layoutElement.preferredHeight);
        }

        public void ConfigurePrice(ItemsPrices itemsPrices, string itemId, float itemPrice)
        {
            _priceWithArrow.gameObject.SetActive(true);
            _priceWithArrow.Initialize(itemsPrices, itemId, itemPrice);
        }

        public void ConfigurePrice(ItemsPrices itemsPrices, string itemId, string value)
        {
            // The value is parsed with the current culture; text that fails to parse leaves the
            // price panel hidden.
            if (float.TryParse(value, out var price) == false)
            {
                return;
            }

            _priceWithArrow.gameObject.SetActive(true);
            _priceWithArrow.Initialize(itemsPrices, itemId, price);
        }

        public void ConfigureWeightPercentage(string value)
        {
            _rightCornerText.gameObject.SetActive(true);
            _rightCornerText.text = value;
            Localization.ActualizeFontAndSize(_rightCornerText, TextContext.SmallNumbers);
        }

        public void ConfigureAvailability(int available, int required)
        {
            // Shows the required count, then the available one, so 3 needed with 1 owned reads
            // "3(1)".
            _rightCornerText.text = $"{required}({available})";
            _rightCornerText.gameObject.SetActive(true);
            Localization.ActualizeFontAndSize(_rightCornerText, TextContext.SmallNumbers);
        }

        public void MakeYellowBg()
        {
            _bg.sprite = _yellowBg;
        }

        public void MakeRed()
        {
            // Overrides the tint set by Initialize; only a later Initialize restores it.
            _icon.color = Color.red;
            _bg.sprite = _redBg;
        }
    }
}
