// Stand-in for the engine's renderer components: they hold what is set and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;
        private bool _ownsMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => _material;
            set
            {
                _material = value;
                _ownsMaterial = false;
            }
        }

        /// <summary>The renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (_material != null && !_ownsMaterial)
                {
                    _material = new Material(_material);
                    _ownsMaterial = true;
                }
                return _material;
            }
            set
            {
                _material = value;
                _ownsMaterial = true;
            }
        }

        /// <summary>World box of what is drawn; a point at the object's position unless the kind of renderer knows a size.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite _sprite;
        private Vector2 _size;

        public Color color { get; set; } = Color.white;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                if (value != null)
                    _size = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit);
            }
        }

        /// <summary>Size in world units; follows the sprite unless set.</summary>
        public Vector2 size
        {
            get => _size;
            set => _size = value;
        }

        public override Bounds bounds
        {
            get
            {
                if (_sprite == null)
                    return base.bounds;
                Vector3 scale = transform.lossyScale;
                var pivotOffset = new Vector3(
                    (0.5f - _sprite.pivot.x / _sprite.rect.width) * _size.x * scale.x,
                    (0.5f - _sprite.pivot.y / _sprite.rect.height) * _size.y * scale.y, 0f);
                // Rotation is ignored, so a turned sprite keeps its unrotated box; Unity's bounds
                // enclose the rotated sprite.
                return new Bounds(transform.position + pivotOffset, new Vector3(Math.Abs(_size.x * scale.x), Math.Abs(_size.y * scale.y), 0f));
            }
        }
    }

    /// <summary>
    /// Its bounds stay the zero-size point from Renderer, unlike Unity, where they enclose the
    /// mesh.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> _positions = new List<Vector3>();

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        public int positionCount
        {
            get => _positions.Count;
            set
            {
                while (_positions.Count < value)
                    _positions.Add(Vector3.zero);
                if (_positions.Count > value)
                    _positions.RemoveRange(value, _positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }
}
