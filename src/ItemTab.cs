/*
 * Draws one tab of an item window and routes clicks, confirms and drops to the window given in
 * Initialize. A tab is either numeric, showing its index as text, or icon-based, showing a sprite
 * chosen by its TabType. Select(bool) holds the real selection state, marks examinable content as
 * examined and tells the window to refresh, while the Navigable Select and Diselect overrides only
 * toggle the focus border. OnSelected fires before a click selects the tab, so a listener such as
 * ItemTabsView can deselect the other tabs first. Hover only redraws and never changes the
 * selection.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class ItemTab : Navigable, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Image _background;

        [SerializeField] private Image _tabIcon;

        [SerializeField] private TextMeshProUGUI _tabIndex;

        [SerializeField] private Image _lootStatusImage;
        [SerializeField] private Image _selectedBorder;

        [SerializeField] private Sprite _inactiveBgSprite; 
        [SerializeField] private Sprite _activeBgSprite;
        [SerializeField] private Sprite _lockedBgSprite; 

        [SerializeField] private Sprite _activeDisasmSprite; 
        [SerializeField] private Sprite _inactiveDisasmSprite; 
        [SerializeField] private Sprite _lockedDisasmSprite; 
        
        [SerializeField] private Sprite _activeInventorySprite; 
        [SerializeField] private Sprite _inactiveInventorySprite; 
        
        [SerializeField] private Sprite _activeCargoShuttleSprite; 
        [SerializeField] private Sprite _inactiveCargoShuttleSprite; 
        
        [SerializeField] private Sprite _activeExcangeAreaSprite; 
        [SerializeField] private Sprite _inactiveExcangeAreaSprite; 
        
        [SerializeField] private Sprite _activeStationCargoSprite; 
        [SerializeField] private Sprite _inactiveStationCargoSprite; 

        /// <summary>
        /// The lasting selection; hover and focus never write it, so RefreshVisual(_isSelected)
        /// always restores the true look.
        /// </summary>
        private bool _isSelected;
        private TabType _tabType;
        private IItemTabTargetWindow _relatedWindow;
        /// <summary>
        /// Opaque payload the tab stands for; only its IExaminedTracker side is read here, to drive
        /// the unexamined marker.
        /// </summary>
        private object _content;

        public bool IsSelected => _isSelected;

        public object Content => _content;
        public TabType TabType => _tabType;

        /// <summary>
        /// Starting with an empty handler lets the event be invoked without a null check even when
        /// nobody subscribed.
        /// </summary>
        public event Action<ItemTab> OnSelected = a => { };

        /// <summary>
        /// Must run before other members are used, since later calls read the window, content and
        /// type. Index and icon visibility is set only here, and the tab always starts unselected.
        /// </summary>
        public void Initialize(IItemTabTargetWindow relatedWindow, object content, int index, TabType tabType = TabType.Nymeric)
        {
            _relatedWindow = relatedWindow;
            _content = content;
            _tabType = tabType;
            if (_tabType == TabType.Nymeric)
                _tabIndex.text = index.ToString();

            // Numeric tabs show the index text and hide the icon; every icon-based type does the
            // reverse, with the sprite itself picked later in RefreshVisual.
            switch (_tabType)
            {
                case TabType.Nymeric:
                    _tabIndex.text = index.ToString();
                    _tabIndex.enabled = true;
                    _tabIcon.enabled = false;
                    break;
                case TabType.Inventory:
                case TabType.CargoShuttle:
                case TabType.ExchangeArea:
                case TabType.StationCargo:
                case TabType.Recycle:
                case TabType.RecycleInProgress:
                    _tabIndex.enabled = false;
                    _tabIcon.enabled = true;
                    break;
            }

            _isSelected = false;
            RefreshVisual(_isSelected);
        }

        /// <summary>
        /// Navigation focus only: it shows the border but leaves selection state, the window and
        /// the sprites alone.
        /// </summary>
        public override void Select()
        {
            _selectedBorder.gameObject.SetActive(true);
        }

        public override void Diselect()
        {
            _selectedBorder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Confirm works like a click but without the sound; if the drag system reports that it
        /// took the tab click, nothing else happens.
        /// </summary>
        public override void EvaluateConfirm()
        {
            UI.Drag.TabClicked(this, out var tabClicked);
            if(tabClicked)
                return;
            
            // The event goes first so listeners deselect the other tabs, and their windows get
            // Refresh(false), before this tab's window gets Refresh(true).
            OnSelected(this);
            Select(true);
        }

        /// <summary>
        /// Selecting marks the content examined, which also clears its marker; the flag and this
        /// tab go to the window so it can show or hide this tab's content.
        /// </summary>
        public void Select(bool val)
        {
            _isSelected = val;
            if (_isSelected)
            {
                SetLooted();
            }

            _relatedWindow.Refresh(val, this);
            RefreshVisual(_isSelected);
        }

        /// <summary>
        /// Changes only the stored type; sprites follow on the next RefreshVisual, and index or
        /// icon visibility stays as Initialize left it.
        /// </summary>
        public void ConfigureTabType(TabType tabType)
        {
            _tabType = tabType;
        }

        /// <summary>
        /// A tab with recycling in progress refuses every drop and returns false without asking the
        /// window; other types leave the answer to the window.
        /// </summary>
        public bool DropItemInTab(BasePickupItem item)
        {
            if (_tabType == TabType.RecycleInProgress)
            {
                return false;
            }
            
            return _relatedWindow.DropItemInTab(item, this);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks that arrive during a drag are ignored, so dropping an item on the tab does
            // not also select it.
            if (UI.Drag.IsDragging)
                return;

            OnSelected(this);
            Select(true);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.ButtonClick);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover draws the active look without touching _isSelected, and exit redraws from the
            // stored state, so a selected tab stays lit after the pointer leaves.
            RefreshVisual(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            RefreshVisual(_isSelected);
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            RefreshVisual(_isSelected);
        }
        
        private void SetLooted()
        {
            // Only content that tracks examination is marked; any other content, null included, is
            // skipped but the tab is still redrawn.
            if (_content is IExaminedTracker loot)
            {
                loot.WasExamined = true;
            }

            RefreshVisual(_isSelected);
        }
        
        /// <summary>
        /// The active flag picks the look and can differ from _isSelected, as during hover.
        /// Example: a StationCargo tab holding unexamined loot shows no marker because that type
        /// forces it off, while a Recycle tab with the same content shows it.
        /// </summary>
        public void RefreshVisual(bool active)
        {
            if (_content is IExaminedTracker loot)
            {
                _lootStatusImage.enabled = !loot.WasExamined && !loot.IgnoreExamination;
            }
            else
            {
                _lootStatusImage.enabled = false;
            }

            if (_tabType == TabType.Inventory || 
                _tabType == TabType.CargoShuttle || 
                _tabType == TabType.ExchangeArea || 
                _tabType == TabType.StationCargo)
            {
                _lootStatusImage.enabled = false;
            }

            // RecycleInProgress uses the locked background and icon in both branches, so it never
            // looks active. Numeric tabs change the index colour instead of an icon, and icon tabs
            // call SetNativeSize so the image takes the new sprite's size.
            if (active)
            {
                switch (_tabType)
                {
                    case TabType.Nymeric:
                        _background.sprite = _activeBgSprite;
                        _tabIndex.color = Colors.White;
                        break;
                    case TabType.Inventory:
                        _background.sprite = _activeBgSprite;
                        _tabIcon.sprite = _activeInventorySprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.CargoShuttle:
                        _background.sprite = _activeBgSprite;
                        _tabIcon.sprite = _activeCargoShuttleSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.ExchangeArea:
                        _background.sprite = _activeBgSprite;
                        _tabIcon.sprite = _activeExcangeAreaSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.StationCargo:
                        _background.sprite = _activeBgSprite;
                        _tabIcon.sprite = _activeStationCargoSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.Recycle:
                        _background.sprite = _activeBgSprite;
                        _tabIcon.sprite = _activeDisasmSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.RecycleInProgress:
                        _background.sprite = _lockedBgSprite;
                        _tabIcon.sprite = _lockedDisasmSprite;
                        _tabIcon.SetNativeSize();
                        break;
                }
            }
            else
            {
                switch (_tabType)
                {
                    case TabType.Nymeric:
                        _background.sprite = _inactiveBgSprite;
                        _tabIndex.color = Colors.AltGreen;
                        break;
                    case TabType.Inventory:
                        _background.sprite = _inactiveBgSprite;
                        _tabIcon.sprite = _inactiveInventorySprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.CargoShuttle:
                        _background.sprite = _inactiveBgSprite;
                        _tabIcon.sprite = _inactiveCargoShuttleSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.ExchangeArea:
                        _background.sprite = _inactiveBgSprite;
                        _tabIcon.sprite = _inactiveExcangeAreaSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.StationCargo:
                        _background.sprite = _inactiveBgSprite;
                        _tabIcon.sprite = _inactiveStationCargoSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.Recycle:
                        _background.sprite = _inactiveBgSprite;
                        _tabIcon.sprite = _inactiveDisasmSprite;
                        _tabIcon.SetNativeSize();
                        break;
                    case TabType.RecycleInProgress:
                        _background.sprite = _lockedBgSprite;
                        _tabIcon.sprite = _lockedDisasmSprite;
                        _tabIcon.SetNativeSize();
                        break;
                }
            }
        }
    }
}
