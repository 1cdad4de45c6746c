/*
 * Defines the shared base for tileset assets: a string id and a short id, a sprite sheet, an array
 * of tiles addressed by index, and the logic that picks a decal tile for a map cell. ExplainDecal
 * walks the serialized decal patterns in list order. For the first pattern whose neighbour tileset
 * borders the cell, it reports that pattern's decal tileset id and asks ExplainDecalTile for a
 * tile index. ExplainDecalTile reads the eight surrounding cells through ValidateDecalCell and
 * maps the result onto one of the named index constants through an ordered chain of tests. The
 * value 255 is the "no tile" result of the base ExplainTile and of ExplainDecal when nothing
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Object = UnityEngine.Object;

namespace MELLAFEN
{
    public abstract class BaseTileset : ScriptableObject
    {
        /// <summary>
        /// Tile indexes into Tiles that ExplainDecalTile returns, each named for the neighbour
        /// layout it is chosen for. They are plain indexes, not bit flags, and are never combined.
        /// </summary>
        protected const byte InnerCenter = 13;
        protected const byte RightDown = 4;
        protected const byte LeftRight = 8;
        protected const byte FloorDown = 0;
        protected const byte FloorUpDownLeftRight = 7;
        protected const byte FloorLeftRightDown = 18;
        protected const byte FloorSingleCenter = 10;
        protected const byte WallLeft = 35;
        protected const byte ForkRight = 14;
        protected const byte OppositeFork = 29;
        protected const byte HalfForkLeftDown = 46;
        protected const byte TripleForkRightUp = 23;
        protected const byte Triangle1WallLeft = 27;
        protected const byte Triangle2WallUp = 32;
        protected const byte Triangle3RightDown = 1;
        protected const byte LeftDown = 6;
        protected const byte RightUp = 20;
        protected const byte LeftUp = 22;
        protected const byte FloorRight = 24;
        protected const byte FloorLeft = 26;
        protected const byte FloorUp = 16;
        protected const byte UpDown = 25;
        protected const byte WallUp = 33;
        protected const byte WallDown = 41;
        protected const byte WallRight = 36;
        protected const byte OppositeForkInv = 30;
        protected const byte FloorLeftRightUp = 2;
        protected const byte FloorUpDownRight = 11;
        protected const byte FloorUpDownLeft = 9;
        protected const byte ForkLeft = 12;
        protected const byte ForkUp = 5;
        protected const byte ForkDown = 21;
        protected const byte HalfForkRightDown = 45;
        protected const byte HalfForkLeftUp = 37;
        protected const byte HalfForkRightUp = 38;
        protected const byte TripleForkLeftUp = 15;
        protected const byte TripleForkRightDown = 31;
        protected const byte TripleForkLeftDown = 39;
        protected const byte Triangle1WallUp = 34;
        protected const byte Triangle1WallRightDown = 44;
        protected const byte Triangle1WallDown = 40;
        protected const byte Triangle2WallLeft = 43;
        protected const byte Triangle2WallDown = 42;
        protected const byte Triangle2WallRight = 28;
        protected const byte Triangle3RightUp = 3;
        protected const byte Triangle3LeftUp = 19;
        protected const byte Triangle3LeftDown = 17;

        
        /// <summary>
        /// Every SetUniqueId call replaces this with a freshly generated GUID string.
        /// </summary>
        [HideInInspector] public string Id;

        [SerializeField]
        private bool _notUsableInPreset;

        public Texture2D Spritesheet;
        
        /// <summary>
        /// Tile assets addressed by index; GetTile, GetRandomTileIndex and the brush listings of
        /// subclasses all index into this array.
        /// </summary>
        [HideInInspector] public TileBase[] Tiles;
        
        [SerializeField]
        private int _paletteSortOrder;

        [SerializeField]
        private bool _overrideTileSize;

        [SerializeField]
        private Vector2 _overridenTileSize;

        [HideInInspector]
        [SerializeField]
        private short _shortId;
        
        /// <summary>
        /// Ordered neighbour-to-decal rules; ExplainDecal takes the first rule whose neighbour
        /// tileset touches the cell, so earlier entries win.
        /// </summary>
        [SerializeField]
        protected List<AutoDecalMatchPattern> _decalPatterns;
        
        public short ShortId => _shortId;
        public bool NotUsableInPreset => _notUsableInPreset;
        public bool OverrideTileSize => _overrideTileSize;
        public Vector2 OverridenTileSize => _overridenTileSize;

        public int GameEditorPaletteSortOrder
        {
            get => _paletteSortOrder;
            set => _paletteSortOrder = value;
        }

        public void SetUniqueId()
        {
            Id = Guid.NewGuid().ToString();
        }

        public void SetShortId(short id)
        {
            _shortId = id;
        }
        
        /// <summary>
        /// Returns null instead of throwing for any index below zero or at or past the array
        /// length. For example, the 255 no-tile marker on a tileset with fewer than 256 tiles gives
        /// null.
        /// </summary>
        public virtual TileBase GetTile(int index)
        {
            if (index < 0 || index >= Tiles.Length)
            {
                return null;
            }

            return Tiles[index];
        }

        /// <summary>
        /// Integer Random.Range excludes its upper bound, so the result is 0 to Tiles.Length - 1.
        /// For an empty array Unity returns the minimum, 0, which GetTile then maps to null.
        /// </summary>
        public int GetRandomTileIndex() => UnityEngine.Random.Range(0, Tiles.Length);
        
        /// <summary>
        /// Brush defaults: tile 0 is the default and no indexes are listed; BloodTileset fills the
        /// list with its own rule.
        /// </summary>
        public virtual int GetDefaultTileForBrush() { return 0; }
        public virtual void GetTileIndexesForBrush(List<int> tileIndexes) { }

        /// <summary>
        /// Explain one tile of a tileset
        /// </summary>
        public virtual byte ExplainTile(int layerIndex, int x, int y, MapGrid mapGrid)
        {
            // 255 is the "no tile" answer; the base class has no per-cell logic.
            return 255;
        }
        
        /// <summary>
        /// Scans _decalPatterns in list order. The first pattern whose neighbour tileset appears
        /// next to (x, y) sets decalTileset to that pattern's decal tileset short id and picks the
        /// tile shape via ExplainDecalTile. With no match, decalTileset is 0 and 255 is returned.
        /// </summary>
        public virtual byte ExplainDecal(int x, int y, MapGrid mapGrid, out short decalTileset)
        {
            for (int i = 0; i < _decalPatterns.Count; i++)
            {
                var pattern = _decalPatterns[i];
                if (pattern.NeighboorTileset == null)
                {
                    // A pattern without a neighbour tileset is logged and skipped rather than
                    // aborting, so later patterns still get checked.
                    Debug.LogError($"Decal pattern NeighboorTileset missing for {name}!");
                    continue;
                }
                if (mapGrid.HasTilesetNeighbour(x, y, pattern.NeighboorTileset.ShortId))
                {
                    decalTileset = pattern.AutoDecalTileset.ShortId;
                    return ExplainDecalTile(x, y, mapGrid, pattern.NeighboorTileset.ShortId);
                }
            }

            decalTileset = 0;
            return 255;
        }

        public virtual bool IsRotatedTile(int index)
        {
            return false;
        }

        /// <summary>
        /// Default for tilesets without rotated tiles; note that it returns the all-zero matrix,
        /// not the identity.
        /// </summary>
        public virtual Matrix4x4 GetTileRotation(int index)
        {
            return Matrix4x4.zero;
        }

        /// <summary>
        /// Each of the eight flags is true only when that neighbour cell exists and its layer-1
        /// tileset is not the neighbour tileset. A false flag therefore means the neighbour tileset
        /// is there or the cell is missing. The chain of tests below is order sensitive: the broad
        /// corner and single-side tests near the end would also match the specific cases tested
        /// first.
        /// </summary>
        protected virtual byte ExplainDecalTile(int x, int y, MapGrid mapGrid, short neighbourTilesetId)
        {
            var m = mapGrid;
            var up = ValidateDecalCell(m, x, y + 1, neighbourTilesetId);
            var down = ValidateDecalCell(m, x, y - 1, neighbourTilesetId);
            var left = ValidateDecalCell(m, x - 1, y, neighbourTilesetId);
            var right = ValidateDecalCell(m, x + 1, y, neighbourTilesetId);
            var upleft = ValidateDecalCell(m, x -1, y + 1, neighbourTilesetId);
            var downleft = ValidateDecalCell(m, x - 1, y - 1, neighbourTilesetId);
            var upright = ValidateDecalCell(m, x +1, y + 1, neighbourTilesetId);
            var downright = ValidateDecalCell(m, x +1, y -1, neighbourTilesetId);

            // Two opposite open sides with the other two sides touching the neighbour are settled
            // first, before any diagonal is considered.
            if (up && down && !left && !right)
            {
                return LeftRight;
            }
            
            if (left && right && !up && !down)
            {
                return UpDown;
            }

            // From here to the WallDown test, exactly three orthogonal sides are open and the two
            // diagonals on the side facing away from the neighbour decide the shape. The triangle
            // tests need one of those diagonals open and the other not; the wall tests below need
            // both open.
            if (right && up && !left && down && !upright && downright)
            {
                return Triangle1WallLeft;
            }

            if (!right && up && left && down && !downleft && upleft)
            {
                return Triangle1WallRightDown;
            }

            if (right && !up && left && down && !downright && downleft)
            {
                return Triangle1WallUp;
            }

            if (right && up && left && !down && !upleft && upright)
            {
                return Triangle1WallDown;
            }

            if (right && !up && left && down && !downleft && downright)
            {
                return Triangle2WallUp;
            }

            if (right && up && !left && down && !downright && upright)
            {
                return Triangle2WallLeft;
            }

            if (right && up && left && !down && !upright && upleft)
            {
                return Triangle2WallDown;
            }

            if (!right && up && left && down && !upleft && downleft)
            {
                return Triangle2WallRight;
            }

            // Example: with the neighbour tileset filling the column to the left, left, upleft and
            // downleft are false and the rest true. Every test above fails on one flag, and this
            // one returns WallLeft.
            if (!left && up && down && upright && downright)
            {
                return WallLeft;
            }

            if (!right && up && down && upleft && downleft)
            {
                return WallRight;
            }

            if (!up && left && right && downleft && downright)
            {
                return WallUp;
            }

            if (!down && left && right && upleft && upright)
            {
                return WallDown;
            }

            // Two adjacent open sides with the diagonal between them blocked are caught here. With
            // that diagonal open they fall through to the plain corner tests further down.
            if (!up && right && down && !left && !downright)
            {
                return Triangle3RightDown;
            }

            if (!up && left && down && !right && !downleft)
            {
                return Triangle3RightUp;
            }

            if (up && !left && !down && right && !upright)
            {
                return Triangle3LeftDown;
            }

            if (up && left && !down && !right && !upleft)
            {
                return Triangle3LeftUp;
            }

            // Three open sides whose diagonals did not satisfy a triangle or wall test above end
            // up in these floor variants.
            if (left && right && down && !up)
            {
                return FloorLeftRightDown;
            }

            if (left && right && up && !down)
            {
                return FloorLeftRightUp;
            }

            if (up && down && left && !right)
            {
                return FloorUpDownLeft;
            }

            if (up && down && right && !left && !upright && !downright)
            {
                return FloorUpDownRight;
            }

            // With all four orthogonal sides open, the sixteen tests through FloorUpDownLeftRight
            // cover every combination of the four diagonals, so one of them returns.
            if (right && up && left && down && !upleft && !downleft && !upright && downright)
            {
                return TripleForkRightDown;
            }

            if (right && up && left && down && !upleft && downleft && !upright && !downright)
            {
                return TripleForkLeftDown;
            }

            if (right && up && left && down && !upleft && !downleft && upright && !downright)
            {
                return TripleForkRightUp;
            }

            if (right && up && left && down && upleft && !downleft && !upright && !downright)
            {
                return TripleForkLeftUp;
            }

            if (right && up && left && down && upleft && !downleft && upright && downright)
            {
                return HalfForkLeftDown;
            }

            if (right && up && left && down && upleft && downleft && !upright && downright)
            {
                return HalfForkRightUp;
            }

            if (right && up && left && down && !upleft && downleft && upright && downright)
            {
                return HalfForkLeftUp;
            }

            if (right && up && left && down && upleft && downleft && upright && !downright)
            {
                return HalfForkRightDown;
            }

            if (right && up && left && down && upleft && !downleft && !upright && downright)
            {
                return OppositeForkInv;
            }

            if (right && up && left && down && !upleft && downleft && upright && !downright)
            {
                return OppositeFork;
            }

            if (right && up && left && down && upleft && downleft && !upright && !downright)
            {
                return ForkRight;
            }

            if (right && up && left && down && !upleft && !downleft && upright && downright)
            {
                return ForkLeft;
            }

            if (right && up && left && down && upleft && !downleft && upright && !downright)
            {
                return ForkDown;
            }

            if (right && up && left && down && !upleft && downleft && !upright && downright)
            {
                return ForkUp;
            }

            if (right && up && left && down && upleft && downleft && upright && downright)
            {
                return InnerCenter;
            }

            if (right && up && left && down && !upleft && !downleft && !upright && !downright)
            {
                return FloorUpDownLeftRight;
            }

            // Isolated cell: the neighbour tileset or a missing cell on all four sides.
            if (!right && !up && !left && !down)
            {
                return FloorSingleCenter;
            }

            // Corners are tested before single sides so that, for example, right and down both
            // open yields RightDown rather than FloorDown.
            if (right && down)
            {
                return RightDown;
            }

            if (left && down)
            {
                return LeftDown;
            }

            if (left && up)
            {
                return LeftUp;
            }

            if (right && up)
            {
                return RightUp;
            }

            if (down)
            {
                return FloorDown;
            }

            if (up)
            {
                return FloorUp;
            }

            if (left)
            {
                return FloorLeft;
            }

            if (right)
            {
                return FloorRight;
            }
            
            var presetTile = m.GetCell(x, y, true).GetTileIndex(1);
            if (presetTile != 255)
            {
                return presetTile;
            }

            return InnerCenter;
        }

        /// <summary>
        /// A missing cell returns false, the same as a cell of the neighbour tileset. Otherwise the
        /// result is true when the cell's layer-1 tileset id differs from neighbourTilesetId.
        /// </summary>
        private bool ValidateDecalCell(MapGrid mapGrid, int x, int y, short neighbourTilesetId)
        {
            var cell = mapGrid.GetCell(x, y, true);
            if (cell == null)
            {
                return false;
            }

            return !cell.GetTilesetId(1).Equals(neighbourTilesetId);
        }
    }
}
