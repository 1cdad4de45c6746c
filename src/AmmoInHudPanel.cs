/*
 * Shows the current weapon's loaded ammo type on the HUD and, on click, opens a list of other
 * compatible ammo stacks from the inventory to reload with. Initialize is re-run whenever the
 * weapon changes; it hides the panel for weapons that need no ammo or for empty launchers, and
 * otherwise caches the creatures, weapon and inventory that the click handlers read later.
 * Clicking the current slot toggles the list. RefreshSlots builds one AmmoSlot per matching
 * inventory stack, and picking one unloads the weapon if needed and reloads it from that stack.
 * _slots and _items always change together, with RemoveSlots clearing both.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MELLAFEN
{
    public class AmmoInHudPanel : MonoBehaviour
    {
        public AmmoSlot currentAmmoSlot;
        public AmmoSlot ammoSlotPrefab;
        public Transform slotsParent;
        
        [SerializeField] private CommonButton _button;
        [SerializeField] private Sprite _normalBgSprite;
        [SerializeField] private Sprite _hoverBgSprite;
        [SerializeField] private Sprite _pressedBgSprite;
        
        [SerializeField] private Sprite _redBgSprite;
        [SerializeField] private Sprite _redHoverBgSprite;
        [SerializeField] private Sprite _redPressedBgSprite;
        
        private bool _showList;
        private Creatures _creatures;
        private BasePickupItem _weapon;
        private Inventory _inventory;
        private bool _isBroken;
        private bool _isSelfcharging;
        private bool _isReloading;
        /// <summary>
        /// Holds the spawned list slots so RemoveSlots can unsubscribe and destroy each one.
        /// </summary>
        private readonly List<AmmoSlot> _slots = new List<AmmoSlot>();
        /// <summary>
        /// Maps each spawned slot back to the inventory stack it shows, so OnAmmoSelected can find
        /// the item to reload from.
        /// </summary>
        private readonly Dictionary<AmmoSlot, BasePickupItem> _items = new Dictionary<AmmoSlot, BasePickupItem>();
        
        /// <summary>
        /// Always closes any open list first. The out value is the loaded ammo plus every matching
        /// inventory stack. For example, 5 loaded with stacks of 20 and 10 of the same ammo id
        /// gives 35. For a launcher it is just the loaded count, and it is 0 when the panel is
        /// hidden.
        /// </summary>
        public void Initialize(Creatures creatures, BasePickupItem weaponItem, bool isBroken, Inventory inventory, out int totalCurrentAmmo)
        {
            RemoveSlots();
            _showList = false;
            _isBroken = isBroken;
            // A positive LockCounter counts as reloading, which blocks the list toggle in
            // CurrentAmmoSlotOnRightClick.
            _isReloading = weaponItem != null && weaponItem.LockCounter > 0;
            slotsParent.gameObject.SetActive(false);
            var weapon = weaponItem?.Comp<WeaponComponent>();
            var launcher = weaponItem?.Comp<LauncherComponent>();
            if (weapon == null || weapon.CurrentAmmoType == null || (weapon.RequireAmmo == false) ||
                launcher != null && launcher.LoadedGrenadesIds.Count == 0)
            {
                gameObject.SetActive(false);
                totalCurrentAmmo = 0;
                return;
            }
            
            // These are assigned only on the visible path, after the early return.
            _creatures = creatures;
            _weapon = weaponItem;
            _inventory = inventory;
            _isSelfcharging = weapon.IsSelfcharging;
            gameObject.SetActive(true);

            if (launcher != null)
            {
                totalCurrentAmmo = weapon.CurrentAmmo;
                // Only the first loaded grenade's record is shown, and the button is disabled so
                // no ammo list can be opened for a launcher.
                var grenadeRecord = Data.Items.GetSimpleRecord<GrenadeRecord>(launcher.LoadedGrenadesIds[0]);
                currentAmmoSlot.Initialize(grenadeRecord);
                _button.SetInteractable(false);
            }
            else
            {
                var descriptor = weaponItem.Record<WeaponRecord>().ContentDescriptor as WeaponDescriptor;
                // GetCurrentAmmoTotalCount reads _weapon and _inventory, so it must run after the
                // assignments above.
                totalCurrentAmmo = weapon.CurrentAmmo + GetCurrentAmmoTotalCount(weapon.CurrentAmmoType);
                currentAmmoSlot.Initialize(weapon.CurrentAmmoType, weapon.OverridenAmmo, totalCurrentAmmo);
                if (descriptor.OverrideAmmoIcon != null)
                {
                    currentAmmoSlot.SetAmmoIcon(descriptor.OverrideAmmoIcon);
                }
                _button.SetInteractable(true);
            }

            // Broken weapons get the red sprite set. RefreshNormalBackground applies the chosen
            // normal sprite right away rather than waiting for the next button state change.
            if(isBroken)
            {
                _button.normalBgSprite = _redBgSprite;
                _button.hoverBgSprite = _redHoverBgSprite;
                _button.pressedBgSprite = _redPressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
            }
            else
            {
                _button.normalBgSprite = _normalBgSprite;
                _button.hoverBgSprite = _hoverBgSprite;
                _button.pressedBgSprite = _pressedBgSprite;
                _button.RefreshNormalBackground(_button.normalBgSprite);
            }
            // Compact view hides the count text until the list is opened.
            currentAmmoSlot.CompactView(true);
            currentAmmoSlot.AmmoIcon.color = isBroken ? Color.red : Color.white;
        }

        private void Start()
        {
            // The subscription happens once here, so repeated Initialize calls do not stack
            // handlers.
            currentAmmoSlot.OnClicked += CurrentAmmoSlotOnRightClick;
        }
        
        /// <summary>
        /// Ignored when the weapon is broken, self-charging or reloading. A second click while the
        /// list is open closes it and returns to the compact view.
        /// </summary>
        private void CurrentAmmoSlotOnRightClick(AmmoSlot obj)
        {
            if (_isBroken || _isSelfcharging || _isReloading)
            {
                return;
            }
            if (_showList)
            {
                RemoveSlots();
                _showList = false;
                slotsParent.gameObject.SetActive(false);
                currentAmmoSlot.CompactView(true);
                return;
            }
            _showList = true;
            slotsParent.gameObject.SetActive(true);
            currentAmmoSlot.CompactView(false);
            RefreshSlots();
        }

        /// <summary>
        /// Lists stacks from every storage whose ammo type matches the weapon's required type but
        /// whose id differs from the loaded one, which is already shown in currentAmmoSlot.
        /// </summary>
        private void RefreshSlots()
        {
            RemoveSlots();
            foreach (var storage in _inventory.Storages)
            {
                var items = storage.Items;
                var weapon = _weapon.Comp<WeaponComponent>();
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.Is<AmmoRecord>())
                    {
                        var ammoRecord = item.Record<AmmoRecord>();
                        if (ammoRecord.AmmoType.Equals(weapon.RequiredAmmoType)
                            && !ammoRecord.Id.Equals(weapon.CurrentAmmoType.Id))
                        {
                            AddSlot(item);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sums StackCount over all storages for items that match both the weapon's required ammo
        /// type and the given record's id.
        /// </summary>
        private int GetCurrentAmmoTotalCount(AmmoRecord record)
        {
            int ret = 0;
            var weapon = _weapon.Comp<WeaponComponent>();
            foreach (var storage in _inventory.Storages)
            {
                var items = storage.Items;
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.Is<AmmoRecord>())
                    {
                        var ammoRecord = item.Record<AmmoRecord>();
                        if (ammoRecord.AmmoType.Equals(weapon.RequiredAmmoType) && ammoRecord.Id.Equals(record.Id))
                        {
                            ret += item.StackCount;
                        }
                    }
                }
            }
            return ret;
        }

        private void AddSlot(BasePickupItem item)
        {
            // Each slot is created under slotsParent, keeping its local layout values
            // (worldPositionStays is false).
            var slot = Instantiate(ammoSlotPrefab, slotsParent, false);
            var weapon = _weapon.Comp<WeaponComponent>();
            slot.Initialize(item.Record<AmmoRecord>(), weapon.OverridenAmmo, (int) item.StackCount);
            slot.CompactView(false);
            // Adding the same slot twice would throw, but every slot here is freshly instantiated.
            _items.Add(slot, item);
            slot.OnClicked += OnAmmoSelected;
            _slots.Add(slot);
        }
        
        /// <summary>
        /// Unsubscribing before Destroy means a slot that is still alive until the end of the frame
        /// cannot call OnAmmoSelected.
        /// </summary>
        private void RemoveSlots()
        {
            _items.Clear();
            foreach (var slot in _slots)
            {
                slot.OnClicked -= OnAmmoSelected;
                Destroy(slot.gameObject);
            }
            _slots.Clear();
        }
        
        /// <summary>
        /// If the weapon still holds rounds, it is unloaded through the inventory screen first, and
        /// then a reload from the chosen stack is requested. Only the list container is hidden
        /// afterwards.
        /// </summary>
        private void OnAmmoSelected(AmmoSlot obj)
        {
            var item = _items[obj];
            if (_weapon.Comp<WeaponComponent>().CurrentAmmo > 0)
            {
                UI.Get<InventoryScreen>().TryUnloadWeapon(_weapon, true);
            }
            PlayerInteractionSystem.Reload(_creatures, item);
            slotsParent.gameObject.SetActive(false);
        }
    }
}
