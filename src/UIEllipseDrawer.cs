/*
 * Copies the points from a UIEllipseGenerator into a UILineRenderer. It redraws on Start or every
 * Update as the flags select, and whenever the generator raises EllipseCalculated. The generator
 * event is subscribed only while this component is enabled. In edit mode, Start and Update do
 * nothing unless _runInEditor is set.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace MELLAFEN
{
    /// <summary>
    /// Draws ellipse on <see cref="UILineRenderer"/>.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    [ExecuteInEditMode]
    public class UIEllipseDrawer : MonoBehaviour
    {
        [SerializeField] [Header("Dependencies")]
        private UILineRenderer _lineRenderer;

        [SerializeField]
        private UIEllipseGenerator _ellipseGenerator;

        [SerializeField] [Header("Draw Settings")]
        private Vector2 _lastPointOffset;

        [SerializeField] [Header("Misc")]
        private bool _drawOnStart;

        [SerializeField]
        private bool _drawOnUpdate;

        [SerializeField]
        private bool _runInEditor;

        private void Start()
        {
            if (!Application.isPlaying && !_runInEditor)
                return;
            
            if (_drawOnStart)
                Redraw();
        }

        private void Update()
        {
            if (!Application.isPlaying && !_runInEditor)
                return;
            
            if (_drawOnUpdate)
                Redraw();
        }

        public void Redraw()
        {
            var originalOffset = _lineRenderer.Offset;
            // Every point is shifted by minus the renderer's Offset before it is assigned.
            var points = _ellipseGenerator.EllipsePoints
                .Select(point => point - originalOffset)
                .ToList();
            
            // For precise drawing
            points.Add(points[0] + _lastPointOffset);

            _lineRenderer.Points = points.ToArray();
            // Marks the renderer dirty so the new points are rebuilt into its mesh.
            _lineRenderer.SetAllDirty();
        }

        private void OnEnable()
        {
            _ellipseGenerator.EllipseCalculated += OnEllipseCalculated;
        }

        private void OnDisable()
        {
            _ellipseGenerator.EllipseCalculated -= OnEllipseCalculated;
        }

        private void OnEllipseCalculated(UIEllipseGenerator sender)
        {
            Redraw();
        }
    }
}
