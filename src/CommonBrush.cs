/*
 * Base for map brushes. It remembers a tile index and tileset given through Set, and lets
 * subclasses restrict target cells through CanDraw, which accepts any cell by default. It offers
 * three Draw overloads that do nothing unless a subclass overrides the one it uses.
 */
namespace MELLAFEN
{
    public abstract class CommonBrush
    {
        public int CurrentTileIndex { get; protected set;  }
        public BaseTileset CurrentTileset { get; protected set; }

        public virtual void Set(int tileIndex, BaseTileset tileset)
        {
            CurrentTileIndex = tileIndex;
            CurrentTileset = tileset;
        }

        public virtual bool CanDraw(MapGrid mapGrid, CellPosition cellPosition) => true;
        
        public virtual void Draw(MapGrid mapGrid, CellPosition cellPosition, BaseTileset tileset, int layer, byte tileIndex) { }
        public virtual void Draw(MapGrid mapGrid, CellPosition cellPosition, BaseTileset tileset) { }
        public virtual void Draw(MapGrid mapGrid, CellPosition cellPosition) { }
    }
}
