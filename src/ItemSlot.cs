/*
 * Shows one inventory cell in one of three modes (empty, a real item, or a preview item held in
 * DisplayItem while Item stays null) and handles pointer and navigation input for it. Initialize
 * or InitializeEmpty must run first; they set Item, the background, status icon, bars, count text,
 * size and CachedLocalPosition, which the pointer handlers then rely on. While a drag is active
 * the handlers tint the cell green or blocked and widen it for two-wide items, and exit and move
 * undo that from CachedLocalPosition. _currentBg and _createdTooltip carry state between enter,
 * down, up, exit and disable, and LateUpdate recomputes the hover border every frame.
 */
using System;
using DG.Tweening;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ItemSlot : Navigable,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler,
        IPointerUpHandler,
        IPointerMoveHandler,
        IPointerClickHandler
    {
        /// <summary>
        /// Empty shows nothing; Item binds a real item; ImplicitItem shows an item for display
        /// only, keeping Item null so drag and storage logic treat the cell as holding no item.
        /// </summary>
        public enum DisplayMode
        {
            Empty = 0,
            Item = 1,
            ImplicitItem = 2
        }

        /// <summary>
        /// Starts as a no-op delegate so OnPointerClick can invoke it without a null check.
        /// </summary>
        public event Action<ItemSlot, PointerEventData> Clicked = (a,b) => { };
        [SerializeField] private Image _icon;
        [SerializeField] private Image _background;
        [SerializeField] private GameObject _hoverBorder;
        [SerializeField] private TextMeshProUGUI _count;
        [SerializeField] private DurabilityBar _durabilityBar;
        [SerializeField] private UsabilityBar _usabilityBar;
        [SerializeField] private UseItemIconFader _iconFader;
        [SerializeField] private Image _statusIcon;
        [SerializeField] private Image _modifiedIcon;
        [SerializeField] private TextMeshProUGUI _statusText;
        [SerializeField] private ItemSlotForceSize _forceSize;
        [SerializeField] private bool _highlightOnDrag;
        [SerializeField] private ItemStorageSource _highlightOnDragAllowedType;
        [SerializeField] private string _emptySlotTooltipDescription;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _pressedBgSprite;
        [SerializeField] private Sprite _blockedBgSprite;
        [SerializeField] private Sprite _emptyBackground;
        [SerializeField] private Sprite _greenBgSprite;
        [SerializeField] private Sprite _brokenStatusSprite;
        [SerializeField] private Sprite _lockedStatusSprite;
        [SerializeField] private Sprite _unexaminedStatusSprite;
        [SerializeField] private Sprite _alreadyUnlockedChipSprite;
        [SerializeField] private Sprite _brokenBgSprite;
        /// <summary>
        /// When true, OnPointerExit moves the cell back to CachedLocalPosition, undoing the shift
        /// applied while a two-wide item is dragged over it.
        /// </summary>
        [SerializeField] private bool _useCachePos = true;
        
        private ItemStorage _itemStorage;
        private Tween _statusTween;
        /// <summary>
        /// Background that OnPointerUp restores after the pressed sprite; Initialize,
        /// InitializeEmpty, OnPointerEnter and OnPointerExit each store whatever they last set, so
        /// it can be the broken, green or blocked sprite.
        /// </summary>
        private Sprite _currentBg;
        /// <summary>
        /// True while a tooltip opened by this slot is showing; it stops OnPointerEnter from
        /// rebuilding it and lets exit and disable hide only what this slot opened.
        /// </summary>
        private bool _createdTooltip;
        /// <summary>
        /// Width and height used by InitSlotSize for empty or one-wide cells; ConfigureDefaultSize
        /// replaces them.
        /// </summary>
        private float _defaultWidth = 24f;
        private float _defaultHeight = 24f;

        public BasePickupItem Item { get; private set; }
        public BasePickupItem DisplayItem { get; private set; }
        public DisplayMode CurrentDisplayMode { get; private set; }

        /// <summary>
        /// Empty and preview cells have no Item, so they fall back to the storage passed at
        /// initialization.
        /// </summary>
        public ItemStorage Storage => Item != null ? Item.Storage : _itemStorage;

        public Vector3 CachedLocalPosition { get; set; }

        /// <summary>
        /// An empty cell counts as draggable; with an item it is draggable only if the item is
        /// unlocked, not implicit, and the slot is in Item mode.
        /// </summary>
        public bool IsDraggable =>
            Item == null || Item != null && Item.Locked == false && Item.IsImplicit == false &&
            CurrentDisplayMode == DisplayMode.Item;

        public bool IsPointerInside { get; private set; }
        
        public bool OneFrameForceHighlight { get; set; }

        public CellPosition CellPos { get; set; } = new CellPosition(0, 0);
        public Image Icon => _icon;

        /// <summary>
        /// Rebinds the slot from scratch, so sprites, colors and pointer state are reset before the
        /// mode-specific setup; the visual setup below uses the item parameter, so preview items
        /// are drawn even though Item is cleared.
        /// </summary>
        public void Initialize(BasePickupItem item, ItemStorage itemStorage, DisplayMode displayMode = DisplayMode.Item)
        {
            _background.sprite = _normalBgSprite;
            _currentBg = _background.sprite;
            _count.color = Colors.White;
            IsPointerInside = false;
            CurrentDisplayMode = displayMode;
            Item = item;

            // A preview cell moves the item into DisplayItem and clears Item, so tooltips use
            // DisplayItem and drags see no item.
            if (displayMode == DisplayMode.ImplicitItem)
            {
                _itemStorage = itemStorage;

                DisplayItem = item;
                Item = null;
            }
            else
            {
                DisplayItem = null;
                // In Item mode the storage comes from the item itself; the itemStorage argument is
                // used only when item is null.
                _itemStorage = item == null ? itemStorage : item.Storage;
            }

            _hoverBorder.SetActive(false);

            // Empty mode, or Item mode with no item, hands off to InitializeEmpty and skips all
            // item visuals; a preview cell continues to the full visual setup.
            if (displayMode == DisplayMode.Empty ||
                (Item == null && displayMode != DisplayMode.ImplicitItem))
            {
                InitializeEmpty(itemStorage);
                return;
            }

            // RefreshStatusIcon returns at once when Item is null, so preview cells get no status
            // icon from it.
            RefreshStatusIcon();

            _modifiedIcon.gameObject.SetActive(item.IsModifiedItem);
            
            var breakable = item.Comp<BreakableItemComponent>();
            if (breakable != null)
            {
                // A broken item gets a red icon, yellow count, no status text and no durability
                // bar; storing the broken sprite in _currentBg keeps a pointer release from
                // reverting to the normal background.
                if (breakable.IsBroken)
                {
                    _background.sprite = _brokenBgSprite;
                    _currentBg = _brokenBgSprite;
                    _icon.color = new Color(1, 0, 0, 1);
                    _count.color = Colors.Yellow;
                    _statusText.enabled = false;
                    _durabilityBar.gameObject.SetActive(false);
                }
                else
                {
                    _icon.color = Color.white;
                    if (_durabilityBar != null)
                    {
                        _durabilityBar.maxHealthCut.gameObject.SetActive(true);
                        _durabilityBar.gameObject.SetActive(true);
                        _durabilityBar.Initialize(breakable);
                        if (breakable.Unbreakable)
                        {
                            // Делаем поли все полоску прочности
                            _durabilityBar.SetupUnbreakableItemSlot();
                        }
                    }
                }
            }
            else
            {
                _icon.color = Color.white;
                if (_durabilityBar != null)
                {
                    _durabilityBar.maxHealthCut.gameObject.SetActive(false);
                    _durabilityBar.gameObject.SetActive(false);
                }
            }

            var usable = item.Comp<UsableItemComponent>();
            if (usable != null)
            {
                if (!usable.IsUsable)
                {
                    _usabilityBar.gameObject.SetActive(false);
                }
                else
                {
                    _usabilityBar.gameObject.SetActive(true);
                    _usabilityBar.Initialize(usable);
                }
            }
            else
            {
                _usabilityBar.gameObject.SetActive(false);
            }

            // The count text sits one unit higher when a durability or usability bar is showing:
            // (-2, 1) instead of (-2, 0).
            var countTextAnchoredPos = new Vector2(-2, 0);
            if (_durabilityBar.gameObject.activeSelf || _usabilityBar.gameObject.activeSelf)
            {
                countTextAnchoredPos = new Vector2(-2, 1);
            }

            _count.rectTransform.anchoredPosition = countTextAnchoredPos;

            // Initialization defaults
            _icon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(
                item.View<ItemContentDescriptor>(), 
                1
            ); 
            UIHelper.SetNativeSizeX100(_icon);
            
            _icon.enabled = true;
            // Runs after Item is assigned, so a two-wide item gets the 50-unit width.
            InitSlotSize();

            // Captured here so the widening and shift applied during drag hover can be undone
            // later.
            CachedLocalPosition = transform.localPosition;

            // A locked item shows its lock counter and starts an endless yoyo fade of the icon
            // alpha to 0.5 over 0.6 seconds; the tween is created only if none exists, so
            // re-initializing a locked slot does not stack fades.
            if (item.Locked)
            {
                _statusIcon.gameObject.SetActive(true);
                _statusText.text = item.LockCounter.ToString();
                _statusText.enabled = true;
                _statusIcon.sprite = _lockedStatusSprite;
                UIHelper.SetNativeSizeX100(_statusIcon);
                Localization.ActualizeFontAndSize(_statusText, TextContext.SmallNumbers);
                if (_statusTween == null)
                {
                    _statusTween = _icon.DOFade(0.5f, 0.6f).SetLoops(-1, LoopType.Yoyo);
                }
            }
            else
            {
                // Restores full alpha because killing the fade can leave the icon part-way through
                // it.
                _icon.color = new Color(_icon.color.r, _icon.color.g, _icon.color.b, 1f);
                _statusTween?.Kill();
                _statusTween = null;
            }

            // Weapons show ammo as current over max, for example 7 and 12 give "7/12", or nothing
            // when no ammo is needed; other items show the stack count only when it is above 1, so
            // a single item shows no number.
            if (item.Is<WeaponRecord>())
            {
                var weaponComp = item.Comp<WeaponComponent>();
                _count.text = weaponComp.RequireAmmo ?
                    weaponComp.CurrentAmmo + "/" +  weaponComp.MaxAmmo :
                    String.Empty;
            }
            else
            {
                _count.text = item.StackCount > 1 ? item.StackCount.ToString() : String.Empty;
            }
            Localization.ActualizeFontAndSize(_count, TextContext.SmallNumbers);
        }

        /// <summary>
        /// Resets the slot to Empty mode, hiding icon, status, modified marker and both bars, and
        /// closes any simple-text tooltip so a stale empty-slot hint does not linger.
        /// </summary>
        public void InitializeEmpty(ItemStorage storage)
        {
            Item = null;
            DisplayItem = null;
            CurrentDisplayMode = DisplayMode.Empty;
            _itemStorage = storage;
            _icon.enabled = false;
            _count.text = String.Empty;
            _count.color = Colors.White;
            IsPointerInside = false;
            CachedLocalPosition = transform.localPosition;
            InitSlotSize();
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
            _hoverBorder.SetActive(false);
            _background.sprite = _emptyBackground;
            _currentBg = _emptyBackground;
            _statusIcon.gameObject.SetActive(false);
            _modifiedIcon.gameObject.SetActive(false);
            if(_durabilityBar != null)
            {
                _durabilityBar.gameObject.SetActive(false);
                _durabilityBar.maxHealthCut.gameObject.SetActive(false);
            }
            if(_usabilityBar != null)
            {
                _usabilityBar.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Keyboard or gamepad navigation reuses the pointer handlers; passing null tells
        /// OnPointerEnter to skip the hover sound.
        /// </summary>
        public override void Select()
        {
            OnPointerEnter(null);
        }

        public override void Diselect()
        {
            OnPointerExit(null);
        }

        /// <summary>
        /// The drag controller gets the first chance to handle the confirm; only when it did not
        /// and the slot has an item does it play the press, run the manual interaction and snap the
        /// context menu to this slot. Clearing _createdTooltip and hiding both tooltips lets the
        /// next Select build a fresh tooltip.
        /// </summary>
        public override void EvaluateConfirm()
        {
            UI.Drag.SlotClicked(this, out var handled);
            if (Item == null || handled)
            {
                return;
            }
            
            OnPointerDown(null);
            UI.Drag.ManualSlotInteract(this);
            UI.Get<CommonContextMenu>().SnapToPosition(transform.position);
            _createdTooltip = false;
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
        }

        /// <summary>
        /// The value is a localization key; OnPointerEnter passes it through Localization.Get for
        /// empty cells.
        /// </summary>
        public void ConfigureEmptyHintTag(string emptyHintTag)
        {
            _emptySlotTooltipDescription = emptyHintTag;
        }

        public void ConfigureDefaultSize(float width, float height)
        {
            _defaultWidth = width;
            _defaultHeight = height;
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked(this, eventData);
        }

        /// <summary>
        /// While dragging, a press neither plays the click sound nor shows the pressed background.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (UI.Drag.IsDragging)
            {
                return;
            }

            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
            _background.sprite = _pressedBgSprite;
        }

        /// <summary>
        /// Restores the background OnPointerEnter left, which during a drag may be the green or
        /// blocked sprite.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            _background.sprite = _currentBg;
        }

        /// <summary>
        /// Builds at most one tooltip per hover, preferring the real item, then a preview item,
        /// then the empty-slot hint when a key is set; during a drag it also marks whether the
        /// dragged item fits.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            IsPointerInside = true;
            if (!_createdTooltip)
            {
                if (Item != null)
                {
                    // The first hover marks the item examined and refreshes the status icon,
                    // removing the unexamined marker; LateUpdate then stops forcing the border.
                    if (Item.ExaminedItem == false)
                    {
                        Item.ExaminedItem = true;
                        RefreshStatusIcon();
                    }

                    _createdTooltip = true;
                    SingletonMonoBehaviour<TooltipFactory>.Instance.BuildItemTooltip(Item);
                }
                else if (CurrentDisplayMode == DisplayMode.ImplicitItem && DisplayItem != null)
                {
                    _createdTooltip = true;
                    SingletonMonoBehaviour<TooltipFactory>.Instance.BuildItemTooltip(DisplayItem);
                }
                else if (string.IsNullOrEmpty(_emptySlotTooltipDescription) == false)
                {
                    _createdTooltip = true;
                    SingletonMonoBehaviour<TooltipFactory>.Instance.ShowSimpleTextTooltip(
                        Localization.Get(_emptySlotTooltipDescription));
                }
            }

            // есть и неинтересная логика, если eventData--- null то это обновление подсказки, а не событие курсора
            if (eventData != null)
            {
                SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ItemHover);
            }

            // A slot that accepts the dragged item turns green, otherwise it shows the blocked
            // sprite. For a two-wide item on a slot with no forced size, the cell grows to 50 by
            // 24, moves 13 units right of its cached position and is drawn last so it covers its
            // neighbour.
            if (UI.Drag.IsDragging)
            {
                var canPut = UI.Drag.CanPutInSlot(this);
                _background.sprite = canPut ? _greenBgSprite : _blockedBgSprite;

                var item = UI.Drag.DraggableItem;
                var rt = (transform as RectTransform);

                if (canPut && _forceSize == ItemSlotForceSize.None && item.InventoryWidthSize == 2)
                {
                    rt.sizeDelta = new Vector2(50f, 24f);
                    rt.localPosition = CachedLocalPosition + new Vector3(13f, 0f);
                    rt.SetAsLastSibling();
                }
            }
            // Whatever background was chosen here becomes the one OnPointerUp restores.
            _currentBg = _background.sprite;
        }

        /// <summary>
        /// Hides the item tooltip only if this slot opened one, and the simple-text hint only for
        /// an empty cell with a hint key, so tooltips opened by other slots stay open.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            IsPointerInside = false;
            if (_createdTooltip)
            {
                _createdTooltip = false;
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
                if (Item == null && string.IsNullOrEmpty(_emptySlotTooltipDescription) == false)
                {
                    SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
                }
            }

            var breakable = Item?.Comp<BreakableItemComponent>();
            
            // The background is rebuilt from content rather than from _currentBg, which clears any
            // green or blocked drag tint; a broken real item keeps its broken sprite.
            _background.sprite = Item == null && DisplayItem == null ? _emptyBackground : _normalBgSprite;

            if (breakable != null && breakable.IsBroken)
            {
                _background.sprite = _brokenBgSprite;
            }
            
            var rt = (transform as RectTransform);
            // Resets size and, when enabled, position to undo drag-hover widening.
            InitSlotSize();
            if(_useCachePos)
                rt.localPosition = CachedLocalPosition;
            _currentBg = _background.sprite;
        }

        /// <summary>
        /// During a drag of a two-wide item over an accepting slot, moving to the right of the
        /// slot's position collapses it back to normal size and position. For example, with the
        /// slot at x 100, a pointer at x 110 gives delta 10 and collapses it, while x 95 gives -5
        /// and leaves it widened; null event data counts as delta 1.
        /// </summary>
        public void OnPointerMove(PointerEventData eventData)
        {
            var dragController = UI.Drag;
            if (!dragController.IsDragging)
            {
                return;
            }

            var canPut = dragController.CanPutInSlot(this);
            var item = dragController.DraggableItem;
            if (canPut && _forceSize == ItemSlotForceSize.None && item.InventoryWidthSize == 2)
            {
                var delta = eventData == null ? 1f : eventData.position.x - transform.position.x;
                if (delta > 0)
                {
                    var rt = (transform as RectTransform);
                    InitSlotSize();
                    rt.localPosition = CachedLocalPosition;
                }
            }
        }

        /// <summary>
        /// Shows the border while hovered outside a drag, for the single frame after
        /// OneFrameForceHighlight is set (the flag is cleared here), while dragging an item of this
        /// slot's allowed equipment type when _highlightOnDrag is on, and always for an unexamined
        /// item.
        /// </summary>
        private void LateUpdate()
        {
            var dragController = UI.Drag;
            var needShowHighlight = IsPointerInside && !dragController.IsDragging;
            if (OneFrameForceHighlight)
            {
                needShowHighlight = true;
                OneFrameForceHighlight = false;
            }
            if (dragController.IsDragging && _highlightOnDrag)
            {
                var allowedType = GetAllowedType();
                if (dragController.DraggableItem.Is(allowedType))
                {
                    needShowHighlight = true;
                }
            }

            if (Item != null && Item.ExaminedItem == false)
            {
                needShowHighlight = true;
            }

            _hoverBorder.SetActive(needShowHighlight);
        }

        /// <summary>
        /// Clears Item but leaves DisplayItem, stops the lock fade, and hides only tooltips this
        /// slot may own; each hide is guarded by a null check on the tooltip factory instance.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            Item = null;
            _hoverBorder.SetActive(false);
            _icon.enabled = false;
            _iconFader.enabled = false;
            if (string.IsNullOrEmpty(_emptySlotTooltipDescription) == false &&
                SingletonMonoBehaviour<TooltipFactory>.Instance != null)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
            }

            if (_createdTooltip && SingletonMonoBehaviour<TooltipFactory>.Instance != null)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }

            _createdTooltip = false;
            if (_statusTween != null)
            {
                _statusTween.Kill();
                _statusTween = null;
            }
        }

        /// <summary>
        /// Width is _defaultWidth for empty or one-wide items and 50 otherwise; a forced size
        /// overrides this with 50 or a fixed 24, not _defaultWidth. Height is always
        /// _defaultHeight, so with defaults a two-wide item gives 50 by 24.
        /// </summary>
        private void InitSlotSize()
        {
            var rt = (transform as RectTransform);
            var width = Item == null || Item.InventoryWidthSize == 1 ? _defaultWidth : 50f;
            var height = _defaultHeight;
            switch (_forceSize)
            {
                case ItemSlotForceSize.DoubleSize:
                    width = 50f;
                    break;
                case ItemSlotForceSize.SingleSize:
                    width = 24f;
                    break;
            }

            rt.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Checks run in order and later ones overwrite the sprite: unexamined, already-unlocked
        /// datadisk, broken, then locked. A locked broken item therefore shows the lock sprite with
        /// its counter, and a broken unexamined one shows the broken sprite.
        /// </summary>
        private void RefreshStatusIcon()
        {
            if (Item == null)
            {
                return;
            }
            
            if (Item.ExaminedItem == false)
            {
                _statusIcon.gameObject.SetActive(true);
                _statusText.enabled = false;
                _statusIcon.sprite = _unexaminedStatusSprite;
                _hoverBorder.SetActive(true);
                UIHelper.SetNativeSizeX100(_statusIcon);
            }
            else
            {
                _statusIcon.gameObject.SetActive(false);
            }

            if (Item.Is<DatadiskRecord>())
            {
                var mercs = UI.Resolve<Mercenaries>();
                var cargo = UI.Resolve<MagnumCargo>();
                if (ItemInteractionSystem.IsAlreadyUnlockedDatadisk(
                        Item.Record<DatadiskRecord>(),
                        Item.Comp<DatadiskComponent>(), 
                        mercs,
                        cargo))
                {
                    _statusIcon.gameObject.SetActive(true);
                    _statusText.enabled = false;
                    _statusIcon.sprite = _alreadyUnlockedChipSprite;
                    _hoverBorder.SetActive(true);
                    UIHelper.SetNativeSizeX100(_statusIcon);
                }
            }

            var breakable = Item.Comp<BreakableItemComponent>();
            if (breakable != null && breakable.IsBroken)
            {
                _statusIcon.sprite = _brokenStatusSprite;
                UIHelper.SetNativeSizeX100(_statusIcon);
                _statusIcon.gameObject.SetActive(true);
                _statusText.enabled = false;
            }

            if (Item.Locked)
            {
                _statusIcon.gameObject.SetActive(true);
                _statusText.text = Item.LockCounter.ToString();
                _statusText.enabled = true;
                _statusIcon.sprite = _lockedStatusSprite;
                UIHelper.SetNativeSizeX100(_statusIcon);
                Localization.ActualizeFontAndSize(_statusText, TextContext.SmallNumbers);
            }
        }

        /// <summary>
        /// Maps this slot's equipment source to the record type LateUpdate checks the dragged item
        /// against; any other source gives null.
        /// </summary>
        private Type GetAllowedType()
        {
            switch (_highlightOnDragAllowedType)
            {
                case ItemStorageSource.BackpackSlot:
                    return typeof(BackpackRecord);
                case ItemStorageSource.VestSlot:
                    return typeof(VestRecord);
                case ItemStorageSource.ArmorSlot:
                    return typeof(ArmorRecord);
                case ItemStorageSource.HelmetSlot:
                    return typeof(HelmetRecord);
                case ItemStorageSource.LeggingsSlot:
                    return typeof(LeggingsRecord);
                case ItemStorageSource.BootsSlot:
                    return typeof(BootsRecord);
                case ItemStorageSource.WeaponSlot:
                    return typeof(WeaponRecord);
            }

            return null;
        }
    }
}
