/*
 * Editor helper that copies one thickness to every listed line renderer and one colour to the
 * coloured ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace MELLAFEN
{
    public class UILineRendererSyncronizer : MonoBehaviour
    {
        [SerializeField] private List<UILineRenderer> _coloredLines;
        [SerializeField] private List<UILineRenderer> _onlyThicknessLines;
        [SerializeField] private float _lineThickness;
        [SerializeField] private Color _color;
        
        /// <summary>
        /// Runs in the editor when inspector values change, so edits to _lineThickness or _color
        /// apply to all the lines at once.
        /// </summary>
        private void OnValidate()
        {
            foreach(var line in _coloredLines)
            {
                line.color = _color;
                line.LineThickness = _lineThickness;
            }

            foreach(var line in _onlyThicknessLines)
            {
                line.LineThickness = _lineThickness;
            }
        }
    }
}
