/*
 * Abstract config record for pickup items that exposes its content descriptor as an item
 * descriptor and a default sort order of 100.
 */
namespace MELLAFEN
{
    public abstract class BasePickupItemRecord : ConfigTableRecord
    {
        public virtual ItemContentDescriptor ItemDesc { get { return this.ContentDescriptor as ItemContentDescriptor; } }
        public virtual int InventorySortOrder { get { return 100; } }
    }
}
