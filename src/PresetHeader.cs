/*
 * Groups a preset's type, folder, binary id, grid and metadata, and Clone copies them into fresh
 * instances.
 */
namespace MELLAFEN
{
    public class PresetHeader
    {
        public PresetType presetType;
        public string folder;
        public int binaryId;
        public MapGrid MapGrid;
        public MapMetadata mapMetadata;
        public MapGenMetadata genMetadata;

        public void Clone(PresetHeader header)
        {
            presetType = header.presetType;
            folder = header.folder;
            binaryId = header.binaryId;
            MapGrid = new MapGrid();
            MapGrid.Clone(header.MapGrid);
            mapMetadata = new MapMetadata();
            mapMetadata.Clone(header.mapMetadata);
            // Built from the copied grid rather than the source's, so MapGrid must be cloned
            // before this line.
            genMetadata = new MapGenMetadata(MapGrid);
            genMetadata.Clone(header.genMetadata);
        }
    }
}
