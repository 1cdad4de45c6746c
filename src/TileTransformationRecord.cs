/*
 * Per-tileset config row: health, armor damage must exceed, and tileset to become.
 */
namespace MELLAFEN
{
    public class TileTransformationRecord : ConfigTableRecord
    {
        public short Health { get; set; }
        public short Armor { get; set; }
        public string TilesetToMutateName { get; set; }
    }
}
