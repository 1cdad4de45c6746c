/*
 * Places objects in the world along a path or over a grid area. DrawDottedCurvedLine walks from
 * start to target, optionally lifted by a curve, in steps of equal travel, and asks the getter for
 * one object per step. FillCircle asks for one object per floor cell within a radius of a centre
 * cell. Both set each object's world position themselves, then hand the object to an optional
 * callback.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public static class DrawHelper
    {
        public static void DrawDottedCurvedLine(Vector2 startPosition, Vector2 targetPosition, Func<GameObject> dotGetter, float distanceBetweenDots, AnimationCurve curve = null, int curveSegments = 1, float maxCurveElevation = 1f, Action<GameObject, Vector3> afterSetupFunc = null)
        {
            // Index of the curve vertex being aimed at. Progress is this index over curveSegments,
            // so with 4 segments the targets lie at 0.25, 0.5, 0.75 and 1.
            float num = 1f;
            float num2 = num / (float)curveSegments;
            Vector2 vector = GetPositionOnCurve(startPosition, targetPosition, curve, maxCurveElevation, num2);
            // The walk starts at the raw startPosition with no dot placed there, so a curve that
            // is non-zero at 0 is not applied at the start.
            Vector2 vector2 = startPosition;
            while (num <= (float)curveSegments)
            {
                float num3 = distanceBetweenDots;
                // Spends one dot spacing of travel, possibly across several vertices. The small
                // threshold absorbs leftover float error.
                while (num3 > 0.0005f)
                {
                    Vector2 vector3 = Vector2.MoveTowards(vector2, vector, num3);
                    // When the walk reaches the vertex exactly, the aim moves to the next vertex
                    // and the remaining distance carries on along the next segment.
                    if (vector3 == vector)
                    {
                        num += 1f;
                        num2 = num / (float)curveSegments;
                        vector = GetPositionOnCurve(startPosition, targetPosition, curve, maxCurveElevation, num2);
                    }

                    num3 -= Vector2.Distance(vector2, vector3);
                    vector2 = vector3;
                    // Once past the last vertex, the walk stops and a dot is placed at the path's
                    // end. For example, a straight 1-unit line with one segment and spacing 0.3
                    // gives dots at 0.3, 0.6, 0.9 and 1.0.
                    if (num > (float)curveSegments)
                    {
                        break;
                    }
                }

                GameObject gameObject = dotGetter();
                gameObject.transform.position = vector2;
                afterSetupFunc?.Invoke(gameObject, vector2);
            }
        }

        private static Vector2 GetPositionOnCurve(Vector2 startPosition, Vector2 targetPosition, AnimationCurve curve, float maxCurveElevation, float progress)
        {
            // Interpolates linearly between start and target, then lifts the point upward by
            // maxCurveElevation times the curve value at the same progress.
            Vector2 vector = startPosition + (targetPosition - startPosition) * progress;
            if (curve != null)
            {
                vector += maxCurveElevation * curve.Evaluate(progress) * Vector2.up;
            }

            return vector;
        }

        public static void FillCircle(CellPosition center, int radius, MapGrid mapGrid, MapRenderer mapRenderer, Func<GameObject> objGetter, Action<GameObject> afterSetupFunc = null)
        {
            // Scans the square that bounds the radius and keeps cells whose distance to the centre
            // is within it. A radius of 0 visits only the centre.
            for (int i = center.X - radius; i <= center.X + radius; i++)
            {
                for (int j = center.Y - radius; j <= center.Y + radius; j++)
                {
                    CellPosition cellPosition = new CellPosition(i, j);
                    if (CellPosition.Distance(cellPosition, center) <= (float)radius)
                    {
                        MapCell cell = mapGrid.GetCell(cellPosition);
                        // Null cells and non-floor cells get no object, and the getter is not
                        // called for them.
                        if (cell != null && cell.IsFloor)
                        {
                            GameObject gameObject = objGetter();
                            // A null object from the getter is not positioned, but it is still
                            // passed to the callback.
                            if (gameObject != null)
                            {
                                gameObject.transform.position = FromCellToWorldPosition(i, j, mapRenderer);
                            }

                            afterSetupFunc?.Invoke(gameObject);
                        }
                    }
                }
            }
        }

        public static Vector3 FromCellToWorldPosition(int x, int y, MapRenderer mapRenderer)
        {
            return FromCellToWorldPosition(new CellPosition(x, y), mapRenderer);
        }

        public static Vector3 FromCellToWorldPosition(CellPosition cell, MapRenderer mapRenderer)
        {
            Vector3 vector = mapRenderer.ConvertPosToWorld(cell, Vector2.zero);
            // Z is set to 0 whatever the renderer returns.
            return new Vector3(vector.x, vector.y, 0f);
        }
    }
}
