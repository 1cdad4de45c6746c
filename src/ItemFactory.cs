/*
 * Builds inventory items from data records and copies existing items, attaching components for
 * durability, usage, stacking, expiry, weapons, datadisks or backpack height. It also spawns
 * floor-item views from a prefab. CreateForInventory and CopyItem both fill the shared
 * _componentsCache through CreateComponent or CopyComponent, move its contents onto the new
 * PickupItem, then clear it, so these calls must not interleave. Stack sizes, backpack heights and
 * weapon or armor durability are scaled by the Difficulty preset read from State and by
 * multipliers and a bonus set from outside. Awake registers CreateItemOnFloor with LoadFromJSON.
 */
using System.Collections.Generic;
using SimpleJSON;
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class ItemFactory : SingletonMonoBehaviour<ItemFactory>
    {
        /// <summary>
        /// Fallback sprites returned by the Resolve*Icon methods when a descriptor has no sprite of
        /// its own; ResolveIcon chooses between the one- and two-slot icons by item width.
        /// </summary>
        [SerializeField]
        private Sprite _iconOneSlotPlaceholder = null!;

        [SerializeField]
        private Sprite _iconTwoSlotPlaceholder = null!;

        [SerializeField]
        private Sprite _smallIconPlaceholder = null!;

        [SerializeField]
        private Sprite _shadowPlaceholder = null!;

        [SerializeField]
        private GameObject _itemOnFloorPrefab = null!;

        [InjectState]
        private readonly State _state;
        /// <summary>
        /// Extra stack capacity that CreateComponent adds for consumable, fixation medicine, repair
        /// and placeable device records; stored as short, so SetConsumablesStackBonus narrows its
        /// int argument with a cast.
        /// </summary>
        public short ConsumablesStackBonus { get; private set; }

        public void SetConsumablesStackBonus(int consumablesStackBonus)
        {
            ConsumablesStackBonus = (short)consumablesStackBonus;
        }

        public Sprite ResolveSmallIcon(ItemContentDescriptor desc)
        {
            if(desc.SmallIcon != null)
                return desc.SmallIcon;
            return _smallIconPlaceholder;
        }
        
        public Sprite ResolveIcon(ItemContentDescriptor desc, int widthSize = 1)
        {
            // Any width above 1 picks the two-slot placeholder, so widthSize 2 and 3 get the same
            // fallback; the placeholder is returned only when desc.Icon is null.
            Sprite sizedPlaceholder = widthSize > 1 ? _iconTwoSlotPlaceholder : _iconOneSlotPlaceholder;
            if(desc.Icon != null) 
                return desc.Icon;
            return sizedPlaceholder;
        }
        public Sprite ResolveShadowIcon(ItemContentDescriptor desc)
        {
            if (desc.ShadowOnFloor != null)
                return desc.ShadowOnFloor;
            return _shadowPlaceholder;
        }

        public SpaceTime GetGameTimeNow()
        {
            return _state.Get<SpaceTime>();
        }
        
        /// <summary>
        /// CreateComponent scales a weapon's max durability by this value when it builds the
        /// breakable component; 1 leaves durability unchanged.
        /// </summary>
        public float WeaponDurabilityMult { get; private set; } = 1f;

        public void SetWeaponDurabilityMult(float weaponDurabilityMult)
        {
            this.WeaponDurabilityMult = weaponDurabilityMult;
        }
        
        /// <summary>
        /// Scales the record's MaxStack by the difficulty preset: MaxStack 30 with X3 gives 90,
        /// while X1 or an unlisted value returns MaxStack itself. A null record gives 1, but
        /// Difficulty is read from State before that check. The product is cast to short.
        /// </summary>
        public short GetMaxStackSize(IStackableRecord stackable)
        {
            var difficulty = _state.Get<Difficulty>();
            if (stackable == null)
                return 1;
            switch (difficulty.Preset.ItemsStackSize)
            {
                case ItemStacksSize.X2:
                    return (short)(stackable.MaxStack * 2);
                case ItemStacksSize.X3:
                    return (short)(stackable.MaxStack * 3);
                case ItemStacksSize.X4:
                    return (short)(stackable.MaxStack * 4);
                case ItemStacksSize.X1:
                default:
                    return stackable.MaxStack;
            }
        }
        public float ArmorDurabilityMult { get; private set; } = 1f;

        public void SetArmorDurabilityMult(float armorDurabilityMult)
        {
            ArmorDurabilityMult = armorDurabilityMult;
        }

        /// <summary>
        /// Instantiates the floor prefab, takes its ItemOnFloor component and hands it to
        /// _state.Resolve; position and delay are set only by the overload below.
        /// </summary>
        public ItemOnFloor CreateItemOnFloor()
        {
            var v =  Instantiate(_itemOnFloorPrefab).GetComponent<ItemOnFloor>();
            _state.Resolve(v);
            return v;
        }

        public ItemOnFloor CreateItemOnFloor(int x, int y, float visualDelay)
        {
            var v = CreateItemOnFloor();
            v.Initialize(x, y, visualDelay);
            return v;
        }

        /// <summary>
        /// Creates an item with randomized condition and capacity, asks the obstacle's storage to
        /// put it at CellPosition.Zero, then refreshes the obstacle's visual.
        /// </summary>
        public BasePickupItem CreateItemForObjectStorage(string itemId, MapObstacle mapObstacle)
        {
            var item = CreateForInventory(itemId, true);
            mapObstacle.Store.storage.TryPutItem(item, CellPosition.Zero, false, true);
            mapObstacle.RefreshVisual();
            
            return item;
        }

        public void KillItem(ItemOnFloor view)
        {
            Destroy(view.gameObject);
        }

        /// <summary>
        /// Only ids whose record is a CompositeItemRecord produce an item; any other id is logged
        /// and yields null. Size class and weight come from the primary record. For each record,
        /// CreateComponent fills _componentsCache, then the record is added with a flag marking the
        /// primary one, and then the cached components are added. CheckComponent can therefore see
        /// components that earlier records already put on the item.
        /// </summary>
        public BasePickupItem CreateForInventory(string itemId, bool randomizeConditionAndCapacity = false)
        {
            var itemRecordGroup = Data.Items.GetRecord(itemId, false) as CompositeItemRecord;
            if (itemRecordGroup != null)
            {
                var sizeClass = ((ItemRecord)itemRecordGroup.PrimaryRecord).InventoryWidthSize;
                var weight = ((ItemRecord)itemRecordGroup.PrimaryRecord).Weight;
                var result = new PickupItem(itemId, sizeClass, weight);
                foreach (var itemRecord in itemRecordGroup.Records)
                {
                    CreateComponent(result, _componentsCache, itemRecord, randomizeConditionAndCapacity, ReferenceEquals(itemRecordGroup.PrimaryRecord, itemRecord));
                    result.Add(itemRecord, ReferenceEquals(itemRecordGroup.PrimaryRecord , itemRecord));
                    foreach (var comp in _componentsCache)
                    {
                        result.Add(comp);
                    }
                }
                // Empties the shared cache so that no component of this item is carried into the
                // next build.
                _componentsCache.Clear();

                return result;
            }
            else
            {
                Debug.LogError($"Failed create item by record: '{FormatHelper.ToLog(itemId)}'.");
                return null;
            }
        }

        /// <summary>
        /// Rebuilds one source component as a fresh instance. initialItem is the new copy, not the
        /// source. Current state comes from the source component: durability percent, usage values,
        /// rolled implant sockets and stack count. The caller passes _componentsCache as
        /// itemComponents, so the blocks that add to _componentsCache directly land in the same
        /// list.
        /// </summary>
        private void CopyComponent(PickupItem initialItem, List<PickupItemComponent> itemComponents, PickupItemComponent initialComponent)
        {
            // Starts each source component with an empty list; CopyItem moves the previous
            // contents onto the copy before it calls again.
            itemComponents.Clear();
            
            if (initialComponent is BreakableItemComponent brokenInitiale)
            {
                var broken = new BreakableItemComponent(new BreakableItemRecord
                {
                    MaxDurability = brokenInitiale.MaxDurability,
                    MinDurabilityAfterRepair = brokenInitiale.MinDurabilityAfterRepair,
                    Unbreakable = brokenInitiale.Unbreakable,
                })
                {
                    MaxPenaltyPercent = brokenInitiale.MaxPenaltyPercent,
                    CurrentPercent = brokenInitiale.CurrentPercent
                };
                itemComponents.Add(broken);
            }
            if (initialComponent is UsableItemComponent usableInitial)
            {
                var usable = new UsableItemComponent(usableInitial.MaxUsageValue, usableInitial.UsageCost, usableInitial.IsUsable)
                {
                    CurrentUsageValue = usableInitial.CurrentUsageValue,
                    CurrentMaxUsageValue = usableInitial.CurrentMaxUsageValue
                };
                itemComponents.Add(usable);
            }
            if (initialComponent is AugmentationComponent augInitial)
            {
                var aug = new AugmentationComponent(Data.Items.GetSimpleRecord<AugmentationRecord>(initialItem.Id));
                foreach (var sockets in augInitial.RolledImplantSockets)
                {
                    aug.RolledImplantSockets[sockets.Key] = sockets.Value;
                }
                itemComponents.Add(aug);
            }
            // Vest permission and expiry are added only if neither the copy nor the pending list
            // already holds one.
            if (initialComponent is AllowPutInVestItemComp && !CheckComponent<AllowPutInVestItemComp>(initialItem, itemComponents))
            {
                itemComponents.Add(new AllowPutInVestItemComp());
            }
            if (initialComponent is ExpireComponent expireComponent && !CheckComponent<ExpireComponent>(initialItem, itemComponents))
            {
                itemComponents.Add(new ExpireComponent(expireComponent.ExpireDate,expireComponent.IsStarted));
            }
            // Returns after a stack component, so the later type checks are not reached for it.
            if (initialComponent is StackableItemComponent stackInitial)
            {
                var stack = new StackableItemComponent(stackInitial.Max)
                {
                    Count = stackInitial.Count
                };
                itemComponents.Add(stack);
                return;
            }
            if (initialComponent is WeaponComponent weaponInitial)
            {
                // Ammo type, fire mode and traits come from the weapon record: its DefaultAmmoId,
                // the first entry in Firemodes and a new trait for each of its Traits.
                var weaponRecord = weaponInitial.WeaponRecord;
                var weapon = new WeaponComponent(weaponInitial.WeaponRecord);
                weapon.CurrentAmmoType = Data.Items.GetSimpleRecord<AmmoRecord>(weaponRecord.DefaultAmmoId);
                weapon.CurrentFireMode = Data.Firemodes.GetRecord(weaponRecord.Firemodes[0]);
                foreach (var trait in weaponRecord.Traits)
                {
                    var traitItem = ItemTraitSystem.CreateItemTrait(trait);
                    weapon.Traits.Add(traitItem);
                }
                _componentsCache.Add(weapon);
                
                // A grenade launcher also gets a LauncherComponent loaded with one
                // DefaultGrenadeId for each round in the new weapon's CurrentAmmo.
                if (weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher)
                {
                    var grenadeLauncher = new LauncherComponent();
                    _componentsCache.Add(grenadeLauncher);

                    for (int i = 0; i < weapon.CurrentAmmo; i++)
                    {
                        grenadeLauncher.LoadedGrenadesIds.Add(weaponRecord.DefaultGrenadeId);
                    }
                    
                }
                
            }
            if (initialComponent is DatadiskComponent datadiskInitialComponent)
            {
                var datadiskComponent = new DatadiskComponent();
                datadiskComponent.SetUnlockId(datadiskInitialComponent.UnlockId);
                _componentsCache.Add(datadiskComponent);
            }

            if (initialComponent is SkullComponent skullInitialComponent)
            {
                var skullComponent = new SkullComponent();
                _componentsCache.Add(skullComponent);
            }

            if (initialComponent is ExtendedHeightComp backpackInitialComponent)
            {
                var backpackComponent = new ExtendedHeightComp(backpackInitialComponent.ExtendedHeight);
                _componentsCache.Add(backpackComponent);
            }
        }

        /// <summary>
        /// Turns one data record into components. Each record type is checked in turn, so a record
        /// that implements several interfaces yields several components.
        /// randomizeConditionAndCapacity rolls condition, usage, implant sockets, ammo count and
        /// weapon capacity. isPrimary restricts the generic stack component to the group's primary
        /// record.
        /// </summary>
        private void CreateComponent(PickupItem item, List<PickupItemComponent> itemComponents,
            BasePickupItemRecord itemRecord, bool randomizeConditionAndCapacity, bool isPrimary)
        {
            itemComponents.Clear();
            if (itemRecord is BreakableItemRecord condRecord)
            {
                var broken = new BreakableItemComponent(condRecord);
                itemComponents.Add(broken);
                // Max durability is scaled with rounding: MaxDurability 80 with
                // WeaponDurabilityMult 1.5 becomes 120. A record that is both weapon and armor
                // gets both factors.
                if (itemRecord is WeaponRecord)
                {
                    broken.SetMaxDurability(Mathf.RoundToInt(broken.MaxDurability * WeaponDurabilityMult), true);
                }

                if (itemRecord is IArmorRecord)
                {
                    broken.SetMaxDurability(Mathf.RoundToInt(broken.MaxDurability * ArmorDurabilityMult), true);
                }
                // Condition is rolled between 40 and 100, after the durability scaling above.
                if (randomizeConditionAndCapacity)
                {
                    broken.RandomizeCondition(40, 100);
                }
            }
            if (itemRecord is UsableItemRecord capacityRecord)
            {
                var usable = new UsableItemComponent(capacityRecord.MaxUsage, capacityRecord.UsageCost, capacityRecord.IsUsable);
                itemComponents.Add(usable);
                if (randomizeConditionAndCapacity)
                {
                    usable.RandomizeCapacity(capacityRecord.UsageCost, capacityRecord.MaxUsage);
                }
            }

            if (itemRecord is AugmentationRecord augRecord)
            {
                var aug = new AugmentationComponent(augRecord);
                itemComponents.Add(aug);
                aug.SetImplantSockets(randomizeConditionAndCapacity);
            }

            // Both the item and the pending list are checked, so an item whose records mark it
            // vest-allowed or expirable more than once gets a single component.
            if (itemRecord is IAllowInVestRecord && !CheckComponent<AllowPutInVestItemComp>(item, itemComponents))
            {
                itemComponents.Add(new AllowPutInVestItemComp());
            }

            if (itemRecord is IExpirableRecord && !CheckComponent<ExpireComponent>(item, itemComponents))
            {
                // If an expiry entry exists for this id, the date is the current game time plus
                // ExpiresAfterHours and the component is created started. Without an entry, the
                // date is the current time and the started flag is false.
                var itemToExpire = Data.ItemExpire.GetRecord(itemRecord.Id, true);
                var t = _state.Get<SpaceTime>().Time;
                if (itemToExpire != null)
                {
                    itemComponents.Add(new ExpireComponent(t.AddHours(itemToExpire.ExpiresAfterHours),true));
                }
                else
                {
                    itemComponents.Add(new ExpireComponent(t,false));
                }
                

            }

            if (itemRecord is AmmoRecord amFAKE)
            {
                // Random.Range on ints excludes its upper bound, so the +1 makes MaxAmmoAmount
                // reachable: Min 10 and Max 20 give 10 to 20. The roll is used only when
                // randomizing; otherwise the stack keeps its constructed count.
                int num = UnityEngine.Random.Range(amFAKE.MinAmmoAmount, amFAKE.MaxAmmoAmount + 1);
                var stack = new StackableItemComponent(GetMaxStackSize(amFAKE));
                if (randomizeConditionAndCapacity)
                {
                    stack.Count = (short) num;
                }

                itemComponents.Add(stack);
                // Ammo records stop here, so the generic stack, weapon, datadisk, skull and
                // backpack checks never run for them.
                return;
            }
            if (itemRecord is IStackableRecord stackRecord && isPrimary )
            {
                var capacity = GetMaxStackSize(stackRecord);
                // Bonus example: MaxStack 5 on X2 gives 10, and a ConsumablesStackBonus of 3 makes
                // the capacity 13.
                if (itemRecord is ConsumableRecord || itemRecord is FixationMedicineRecord || itemRecord is RepairRecord ||
                    itemRecord is PlaceableDeviceRecord)
                {
                    capacity += ConsumablesStackBonus;
                }
                
                var stack = new StackableItemComponent(capacity);
                stack.Count = 1;
                itemComponents.Add(stack);
            }
            if (itemRecord is WeaponRecord weaponRecord)
            {
                var weapon = new WeaponComponent(weaponRecord);
                weapon.CurrentAmmoType = Data.Items.GetSimpleRecord<AmmoRecord>(weaponRecord.DefaultAmmoId);
                weapon.CurrentFireMode = Data.Firemodes.GetRecord(weaponRecord.Firemodes[0]);
                foreach (var trait in weaponRecord.Traits)
                {
                    var traitItem = ItemTraitSystem.CreateItemTrait(trait);
                    weapon.Traits.Add(traitItem);
                }
                // Capacity is randomized before the launcher is filled, so the number of loaded
                // grenades follows the rolled ammo.
                if (randomizeConditionAndCapacity)
                {
                    weapon.RandomizeCapacity();
                }
                _componentsCache.Add(weapon);

                if (weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher)
                {
                    var grenadeLauncher = new LauncherComponent();
                    _componentsCache.Add(grenadeLauncher);

                    for (int i = 0; i < weapon.CurrentAmmo; i++)
                    {
                        grenadeLauncher.LoadedGrenadesIds.Add(weaponRecord.DefaultGrenadeId);
                    }
                    
                }
            }
            if (itemRecord is DatadiskRecord datadiskRecord)
            {
                var datadiskComponent = new DatadiskComponent();
                // Picks one unlock id uniformly; the int Range upper bound is exclusive, so every
                // index from 0 to Count-1 can come up.
                datadiskComponent.SetUnlockId(datadiskRecord.UnlockIds[UnityEngine.Random.Range(0, datadiskRecord.UnlockIds.Count)]);
                _componentsCache.Add(datadiskComponent);
            }

            if (itemRecord is SkullRecord skullRecord)
            {
                var skullComponent = new SkullComponent();
                _componentsCache.Add(skullComponent);
            }
            // Height is multiplied by the preset's BackpacksSize: Height 4 on X3 becomes 12, while
            // X1 or an unlisted value leaves it unchanged.
            if (itemRecord is BackpackRecord backpackRecord)
            {
                var difficulty = _state.Get<Difficulty>();
                var extendedHeight = backpackRecord.Height;
                switch (difficulty.Preset.BackpacksSize)
                {
                    case BackpackSize.X2:
                        extendedHeight *= 2;
                        break;
                    case BackpackSize.X3:
                        extendedHeight *= 3;
                        break;
                    case BackpackSize.X4:
                        extendedHeight *= 4;
                        break;
                    case BackpackSize.X1:
                    default:
                        break;
                }
                var backpackComponent = new ExtendedHeightComp(extendedHeight);
                _componentsCache.Add(backpackComponent);
            }
        }

        /// <summary>
        /// True when the item already holds a T or the pending list holds one; the list match uses
        /// "is", so subclasses of T count.
        /// </summary>
        private static bool CheckComponent<T>(PickupItem item, List<PickupItemComponent> itemComponents) where T : PickupItemComponent
        {
            if (item.Comp<T>() != null)
                return true;
            foreach (var comp in itemComponents)
            {
                if (comp is T)
                    return true;
            }
            return false;
        }
        
        
        /// <summary>
        /// Scratch list shared by both build paths; it is cleared at the start of each component
        /// call and after each item.
        /// </summary>
        private readonly List<PickupItemComponent> _componentsCache = new List<PickupItemComponent>();

        /// <summary>
        /// Copies only PickupItem instances; any other item is logged and gives null. Components
        /// are rebuilt first through CopyComponent, then the source's records are re-added in order
        /// with index 0 flagged as primary.
        /// </summary>
        public BasePickupItem CopyItem(BasePickupItem initialItem)
        {
            if (initialItem is PickupItem primaryObj)
            {
                var result = new PickupItem(initialItem.Id, initialItem.InventoryWidthSize, initialItem.SingleWeight);
                foreach (var itemRecord in primaryObj.Components)
                {
                    CopyComponent(result, _componentsCache, itemRecord);
                    foreach (var comp in _componentsCache)
                    {
                        result.Add(comp);
                    }
                }
                _componentsCache.Clear();
                for (var i = 0; i < primaryObj.Records.Count; i++)
                {
                    result.Add(primaryObj.Records[i], i == 0);
                }

                return result;
            }
            else
            {
                Debug.LogError($"Failed to copy item by record: '{initialItem.Id}'.");
                return null;
            }
        }
        
        /// <summary>
        /// Makes LoadFromJSON build ItemOnFloor objects through CreateItemOnFloor, so loaded floor
        /// items are prefab instances passed to _state.Resolve.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            LoadFromJSON.AddCustomActivator(typeof(ItemOnFloor), (t, n) => this.CreateItemOnFloor());
        }
    }
}
