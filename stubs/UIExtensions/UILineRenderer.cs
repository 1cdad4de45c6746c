// Stands in for the UI Extensions plug-in's UnityEngine.UI.Extensions.UILineRenderer: it holds its points, offset and thickness; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField] private Vector2[] _points = new Vector2[0];
        [SerializeField] private Vector2 _offset;
        [SerializeField] private float _lineThickness = 2f;

        public Vector2[] Points
        {
            get => _points;
            set => _points = value ?? new Vector2[0];
        }

        public Vector2 Offset
        {
            get => _offset;
            set => _offset = value;
        }

        public float LineThickness
        {
            get => _lineThickness;
            set => _lineThickness = value;
        }
    }
}
