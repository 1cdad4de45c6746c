/*
 * A pickup item built from the records of its composite table entry plus a list of components;
 * only the components are saved. OnAfterLoad restores the cached stackable and usable components,
 * refills the record list from Data.Items, and adds an augmentation component when an augmentation
 * record exists and none is attached. Record, Comp and View return the first match in list order,
 * so a primary record inserted at index 0 wins. Setting StackCount asks the owning storage to
 * recalculate weight.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [Serializable]
    public class PickupItem : BasePickupItem, IAfterLoad
    {
        [Save] private List<PickupItemComponent> _components = new List<PickupItemComponent>();

        /// <summary>
        /// Not saved. It is filled by OnAfterLoad or Add, so after deserialization it stays empty
        /// until OnAfterLoad runs.
        /// </summary>
        private List<BasePickupItemRecord> _records = new List<BasePickupItemRecord>();

        /// <summary>
        /// Cached copies of components held in _components. Add and OnAfterLoad set them, so the
        /// properties below do not scan the list.
        /// </summary>
        private StackableItemComponent _stackable;
        private UsableItemComponent _usable;
        /// <summary>
        /// An item with a stackable component whose Max is 1 does not count as stackable.
        /// </summary>
        public override bool IsStackable => _stackable != null && MaxStack > 1;
        public override short MaxStack => _stackable?.Max ?? 1;
        /// <summary>
        /// An item without a stackable component counts as a full stack, and one without a usable
        /// component as having full usages.
        /// </summary>
        public override bool IsFullStack => _stackable == null || _stackable.IsMax;
        public override bool IsUsable => _usable != null && _usable.IsUsable;
        public override bool HasFullUsages => _usable == null || _usable.IsMax;
        public override bool CanPutInVest => Comp<AllowPutInVestItemComp>() != null;
        public override bool IsMultiRecordItem => _records.Count > 1;

        public IReadOnlyList<PickupItemComponent> Components => _components;
        public IReadOnlyList<BasePickupItemRecord> Records => _records;

        public override short StackCount
        {
            get => _stackable?.Count ?? base.StackCount;
            set
            {
                if (_stackable != null)
                    _stackable.Count = value;
                else
                    base.StackCount = value;
                // Makes the storage raise OnItemStackCountChanged, so listeners can recompute
                // weight.
                Storage?.RecalculateWeight();
            }
        }

        public override string RenderId
        {
            get
            {
                var view = View<ItemContentDescriptor>();
                if (view != null && !string.IsNullOrEmpty(view.OverridenRenderId))
                {
                    return view.OverridenRenderId;
                }

                if (IsModifiedItem)
                {
                    // Maps a modified item to its base id, e.g. "rifle_custom" becomes "rifle".
                    // Replace removes every occurrence of the suffix.
                    return Id.Replace("_custom", string.Empty);
                }

                return Id;
            }
        }

        public PickupItem()
        {
        }

        public PickupItem(string id, int inventoryWidthSize, float singleWeight)
        {
            Id = id;
            InventoryWidthSize = inventoryWidthSize;
            SingleWeight = singleWeight;
        }

        public void OnAfterLoad()
        {
            _stackable = Comp<StackableItemComponent>();
            _usable = Comp<UsableItemComponent>();

            // A missing or non-composite record leaves composite null, and the next line then
            // throws.
            var composite = Data.Items.GetRecord(Id, false) as CompositeItemRecord;
            _records.AddRange(composite.Records);

            var augRecord = Record<AugmentationRecord>();
            if (augRecord != null && Comp<AugmentationComponent>() == null)
            {
                // Created only when no augmentation component is attached, so loading again does
                // not add a second one.
                var comp = new AugmentationComponent(augRecord);
                Add(comp);
                comp.SetImplantSockets(true);
            }
        }

        public override string ToString()
        {
            if (!IsStackable)
                return Id;
            return string.Format("{0} x{1}", Id.ToLog(), StackCount);
        }

        public override void SetMaxStack(short maxStack)
        {
            if (_stackable != null)
                _stackable.Max = maxStack;
        }

        public override T Record<T>() 
        {
            foreach (var record in _records)
            {
                if (record is T result) 
                    return result;
            }
            return null;
        }

        public override T Comp<T>() 
        {
            foreach (var comp in _components)
            {
                if (comp is T result) 
                    return result;
            }

            return null;
        }

        public override T View<T>()
        {
            foreach (var record in _records)
            {
                if (record.ContentDescriptor is T result)
                    return result;
            }

            return null;
        }

        public override bool Is<T>() 
        {
            foreach (var record in _records)
            {
                if (record is T)
                    return true;
            }

            return false;
        }

        public override bool IsType<T>() 
        {
            foreach (var record in _records)
            {
                if (record is T)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike Is&lt;T&gt;, this compares exact runtime types, so a record of a subclass of t
        /// does not match.
        /// </summary>
        public override bool Is(Type t)
        {
            foreach (var record in _records)
            {
                if (record.GetType() == t)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Primary records go to index 0, so Record&lt;T&gt;, View&lt;T&gt; and the Is checks find
        /// them first.
        /// </summary>
        public void Add(BasePickupItemRecord record, bool isPrimary)
        {
            if (isPrimary)
            {
                _records.Insert(0, record);
                return;
            }

            _records.Add(record);
        }

        /// <summary>
        /// Keeps the cached stackable and usable components in step. A later component of the same
        /// kind replaces the cache, while the earlier one stays in the list.
        /// </summary>
        public void Add(PickupItemComponent comp)
        {
            _components.Add(comp);
            if (comp is StackableItemComponent stackable)
            {
                _stackable = stackable;
            }

            if (comp is UsableItemComponent usable)
            {
                _usable = usable;
            }
        }
    }

    /// <summary>
    /// Base type for the components stored in PickupItem._components.
    /// </summary>
    [Serializable]
    public abstract class PickupItemComponent : IWrapTypeOnSave
    {
    }
}
