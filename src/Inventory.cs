/*
 * Keeps a character's carried gear: two grid stores for backpack and vest contents, plus one-item
 * slots for weapons and worn equipment. Subscribe wires the ItemStorage events to handlers. These
 * resize the stores to match the equipped backpack or vest, add or remove the servo-arm weapon
 * slot, recompute ItemsWeight and re-raise the inventory's own events. When a resize leaves items
 * that no longer fit, they go to the other stores first and then to a floor storage supplied by
 * the floor getter. The container lists are not saved, so the constructor or OnAfterLoad must
 * rebuild them before Subscribe runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class Inventory : IAfterLoad
    {
        /// <summary>
        /// Gates UpdateTotalBonusVestSize only; the vest-slot handlers below resize the vest store
        /// without checking it.
        /// </summary>
        [Save] public bool CanHaveVest;
        [Save] public ItemStorage BackpackStore;
        [Save] public ItemStorage VestStore;

        /// <summary>
        /// Endless skips every resize driven by the backpack and vest slots, and lets
        /// TryAddItemToAnyStorage grow the backpack store a row at a time instead of failing.
        /// </summary>
        [Save] private BackpackMode _backpackMode;

        /// <summary>
        /// Vest width granted by perks, set through RefreshPerkVestBonus; added to the base vest
        /// width together with _effectVestSize.
        /// </summary>
        [Save] private int _bonusVestSize;

        /// <summary>
        /// Vest width granted by wound effects, set through RefreshEffectsVestBonus.
        /// </summary>
        [Save] private int _effectVestSize;

        /// <summary>
        /// Widths and height the stores fall back to when the vest or backpack is taken off, as set
        /// by the sized constructor.
        /// </summary>
        [Save] private int _defaultVestWidth;
        [Save] private int _defaultBackpackWidth;
        [Save] private int _defaultBackpackHeight;

        /// <summary>
        /// Saved flags only; the 0x0 sizes they stand for are stored in the slots themselves.
        /// </summary>
        [Save] private bool _weaponSlotsDisabled;
        [Save] private bool _equipmentSlotsDisabled;
        
        /// <summary>
        /// These four lists are not saved and hold the same ItemStorage objects as the fields. They
        /// are filled by the sized constructor and again by OnAfterLoad, and every loop in this
        /// class goes through them.
        /// </summary>
        private List<ItemStorage> _storages = new List<ItemStorage>();
        private List<ItemStorage> _slots = new List<ItemStorage>();
        private List<ItemStorage> _allContainers = new List<ItemStorage>();
        private List<ItemStorage> _weaponSlots = new List<ItemStorage>();
        
        /// <summary>
        /// Supplies the floor storage that receives resize overflow; null until
        /// InitializeItemsOnFloor is called and again after ClearDependencies.
        /// </summary>
        private IFloorItemsGetter _floorItemsGetter;

        /// <summary>
        /// Each event starts with an empty handler, so the code can invoke it directly without a
        /// null check.
        /// </summary>
        public event Action OnBodyEquipmentSlotChanged = () => { };
        public event Action OnWeaponChanged = () => { };
        public event Action OnWeightChanged = () => { };
        public event Action OnWeaponSwaped = () => { };
        public event Action OnBackpackChanged = () => { };

        public BasePickupItem CurrentWeapon
        {
            get
            {
                // Picks the item in the active slot, then falls back to the bare-hands weapon and
                // then to the arm-stump slot. The result is null only when all three are empty.
                BasePickupItem weaponToUse = null;
                switch (CurrentSlotType)
                {
                    case WeaponSlotType.Primary:
                        weaponToUse = PrimarySlot.First;
                        break;
                    case WeaponSlotType.Secondary:
                        weaponToUse = SecondarySlot.First;
                        break;
                    case WeaponSlotType.ServoArm:
                        weaponToUse = ServoArmSlot.First;
                        break;
                    case WeaponSlotType.Additional:
                        weaponToUse = AdditionalSlot.First;
                        break;
                }

                if (weaponToUse == null)
                {
                    if (BareHandsSlot.First != null)
                    {
                        weaponToUse = BareHandsSlot.First;
                    }
                    else
                    {
                        weaponToUse = ArmStumpSlot.First;
                    }
                }

                return weaponToUse;
            }
        }
        
        /// <summary>
        /// Unarmed when there is no weapon or the item has no WeaponRecord.
        /// </summary>
        public WeaponClass CurrentWeaponClass => CurrentWeapon?.Record<WeaponRecord>()?.WeaponClass ?? WeaponClass.Unarmed;
        
        public WeaponSubClass CurrentWeaponSubClass => CurrentWeapon?.Record<WeaponRecord>()?.WeaponSubClass ?? WeaponSubClass.Default;

        /// <summary>
        /// Throwing needs a weapon without the BUnthrowable trait that is not locked and is not the
        /// bare-hands item itself.
        /// </summary>
        public bool CanThrowCurrentWeapon =>
            CurrentWeapon != null
            && !ItemTraitSystem.TryGetValue(CurrentWeapon.Comp<WeaponComponent>().Traits, "BUnthrowable", out bool _)
            && !CurrentWeapon.Locked
            && CurrentWeapon != BareHandsSlot.First;

        /// <summary>
        /// Armor, vests, helmets
        /// Not inventory
        /// </summary>
        public float EquipmentWeight
        {
            // Sums TotalWeight over every slot in _slots except BareHandsSlot; the two grid stores
            // are not counted here.
            get
            {
                float weight = 0f;
                foreach (ItemStorage storage in _slots)
                {
                    if (storage == null || storage == BareHandsSlot)
                        continue;
                    weight += storage.TotalWeight;
                }

                return weight;
            }
        }

        /// <summary>
        /// Written only by RecalculateCurrentWeight, so it is stale until an event or OnAfterLoad
        /// triggers that method.
        /// </summary>
        public float ItemsWeight { get; private set; }

        /// <summary>
        /// ServoArmSlot and AdditionalSlot start at 0x0; a non-zero area means the slot exists,
        /// granted by a servo-arm backpack or by EnableAdditionalSlot.
        /// </summary>
        public bool HasServoArm => ServoArmSlot.Width * ServoArmSlot.Height > 0;
        public bool HasAdditionalSlot => AdditionalSlot.Width * AdditionalSlot.Height > 0;

        public bool WeaponSlotsDisabled => _weaponSlotsDisabled;
        public bool EquipmentSlotsDisabled => _equipmentSlotsDisabled;

        /// <summary>
        /// These hand out the live lists rather than copies, so callers that add or remove entries
        /// change what every loop here iterates.
        /// </summary>
        public List<ItemStorage> AllContainers => _allContainers;
        public List<ItemStorage> Storages => _storages;
        public List<ItemStorage> Slots => _slots;
        public List<ItemStorage> WeaponSlots => _weaponSlots;

        /// <summary>
        /// ArmStumpSlot is kept out of all four lists, so it takes no part in weight, emptiness,
        /// subscriptions or the item searches; only CurrentWeapon and EquipArmStumpSlot use it.
        /// </summary>
        [Save] public ItemStorage ArmStumpSlot = new ItemStorage(ItemStorageSource.WeaponSlot, 2, 1, typeof(WeaponRecord), ItemStorageWorkMode.OneItem); 
        [Save] public ItemStorage BareHandsSlot = new ItemStorage(ItemStorageSource.WeaponSlot, 2, 1, typeof(WeaponRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage PrimarySlot = new ItemStorage(ItemStorageSource.WeaponSlot, 2, 1, typeof(WeaponRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage SecondarySlot = new ItemStorage(ItemStorageSource.WeaponSlot, 2, 1, typeof(WeaponRecord), ItemStorageWorkMode.OneItem);
        /// <summary>
        /// Created at 0x0 so HasAdditionalSlot and HasServoArm report false until the slot is
        /// resized to 2x1.
        /// </summary>
        [Save] public ItemStorage AdditionalSlot = new ItemStorage(ItemStorageSource.WeaponSlot, 0, 0, typeof(WeaponRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage ServoArmSlot = new ItemStorage(ItemStorageSource.WeaponSlot, 0, 0, typeof(WeaponRecord), ItemStorageWorkMode.OneItem);

        [Save] public ItemStorage BackpackSlot = new ItemStorage(ItemStorageSource.BackpackSlot, 2, 1, typeof(BackpackRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage VestSlot = new ItemStorage(ItemStorageSource.VestSlot, 2, 1, typeof(VestRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage ArmorSlot = new ItemStorage(ItemStorageSource.ArmorSlot, 2, 1, typeof(ArmorRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage HelmetSlot = new ItemStorage(ItemStorageSource.HelmetSlot, 1, 1, typeof(HelmetRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage LeggingsSlot = new ItemStorage(ItemStorageSource.LeggingsSlot, 1, 1, typeof(LeggingsRecord), ItemStorageWorkMode.OneItem);
        [Save] public ItemStorage BootsSlot = new ItemStorage(ItemStorageSource.BootsSlot, 1, 1, typeof(BootsRecord), ItemStorageWorkMode.OneItem);

        /// <summary>
        /// Saved so the selected weapon slot survives loading; only the constructor,
        /// SetCurrentWeaponSlot and SwapCurrentWeapon change it.
        /// </summary>
        [Save] public WeaponSlotType CurrentSlotType { get; private set; }

        public int TotalBonusVestSize => _bonusVestSize + _effectVestSize;

        public bool Empty
        {
            get
            {
                // Any item in the backpack or vest store makes the inventory non-empty.
                foreach (ItemStorage storage in _storages)
                {
                    if (!storage.Empty)
                        return false;
                }

                foreach (ItemStorage slot in _slots)
                {
                    // The bare-hands weapon is ignored, so a character holding only that still
                    // counts as empty.
                    if (slot != BareHandsSlot && !slot.Empty)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Reused scratch list for ResizeStorage, cleared before and after each use.
        /// </summary>
        private List<BasePickupItem> _cacheExcessItems = new List<BasePickupItem>(10);

        /// <summary>
        /// Leaves the stores null and the lists empty with nothing subscribed, so the object is
        /// only usable once its saved fields are filled and OnAfterLoad has run.
        /// </summary>
        public Inventory()
        {
        }

        /// <summary>
        /// The backpack store has no item-type filter. The vest store is one row of
        /// defaultVestWidth cells restricted to vest items, so with the default of 0 it holds
        /// nothing until a vest is worn.
        /// </summary>
        public Inventory(int defaultBackpackWidth, int defaultBackpackHeight, int defaultVestWidth = 0, BackpackMode backpackMode = BackpackMode.Normal, bool canHaveVest = false)
        {
            _defaultBackpackWidth = defaultBackpackWidth;
            _defaultBackpackHeight = defaultBackpackHeight;
            _defaultVestWidth = defaultVestWidth;
            _backpackMode = backpackMode;

            BackpackStore = new ItemStorage(ItemStorageSource.Backpack, defaultBackpackWidth, defaultBackpackHeight, null, ItemStorageWorkMode.Normal);
            VestStore = new ItemStorage(ItemStorageSource.Vest, defaultVestWidth, 1, null, ItemStorageWorkMode.OnlyVestItems);

            // The lists must be filled before Subscribe, which loops over _slots and _storages to
            // attach the stack-count handler.
            _storages.Add(BackpackStore);
            _storages.Add(VestStore);

            _slots.Add(BareHandsSlot);
            _slots.Add(PrimarySlot);
            _slots.Add(SecondarySlot);
            _slots.Add(ServoArmSlot);
            _slots.Add(AdditionalSlot);
            _slots.Add(HelmetSlot);
            _slots.Add(LeggingsSlot);
            _slots.Add(BootsSlot);
            _slots.Add(ArmorSlot);
            _slots.Add(BackpackSlot);
            _slots.Add(VestSlot);


            // _allContainers holds the stores first and then the slots; RemoveSpecificItem(string)
            // relies on this order to choose which match it removes.
            _allContainers.AddRange(_storages);
            _allContainers.AddRange(_slots);

            _weaponSlots.Add(BareHandsSlot);
            _weaponSlots.Add(PrimarySlot);
            _weaponSlots.Add(SecondarySlot);
            _weaponSlots.Add(ServoArmSlot);
            _weaponSlots.Add(AdditionalSlot);

            // A fresh inventory starts with Primary active, so CurrentWeapon begins with whatever
            // PrimarySlot holds.
            CurrentSlotType = WeaponSlotType.Primary;

            Subscribe();
            CanHaveVest = canHaveVest;
        }

        /// <summary>
        /// The container fields come back from the save, but the lists and event subscriptions do
        /// not. This rebuilds both in the constructor's order and then recomputes ItemsWeight,
        /// which is not saved.
        /// </summary>
        public void OnAfterLoad()
        {
            _storages.Clear();
            _slots.Clear();
            _allContainers.Clear();
            _weaponSlots.Clear();

            _storages.Add(BackpackStore);
            _storages.Add(VestStore);

            _slots.Add(BareHandsSlot);
            _slots.Add(PrimarySlot);
            _slots.Add(SecondarySlot);
            _slots.Add(ServoArmSlot);
            _slots.Add(AdditionalSlot);
            _slots.Add(HelmetSlot);
            _slots.Add(LeggingsSlot);
            _slots.Add(BootsSlot);
            _slots.Add(ArmorSlot);
            _slots.Add(BackpackSlot);
            _slots.Add(VestSlot);

            _allContainers.AddRange(_storages);
            _allContainers.AddRange(_slots);

            _weaponSlots.Add(BareHandsSlot);
            _weaponSlots.Add(PrimarySlot);
            _weaponSlots.Add(SecondarySlot);
            _weaponSlots.Add(ServoArmSlot);
            _weaponSlots.Add(AdditionalSlot);

            // Calling this on an instance that is already subscribed attaches every handler a
            // second time; Unsubscribe removes one copy per call.
            Subscribe();

            // Done after Subscribe so OnWeightChanged reaches any listeners already attached to
            // this inventory.
            RecalculateCurrentWeight();
        }

        public override string ToString()
        {
            // Stores get a header followed by one line per item; slots are written as a single
            // line each using their own ToString.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (ItemStorage storage in _storages)
            {
                sb.AppendLine($"{storage}: ");
                for (var i = 0; i < storage.Items.Count; i++)
                {
                    sb.AppendLine(storage.Items[i].ToString());
                }

                sb.AppendLine();
            }

            foreach (ItemStorage storage in _slots)
            {
                sb.AppendLine(storage.ToString());
            }

            return sb.ToString();
        }

        public void DisableWeaponSlots()
        {
            // Resize is called directly, not ResizeStorage, so the inventory does not rehome any
            // items left in the shrunken slots. BareHandsSlot is included because its source is
            // WeaponSlot.
            foreach (ItemStorage slot in _slots)
            {
                if (slot.Source == ItemStorageSource.WeaponSlot)
                {
                    slot.Resize(0, 0);
                }
            }

            _weaponSlotsDisabled = true;
        }

        public void DisableEquipmentSlots()
        {
            // Covers every slot whose source is not WeaponSlot, which includes BackpackSlot and
            // VestSlot as well as the armor pieces.
            foreach (ItemStorage slot in _slots)
            {
                if (slot.Source != ItemStorageSource.WeaponSlot)
                {
                    slot.Resize(0, 0);
                }
            }

            _equipmentSlotsDisabled = true;
        }
        
        /// <summary>
        /// Replaces four events with empty handlers, dropping all outside listeners, then re-adds
        /// the two weight hooks that Subscribe attaches. OnBackpackChanged keeps its listeners, and
        /// the ItemStorage subscriptions stay in place.
        /// </summary>
        public void ClearDependencies()
        {
            OnBodyEquipmentSlotChanged = () => { };
            OnWeaponChanged = () => { };
            OnWeightChanged = () => { };
            OnWeaponSwaped = () => { };

            OnBodyEquipmentSlotChanged += RecalculateCurrentWeight;
            OnWeaponChanged += RecalculateCurrentWeight;

            _floorItemsGetter = null;
        }

        /// <summary>
        /// Armor, leggings and boots share the helmet handlers, and all five weapon slots share the
        /// primary handlers, so each group raises one event whichever slot changed.
        /// </summary>
        public void Subscribe()
        {
            VestSlot.OnItemAdded += VestSlotOnOnItemAdded;
            VestSlot.OnItemRemoved += VestSlotOnOnItemRemoved;
            VestSlot.OnItemSwitched += VestSlotOnOnItemSwitched;
            BackpackSlot.OnItemAdded += BackpackSlotOnItemAdded;
            BackpackSlot.OnItemRemoved += BackpackSlotOnItemRemoved;
            BackpackSlot.OnItemSwitched += BackpackSlotOnOnItemSwitched;
            VestStore.OnItemAdded += VestOrBackpackContentChanged;
            VestStore.OnItemRemoved += VestOrBackpackContentChanged;
            VestStore.OnItemSwitched += VestOrBackpackContentSwitched;
            BackpackStore.OnItemAdded += VestOrBackpackContentChanged;
            BackpackStore.OnItemRemoved += VestOrBackpackContentChanged;
            BackpackStore.OnItemSwitched += VestOrBackpackContentSwitched;
            HelmetSlot.OnItemAdded += HelmetSlotOnOnItemAdded;
            HelmetSlot.OnItemRemoved += HelmetSlotOnOnItemRemoved;
            HelmetSlot.OnItemSwitched += HelmetSlotOnOnItemSwitched;
            ArmorSlot.OnItemAdded += HelmetSlotOnOnItemAdded;
            ArmorSlot.OnItemRemoved += HelmetSlotOnOnItemRemoved;
            ArmorSlot.OnItemSwitched += HelmetSlotOnOnItemSwitched;
            LeggingsSlot.OnItemAdded += HelmetSlotOnOnItemAdded;
            LeggingsSlot.OnItemRemoved += HelmetSlotOnOnItemRemoved;
            LeggingsSlot.OnItemSwitched += HelmetSlotOnOnItemSwitched;
            BootsSlot.OnItemAdded += HelmetSlotOnOnItemAdded;
            BootsSlot.OnItemRemoved += HelmetSlotOnOnItemRemoved;
            BootsSlot.OnItemSwitched += HelmetSlotOnOnItemSwitched;
            PrimarySlot.OnItemAdded += PrimarySlotOnOnItemAdded;
            PrimarySlot.OnItemRemoved += PrimarySlotOnOnItemRemoved;
            PrimarySlot.OnItemSwitched += PrimarySlotOnOnItemSwitched;
            SecondarySlot.OnItemAdded += PrimarySlotOnOnItemAdded;
            SecondarySlot.OnItemRemoved += PrimarySlotOnOnItemRemoved;
            SecondarySlot.OnItemSwitched += PrimarySlotOnOnItemSwitched;
            ServoArmSlot.OnItemAdded += PrimarySlotOnOnItemAdded;
            ServoArmSlot.OnItemRemoved += PrimarySlotOnOnItemRemoved;
            ServoArmSlot.OnItemSwitched += PrimarySlotOnOnItemSwitched;
            AdditionalSlot.OnItemAdded += PrimarySlotOnOnItemAdded;
            AdditionalSlot.OnItemRemoved += PrimarySlotOnOnItemRemoved;
            AdditionalSlot.OnItemSwitched += PrimarySlotOnOnItemSwitched;
            BareHandsSlot.OnItemAdded += PrimarySlotOnOnItemAdded;
            BareHandsSlot.OnItemRemoved += PrimarySlotOnOnItemRemoved;
            BareHandsSlot.OnItemSwitched += PrimarySlotOnOnItemSwitched;

            // A stack count can change without any item being added or removed, so every container
            // also recomputes weight on that signal.
            foreach (ItemStorage storage in _slots)
            {
                storage.OnItemStackCountChanged += RecalculateCurrentWeight;
            }

            foreach (ItemStorage storage in _storages)
            {
                storage.OnItemStackCountChanged += RecalculateCurrentWeight;
            }

            // Hooking weight onto these two events means every handler that raises them also
            // refreshes ItemsWeight and raises OnWeightChanged.
            OnBodyEquipmentSlotChanged += RecalculateCurrentWeight;
            OnWeaponChanged += RecalculateCurrentWeight;
        }

        /// <summary>
        /// Mirrors Subscribe handler for handler; it must run against the same list contents, or
        /// the stack-count handlers stay attached to storages no longer in the lists.
        /// </summary>
        public void Unsubscribe()
        {
            VestSlot.OnItemAdded -= VestSlotOnOnItemAdded;
            VestSlot.OnItemRemoved -= VestSlotOnOnItemRemoved;
            VestSlot.OnItemSwitched -= VestSlotOnOnItemSwitched;
            BackpackSlot.OnItemAdded -= BackpackSlotOnItemAdded;
            BackpackSlot.OnItemRemoved -= BackpackSlotOnItemRemoved;
            BackpackSlot.OnItemSwitched -= BackpackSlotOnOnItemSwitched;
            VestStore.OnItemAdded -= VestOrBackpackContentChanged;
            VestStore.OnItemRemoved -= VestOrBackpackContentChanged;
            VestStore.OnItemSwitched -= VestOrBackpackContentSwitched;
            BackpackStore.OnItemAdded -= VestOrBackpackContentChanged;
            BackpackStore.OnItemRemoved -= VestOrBackpackContentChanged;
            BackpackStore.OnItemSwitched -= VestOrBackpackContentSwitched;
            HelmetSlot.OnItemAdded -= HelmetSlotOnOnItemAdded;
            HelmetSlot.OnItemRemoved -= HelmetSlotOnOnItemRemoved;
            HelmetSlot.OnItemSwitched -= HelmetSlotOnOnItemSwitched;
            ArmorSlot.OnItemAdded -= HelmetSlotOnOnItemAdded;
            ArmorSlot.OnItemRemoved -= HelmetSlotOnOnItemRemoved;
            ArmorSlot.OnItemSwitched -= HelmetSlotOnOnItemSwitched;
            LeggingsSlot.OnItemAdded -= HelmetSlotOnOnItemAdded;
            LeggingsSlot.OnItemRemoved -= HelmetSlotOnOnItemRemoved;
            LeggingsSlot.OnItemSwitched -= HelmetSlotOnOnItemSwitched;
            BootsSlot.OnItemAdded -= HelmetSlotOnOnItemAdded;
            BootsSlot.OnItemRemoved -= HelmetSlotOnOnItemRemoved;
            BootsSlot.OnItemSwitched -= HelmetSlotOnOnItemSwitched;
            PrimarySlot.OnItemAdded -= PrimarySlotOnOnItemAdded;
            PrimarySlot.OnItemRemoved -= PrimarySlotOnOnItemRemoved;
            PrimarySlot.OnItemSwitched -= PrimarySlotOnOnItemSwitched;
            SecondarySlot.OnItemAdded -= PrimarySlotOnOnItemAdded;
            SecondarySlot.OnItemRemoved -= PrimarySlotOnOnItemRemoved;
            SecondarySlot.OnItemSwitched -= PrimarySlotOnOnItemSwitched;
            ServoArmSlot.OnItemAdded -= PrimarySlotOnOnItemAdded;
            ServoArmSlot.OnItemRemoved -= PrimarySlotOnOnItemRemoved;
            ServoArmSlot.OnItemSwitched -= PrimarySlotOnOnItemSwitched;
            AdditionalSlot.OnItemAdded -= PrimarySlotOnOnItemAdded;
            AdditionalSlot.OnItemRemoved -= PrimarySlotOnOnItemRemoved;
            AdditionalSlot.OnItemSwitched -= PrimarySlotOnOnItemSwitched;
            BareHandsSlot.OnItemAdded -= PrimarySlotOnOnItemAdded;
            BareHandsSlot.OnItemRemoved -= PrimarySlotOnOnItemRemoved;
            BareHandsSlot.OnItemSwitched -= PrimarySlotOnOnItemSwitched;

            foreach (ItemStorage storage in _slots)
            {
                storage.OnItemStackCountChanged -= RecalculateCurrentWeight;
            }

            foreach (ItemStorage storage in _storages)
            {
                storage.OnItemStackCountChanged -= RecalculateCurrentWeight;
            }

            OnBodyEquipmentSlotChanged -= RecalculateCurrentWeight;
            OnWeaponChanged -= RecalculateCurrentWeight;
        }

        /// <summary>
        /// Passing null means overflow from later resizes that cannot go to the other stores is
        /// removed from its storage and not placed anywhere.
        /// </summary>
        public void InitializeItemsOnFloor(IFloorItemsGetter floorItemsGetter = null)
        {
            _floorItemsGetter = floorItemsGetter;
        }

        /// <summary>
        /// A worn backpack or vest takes the highest lock counter among its contents; for example,
        /// contents locked at 0, 3 and 1 give 3, and an empty store resets it to 0.
        /// </summary>
        public void CheckLockStates()
        {
            if (!BackpackSlot.Empty)
            {
                CheckLockState(BackpackSlot.First, BackpackStore);
            }

            if (!VestSlot.Empty)
            {
                CheckLockState(VestSlot.First, VestStore);
            }

            // A locked servo-arm weapon also raises the backpack item's lock to at least its own
            // counter. This line reads BackpackSlot.First without checking it.
            if (!ServoArmSlot.Empty && ServoArmSlot.First.Locked)
            {
                BackpackSlot.First.LockCounter = (byte) Mathf.Max(BackpackSlot.First.LockCounter, ServoArmSlot.First.LockCounter);
            }
        }

        public void EquipBareHandSlot(BasePickupItem item)
        {
            // The slot holds one item, so it is cleared before the move; events are sent, which
            // raises OnWeaponChanged.
            BareHandsSlot.RemoveAllItems();
            ItemInteractionSystem.Move(item, BareHandsSlot, CellPosition.Zero, true);
        }

        public void EquipArmStumpSlot(BasePickupItem item)
        {
            ArmStumpSlot.RemoveAllItems();
            ItemInteractionSystem.Move(item, ArmStumpSlot, CellPosition.Zero, true);
        }
        
        public void RemoveBareHandWeapon()
        {
            BareHandsSlot.RemoveAllItems();
        }

        /// <summary>
        /// The counter is narrowed to a byte after taking the maximum over the storage's items.
        /// </summary>
        private void CheckLockState(BasePickupItem pickupItem, ItemStorage storage)
        {
            int maxLock = 0;
            foreach (BasePickupItem basePickupItem in storage.Items)
            {
                maxLock = Math.Max(basePickupItem.LockCounter, maxLock);
            }

            pickupItem.LockCounter = (byte) maxLock;
        }

        /// <summary>
        /// Backpack slots and the grid stores fall through to the default case and accept any item
        /// here; type limits for those come from the storages themselves.
        /// </summary>
        public static bool ValidStorageForItem(BasePickupItem item, ItemStorage storage)
        {
            switch (storage.Source)
            {
                case ItemStorageSource.VestSlot:
                    return item.Is<VestRecord>();
                case ItemStorageSource.ArmorSlot:
                    return item.Is<ArmorRecord>();
                case ItemStorageSource.HelmetSlot:
                    return item.Is<HelmetRecord>();
                case ItemStorageSource.WeaponSlot:
                    return item.Is<WeaponRecord>();
                case ItemStorageSource.LeggingsSlot:
                    return item.Is<LeggingsRecord>();
                case ItemStorageSource.BootsSlot:
                    return item.Is<BootsRecord>();
                default:
                    return true;
            }
        }

        /// <summary>
        /// Idempotent. A null floor storage is passed because the slot is only being grown from 0x0
        /// to 2x1.
        /// </summary>
        public void EnableAdditionalSlot()
        {
            if (HasAdditionalSlot)
            {
                return;
            }

            ResizeStorage(AdditionalSlot, 2, 1, null);
        }

        /// <summary>
        /// Type checks run in a fixed order, and the first match decides the target slot. When the
        /// slot move fails, putIfSlotBusy lets the item go into the backpack store and then the
        /// vest store. The sendEvent flag applies only to the slot move. Anything not matched goes
        /// straight to the stores, backpack first.
        /// </summary>
        public bool TakeOrEquip(BasePickupItem item, bool putIfSlotBusy = false, bool sendEvent = true)
        {
            if (item.Is<WeaponRecord>())
            {
                ItemStorage weaponSlotToEquip = GetWeaponSlotToEquip();

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            if (item.Is<BackpackRecord>())
            {
                ItemStorage weaponSlotToEquip = BackpackSlot;

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            if (item.Is<VestRecord>())
            {
                ItemStorage weaponSlotToEquip = VestSlot;

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            // Grenades are never put into a slot here; they go to the vest store first and then
            // the backpack store, whatever putIfSlotBusy says. An item that also matched an
            // earlier check takes that branch instead.
            if (item.Is<GrenadeRecord>())
            {
                return TryAddItemToAnyStorage(item, CellPosition.Zero, StoragePriority.Vest);
            }

            if (item.Is<HelmetRecord>())
            {
                ItemStorage weaponSlotToEquip = HelmetSlot;

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            if (item.Is<ArmorRecord>())
            {
                ItemStorage weaponSlotToEquip = ArmorSlot;

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            if (item.Is<LeggingsRecord>())
            {
                ItemStorage weaponSlotToEquip = LeggingsSlot;

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            if (item.Is<BootsRecord>())
            {
                ItemStorage weaponSlotToEquip = BootsSlot;

                return ItemInteractionSystem.Move(item, weaponSlotToEquip, CellPosition.Zero, sendEvent) ||
                       (putIfSlotBusy &&
                        TryAddItemToAnyStorage(item, CellPosition.Zero));
            }

            return TryAddItemToAnyStorage(item, CellPosition.Zero);
        }

        /// <summary>
        /// Unlike TakeOrEquip, an occupied slot is swapped: the old item goes to the stores or the
        /// floor. Grenades and other unmatched items go to the stores, backpack first.
        /// </summary>
        public bool Equip(BasePickupItem item, ItemStorage floorStorage)
        {
            if (item.Is<WeaponRecord>())
            {
                ItemStorage weaponSlotToEquip = GetWeaponSlotToEquip();

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            if (item.Is<BackpackRecord>())
            {
                ItemStorage weaponSlotToEquip = BackpackSlot;

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            if (item.Is<VestRecord>())
            {
                ItemStorage weaponSlotToEquip = VestSlot;

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            if (item.Is<HelmetRecord>())
            {
                ItemStorage weaponSlotToEquip = HelmetSlot;

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            if (item.Is<ArmorRecord>())
            {
                ItemStorage weaponSlotToEquip = ArmorSlot;

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            if (item.Is<LeggingsRecord>())
            {
                ItemStorage weaponSlotToEquip = LeggingsSlot;

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            if (item.Is<BootsRecord>())
            {
                ItemStorage weaponSlotToEquip = BootsSlot;

                return EquipSpecificItem(item, weaponSlotToEquip, floorStorage);
            }

            return TryAddItemToAnyStorage(item, CellPosition.Zero);
        }

        /// <summary>
        /// Returns only the four selectable slots; unlike CurrentWeapon, it does not fall back to
        /// bare hands, and any other slot type gives null.
        /// </summary>
        public ItemStorage GetCurrentActiveSlot()
        {
            return CurrentSlotType switch
            {
                WeaponSlotType.Primary => PrimarySlot,
                WeaponSlotType.Secondary => SecondarySlot,
                WeaponSlotType.ServoArm => ServoArmSlot,
                WeaponSlotType.Additional => AdditionalSlot,
                _ => null,
            };
        }

        private ItemStorage GetWeaponSlotToEquip()
        {
            // Primary is used only if it is both empty and not blocked. Otherwise Secondary is
            // used, and if that is taken, an existing empty additional slot, then an existing
            // empty servo-arm slot. If all are full, the occupied Secondary is returned and the
            // caller's move decides the outcome. For example, with Primary and Secondary full, no
            // additional slot and an empty servo arm, the servo arm is chosen.
            ItemStorage weaponSlotToEquip = PrimarySlot.Empty && !PrimarySlot.IsBlocked ? PrimarySlot : SecondarySlot;
            if (!weaponSlotToEquip.Empty)
            {
                if (HasAdditionalSlot && AdditionalSlot.Empty)
                {
                    weaponSlotToEquip = AdditionalSlot;
                }
                else if (HasServoArm && ServoArmSlot.Empty)
                {
                    weaponSlotToEquip = ServoArmSlot;
                }
            }

            return weaponSlotToEquip;
        }
        
        /// <summary>
        /// Returns false without changes when the current occupant is locked.
        /// </summary>
        private bool EquipSpecificItem(BasePickupItem item, ItemStorage target, ItemStorage floorStorage)
        {
            if (target.Empty)
            {
                return ItemInteractionSystem.Move(item, target, CellPosition.Zero, true);
            }

            BasePickupItem itemInHand = target.First;
            if (itemInHand.Locked)
            {
                return false;
            }

            // The occupant is removed first so the one-item slot has room for the new item.
            target.Remove(itemInHand);
            if (ItemInteractionSystem.Move(item, target, CellPosition.Zero, true))
            {
                // The displaced item goes to the stores first. If neither store has room it goes
                // to floorStorage, which must then be non-null.
                if (!TryAddItemToAnyStorage(itemInHand, CellPosition.Zero))
                {
                    floorStorage.AddItemAndReshuffle(itemInHand);
                }

                return true;
            }

            // When the new item cannot be placed, the old item is put back at the origin cell and
            // the call reports failure.
            target.TryPutItem(itemInHand, CellPosition.Zero);
            return false;
        }

        public bool ContainsItemOfType<T>()
            where T : BasePickupItemRecord
        {
            // Store items are checked one by one; slots hold one item each, so only First is
            // checked, and bare hands count too.
            for (var i = 0; i < _storages.Count; i++)
            {
                ItemStorage storage = _storages[i];
                for (var j = 0; j < storage.Items.Count; j++)
                {
                    if (storage.Items[j].Is<T>())
                    {
                        return true;
                    }
                }
            }

            for (var i = 0; i < _slots.Count; i++)
            {
                if (!_slots[i].Empty && _slots[i].First.Is<T>())
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasItemsToDisassemble()
        {
            // Scans every container, including the slots and bare hands; ArmStumpSlot is not in
            // the list.
            foreach (ItemStorage storage in _allContainers)
            {
                foreach (BasePickupItem pickupItem in storage.Items)
                {
                    if (ItemInteractionSystem.CanDisassemble(pickupItem))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Adds stack counts, not item entries, by exact id across stores and slots. For example,
        /// backpack stacks of 30 and 15 plus a slot item with stack 1 give 46.
        /// </summary>
        public int GetSpecificItemCount(string itemId)
        {
            int count = 0;
            for (var i = 0; i < _storages.Count; i++)
            {
                ItemStorage storage = _storages[i];

                for (var j = 0; j < storage.Items.Count; j++)
                {
                    if (storage.Items[j].Id.Equals(itemId))
                    {
                        count += storage.Items[j].StackCount;
                    }
                }
            }

            for (var i = 0; i < _slots.Count; i++)
            {
                if (!_slots[i].Empty && _slots[i].First.Id.Equals(itemId))
                {
                    count += _slots[i].First.StackCount;
                }
            }

            return count;
        }

        /// <summary>
        /// Only the two stores are searched, matching by id alone with no ammo-type check. It
        /// returns as soon as the running total reaches count, and returns false if no id matches,
        /// even for a count of 0.
        /// </summary>
        public bool ContainsAnyOfSpecificAmmo(List<string> ammoIds, int count)
        {
            int countCached = 0;
            foreach (ItemStorage storage in _storages)
            {
                foreach (BasePickupItem pickupItem in storage.Items)
                {
                    if (ammoIds.Contains(pickupItem.Id))
                    {
                        countCached += pickupItem.StackCount;
                        if (countCached >= count)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the whole first matching item, whatever its stack size, searching backpack,
        /// vest, then slots in list order; at most one item is removed.
        /// </summary>
        public void RemoveSpecificItem(string itemId)
        {
            for (var i = 0; i < _allContainers.Count; i++)
            {
                ItemStorage storage = _allContainers[i];
                for (var j = 0; j < storage.Items.Count; j++)
                {
                    if (storage.Items[j].Id.Equals(itemId))
                    {
                        storage.Remove(storage.Items[j]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Only the stores are searched. Each is walked backwards so removing an entry does not
        /// shift the ones still to visit. Whole stacks are removed while the remaining count covers
        /// them, and the last one is trimmed. For example, stacks of 10 then 5 with count 12: the 5
        /// is removed, leaving 7, and the 10 drops to 3.
        /// </summary>
        public void RemoveSpecificItem(string itemId, short count)
        {
            foreach (ItemStorage storage in _storages)
            {
                for (var i = storage.Items.Count - 1; i >= 0; i--)
                {
                    if (storage.Items[i].Id.Equals(itemId))
                    {
                        BasePickupItem pickupItem = storage.Items[i];
                        if (pickupItem.StackCount <= count)
                        {
                            count -= pickupItem.StackCount;
                            storage.Remove(storage.Items[i]);
                        }
                        else
                        {
                            pickupItem.StackCount -= count;
                            if (pickupItem.IsUsable)
                            {
                                // Usable items are told the number of stacks just taken, which is
                                // the remaining count at this point.
                                pickupItem.Comp<UsableItemComponent>().ChangeStacksCapacity(count);
                            }
                            count = 0;
                        }

                        if (count <= 0)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ids are used in list order, so earlier ids are taken from first. Only items with an
        /// AmmoRecord count. If there is not enough, whatever exists is removed and nothing is
        /// reported. For example, ids A then B needing 20, with A at 12 and B at 30: A is emptied
        /// and removed, and B drops to 22.
        /// </summary>
        public void RemoveAnyOfSpecificAmmo(List<string> ammoIds, short requiredCount)
        {
            foreach (string ammoId in ammoIds)
            {
                if (requiredCount <= 0)
                {
                    return;
                }
                
                for (var i = 0; i < _storages.Count; i++)
                {
                    ItemStorage storage = _storages[i];

                    for (var j = storage.Items.Count - 1; j >= 0; j--)
                    {
                        BasePickupItem pickupItem = storage.Items[j];
                        if (pickupItem.Id.Equals(ammoId) && pickupItem.Is<AmmoRecord>())
                        {
                            short countToRemove = Math.Min(pickupItem.StackCount, requiredCount);
                            pickupItem.StackCount -= countToRemove;
                            requiredCount -= countToRemove;
                            // Emptied stacks are removed; partly used stacks stay with their
                            // reduced count.
                            if (pickupItem.StackCount == 0)
                            {
                                storage.Remove(pickupItem);
                            }

                            if (requiredCount == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Any item leaving its storage goes to the stores first and otherwise to itemsOnFloor,
        /// which must then be non-null.
        /// </summary>
        public void Unequip(BasePickupItem item, ItemStorage itemsOnFloor)
        {
            item.Storage.Remove(item);
            if (TryAddItemToAnyStorage(item, CellPosition.Zero))
            {
                return;
            }

            itemsOnFloor.AddItemAndReshuffleOptional(item);
        }

        /// <summary>
        /// Only items in a slot are detached first. On false, an item taken from a slot is left in
        /// no storage of this inventory.
        /// </summary>
        public bool Unequip(BasePickupItem item)
        {
            if (Slots.Contains(item.Storage))
            {
                item.Storage.Remove(item);
            }

            return TryAddItemToAnyStorage(item, CellPosition.Zero);
        }

        /// <summary>
        /// Primary and Secondary are available unless blocked; Additional and ServoArm are
        /// available only when they have a non-zero size. Any other type logs an error through
        /// Unity and returns false.
        /// </summary>
        public bool IsSlotAvailable(WeaponSlotType slotType)
        {
            bool isBlockedPrimarySlot = PrimarySlot.IsBlocked;
            bool isBlockedSecondarySlot = SecondarySlot.IsBlocked;

            switch (slotType)
            {
                case WeaponSlotType.Primary:
                    return !isBlockedPrimarySlot;
                case WeaponSlotType.Secondary:
                    return !isBlockedSecondarySlot;
                case WeaponSlotType.Additional:
                    return HasAdditionalSlot;
                case WeaponSlotType.ServoArm:
                    return HasServoArm;
                default:
                    Debug.LogError($"IsSlotAvailable is not implemented {slotType} SlotType!");
                    return false;
            }
        }

        /// <summary>
        /// No availability check is made, and OnWeaponSwaped fires only when the slot actually
        /// changes.
        /// </summary>
        public void SetCurrentWeaponSlot(WeaponSlotType slotType)
        {
            if (CurrentSlotType == slotType)
            {
                return;
            }

            CurrentSlotType = slotType;
            OnWeaponSwaped();
        }

        /// <summary>
        /// Cycles Primary, Secondary, Additional, ServoArm and back to Primary, skipping slots that
        /// do not exist. A locked current weapon stops the swap unless force is set.
        /// </summary>
        public bool SwapCurrentWeapon(bool force = false)
        {
            if (CurrentWeapon != null && CurrentWeapon.Locked && !force)
            {
                return false;
            }

            // A blocked primary slot counts only when bare hands are empty; with a bare-hands
            // weapon, Primary stays in the cycle.
            bool isBlockedPrimarySlot = PrimarySlot.IsBlocked && BareHandsSlot.First == null;
            switch (CurrentSlotType)
            {
                case WeaponSlotType.Primary:
                    CurrentSlotType = WeaponSlotType.Secondary;
                    break;
                case WeaponSlotType.Secondary:
                {
                    // With no extra slots and Primary unusable there is nowhere to go, so it
                    // returns false without raising OnWeaponSwaped. Moving from Primary to
                    // Secondary does not check whether Secondary is blocked.
                    if (!HasServoArm && !HasAdditionalSlot && isBlockedPrimarySlot)
                    {
                        return false;
                    }

                    CurrentSlotType = HasAdditionalSlot ? WeaponSlotType.Additional :
                        HasServoArm ? WeaponSlotType.ServoArm :
                        WeaponSlotType.Primary;
                    break;
                }
                case WeaponSlotType.Additional:
                    CurrentSlotType = HasServoArm ? WeaponSlotType.ServoArm :
                        isBlockedPrimarySlot ? WeaponSlotType.Secondary :
                        WeaponSlotType.Primary;
                    break;
                case WeaponSlotType.ServoArm:
                    CurrentSlotType = isBlockedPrimarySlot ? WeaponSlotType.Secondary : WeaponSlotType.Primary;
                    break;
            }

            OnWeaponSwaped();
            return true;
        }

        /// <summary>
        /// Searches _slots in list order, bare hands first, and returns the first unblocked item
        /// whose weapon record can amputate and which is not broken. The record null check is what
        /// skips armor and other non-weapon slots.
        /// </summary>
        public BasePickupItem GetFirstAmputationWeapon()
        {
            foreach (ItemStorage slot in _slots)
            {
                if (!slot.Empty)
                {
                    WeaponRecord recordData = slot.First.Record<WeaponRecord>();
                    if (!slot.IsBlocked &&
                        recordData != null &&
                        recordData.MeleeCanAmputate &&
                        !slot.First.Comp<BreakableItemComponent>().IsBroken)
                    {
                        return slot.First;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the total from scratch rather than adjusting it, counting both stores and every
        /// slot except bare hands. OnWeightChanged fires even when the total is unchanged.
        /// </summary>
        public void RecalculateCurrentWeight()
        {
            ItemsWeight = 0f;
            foreach (ItemStorage storage in _storages)
            {
                ItemsWeight += storage.TotalWeight;
            }

            foreach (ItemStorage storage in _slots)
            {
                if (storage != BareHandsSlot)
                {
                    ItemsWeight += storage.TotalWeight;
                }
            }

            OnWeightChanged();
        }

        /// <summary>
        /// Only the bare-hands slot is kept on death.
        /// </summary>
        public bool IsStorageDropsOnDeath(ItemStorage itemStorage)
        {
            return itemStorage != BareHandsSlot;
        }

        /// <summary>
        /// An unchanged value returns early, so no vest resize and no OnBodyEquipmentSlotChanged
        /// follow.
        /// </summary>
        public void RefreshPerkVestBonus(int value)
        {
            if (_bonusVestSize == value)
            {
                return;
            }
            
            _bonusVestSize = value;
            UpdateTotalBonusVestSize();
        }

        public void RefreshEffectsVestBonus(EffectsController effectsController)
        {
            // Mathf.RoundToInt rounds halves to the even integer, so a summed bonus of 2.5 gives 2
            // and 3.5 gives 4.
            var bonusSize = Mathf.RoundToInt(effectsController.SumEffectsValue<WoundEffectBonusVestSlot>(w => w.Value));

            if (_effectVestSize == bonusSize)
            {
                return;
            }
            
            _effectVestSize = bonusSize;
            UpdateTotalBonusVestSize();
        }
        
        private void UpdateTotalBonusVestSize()
        {
            if (!CanHaveVest)
            {
                return;
            }
            
            // The vest store width is the base width plus both bonuses, with height always 1. For
            // example, with a base of 2, a perk bonus of 1 and an effect bonus of 2, the width is
            // 5 with no vest, or 7 under a vest with capacity 4.
            int bonusSize = _bonusVestSize + _effectVestSize;

            if (VestSlot.Empty)
            {
                ResizeVest(_defaultVestWidth + bonusSize, 1, _floorItemsGetter?.GetActualFloorItems());
            }
            else
            {
                var vestRecord = VestSlot.First.Record<VestRecord>();
                ResizeVest(vestRecord.SlotCapacity + bonusSize, 1, _floorItemsGetter?.GetActualFloorItems());
            }

            // Raised even when ResizeVest found the size already correct, which also triggers a
            // weight recalculation.
            OnBodyEquipmentSlotChanged();
        }

        private void VestSlotOnOnItemAdded(BasePickupItem item)
        {
            // In Endless mode the vest store keeps its size; listeners are still told that
            // equipment changed.
            if (_backpackMode == BackpackMode.Endless)
            {
                OnBodyEquipmentSlotChanged();
                return;
            }

            var vestRecord = item.Record<VestRecord>();
            // The store is sized from the newly worn vest's capacity plus both bonuses; items that
            // no longer fit are rehomed by ResizeStorage.
            ResizeVest(vestRecord.SlotCapacity + TotalBonusVestSize, 1, _floorItemsGetter?.GetActualFloorItems());
            OnBodyEquipmentSlotChanged();
        }

        private void VestSlotOnOnItemRemoved(BasePickupItem item)
        {
            if (_backpackMode == BackpackMode.Endless)
            {
                OnBodyEquipmentSlotChanged();
                return;
            }
            
            // Without a vest the store shrinks back to the base width plus bonuses, pushing
            // overflow to the backpack store or the floor.
            ResizeVest(_defaultVestWidth + TotalBonusVestSize, 1, _floorItemsGetter?.GetActualFloorItems());
            OnBodyEquipmentSlotChanged();
        }

        private void VestSlotOnOnItemSwitched(BasePickupItem source, BasePickupItem item)
        {
            if (_backpackMode == BackpackMode.Endless)
            {
                OnBodyEquipmentSlotChanged();
                return;
            }
            
            // Sizes the store from the incoming vest, not the one replaced.
            var vestRecord = item.Record<VestRecord>();
            ResizeVest(vestRecord.SlotCapacity + TotalBonusVestSize, 1, _floorItemsGetter?.GetActualFloorItems());
            OnBodyEquipmentSlotChanged();
        }

        private void VestOrBackpackContentChanged(BasePickupItem item)
        {
            RecalculateCurrentWeight();
        }

        private void VestOrBackpackContentSwitched(BasePickupItem source, BasePickupItem item)
        {
            RecalculateCurrentWeight();
        }


        private void BackpackSlotOnItemAdded(BasePickupItem item)
        {
            // Weight is recomputed before the Endless check, so it stays current in both modes.
            RecalculateCurrentWeight();
            
            if (_backpackMode == BackpackMode.Endless)
            {
                return;
            }

            var breakableComponent = item.Comp<BreakableItemComponent>();
            var backpackRecord = item.Record<BackpackRecord>();
            // The height comes from ItemInteractionSystem for this item rather than straight from
            // the record, while the width comes from the record.
            int height = ItemInteractionSystem.GetBackpackHeight(item);
            
            ResizeBackpack(backpackRecord.Width, height, _floorItemsGetter?.GetActualFloorItems());
            // A broken servo-arm backpack still resizes the store but does not open the servo-arm
            // slot. Without the flag, the servo-arm slot is left as it was.
            if (backpackRecord.AddServoArm && !breakableComponent.IsBroken)
            {
                ResizeStorage(ServoArmSlot, 2, 1, _floorItemsGetter?.GetActualFloorItems());
            }

            OnBackpackChanged();
        }

        private void BackpackSlotOnItemRemoved(BasePickupItem item)
        {
            RecalculateCurrentWeight();
            
            if (_backpackMode == BackpackMode.Endless)
            {
                return;
            }

            var backpackRecord = item.Record<BackpackRecord>();

            // Taking the backpack off restores the constructor's default store size.
            ResizeBackpack(_defaultBackpackWidth, _defaultBackpackHeight, _floorItemsGetter?.GetActualFloorItems());
            // The servo-arm slot is closed only if the removed backpack provided one. If it was
            // active, a forced swap moves selection off the now 0x0 slot, even when its weapon is
            // locked.
            if (backpackRecord.AddServoArm)
            {
                ResizeStorage(ServoArmSlot, 0, 0, _floorItemsGetter?.GetActualFloorItems());

                if (CurrentSlotType == WeaponSlotType.ServoArm)
                {
                    SwapCurrentWeapon(true);
                }
            }

            OnBackpackChanged();
        }

        private void BackpackSlotOnOnItemSwitched(BasePickupItem source, BasePickupItem item)
        {
            RecalculateCurrentWeight();
            
            if (_backpackMode == BackpackMode.Endless)
            {
                return;
            }

            var breakableComponent = item.Comp<BreakableItemComponent>();
            var backpackRecord = item.Record<BackpackRecord>();
            int height = ItemInteractionSystem.GetBackpackHeight(item);

            ResizeBackpack(backpackRecord.Width, height, _floorItemsGetter?.GetActualFloorItems());
            // When switching, the servo-arm slot is opened for a working servo-arm backpack and
            // otherwise closed if it exists. Selection is forced off it in the same way as on
            // removal.
            if (backpackRecord.AddServoArm && !breakableComponent.IsBroken)
            {
                ResizeStorage(ServoArmSlot, 2, 1, _floorItemsGetter?.GetActualFloorItems());
            }
            else if (HasServoArm)
            {
                ResizeStorage(ServoArmSlot, 0, 0, _floorItemsGetter?.GetActualFloorItems());
                if (CurrentSlotType == WeaponSlotType.ServoArm)
                {
                    SwapCurrentWeapon(true);
                }
            }

            OnBackpackChanged();
        }

        /// <summary>
        /// Shared by the helmet, armor, leggings and boots slots through Subscribe; each just
        /// signals an equipment change.
        /// </summary>
        private void HelmetSlotOnOnItemRemoved(BasePickupItem item)
        {
            OnBodyEquipmentSlotChanged();
        }

        private void HelmetSlotOnOnItemAdded(BasePickupItem item)
        {
            OnBodyEquipmentSlotChanged();
        }

        private void HelmetSlotOnOnItemSwitched(BasePickupItem source, BasePickupItem obj)
        {
            OnBodyEquipmentSlotChanged();
        }

        /// <summary>
        /// Shared by all five weapon slots; OnWeaponChanged also recalculates weight through the
        /// hook added in Subscribe.
        /// </summary>
        private void PrimarySlotOnOnItemSwitched(BasePickupItem source, BasePickupItem obj)
        {
            OnWeaponChanged();
        }

        private void PrimarySlotOnOnItemRemoved(BasePickupItem obj)
        {
            OnWeaponChanged();
        }

        private void PrimarySlotOnOnItemAdded(BasePickupItem obj)
        {
            OnWeaponChanged();
        }

        private void ResizeBackpack(int width, int height, ItemStorage itemsOnFloor)
        {
            int intWidth = BackpackStore.Width;
            int intHeight = BackpackStore.Height;
            // A same-size request does nothing, so no reshuffle happens and no overflow is
            // produced.
            if (intWidth != width || intHeight != height)
            {
                ResizeStorage(BackpackStore, width, height, itemsOnFloor);
            }
        }

        private void ResizeVest(int width, int height, ItemStorage itemsOnFloor)
        {
            int intWidth = VestStore.Width;
            int intHeight = VestStore.Height;
            if (intWidth != width || intHeight != height)
            {
                ResizeStorage(VestStore, width, height, itemsOnFloor);
            }
        }

        /// <summary>
        /// Resizes and collects the items returned in _cacheExcessItems. Normally each one tries
        /// the backpack and vest stores first. With forceFloor, or when no store takes it, it goes
        /// to itemsOnFloor. If there is no floor storage, it is only removed from whatever storage
        /// it is in.
        /// </summary>
        public void ResizeStorage(ItemStorage storage, int width, int height, ItemStorage itemsOnFloor,
            bool forceFloor = false)
        {
            _cacheExcessItems.Clear();
            // The storage being resized is itself one of the targets that TryAddItemToAnyStorage
            // may pick for its own overflow.
            storage.ResizeAndReshuffle(width, height, ref _cacheExcessItems);
            for (var index = 0; index < _cacheExcessItems.Count; index++)
            {
                BasePickupItem excessItem = _cacheExcessItems[index];
                if (forceFloor)
                {
                    if (itemsOnFloor != null)
                    {
                        itemsOnFloor.AddItemAndReshuffle(excessItem);
                    }
                    else
                    {
                        excessItem.Storage?.Remove(excessItem);
                    }
                }
                else
                {
                    if (!TryAddItemToAnyStorage(excessItem, CellPosition.Zero))
                    {
                        if (itemsOnFloor != null)
                        {
                            itemsOnFloor.AddItemAndReshuffle(excessItem);
                        }
                        else
                        {
                            excessItem.Storage?.Remove(excessItem);
                        }
                    }
                }
            }

            // Cleared again afterwards so the shared list does not keep references to items after
            // the call.
            _cacheExcessItems.Clear();
        }

        /// <summary>
        /// All callers in this class pass CellPosition.Zero with hasSpecialPos left false. Backpack
        /// priority is the default, and only grenades ask for the vest first.
        /// </summary>
        private bool TryAddItemToAnyStorage(BasePickupItem item, CellPosition specificPos,
            StoragePriority first = StoragePriority.Backpack, bool hasSpecialPos = false)
        {
            bool allowVestSplitting = true;

            // The current game time is passed to each merge attempt.
            SpaceTime gameTimeNow = ItemFactory.Instance.GetGameTimeNow();
            // Stackable items are merged into existing stacks first, backpack store then vest
            // store. A partial merge keeps going with what is left, and only a full merge ends the
            // call here.
            if (item.IsStackable)
            {
                foreach (ItemStorage storage in _storages)
                {
                    if (ItemInteractionSystem.TryMergeIntoStorage(storage, item, gameTimeNow, out bool fullMerge))
                    {
                        if (fullMerge)
                        {
                            return true;
                        }
                    }
                }
            }

            // In Endless mode the backpack store never refuses: if the item does not fit, the
            // store gains one row and the item is added, so the call always returns true.
            if (_backpackMode == BackpackMode.Endless)
            {
                if (!BackpackStore.TryPutItem(item, specificPos, hasSpecialPos))
                {
                    BackpackStore.ExpandHeight(1);
                    BackpackStore.AddItemAndReshuffleOptional(item);
                }

                return true;
            }

            // Normal mode tries the preferred store and then the other one; false means neither
            // store accepted the item.
            return first switch
            {
                StoragePriority.Vest => allowVestSplitting && VestStore.TryPutItem(item, specificPos, hasSpecialPos) ||
                                        BackpackStore.TryPutItem(item, specificPos, hasSpecialPos),
                StoragePriority.Backpack => BackpackStore.TryPutItem(item, specificPos, hasSpecialPos) ||
                                            (allowVestSplitting &&
                                             VestStore.TryPutItem(item, specificPos, hasSpecialPos)),
                _ => false
            };
        }

        /// <summary>
        /// Normal resizes the stores to the worn backpack and vest. Endless leaves their sizes
        /// alone and grows the backpack store on demand.
        /// </summary>
        public enum BackpackMode
        {
            Normal,
            Endless
        }
    }
}
