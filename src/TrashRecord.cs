/*
 * Defines trash subtypes and a stackable, expirable item record tagged with one. Its sort order of
 * 19 is the highest set in these records.
 */
namespace MELLAFEN
{
    public enum TrashSubtype
    {
        Loot,
        Furniture,
        Statues,
        Container,
        Resource,
        BartherResource,
        QuestItem,
    }
    
    public class TrashRecord : ItemRecord, IStackableRecord, IExpirableRecord
    {
        public override int InventorySortOrder => 19;
        public short MaxStack { get; set; }
        public TrashSubtype SubType { get; set; }
    }
}
