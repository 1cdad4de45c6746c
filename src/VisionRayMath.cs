/*
 * Traces straight lines of sight across a grid of cells. A ray starts at the centre of its start
 * cell, and each Step moves it one unit along its longer axis and a fraction along the shorter
 * one, then rounds to a cell. Before the walk, AdjustShift can slide the start sideways by
 * maxShift when a vision-blocking cell lies on the path, so the ray passes beside it. That test
 * runs toward a separate shift target, which defaults to the target. CreateRayFromDirection turns
 * a direction and distance into target cells and builds an overshooting ray.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public static class VisionRayMath
    {
        /// <summary>
        /// Uses the target itself as the shift target.
        /// </summary>
        public static VisionRay CreateRay(MapGrid mapGrid, int startX, int startY, int targetX, int targetY,
            double maxShift = 0d, bool isOvershooting = false,
            bool forceLeftShift = false, bool forceRightShift = false,
            bool forceUpShift = false, bool forceDownShift = false)
        {
            return CreateRay(mapGrid, startX, startY, targetX, targetY, targetX, targetY, maxShift, isOvershooting,
                forceLeftShift, forceRightShift, forceUpShift, forceDownShift);
        }

        public static VisionRay CreateRay(MapGrid mapGrid, int startX, int startY, int targetX, int targetY,
            int shiftTargetX, int shiftTargetY, double maxShift = 0d, bool isOvershooting = false,
            bool forceLeftShift = false, bool forceRightShift = false,
            bool forceUpShift = false, bool forceDownShift = false)
        {
            var ray = default(VisionRay);
            ray.IsOvershooting = isOvershooting;

            var deltaX = targetX - startX;
            var deltaY = targetY - startY;
            // A zero-length ray gets a +x direction: TotalSteps becomes 1 and its target is the
            // start cell, so one Step completes it there.
            if (deltaX == 0 && deltaY == 0)
            {
                deltaX = 1;
            }

            ray.PreviousPosition = new CellPosition(startX, startY);
            ray.CurrentPosition = new CellPosition(startX, startY);
            ray.StepCount = 0;
            ray.StartPosition = new CellPosition(startX, startY);
            ray.TargetPosition = new CellPosition(targetX, targetY);
            ray.XDirection = Math.Sign(deltaX);
            ray.YDirection = Math.Sign(deltaY);
            // Positions are tracked at cell centres, so cell (3,5) starts at (3.5, 5.5).
            ray.CurrentX = startX + 0.5;
            ray.CurrentY = startY + 0.5;

            // Axis-aligned rays step one whole cell at a time and never get a shift. One delta is
            // zero, so |deltaX + deltaY| is the length; for example, (0,-4) gives 4 steps
            // downward.
            if (ray.XDirection * ray.YDirection == 0)
            {
                ray.DeltaX = ray.XDirection;
                ray.DeltaY = ray.YDirection;
                ray.TotalSteps = Math.Abs(deltaX + deltaY);
                return ray;
            }

            // Example: from (0,0) to (2,5), Y is the major axis, so DeltaY is 1, DeltaX is 0.4 and
            // TotalSteps is 5; a tie such as (3,3) takes the X branch.
            if (Math.Abs(deltaX) < Math.Abs(deltaY))
            {
                ray.DeltaY = ray.YDirection;
                ray.DeltaX = ray.XDirection * Math.Abs((double)deltaX / deltaY);
                ray.TotalSteps = Math.Abs(deltaY);
            }
            else
            {
                ray.DeltaX = ray.XDirection;
                ray.DeltaY = ray.YDirection * Math.Abs((double)deltaY / deltaX);
                ray.TotalSteps = Math.Abs(deltaX);
            }

            // AdjustShift uses StepCount and CurrentX/Y as its walk cursor and resets them to the
            // shifted start, so it must run after they are set.
            AdjustShift(mapGrid, ref ray, maxShift, startX, startY, shiftTargetX, shiftTargetY,
                forceLeftShift, forceRightShift, forceDownShift, forceUpShift);
            return ray;
        }

        public static VisionRay CreateRayFromDirection(MapGrid mapGrid, CellPosition source, Vector2 direction,
            float directionMultiplier, double maxShift = 0.6000000238418579, float shiftCalculationDistance = -1f,
            bool forceLeftShift = false, bool forceRightShift = false,
            bool forceUpShift = false, bool forceDownShift = false)
        {
            // Example: source (3,3), direction (1,0) and multiplier 5 give the point (8.5,3.5) and
            // the target (8,3).
            var targetPoint = new Vector2(source.X + 0.5f, source.Y + 0.5f) + direction.normalized * directionMultiplier;
            var target = new CellPosition(Mathf.FloorToInt(targetPoint.x), Mathf.FloorToInt(targetPoint.y));

            var shiftPoint = new Vector2(source.X + 0.5f, source.Y + 0.5f) + direction.normalized * shiftCalculationDistance;
            var shiftTarget = new CellPosition(Mathf.FloorToInt(shiftPoint.x), Mathf.FloorToInt(shiftPoint.y));
            // A negative shift distance, the default, means obstacles are tested toward the target
            // itself.
            if (shiftCalculationDistance < 0f)
            {
                shiftTarget = target;
            }

            return CreateRay(mapGrid, source.X, source.Y, target.X, target.Y, shiftTarget.X, shiftTarget.Y, maxShift,
                true, forceLeftShift, forceRightShift, forceUpShift, forceDownShift);
        }

        public static void Step(ref VisionRay ray)
        {
            ray.PreviousPosition = ray.CurrentPosition;
            ray.StepCount++;
            ray.CurrentX += ray.DeltaX;
            ray.CurrentY += ray.DeltaY;

            // Non-overshooting rays snap to the exact target on their last step, so rounding the
            // fractional position cannot end on a neighbour. Overshooting rays never complete
            // here, and the caller decides when to stop.
            if (ray.StepCount == ray.TotalSteps && !ray.IsOvershooting)
            {
                ray.CurrentPosition = ray.TargetPosition;
                ray.IsCompleted = true;
                return;
            }

            ray.CurrentPosition = new CellPosition((int)Math.Round(ray.CurrentX - 0.5), (int)Math.Round(ray.CurrentY - 0.5));

            // The cell is clamped so it never lies behind the start on either axis, and a zero
            // direction uses the Max branch. Example: start x 3 shifted +0.6 (CurrentX 4.1) moving
            // left by 0.05 rounds to 4 and is clamped back to 3.
            if (ray.XDirection < 0)
            {
                ray.CurrentPosition.X = Mathf.Min(ray.CurrentPosition.X, ray.StartPosition.X);
            }
            else
            {
                ray.CurrentPosition.X = Mathf.Max(ray.CurrentPosition.X, ray.StartPosition.X);
            }

            if (ray.YDirection < 0)
            {
                ray.CurrentPosition.Y = Mathf.Min(ray.CurrentPosition.Y, ray.StartPosition.Y);
            }
            else
            {
                ray.CurrentPosition.Y = Mathf.Max(ray.CurrentPosition.Y, ray.StartPosition.Y);
            }
        }

        /// <summary>
        /// Walks the unshifted ray toward the shift target, checking each cell from the start cell
        /// on. At the first blocked cell it asks for a shift across the major axis and stops once
        /// that shift is non-zero. Step sizes come from the shift target, but their signs come from
        /// the ray's real direction. When the shift target is the start, no steps are walked and no
        /// shift is applied.
        /// </summary>
        private static void AdjustShift(MapGrid mapGrid, ref VisionRay ray, double maxShift, int startX, int startY,
            int shiftTargetX, int shiftTargetY, bool forceLeftShift, bool forceRightShift,
            bool forceDownShift, bool forceUpShift)
        {
            var shiftX = 0d;
            var shiftY = 0d;
            var deltaX = shiftTargetX - startX;
            var deltaY = shiftTargetY - startY;
            double stepX;
            double stepY;
            int totalSteps;

            var isMostlyVertical = Math.Abs(deltaX) < Math.Abs(deltaY);
            if (isMostlyVertical)
            {
                stepY = ray.YDirection;
                stepX = ray.XDirection * Math.Abs((double)deltaX / deltaY);
                totalSteps = Math.Abs(deltaY);
            }
            else
            {
                stepX = ray.XDirection;
                stepY = ray.YDirection * Math.Abs((double)deltaY / deltaX);
                totalSteps = Math.Abs(deltaX);
            }

            while (ray.StepCount < totalSteps)
            {
                var cell = new CellPosition((int)Math.Round(ray.CurrentX - 0.5), (int)Math.Round(ray.CurrentY - 0.5));
                if (mapGrid.BlocksVision(cell))
                {
                    if (isMostlyVertical)
                    {
                        var shift = GetHorizontalShift(mapGrid, ref ray, maxShift, forceLeftShift, forceRightShift);
                        if (shift != 0d)
                        {
                            shiftX = shift;
                            break;
                        }
                    }
                    else
                    {
                        var shift = GetVerticalShift(mapGrid, ref ray, maxShift, forceUpShift, forceDownShift);
                        if (shift != 0d)
                        {
                            shiftY = shift;
                            break;
                        }
                    }
                }

                ray.StepCount++;
                ray.CurrentX += stepX;
                ray.CurrentY += stepY;
            }

            // Rewinds the cursor so Step begins at the start cell centre plus the shift.
            ray.StepCount = 0;
            ray.CurrentX = startX + 0.5 + shiftX;
            ray.CurrentY = startY + 0.5 + shiftY;
        }

        private static double GetHorizontalShift(MapGrid mapGrid, ref VisionRay ray, double maxShift,
            bool forceLeftShift = false, bool forceRightShift = false)
        {
            // Forced flags take precedence over probing, with left checked before right.
            if (forceLeftShift)
            {
                return -maxShift;
            }

            if (forceRightShift)
            {
                return maxShift;
            }

            // Probes the columns on either side: with CurrentX at c+0.5 and maxShift 0.6, the
            // right cell rounds to c+1 and the left to c-1. Two free sides cancel to 0, as do two
            // blocked ones, and AdjustShift treats 0 as no shift and keeps walking.
            var shift = 0d;
            var rightCell = new CellPosition((int)Math.Round(ray.CurrentX - 0.4 + maxShift), (int)Math.Round(ray.CurrentY - 0.5));
            var rightIsFree = !mapGrid.BlocksVision(rightCell);
            var leftCell = new CellPosition((int)Math.Round(ray.CurrentX - 0.6 - maxShift), (int)Math.Round(ray.CurrentY - 0.5));
            if (!mapGrid.BlocksVision(leftCell))
            {
                shift -= maxShift;
            }

            if (rightIsFree)
            {
                shift += maxShift;
            }

            return shift;
        }

        private static double GetVerticalShift(MapGrid mapGrid, ref VisionRay ray, double maxShift,
            bool forceUpShift = false, bool forceDownShift = false)
        {
            // Mirrors GetHorizontalShift on the Y axis, with down taking precedence over up.
            if (forceDownShift)
            {
                return -maxShift;
            }

            if (forceUpShift)
            {
                return maxShift;
            }

            var shift = 0d;
            var upperCell = new CellPosition((int)Math.Round(ray.CurrentX - 0.5), (int)Math.Round(ray.CurrentY - 0.4 + maxShift));
            var upperIsFree = !mapGrid.BlocksVision(upperCell);
            var lowerCell = new CellPosition((int)Math.Round(ray.CurrentX - 0.5), (int)Math.Round(ray.CurrentY - 0.6 - maxShift));
            if (!mapGrid.BlocksVision(lowerCell))
            {
                shift -= maxShift;
            }

            if (upperIsFree)
            {
                shift += maxShift;
            }

            return shift;
        }
    }
}
