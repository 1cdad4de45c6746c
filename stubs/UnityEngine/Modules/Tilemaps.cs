// Stand-in for the engine's grids and tilemaps: tiles, colours and matrices are kept per cell; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        public virtual Vector3 cellSize { get; set; } = Vector3.one;
    }

    public class Grid : GridLayout
    {
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
    }

    public class Tile : TileBase
    {
        public Sprite sprite;
    }

    /// <summary>Stand-in for the animated tile of the engine's 2D extras; nothing is animated.</summary>
    public class AnimatedTile : TileBase
    {
    }

    /// <summary>Cells run from origin over size; a tile set outside them grows them.</summary>
    public class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, TileBase> _tiles = new Dictionary<Vector3Int, TileBase>();
        private readonly Dictionary<Vector3Int, Color> _colors = new Dictionary<Vector3Int, Color>();
        private readonly Dictionary<Vector3Int, Matrix4x4> _matrices = new Dictionary<Vector3Int, Matrix4x4>();
        private Vector3Int _origin;
        private Vector3Int _size;

        internal Vector3Int origin => _origin;

        public Vector3Int size
        {
            get => _size;
            set => _size = value;
        }

        /// <summary>The parent grid's cell size.</summary>
        public override Vector3 cellSize
        {
            get
            {
                Grid grid = GetComponentInParent<Grid>();
                return grid != null ? grid.cellSize : base.cellSize;
            }
        }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                _tiles.Remove(position);
                return;
            }
            _tiles[position] = tile;
            Vector3Int end = _origin + _size;
            _origin = new Vector3Int(Math.Min(_origin.x, position.x), Math.Min(_origin.y, position.y), Math.Min(_origin.z, position.z));
            end = new Vector3Int(Math.Max(end.x, position.x + 1), Math.Max(end.y, position.y + 1), Math.Max(end.z, position.z + 1));
            _size = end - _origin;
        }

        public TileBase GetTile(Vector3Int position)
        {
            return _tiles.TryGetValue(position, out TileBase tile) ? tile : null;
        }

        public void ClearAllTiles()
        {
            _tiles.Clear();
            _colors.Clear();
            _matrices.Clear();
            _origin = Vector3Int.zero;
            _size = Vector3Int.zero;
        }

        public void SetColor(Vector3Int position, Color color) => _colors[position] = color;

        public void SetTransformMatrix(Vector3Int position, Matrix4x4 transform) => _matrices[position] = transform;

        public Matrix4x4 GetTransformMatrix(Vector3Int position)
        {
            return _matrices.TryGetValue(position, out Matrix4x4 m) ? m : new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
        }

        public void RefreshTile(Vector3Int position)
        {
        }

        public void RefreshAllTiles()
        {
        }

        internal Vector3 CellToWorld(Vector3Int cell)
        {
            Vector3 s = cellSize;
            // Only the tilemap's position is added: its rotation and scale and the grid's cell gap
            // are ignored, unlike Unity, which applies the whole transform.
            return transform.position + new Vector3(cell.x * s.x, cell.y * s.y, cell.z * s.z);
        }
    }

    public class TilemapRenderer : Renderer
    {
        /// <summary>World box over the tilemap's cells.</summary>
        public override Bounds bounds
        {
            get
            {
                Tilemap tilemap = GetComponent<Tilemap>();
                if (tilemap == null)
                    return base.bounds;
                Vector3 min = tilemap.CellToWorld(tilemap.origin);
                Vector3 max = tilemap.CellToWorld(tilemap.origin + tilemap.size);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }
}
