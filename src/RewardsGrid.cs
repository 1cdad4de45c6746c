/*
 * Lays out pooled item icons in a wrapping grid inside a scroll view. Callers add icons with the
 * Add methods, then call EndItemIconsBlock. That method computes positions row by row across the
 * scroll view's width, applies them and sizes the content to the rows used. Wide icons go to the
 * front of both the list and the sibling order, so they fill the first rows. ClearItems returns
 * icons to the pool, and disabling the grid does the same.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class RewardsGrid : MonoBehaviour
    {
        [SerializeField] private RectTransform _rewardsRoot;
        [SerializeField] private Pool _itemsPool;
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private RectTransform _scrollRectTransform;
        /// <summary>
        /// Number of rows the scroll view shows when enabled, unless _ignoreRowsView is set.
        /// </summary>
        [SerializeField] private int _rowsView = 2;
        [SerializeField] private bool _ignoreRowsView;

        /// <summary>
        /// Icons currently in the grid, in layout order; after EndItemIconsBlock it is
        /// index-aligned with _iconPositions.
        /// </summary>
        private readonly List<TooltipItemIcon> _usedIcons = new List<TooltipItemIcon>();
        private readonly List<Vector2> _iconPositions = new List<Vector2>();

        private const int SPACING = 2;
        /// <summary>
        /// These widths match the preferred widths TooltipItemIcon assigns to narrow and wide
        /// items.
        /// </summary>
        private const int NORMAL_ICON_BASE_SIZE = 24;

        private const int WIDE_ICON_BASE_SIZE = 50;

        private const int START_X = 0;

        private const int MAX_ROW_WIDTH = 260;
        private const int ROW_HEIGHT = 26;

        private int _rowWidth;

        public void AddItemIcon(BasePickupItem item)
        {
            var itemIcon = _itemsPool.Take();
            var record = item.Record<BasePickupItemRecord>();
            var icon = itemIcon.GetComponent<TooltipItemIcon>();

            itemIcon.GetComponent<ItemTooltipHandler>().Initialize(item, record);
            icon.Initialize(item.Id);

            AddIconToGrid(icon);
        }

        public void AddItemIconWithQuantity(string itemId, int available, int requireCount)
        {
            var itemIcon = _itemsPool.Take();
            var icon = itemIcon.GetComponent<TooltipItemIcon>();

            itemIcon.GetComponent<ItemTooltipHandler>().Initialize(itemId);
            icon.Initialize(itemId);
            icon.transform.SetParent(_rewardsRoot.transform, false);

            icon.ConfigureAvailability(available, requireCount);
            // Having fewer than required turns the icon red; the corner text shows the required
            // count with the available count in brackets.
            if (available < requireCount)
            {
                icon.MakeRed();
            }

            AddIconToGrid(icon);
        }

        public void AddFactionRewardIcon(ItemsPrices itemsPrices, string itemId, string value, bool isItemLocked = false,
            string simpleText = null)
        {
            var itemIcon = _itemsPool.Take();

            var tooltipHandler = itemIcon.GetComponent<ItemTooltipHandler>();
            var icon = itemIcon.GetComponent<TooltipItemIcon>();

            // A locked item gets the given plain-text tooltip in place of the item tooltip, and a
            // dimmed, locked-looking icon.
            if (isItemLocked)
            {
                tooltipHandler.InitializeSimpleTooltip(simpleText);
            }
            else
            {
                tooltipHandler.Initialize(itemId);
            }

            icon.Initialize(itemId, isItemLocked);
            icon.ConfigurePrice(itemsPrices, itemId, value);
            // The same value string is parsed as the price and shown unchanged in the corner.
            icon.ConfigureWeightPercentage(value);

            icon.transform.SetParent(_rewardsRoot, false);
            AddIconToGrid(icon);
        }

        public void ClearItems()
        {
            foreach (var iconElement in _usedIcons)
            {
                _itemsPool.Put(iconElement.gameObject, true);
            }

            // The position list is left as is; EndItemIconsBlock clears and rebuilds it.
            _usedIcons.Clear();
        }

        public void DisableScroll()
        {
            _scrollRect.enabled = false;

            if (_scrollRect.horizontalScrollbar != null)
            {
                _scrollRect.horizontalScrollbar.gameObject.SetActive(false);
            }

            if (_scrollRect.verticalScrollbar != null)
            {
                _scrollRect.verticalScrollbar.gameObject.SetActive(false);
            }

            // A normalized position of 1 is the top of the content.
            _scrollRect.verticalNormalizedPosition = 1f;
        }

        public void EndItemIconsBlock()
        {
            // The row width comes from the scroll view's current rect, floored to whole units.
            _rowWidth = Mathf.FloorToInt(_scrollRectTransform.rect.width);

            CalculateIconPositions(_usedIcons, _iconPositions, WIDE_ICON_BASE_SIZE, NORMAL_ICON_BASE_SIZE, SPACING,
                _rowWidth, START_X, ROW_HEIGHT);
            SetItemIconsPositions(_usedIcons, _iconPositions);

            var gridHeight = CalculateGridHeight(_iconPositions, ROW_HEIGHT);

            // The content height follows the rows used, so the scroll range matches the grid.
            _rewardsRoot.sizeDelta = new Vector2(_rowWidth, gridHeight);
            _rewardsRoot.gameObject.SetActive(true);
            _scrollRect.verticalNormalizedPosition = 1f;
        }

        private void AddIconToGrid(TooltipItemIcon icon)
        {
            icon.transform.SetParent(_rewardsRoot.transform, false);

            // A preferred width above 24 marks a wide icon. Inserting it at index 0 and as first
            // sibling keeps wide icons ahead of narrow ones, with the most recent wide icon first.
            if (icon.LayoutElement.preferredWidth > NORMAL_ICON_BASE_SIZE)
            {
                _usedIcons.Insert(0, icon);
                icon.transform.SetAsFirstSibling();
            }
            else
            {
                _usedIcons.Add(icon);
                icon.transform.SetAsLastSibling();
            }
        }

        private void ChangeScrollViewHeight(int viewRows)
        {
            // With the default two rows the view is 2 × 26 = 52 high.
            var viewHeight = ROW_HEIGHT * viewRows;
            _scrollRectTransform.sizeDelta = new Vector2(_scrollRectTransform.sizeDelta.x, viewHeight);
        }

        private void CalculateIconPositions(List<TooltipItemIcon> icons, List<Vector2> iconPositions,
            float wideIconBaseSize, float normalIconBaseSize, float spacing, float maxRowWidth, float startX,
            float rowHeight)
        {
            var currentX = startX;
            var currentY = 0f;

            iconPositions.Clear();

            foreach (var iconElement in icons)
            {
                // Each slot includes spacing: 26 for a narrow icon, 52 for a wide one.
                var iconSize = iconElement.LayoutElement.preferredWidth > normalIconBaseSize
                    ? wideIconBaseSize + spacing
                    : normalIconBaseSize + spacing;

                // Wraps when the slot would pass the row width. With width 100, narrow icons land
                // at x 0, 26 and 52, and the fourth (78 + 26 = 104) moves to x 0, y -26.
                if (currentX + iconSize - startX > maxRowWidth)
                {
                    currentY -= rowHeight;
                    currentX = startX;
                }

                iconPositions.Add(new Vector2(currentX, currentY));
                currentX += iconSize;
            }
        }

        private void SetItemIconsPositions(List<TooltipItemIcon> icons, List<Vector2> iconPositions)
        {
            for (var i = 0; i < icons.Count; i++)
            {
                icons[i].transform.GetComponent<RectTransform>().anchoredPosition = iconPositions[i];
            }
        }

        private float CalculateGridHeight(List<Vector2> positions, float rowHeight)
        {
            if (positions.Count == 0)
            {
                return 0;
            }

            // Rows run downward from y 0, so the lowest y plus one row gives the height: two rows
            // give 26 + 26 = 52, and no icons give 0.
            return Mathf.Abs(positions.Min(position => position.y)) + rowHeight;
        }

        private void OnEnable()
        {
            if (_ignoreRowsView)
            {
                return;
            }

            ChangeScrollViewHeight(_rowsView);
        }

        private void OnDisable()
        {
            // Returns the icons to the pool whenever the grid is hidden.
            ClearItems();
        }
    }
}
