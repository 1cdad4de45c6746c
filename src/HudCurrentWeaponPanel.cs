/*
 * Drives the HUD slot for the weapon the player holds. Initialize fills the icon, durability bar,
 * firemode buttons and status badge from a pickup item, or shows a fist when the item is null, and
 * InitFiremodes sets up one HudFiremodePanel per firemode. Clicking the slot queues a
 * SwapWeaponCommand, but only while the player command queue is empty. Hovering builds the item
 * tooltip through TooltipFactory. The _createdTooltip flag pairs each tooltip request with a
 * HideTooltip call across hover, click, re-initialization and disable, and _statusTween holds the
 * looping fade shown while the item is locked.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace MELLAFEN
{
    public class HudCurrentWeaponPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public CommonButton button;
        public CommonButton reloadButton;
        public Image weaponIcon;
        public DurabilityBar durabilityBar;
        public Sprite fistSprite;
        public Image durabilityBarBg;
        public Image StatusIcon;
        public Image ModifiedIcon;
        public TextMeshProUGUI StatusText;
        public Sprite BrokenStatusSprite;
        public Sprite LockedStatusSprite;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _hoverBgSprite;
        [SerializeField] private Sprite _pressedBgSprite;
        [SerializeField] private Sprite _redBgSprite;
        [SerializeField] private Sprite _redHoverBgSprite;
        [SerializeField] private Sprite _redPressedBgSprite;
        [SerializeField] private Sprite _durabilityBgNormal;
        [SerializeField] private Sprite _durabilityBgRed;

        public RectTransform hotkeyHelper;
        public RectTransform hotkeyHelperParentWithoutBar;
        public RectTransform hotkeyHelperParentWithBar;

        /// <summary>
        /// Assigned by Initialize and read by the click handler, so Initialize must run before the
        /// slot can be clicked.
        /// </summary>
        private PlayerCommandQueue _playerCommandQueue;
        private Player _player;
        private BasePickupItem _item;
        /// <summary>
        /// Set on pointer enter and cleared on exit, so Initialize can rebuild the tooltip for a
        /// new item while the cursor is already over the slot.
        /// </summary>
        private bool _pointerInside;
        public RectTransform firemodeBlock;
        public HudFiremodePanel[] firemodePanels;
        /// <summary>
        /// Looping fade for locked items. It is kept so a repeated Initialize does not start a
        /// second tween, and it is killed when the lock ends or the panel is disabled.
        /// </summary>
        private Tween _statusTween;
        /// <summary>
        /// Set when this panel asked for a tooltip, so exit and click call HideTooltip only for
        /// tooltips this panel requested.
        /// </summary>
        private bool _createdTooltip;

        public void Initialize(Player player, PlayerCommandQueue playerCommandQueue, BasePickupItem weaponItem,
            bool canSwap, bool hasBlockIcon = false)
        {
            _player = player;
            _playerCommandQueue = playerCommandQueue;
            _item = weaponItem;
            // Null-propagated so a null item (bare fists) gives null here instead of throwing; the
            // broken checks further down are reached only when the item is not null.
            var breakable = weaponItem?.Comp<BreakableItemComponent>();
            var weaponComp = weaponItem?.Comp<WeaponComponent>();
            if (weaponItem != null)
            {
                var weaponRecord = weaponItem.Record<WeaponRecord>();
                var desc = weaponItem.View<WeaponDescriptor>();
                // Without a WeaponDescriptor view the method returns here, leaving the layout,
                // tooltip, status badge and lock tween as the previous call set them.
                if (desc != null)
                {
                    weaponIcon.sprite = SingletonMonoBehaviour<ItemFactory>.Instance.ResolveIcon(desc, weaponRecord.InventoryWidthSize);
                    
                    durabilityBar.gameObject.SetActive(true);
                    durabilityBar.maxHealthCut.gameObject.SetActive(true);
                    durabilityBar.Initialize(breakable);
                    // A broken weapon switches the bar background, the icon tint and every
                    // firemode panel to their red variants.
                    durabilityBarBg.sprite = breakable.IsBroken ? _durabilityBgRed : _durabilityBgNormal;
                    reloadButton.gameObject.SetActive(true);
                    firemodeBlock.gameObject.SetActive(true);
                    ModifiedIcon.gameObject.SetActive(_item.IsModifiedItem);

                    InitFiremodes(weaponItem.Comp<WeaponComponent>(), weaponRecord, breakable.IsBroken);
                    weaponIcon.color = breakable.IsBroken ? Color.red : Color.white;
                }
                else
                {
                    return;
                }
            }
            else
            {
                weaponIcon.sprite = fistSprite;
                weaponIcon.color = Color.white;
                durabilityBar.gameObject.SetActive(false);
                durabilityBar.maxHealthCut.gameObject.SetActive(false);
                reloadButton.gameObject.SetActive(false);
                firemodeBlock.gameObject.SetActive(false);
                ModifiedIcon.gameObject.SetActive(false);
            }
            UIHelper.SetNativeSizeX100(weaponIcon);

            // The hotkey hint is reparented according to whether the durability bar is visible:
            // visible for weapons, hidden for fists. Passing false keeps its local layout relative
            // to the new parent.
            if (durabilityBar.gameObject.activeSelf)
            {
                hotkeyHelper.transform.SetParent(hotkeyHelperParentWithBar, false);
            }
            else
            {
                hotkeyHelper.transform.SetParent(hotkeyHelperParentWithoutBar, false);
            }
            
            hotkeyHelper.gameObject.SetActive(canSwap);

            // When the slot is refreshed while hovered, the tooltip is rebuilt for the new item.
            // With a null item no tooltip is built, but the flag is still set, so the next exit
            // calls HideTooltip.
            if (_pointerInside)
            {
                if (_item != null)
                {
                    SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFistTooltip(_player, _item);
                }
                _createdTooltip = true;
            }

            // Badge precedence: a broken item shows the broken sprite with red button backgrounds.
            // Otherwise hasBlockIcon shows the same sprite over normal backgrounds. The lock block
            // below runs last and overrides the sprite and text.
            if (_item != null && breakable.IsBroken)
            {
                StatusIcon.sprite = BrokenStatusSprite;
                UIHelper.SetNativeSizeX100(StatusIcon);
                StatusIcon.gameObject.SetActive(true);
                StatusText.enabled = false;
                
                button.normalBgSprite = _redBgSprite;
                button.hoverBgSprite = _redHoverBgSprite;
                button.pressedBgSprite = _redPressedBgSprite;
                button.RefreshNormalBackground(button.normalBgSprite);
            }
            else
            {
                if (hasBlockIcon)
                {
                    StatusIcon.sprite = BrokenStatusSprite;
                    StatusText.enabled = false;
                    UIHelper.SetNativeSizeX100(StatusIcon);
                    StatusIcon.gameObject.SetActive(true);
                }
                else
                {
                    StatusIcon.gameObject.SetActive(false);
                }
                
                button.normalBgSprite = _normalBgSprite;
                button.hoverBgSprite = _hoverBgSprite;
                button.pressedBgSprite = _pressedBgSprite;
                button.RefreshNormalBackground(button.normalBgSprite);
            }

            // A locked item shows its lock counter next to the lock sprite.
            if (_item != null && _item.Locked)
            {
                StatusIcon.gameObject.SetActive(true);
                StatusText.text = _item.LockCounter.ToString();
                StatusText.enabled = true;
                StatusIcon.sprite = LockedStatusSprite;
                UIHelper.SetNativeSizeX100(StatusIcon);
                Localization.ActualizeFontAndSize(StatusText, TextContext.SmallNumbers);
                if (_statusTween == null)
                {
                    // DOFade moves the icon alpha to 0.5 over 0.6 seconds, and SetLoops(-1, Yoyo)
                    // repeats it back and forth without end.
                    _statusTween = weaponIcon.DOFade(0.5f, 0.6f).SetLoops(-1, LoopType.Yoyo);
                }
            }
            else
            {
                // Restoring alpha to 1 removes any fade a killed tween left behind, while keeping
                // the red or white tint chosen above.
                weaponIcon.color = new Color(weaponIcon.color.r, weaponIcon.color.g, weaponIcon.color.b, 1f);
                _statusTween?.Kill();
                _statusTween = null;
            }
        }

        private void InitFiremodes(WeaponComponent comp, WeaponRecord record, bool isBroken)
        {
            // The firemode block moves right to x 103 when the weapon requires ammo and its
            // current ammo type is not implicit; otherwise it sits at x 52.
            if (comp.RequireAmmo && comp.CurrentAmmoType != null && !comp.CurrentAmmoType.IsImplictedAmmo)
            {
                firemodeBlock.localPosition = new Vector3(103f, -15f, 0f);
            }
            else
            {
                firemodeBlock.localPosition = new Vector3(52f, -15f, 0f);
            }
            
            // All panels are hidden first, so panels left over from a weapon with more firemodes
            // do not stay visible.
            foreach (var panel in firemodePanels)
            {
                panel.gameObject.SetActive(false);
            }
            
            // Firemode i goes to panel i, so the record must list no more firemodes than
            // firemodePanels holds. A panel is selected when its id equals the current firemode
            // id. Example: three firemodes with the second one current activate panels 0 to 2 and
            // select only panel 1.
            for (var i = 0; i < record.Firemodes.Count; i++)
            {
                var fm = Data.Firemodes.GetRecord(record.Firemodes[i], true);
                var selected = fm.Id.Equals(comp.CurrentFireMode.Id);
                firemodePanels[i].gameObject.SetActive(true);
                firemodePanels[i].Initialize(_player, _playerCommandQueue, selected, isBroken, fm, record);
            }
        }

        private void Awake()
        {
            button.OnClick += ButtonOnOnClick;
        }

        /// <summary>
        /// Hides any tooltip this slot created and stops the lock fade, so a hidden panel leaves no
        /// tooltip or running tween behind.
        /// </summary>
        private void OnDisable()
        {
            OnPointerExit(null);
            if (_statusTween != null)
            {
                _statusTween.Kill();
                _statusTween = null;
            }
        }

        private void ButtonOnOnClick(CommonButton obj, int clickCount)
        {
            // Clicks are ignored while any player command is still queued.
            if (!_playerCommandQueue.Empty)
            {
                return;
            }

            _playerCommandQueue.Add(new SwapWeaponCommand());
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }

            _createdTooltip = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _pointerInside = true;
            // The flag is set even for a null item, so exit still calls HideTooltip.
            _createdTooltip = true;
            if (_item != null)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.BuildFistTooltip(_player, _item);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_createdTooltip)
            {
                SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
            }
            _createdTooltip = false;
            _pointerInside = false;
        }
    }
}
