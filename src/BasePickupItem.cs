/*
 * Abstract base for inventory items, holding the saved id, unit weight, stack count, lock count
 * and grid position. Typed access to records, components and views goes through virtual generic
 * hooks that return default or false here, so subclasses must supply them. The shared helpers for
 * copying expiry, averaging expiry and merging usages go through Comp<T>. They do nothing when
 * either item lacks the component. The restack helpers weight by the StackCount both items have at
 * the moment of the call.
 */
using System;
using Random = UnityEngine.Random;
using UnityEngine;
namespace MELLAFEN
{
    public abstract class BasePickupItem : IWrapTypeOnSave
    {
        [Save]
        public string Id { get; protected set; }
        [Save]
        public float SingleWeight { get; protected set; }
        [Save]
        public byte LockCounter { get; set; }

        public ItemStorage Storage { get; set; }
        /// <summary>
        /// Идентификатор для рендера, зачастую равен Id
        /// </summary>
        public virtual string RenderId
        {
            get { return this.Id; }
        }
        public virtual bool IsStackable
        {
            get { return false; }
        }
        public virtual bool IsUsable
        {
            get { return false; }
        }
        public virtual short MaxStack
        {
            get { return 1; }
        }

        public virtual bool CanPutInVest
        {
            get { return false; }
        }

        public virtual bool IsMultiRecordItem
        {
            get { return false; }
        }

        public virtual bool IsFullStack
        {
            get
            {
                // With the base MaxStack of 1 and default StackCount of 1, a non-stackable item
                // always counts as a full stack.
                return StackCount == MaxStack;
            }
        }

        public bool IsModifiedItem
        {
            // Case-sensitive substring test on the id.
            get { return Id.Contains("_custom"); }
        }

        public bool Locked
        {
            // LockCounter is a count of locks, and any nonzero value locks the item.
            get { return this.LockCounter > 0; }
        }

        public bool IsImplicit
        {
            // The base Record<T> returns null, so this is false unless a subclass returns a
            // WeaponRecord.
            get { return Record<WeaponRecord>()?.IsImplicit ?? false; }
        }
        public virtual bool HasFullUsages
        {
            get { return true; }
        }
        [Save]
        public CellPosition InventoryPos = CellPosition.Zero;

        [Save]
        public virtual short StackCount { get; set; } = 1;

        public float TotalWeight
        {
            // Example: SingleWeight 0.5 with StackCount 4 gives 2.
            get { return this.SingleWeight * (float)this.StackCount; }
        }
        [Save]
        public bool IsUseRestricted { get; set; }
        [Save]
        public int InventoryWidthSize { get; protected set; } = 1;
        [Save]
        public bool ExaminedItem { get; set; } = true;

        protected BasePickupItem()
        {
        }
        public void CopyExpireTime(BasePickupItem otherItem)
        {
            // Copies only the expire date, and does nothing if either side lacks an
            // ExpireComponent.
            ExpireComponent component = this.Comp<ExpireComponent>();
            ExpireComponent otherExpire = otherItem.Comp<ExpireComponent>();
            if (component == null || otherExpire == null)
            {
                return;
            }
            component.ExpireDate = otherExpire.ExpireDate;
        }
        public void UpdateExpireAtRestack(SpaceTime spaceTime, BasePickupItem otherItem)
        {
            ExpireComponent component = this.Comp<ExpireComponent>();
            ExpireComponent otherExpire = otherItem.Comp<ExpireComponent>();
            if (component == null || otherExpire == null)
            {
                return;
            }
            DateTime time = spaceTime.Time;
            var remaining = component.ExpireDate - time;
            var otherRemaining = otherExpire.ExpireDate - time;
            // Remaining hours are weighted by each stack's count, and both items get the same
            // averaged date. Example: 3 items with 10h left and 1 item with 2h left give (30 + 2)
            // / 4 = 8h for both.
            double totalHours = remaining.TotalHours * this.StackCount + otherRemaining.TotalHours * otherItem.StackCount;
            // Keeps the divisor at 1 or more when the counts add up to zero or less.
            int totalCount = Mathf.Max(this.StackCount + otherItem.StackCount, 1);
            component.ExpireDate = time.AddHours(totalHours / totalCount);
            otherExpire.ExpireDate = time.AddHours(totalHours / totalCount);
        }

        public void UpdateUsagesAtReStack(BasePickupItem otherItem)
        {
            UsableItemComponent component = Comp<UsableItemComponent>();
            // otherItem may be null, and then nothing is merged.
            UsableItemComponent usableItemComponent = otherItem?.Comp<UsableItemComponent>();
            if (component == null || usableItemComponent == null) return;
            
            // This item's MaxStack is passed along to the merge.
            component.MergeUsages(usableItemComponent, MaxStack);
        }

        /// <summary>
        /// Does nothing in the base class.
        /// </summary>
        public virtual void SetMaxStack(short maxStack) {}
        
        /// <summary>
        /// In the base class these hooks return null or false.
        /// </summary>
        public virtual T Record<T>() where T : BasePickupItemRecord => default(T);
        public virtual T Comp<T>() where T : PickupItemComponent => default(T);
        public virtual T View<T>() where T : ItemContentDescriptor => default(T);
        public virtual bool Is<T>() where T : BasePickupItemRecord => false;
        /// <summary>
        /// Unlike Is&lt;T&gt;, which tests the record, this tests the runtime type of the item
        /// object itself.
        /// </summary>
        public virtual bool IsType<T>() where T : class => this is T;

        public virtual bool Is(Type t) => false;
    }
}
