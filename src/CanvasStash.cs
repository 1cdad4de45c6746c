/*
 * Keeps a snapshot of a generic two-dimensional grid. Save copies a width-by-height region into a
 * private buffer, and Restore copies that region back into a caller's array. Save must therefore
 * run before Restore, with dimensions at least as large.
 */
using UnityEngine.Tilemaps;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Stash canvas for optimizing render speed
    /// </summary>
    internal class CanvasStash<T>
    {
        private T[,] _stashedCanvas;
        private int _width;
        private int _height;

        internal void Save(T[,] canvas, int width, int height)
        {
            // The buffer is allocated on first use and replaced whenever width or height differ
            // from the recorded size.
            if(_stashedCanvas == null)
            {
                _stashedCanvas = new T[width, height];
            }
            else if(_width != width ||
                _height != height)
            {
                _stashedCanvas = new T[width, height];
                _width = width;
                _height = height;
            }

            for(int x = 0; x < width; x++)
            {
                for(int y = 0; y < height; y++)
                {
                    _stashedCanvas[x, y] = canvas[x, y];
                }
            }
        }

        /// <summary>
        /// Only indexes below width and height are copied, so the target array must be at least
        /// that large.
        /// </summary>
        internal void Restore(ref T[,] canvas, int width, int height)
        {
            for(int x = 0; x < width; x++)
            {
                for(int y = 0; y < height; y++)
                {
                    canvas[x, y] = _stashedCanvas[x, y];
                }
            }
        }
    }
}
