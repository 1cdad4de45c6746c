using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    using JetBrains.Annotations;
    using UnityEngine;

    /// <summary>
    /// Every method writes to the shared static _ray, so the calculations must not run at the same
    /// time.
    /// </summary>
    public static class TrajectoryCalculator // просчитывает траектории полета снарядов и огнемета
    {
        /// <summary>
        /// Length of the aiming line. With the shooter at (2,3) and direction (1,0), the far point
        /// is (22.5,3.5), which floors to cell (22,3).
        /// </summary>
        private const float SCATTER_CALCULATION_DISTANCE = 20f; //отвечает за то пройдет ли снаряд через ячейку, на которую навелись, то бишь чтобы не попадало как с буратиной - навелся-то я в него, а попал почему то в стену

        public const double VISION_RAY_SHIFT = 0.15d; // сдвиг луча при построении траектории
        
        private const float FLAMER_SHIFT_CALC_DISTANCE = 5; // дистанция огнемета по умолчанию
        
        private static VisionRay _ray; // луч

        // Полет снаряда по прямой
        [NotNull]
        public static BallisticPath CalculateDirectWay(MapGrid mapGrid, BallisticPath ballisticPath, CellPosition source,
            CellPosition target, float scatterAngle = 0f, int maxDistance = -1, bool isPrecise = false)
        {
            var targetVector =
                new Vector2(target.X - source.X, target.Y - source.Y); // вектор от источника к цели
            var randomScatter = Random.Range(-scatterAngle,
                scatterAngle); // случайный угол разброса в градусах
            if (!isPrecise) // если выстрел не точный, отклоняем на случайный угол
            {
                targetVector = targetVector.Rotate(randomScatter); // поворот на случайный угол в пределах разброса
            }
            else
            {
                targetVector = targetVector.Rotate(scatterAngle); // если точный - ровно на угол разброса
            }

            // Этот код отвечает за то пройдет ли снаряд через ячейку, на которую навелись, то бишь чтобы не попадало как с буратиной - навелся-то я в него, а попал почему то в стену
            // этот код просчитывает ячейку так сказать по вектору, находит цель, т.е. ячейку, в которую нужно ударить
            var firstWallTargetVector = new Vector2(source.X + 0.5f, source.Y + 0.5f) +
                                        targetVector.normalized *
                                        SCATTER_CALCULATION_DISTANCE;
            //формула выше просчитывает прямую, которая начинается из центра ячейки стрелка (0,5 это центр ячейки) и уходит на дистанцию 20 по направлению выстрела
            
            var wallTarget = new CellPosition(Mathf.FloorToInt(firstWallTargetVector.x),
                Mathf.FloorToInt(firstWallTargetVector.y)); // конвертит чтобы не было вот такого: (1,5;2,6), так как мы не можем бить по углу или пол клетки кинуть и тд
            
            // Without normalizing, the scattered vector still reaches the aimed cell, so the ray
            // passes through the cell the player pointed at.
            var targetVector2 = new Vector2(source.X + 0.5f, source.Y + 0.5f) + targetVector; //тут мы можем и обратно использовать вектор, в котором рандом
            var targetTarget = new CellPosition(Mathf.FloorToInt(targetVector2.x),
                Mathf.FloorToInt(targetVector2.y)); // конвертим вектор, возможен неточный вектор

            _ray = VisionRayMath.CreateRay(mapGrid, source.X, source.Y, wallTarget.X, wallTarget.Y,
                targetTarget.X, targetTarget.Y,
                VISION_RAY_SHIFT); // создаем луч от источника через цель в сторону дальней точки
            ballisticPath.Clear(); // очищает предыдущий путь
            var prevStepCell = source;
            while (true) 
            {
                VisionRayMath.Step(ref _ray);
                var nextPos = _ray.CurrentPosition;
                var cell = mapGrid.GetCell(nextPos);
                // Cells outside the map are never added. The ray can stay in the same cell for two
                // steps, and that cell is added once.
                if (cell != null && !nextPos.Equals(prevStepCell) // алгоритм может найти одну и ту же клетку два раза, по-разному распределяя дельту икс и игрик
                ) // если ячейка есть и она новая, клетка записывается в путь
                {
                    ballisticPath.Path.Add(nextPos);
                    prevStepCell = nextPos;

                    // A maxDistance of 0 or less means no limit. Otherwise the path holds at most
                    // maxDistance cells.
                    if (maxDistance > 0 && ballisticPath.Path.Count == maxDistance)
                    {
                        break;
                    }

                    if (cell.IsFloorSurfaceType) // и пока это клетка пола, мы продолжаем проверку пути на каждой итерации
                    {
                        continue;
                    }

                    // The first non-floor cell is kept as the last cell of the path, so the hit on
                    // a wall shows up.
                    break; // дальше уже стены
                }

                if (cell == null)
                {
                    break; // клетки нет, луч вышел за карту
                }
            }

            return ballisticPath;
        }
        
        // источник луча для огнемета: огнемет стреляет из соседней ячейки, если она не стена и не дверь
        private static CellPosition CalculateFlamerRaySource(CellPosition source, Vector2 targetVector, MapGrid mapGrid, float shiftCalculationDistance)
        {
            var flamerSource = source; // кидаем источник 
            // The ray is only used to look two cells ahead in the firing direction, to pick where
            // the cone starts.
            _ray = CreateRayFromDirection(mapGrid, source, targetVector, VISION_RAY_SHIFT, -1, shiftCalculationDistance); // создаем изначально луч, направленный в сторону, куда будем стрелять

            VisionRayMath.Step(ref _ray); // ищем ближайшую ячейку
            var firstCellPos = _ray.CurrentPosition; // и пишем ее позицию и содержание в переменную
            var firstCell = mapGrid.GetCell(firstCellPos);
            var isFirstCellWall = firstCell != null &&
                                  (!firstCell.IsFloorSurfaceType || firstCell.IsDoor); // если клетка не пол или клетка - дверь

            VisionRayMath.Step(ref _ray); // выполняем те же операции со следующей от первой ячейкой
            var secondCellPos = _ray.CurrentPosition;
            var secondCell = mapGrid.GetCell(secondCellPos);
            var isSecondCellWall = secondCell != null &&
                                   (!secondCell.IsFloorSurfaceType || secondCell.IsDoor);

            // If the first cell is a wall or a door, the flame starts from the shooter's own cell.
            if (!isFirstCellWall) //если первая клетка не стена и не дверь, стреляем не из ячейки источника
            {
                if (isSecondCellWall) //если вторая клетка стена или дверь, стреляем с первой клетки
                {
                    flamerSource = firstCellPos;
                }
                else // иначе стреляем со второй клетки
                {
                    flamerSource = secondCellPos;
                }
            }

            return flamerSource; // возвращает клетку-источник
        }
        
        // полет огнемета.
        public static void CalculateFlamerWayToList([NotNull] MapGrid mapGrid, CellPosition source,
            CellPosition target, List<CellPosition> resultList, float scatterAngle = 0f,
            int maxDistance = -1, float spreadRadius = 30f, bool isPrecise = false)
        {
            if (maxDistance <= 0)
            {
                // With no limit given, the cone reaches 5 cells.
                maxDistance = Mathf.RoundToInt(FLAMER_SHIFT_CALC_DISTANCE);
            }

            var targetVector = target.ToVector2() - source.ToVector2();
            var targetNormalVector = targetVector.normalized;
            if (!isPrecise)
            {
                targetNormalVector = targetNormalVector.Rotate(Random.Range(-scatterAngle, scatterAngle));
            }
            else
            {
                targetNormalVector = targetNormalVector.Rotate(scatterAngle);
            }

            // The cone test compares a dot product against cos of the half-angle. With a
            // spreadRadius of 30, a cell passes when dot ≥ 0.866.
            var angleReleventForDot = Mathf.Cos(spreadRadius * Mathf.Deg2Rad);
            var queueWhatWillBeProcessed = new Queue<CellPosition>();
            
            // Each cell is queued once; cells outside the cone are still expanded, so the search
            // spreads over the whole radius.
            var guardianAngelCellPosHashSet = new HashSet<CellPosition>();

            queueWhatWillBeProcessed.Enqueue(source);
            guardianAngelCellPosHashSet.Add(source);
            
            while (queueWhatWillBeProcessed.Count > 0)
            {
                var currentCell = queueWhatWillBeProcessed.Dequeue();
                // The source itself is never added to the result, but its neighbours still seed
                // the search.
                if (!currentCell.Equals(source))
                {
                    var cell = mapGrid.GetCell(currentCell);
                    // Walls, doors and missing cells are skipped without expanding their
                    // neighbours, so the flame does not go past them.
                    if (cell == null || !cell.IsFloorSurfaceType || cell.IsDoor ||
                        CellPosition.Distance(source, currentCell) > maxDistance)
                    {
                        continue;
                    }

                    var targetVectorDot = currentCell.ToVector2() - source.ToVector2();
                    var targetNormalVectorDot = targetVectorDot.normalized;
                    var dotDirection = Vector2.Dot(targetNormalVector, targetNormalVectorDot);
                    if (dotDirection < angleReleventForDot)
                    {
                        continue;
                    }

                    resultList.Add(currentCell);
                }

                foreach (var neighbor in CellPosition.Neighbors8(currentCell))
                {
                    if (!guardianAngelCellPosHashSet.Contains(neighbor))
                    {
                        guardianAngelCellPosHashSet.Add(neighbor);
                        queueWhatWillBeProcessed.Enqueue(neighbor);
                    }
                }
            }

            // Сортировка для того, чтобы огнемет стрелял последовательно по волне. Без сортировки дальние могут отрисоваться позже ближних.
            resultList.Sort((a, b) => (CellPosition.Distance(source, a) - CellPosition.Distance(source, b)) * 100);
        }
        
        // полет огнемета.
        public static BallisticPath CalculateFlamerWay([NotNull] MapGrid mapGrid, MapRenderer mapRenderer,
            BallisticPath ballisticPath, CellPosition source, CellPosition target, float scatterAngle = 0f,
            int maxDistance = -1, float spreadRadius = 30f, bool isPrecise = false)
        {
            var targetVector = (target.ToVector2() - source.ToVector2()).normalized;
            if (isPrecise)
            {
                targetVector = targetVector.Rotate(scatterAngle);
            }
            else
            {
                targetVector = targetVector.Rotate(UnityEngine.Random.Range(-scatterAngle, scatterAngle));
            }

            ballisticPath.Clear();
            UI.Staff.TrajectoryDebugger.ClearLines();

            var rayShiftDistance = FLAMER_SHIFT_CALC_DISTANCE;
            if(maxDistance > 0) // дистанция по умолчанию, если не задана
            {
                rayShiftDistance = maxDistance;
            }
            
            var customSource = CalculateFlamerRaySource(source, targetVector, mapGrid, rayShiftDistance);
            // Fans rays every 0.2 degrees across ±spreadRadius; a radius of 30 gives about 300
            // rays.
            for (var deviationAngle = -spreadRadius; deviationAngle <= spreadRadius; deviationAngle += 0.2f)
            {
                var direction = targetVector.Rotate(deviationAngle);
                _ray = CreateRayFromDirection(mapGrid, customSource, direction, VISION_RAY_SHIFT, -1, rayShiftDistance);
                while (true)
                {
                    var cell = mapGrid.GetCell(_ray.CurrentPosition);
                    // Distance is measured from the real shooter, not from the shifted source, so
                    // moving the start does not extend the reach.
                    var curDistance = source.Distance(_ray.CurrentPosition);
                    if (cell == null || !cell.IsFloorSurfaceType || cell.IsDoor || curDistance > rayShiftDistance)
                    {
                        break;
                    }

                    var nextPos = _ray.CurrentPosition;
                    var containsPos = false;

                    // A linear search for duplicates; rays that overlap add each cell once.
                    foreach (var resultPath in ballisticPath.Path)
                    {
                        if (resultPath.Equals(nextPos))
                        {
                            containsPos = true;
                            break;
                        }
                    }

                    if (!containsPos)
                    {
                        ballisticPath.Path.Add(nextPos);
                        UI.Staff.TrajectoryDebugger.AddLine(mapRenderer.CoordsToPositionCenterPivot(nextPos),
                            mapRenderer.CoordsToPositionCenterPivot(nextPos));
                    }

                    VisionRayMath.Step(ref _ray);
                }
            }

            // Сортировка для того, чтобы огнемет стрелял последовательно по волне. Без сортировки дальние могут отрисоваться позже ближних.
            ballisticPath.Path.Sort((a, b) => (int) ((source.Distance(a) - source.Distance(b)) * 100));
            return ballisticPath;
        }

        public static BallisticPath CalculateWayWithRicochets(MapGrid mapGrid, MapRenderer mapRenderer,
            BallisticPath ballisticPath, CellPosition source,
            CellPosition target, bool ignoreSourcePosition = false, float scatterAngle = 0f, int maxDistance = -1, int maxRicochets = -1
                , bool isPrecise = false)
        {
            var targetVector =
                new Vector2(target.X - source.X, target.Y -
                                                 source.Y); // от начальной точки к конечной, куда мы хотим попасть
            var randomScatter = Random.Range(-scatterAngle, scatterAngle);
            if (!isPrecise) //если выстрел не точный, отклоняем на случайный угол
            {
                targetVector = targetVector.Rotate(randomScatter);
            }
            else
            {
                targetVector = targetVector.Rotate(scatterAngle);
            }

            // та же формула, что и в CalculateDirectWay
            var firstWallTargetVector = new Vector2(source.X + 0.5f, source.Y + 0.5f) + targetVector.normalized *
                SCATTER_CALCULATION_DISTANCE;
            var wallTarget = new CellPosition(Mathf.FloorToInt(firstWallTargetVector.x),
                Mathf.FloorToInt(firstWallTargetVector.y));

            // формируем второй вектор, куда мы хотим попасть с учетом разброса
            var targetVector2 = new Vector2(source.X + 0.5f, source.Y + 0.5f) + targetVector;
            var targetTarget = new CellPosition(Mathf.FloorToInt(targetVector2.x),
                Mathf.FloorToInt(targetVector2.y));

            // луч от источника через цель в сторону дальней точки
            _ray = VisionRayMath.CreateRay(mapGrid, source.X, source.Y, wallTarget.X, wallTarget.Y,
                targetTarget.X,
                targetTarget.Y, VISION_RAY_SHIFT);
            ballisticPath.Clear();
            // Other callers can leave the shooter's cell out of the path.
            if (!ignoreSourcePosition)
            {
                ballisticPath.Path.Add(source); // добавляем в путь начальную позицию
            }

            var ricochetCounter = 0; // счетчик рикошетов
            var distanceLeft = maxDistance >= 0 ? maxDistance : int.MaxValue; // количество клеток, которое снаряд еще может пролететь
            var prevCell = source; // начальная клетка текущего отрезка, после рикошета - клетка рикошета
            // The walk steps realRay, a copy of _ray; after a ricochet realRay becomes the
            // reflected ray.
            var realRay = _ray;
            do // пока осталась дистанция и снаряд рикошетит
            {
                var needRechot = false;
                var prefPos = prevCell;

                while (true)
                {
                    VisionRayMath.Step(ref realRay); // шаг луча на следующую ячейку


                    // A negative maxDistance, such as the default -1, means no limit on the distance.
                    distanceLeft -= CellPosition.Distance(prefPos, realRay.CurrentPosition);
                    prefPos = realRay.CurrentPosition;
                    var cell = mapGrid.GetCell(prefPos);
                    // A wall cell is added before the reflection; CutWalls removes it afterwards,
                    // while RicochetIndexes keeps its index.
                    ballisticPath.Path.Add(realRay.CurrentPosition);
                    if (cell == null)
                    {
                        break; // луч вышел за карту
                    }

                    if (distanceLeft <= 0)
                    {
                        break; // дистанция закончилась
                    }
                    else
                    {
                        if (IsWall(cell))
                        {
                            // TryReflect формирует новый луч после отражения от стены и определяет нормаль
                            if (TryReflect(mapGrid, prefPos, realRay, out var newRay,
                                out var normal))
                            {
                                ricochetCounter++;
                                // A maxRicochets of -1 means unlimited. Otherwise the bounce that
                                // goes past the limit ends the path.
                                if (ricochetCounter <= maxRicochets || maxRicochets == -1)
                                {
                                    ballisticPath.RicochetIndexes.Add(ballisticPath.Path.Count - 1);

                                    realRay = newRay;
                                    prevCell = prefPos; // новый отрезок начинается с клетки рикошета
                                    needRechot = true; // продолжаем полет после рикошета
                                }
                                else
                                {
                                    needRechot = false; // лимит рикошетов исчерпан
                                }
                            }
                            else
                            {
                                needRechot = false; // не удалось отразить
                            }
                        }
                        else
                        {
                            continue; // если клетка не стена, летим дальше
                        }

                        break;
                    }
                }

                // Also stops when the ricochet cell lies outside the map.
                if (!needRechot || mapGrid.GetCell(prefPos) == null ||
                    ricochetCounter > maxRicochets && maxRicochets != -1)
                {
                    break;
                }
            } while (!(distanceLeft < 1)); // пока осталась еще какая-то дистанция, мы продолжаем

            ballisticPath.CutWalls(mapGrid); // вычищаем из пути клетки стен

            DrawDebugTrajectory(mapRenderer, ballisticPath); // отрисовываем траекторию для отладки

            return ballisticPath;
        }

        private static void DrawDebugTrajectory(MapRenderer mapRenderer, BallisticPath ballisticPath)
        {
            var trajectoryDebugger = UI.Staff.TrajectoryDebugger;
            trajectoryDebugger.ClearLines();
            for (var i = 1; i < ballisticPath.Path.Count; i++)
            {
                var prevCell = ballisticPath.Path[i - 1];
                var curCell = ballisticPath.Path[i];
                var prevPos = mapRenderer.CoordsToPositionCenterPivot(prevCell);
                var curPos = mapRenderer.CoordsToPositionCenterPivot(curCell);
                trajectoryDebugger.AddLine(prevPos, curPos);
            }
        }

        // расчет луча после рикошета
        private static bool TryReflect(MapGrid mapGrid, CellPosition cellPosition, VisionRay ray,
            out VisionRay newRay, out Vector2 normal)
        {
            // Mathf.Sign returns 1 for 0, but zero deltas are handled first by the axis-aligned
            // checks below.
            var signX = Mathf.Sign((float) ray.DeltaX);
            var signY = Mathf.Sign((float) ray.DeltaY);

            if (Mathf.Abs((float) ray.DeltaX) < Mathf.Epsilon)
            {
                newRay = GetRayWithY(mapGrid, cellPosition, ray, ray.DeltaY < 0);
                normal = signY > 0 ? Vector2.down : Vector2.up;
                return true;
            }

            if (Mathf.Abs((float) ray.DeltaY) < Mathf.Epsilon)
            {
                newRay = GetRayWithX(mapGrid, cellPosition, ray, ray.DeltaX < 0);
                normal = signX > 0 ? Vector2.left : Vector2.right;
                return true;
            }

            var rightCell = GetNearCell(mapGrid, cellPosition, 1, 0);
            var leftCell = GetNearCell(mapGrid, cellPosition, -1, 0);
            var upCell = GetNearCell(mapGrid, cellPosition, 0, 1);
            var downCell = GetNearCell(mapGrid, cellPosition, 0, -1);

            var leftCellClear = !IsWall(leftCell);
            var rightCellClear = !IsWall(rightCell);
            var upIsClear = !IsWall(upCell);
            var downIsClear = !IsWall(downCell);

            // dirX = -1, dirY = -1
            var deltaAngle = ray.DeltaX - ray.DeltaY;
            if (signX < 0 && signY < 0)
            {
                if (deltaAngle > 5e-3f)
                {
                    if (rightCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }

                    if (upIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }
                }
                else
                {
                    if (upIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }

                    if (rightCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }
                }
            }
            else if (signX < 0 && signY > 0)
            {
                if (deltaAngle > 5e-3f)
                {
                    if (rightCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }

                    if (downIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }
                }
                else
                {
                    if (downIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }

                    if (rightCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }
                }
            }
            else if (signX > 0 && signY < 0)
            {
                if (deltaAngle > 5e-3f)
                {
                    if (leftCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }

                    if (upIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }
                }
                else
                {
                    if (upIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }

                    if (leftCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }
                }
            }
            else if (signX > 0 && signY > 0)
            {
                if (deltaAngle > 5e-3f)
                {
                    if (leftCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }

                    if (downIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }
                }
                else
                {
                    if (downIsClear)
                    {
                        newRay = GetRayWithY(mapGrid, cellPosition, ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }

                    if (leftCellClear)
                    {
                        newRay = GetRayWithX(mapGrid, cellPosition, ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }
                }
            }

            // Both candidate faces are blocked, for example in a corner, so no reflection is made
            // and the shot stops.
            newRay = default;
            normal = Vector2.zero;
            return false;
        }

        private static MapCell GetNearCell(MapGrid mapGrid, CellPosition cellPosition, int xDeviation, int yDeviation)
        {
            var nearCellPosition = new CellPosition(cellPosition.X + xDeviation, cellPosition.Y + yDeviation);
            var nearMapCell = mapGrid.GetCell(nearCellPosition);
            return nearMapCell;
        }

        private static bool IsWall(int x, int y, MapGrid mapGrid)
        {
            var cell = mapGrid.GetCell(x, y);
            return IsWall(cell);
        }

        private static bool IsWall(MapCell mapCell)
        {
            // Cells off the map do not count as walls, so rays leave the map instead of bouncing
            // off its edge.
            if (mapCell == null)
            {
                return false;
            }

            return mapCell.IsWallSurfaceType || mapCell.IsDoor;
        }

        private static VisionRay GetRayWithX(MapGrid mapGrid, CellPosition source, VisionRay ray, bool isXPositive,
            bool forceLeftShift = false, bool forceRightShift = false, bool forceUpShift = false,
            bool forceDownShift = false)
        {
            var sign = isXPositive ? 1 : -1;
            var x = Mathf.Abs((float) ray.DeltaX) * sign;
            var y = ray.DeltaY;
            // Reflected rays use a shift of 0.3 instead of VISION_RAY_SHIFT.
            return CreateRayFromDirection(mapGrid, source, new Vector2((float) x, (float) y), 0.3f, -1, -1, forceLeftShift, forceRightShift, forceUpShift, forceDownShift);
        }

        private static VisionRay GetRayWithY(MapGrid mapGrid, CellPosition source, VisionRay ray, bool isYPositive,
            bool forceLeftShift = false, bool forceRightShift = false, bool forceUpShift = false,
            bool forceDownShift = false)
        {
            var x = ray.DeltaX;
            var sign = isYPositive ? 1 : -1;
            var y = Mathf.Abs((float) ray.DeltaY) * sign;
            return CreateRayFromDirection(mapGrid, source, new Vector2((float) x, (float) y), 0.3f, -1, -1, forceLeftShift, forceRightShift, forceUpShift, forceDownShift);
        }

        private static VisionRay CreateRayFromDirection(MapGrid mapGrid, CellPosition source, Vector2 direction,
            double maxShift = 0.3f, float scatterCalculationDistance = -1,
            float shiftCalculationDistance = -1, bool forceLeftShift = false, bool forceRightShift = false, bool forceUpShift = false,
            bool forceDownShift = false)
        {
            // A negative value means the default length of 20 cells.
            if (scatterCalculationDistance < 0)
            {
                scatterCalculationDistance = SCATTER_CALCULATION_DISTANCE;
            }

            return VisionRayMath.CreateRayFromDirection(mapGrid, source, direction, scatterCalculationDistance, maxShift, shiftCalculationDistance, forceLeftShift, forceRightShift, forceUpShift, forceDownShift);
        }
    }
}
