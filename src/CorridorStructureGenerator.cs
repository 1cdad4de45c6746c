/*
 * Builds a random layout of straight corridor segments on a grid of `_mapWidth` by `_mapHeight`
 * cells. `Initialize` must run first, because it supplies the corridor lengths and map size that
 * every later step reads. `GenerateCorridorsStructure` places one corridor across the map centre,
 * then keeps picking an existing corridor and one of its ends and grows a chain of one to three
 * corridors from there with `GenerateBranch`. Each new segment gets a random direction from
 * `DropManager.GenerateDrop`. Its start is shifted by 2 cells relative to the previous segment. It
 * is retried until its end lies inside the map margin and no segment with the same end points
 * exists. Successful segments go into `Corridors`, and a matching cell goes into `Connectors`.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MELLAFEN;

namespace MELLAFEN
{
    // Данные по коридорам 
    public class CorridorStructureGenerator
    {
        /// <summary>
        /// Every segment in creation order. Index 0 is the centred first corridor.
        /// `IsCorridorExist` scans the whole list, and `GenerateBranch` reads the newest entry
        /// after each addition.
        /// </summary>
        public List<Corridor> Corridors = new List<Corridor>();
        /// <summary>
        /// Receives one cell per corridor added by `GenerateBranch`, and none for the first
        /// corridor. `Initialize` clears it.
        /// </summary>
        public List<CellPosition> Connectors = new List<CellPosition>();

        /// <summary>
        /// These lengths become the offset between a corridor's start and end cells, so a corridor
        /// spans length + 1 cells.
        /// </summary>
        private int _verticalCorridorLength;
        private int _horizontalCorridorLength;
        private int _mapWidth;
        private int _mapHeight;

        // Выделяем необходимую информацию под переменные
        public void Initialize(int verticalCorridorLength, int horizontalCorridorLength, int mapWidth, int mapHeight)
        {
            // Must run before `GenerateCorridorsStructure`, since the sizes are read only from
            // these fields. With a width or height below 5, `IsValidCell` rejects every end cell
            // and no branch corridor can be added.
            _verticalCorridorLength = verticalCorridorLength;
            _horizontalCorridorLength = horizontalCorridorLength;
            _mapWidth = mapWidth;
            _mapHeight = mapHeight;
            this.Corridors.Clear();
            this.Connectors.Clear();
        }

        // Генерация коридорной структуры
        public void GenerateCorridorsStructure(int maxCorridors)
        {
            // Weight/direction pairs handed to `DropManager.GenerateDrop` for every branch step.
            List<Tuple<float, Direction>> dirDropList = new List<Tuple<float, Direction>>();

            Corridors.Clear();

            // Example: a 50 by 40 map starts at (25, 20).
            int x = _mapWidth / 2;
            int y = _mapHeight / 2;

            // `Random.Range` with int bounds excludes the upper bound, so the roll is 1..100 and
            // values 71..100 give a horizontal first corridor about 30% of the time. This first
            // corridor is added even when `maxCorridors` is zero or less.
            if (UnityEngine.Random.Range(1, 101) > 70)
            {
                // Centres the corridor on x. Example: x = 25 and length 10 give a corridor from
                // (20, 20) to (30, 20).
                x = x - _horizontalCorridorLength / 2;
                Corridors.Add(new Corridor(Direction.Right, new CellPosition(x, y), new CellPosition(x + _horizontalCorridorLength, y)));
            }
            else
            {
                // Centres the vertical corridor on y the same way, running upward from the shifted
                // start.
                y = y - _verticalCorridorLength / 2;
                Corridors.Add(new Corridor(Direction.Up, new CellPosition(x, y), new CellPosition(x, y + _verticalCorridorLength)));
            }

            // All four directions carry the same weight of 10.
            dirDropList.Add(new Tuple<float, Direction>(10, Direction.Up));
            dirDropList.Add(new Tuple<float, Direction>(10, Direction.Down));
            dirDropList.Add(new Tuple<float, Direction>(10, Direction.Left));
            dirDropList.Add(new Tuple<float, Direction>(10, Direction.Right));

            // Budget of corridors to request across all branches. It limits the loop together with
            // `maxCorridors`.
            int corridorBranchesCount = 35;

            // The budget falls by the requested branch size even when `GenerateBranch` adds fewer
            // corridors, so the loop always ends after at most 35 requested corridors.
            while (corridorBranchesCount > 0 && Corridors.Count < maxCorridors)
            {
                // Despite the name, this is any existing corridor chosen uniformly, not only the
                // newest one.
                Corridor lastCorridor = Corridors[UnityEngine.Random.Range(0, Corridors.Count)];
                // Rolls 51..100 branch from `Start`, and 1..50 from `End`.
                CellPosition pos = UnityEngine.Random.Range(1, 101) > 50 ? lastCorridor.Start : lastCorridor.End;

                // Requests 1 to 3 corridors.
                int branchSize = Mathf.Min(UnityEngine.Random.Range(1, 4), maxCorridors);
                // Keeps the total within `maxCorridors`. Example: max 10 with 9 corridors and a
                // roll of 3 gives a branch of 1.
                if(Corridors.Count + branchSize > maxCorridors)
                {
                    branchSize = maxCorridors - Corridors.Count;
                }
                
                // `GenerateBranch` appends directly to `Corridors`, so the count seen in the loop
                // condition grows as branches succeed.
                GenerateBranch(lastCorridor, pos.X, pos.Y, branchSize, dirDropList, _verticalCorridorLength, _horizontalCorridorLength);
                corridorBranchesCount -= branchSize;
            }
        }

        // Генерация ветки коридоров
        private void GenerateBranch(Corridor lastCorridor, int x, int y, int corridorCount, List<Tuple<float, Direction>> dropList, int verticalCorridorSize, int horizontalCorridorSize)
        {
            // Current chain point. After each success it moves to the new corridor's end, so each
            // branch forms a chain.
            int lastX = x;
            int lastY = y;
            // Failed corridor attempts allowed per branch. Once they are used up, the branch ends
            // with fewer corridors than requested.
            int maxFailBranchTryCount = 20;

            while (corridorCount > 0 && maxFailBranchTryCount > 0)
            {
                Direction generatedDir;

                int currentX, currentY, cx, cy;

                // Direction rolls allowed per corridor before the attempt counts as a failure.
                int stepBackCount = 10;
                // Cell stored in `Connectors`. It starts at the branch point and takes only some
                // of the 2-cell shifts applied to `currentX` and `currentY`.
                int newCx = 0;
                int newCy = 0;

                do
                {
                    
                    Direction dir = DropManager.GenerateDrop(dropList);
                    generatedDir = dir;
                    // Resets the end to (0, 0). A `continue` below jumps to the loop condition,
                    // where `IsValidCell(0, 0)` is false, so the loop rolls again.
                    cx = cy = 0;
                    currentX = lastX;
                    currentY = lastY;
                    newCx = currentX;
                    newCy = currentY;

                    // Ten rolls are used up. The loop exits with `stepBackCount` at zero, which is
                    // treated as a failed attempt below.
                    if (stepBackCount == 0)
                    {
                        break;
                    }

                    switch (dir)
                    {
                        // расстояние между вершинами коридорова 2 единицы
                        // вертикальный коридоро по х и по у не изменяется
                        // для горзиронтального по у нет границ по х остается постоянной

                        case Direction.Up:
                            {
                                // The start is offset by 2 from the previous corridor. From a
                                // horizontal one it moves up 2, and also left 2 (connector
                                // included) when `IsLeftPoint` holds for the branch point.
                                if (lastCorridor.Hor)
                                {
                                    if (lastCorridor.IsLeftPoint(currentX))
                                    {
                                        currentX -= 2;
                                        newCx -= 2;
                                    }

                                    currentY += 2;
                                }
                                // From a vertical corridor the start moves up 2 only when the
                                // branch point passes `IsHighestPoint`. Otherwise it stays put.
                                if (!lastCorridor.Hor)
                                {
                                    // если коридор совпадает по направлению с направлением генерации веток
                                    if (lastCorridor.IsHighestPoint(currentY))
                                    {
                                        currentY += 2;
                                    }
                                }
                                cx = currentX;
                                // The vertical corridor runs upward by `verticalCorridorSize`.
                                // Example: start y 22 and size 8 give end y 30.
                                cy = currentY + verticalCorridorSize;

                                break;
                            }
                        case Direction.Down:
                            {
                                // After a corridor with `Dir` `Left` or `Right`, both branches
                                // shift x left by 2 for the `IsLeftPoint` end, moving the
                                // connector with it.
                                if (lastCorridor.Dir == Direction.Left) // если прошлый коридроба был направлен влево
                                {
                                    if (lastCorridor.IsLeftPoint(currentX))
                                    {
                                        currentX -= 2;
                                        newCx -= 2;
                                    }
                                }
                                if (lastCorridor.Dir == Direction.Right) // если прошлый коридроба был направлен вправо
                                {
                                    if (lastCorridor.IsLeftPoint(currentX))
                                    {
                                        currentX -= 2;
                                        newCx -= 2;
                                    }  
                                }

                                // From a vertical corridor the start drops 2 cells unless the
                                // point passes `IsHighestPoint`. The connector follows in y.
                                if (!lastCorridor.Hor )
                                {
                                    // если прошлый вертикальный направлен равно тому же направлению что и ветка коридоров
                                    if (!lastCorridor.IsHighestPoint(currentY)) {
                                        currentY -= 2;
                                        newCy -= 2;
                                    }
                                }
                                cx = currentX;
                                // The downward corridor ends `verticalCorridorSize` cells below
                                // its start.
                                cy = currentY - verticalCorridorSize;
                                break;
                            }
                        // Left is refused, and the roll repeated, after a `Right` corridor at the
                        // end where `IsLeftPoint` fails. From any horizontal corridor it is
                        // allowed only from the `IsLeftPoint` end.
                        case Direction.Left:
                            {
                                // если предыдущий ход совпадает по направлению хода можно и получается, что мы не точке спавна а значит  можно делать ветку
                                if (lastCorridor.Dir == Direction.Right && !lastCorridor.IsLeftPoint(currentX))
                                {
                                    stepBackCount--;
                                    continue;
                                }


                                if (lastCorridor.Hor)
                                {
                                    if (lastCorridor.IsLeftPoint(currentX))
                                    {
                                        // The end is taken from x before the shift, so the length
                                        // stays `horizontalCorridorSize`. Example: x 20 and size
                                        // 10 give start 18 and end 8.
                                        cx = currentX - horizontalCorridorSize - 2;
                                        currentX -= 2;
                                        newCx -= 2;
                                    }
                                    else
                                    {
                                        stepBackCount--;
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (!lastCorridor.IsHighestPoint(currentY))
                                    {
                                        currentY -= 2;
                                        newCy -= 2;
                                    }
                                    // From a vertical corridor there is no x shift, so the new
                                    // corridor starts on the same column and ends size cells to
                                    // the left.
                                    cx = currentX - horizontalCorridorSize;
                                }
                                cy = currentY;
                                break;
                            }
                        case Direction.Right:
                            {

                                // Right is refused after a `Left` corridor at its `IsLeftPoint`
                                // end.
                                if (lastCorridor.Dir == Direction.Left && lastCorridor.IsLeftPoint(currentX))
                                {
                                    stepBackCount--;
                                    continue;
                                }

                                // From a horizontal corridor, the end that fails `IsLeftPoint`
                                // moves the start 2 to the right. The connector keeps the old x.
                                if (lastCorridor.Hor && !lastCorridor.IsLeftPoint(currentX))
                                {
                                    currentX += 2;
                                }
                                if (!lastCorridor.Hor) // если прошлый коридроба был вертикального направления соместим вправо - направляясь вправо
                                {
                                    // From a vertical corridor the start always moves 2 right,
                                    // with the connector left on the previous column. It drops 2
                                    // in y unless `IsHighestPoint` holds.
                                    currentX += 2;

                                    if (!lastCorridor.IsHighestPoint(currentY))
                                    {
                                        currentY -= 2;
                                        newCy -= 2;
                                    }

                                }
                                cx = currentX + horizontalCorridorSize;
                                cy = currentY;
                                break;
                            }
                    }

                    // Counts this roll. The loop repeats while the end lies outside the margin or
                    // an identical corridor already exists.
                    stepBackCount--;

                } while (!IsValidCell(cx, cy) || IsCorridorExist(currentX, currentY, cx, cy));


                // A zero count means every roll failed, so one branch try is spent and the
                // corridor count is unchanged.
                if (stepBackCount == 0)
                {
                    maxFailBranchTryCount--;
                }
                else
                {
                    // The start cell itself is never checked by `IsValidCell`; only the end is.
                    Corridors.Add(new Corridor(generatedDir, new CellPosition(currentX, currentY), new CellPosition(cx, cy)));
                    Connectors.Add(new CellPosition(newCx, newCy));
                    // The new corridor becomes the reference for the next step's shifts, and its
                    // end becomes the next start.
                    lastCorridor = Corridors[Corridors.Count - 1];
                    lastX = cx;
                    lastY = cy;
                    corridorCount--;
                }
            }
        }

        /// <summary>
        /// The valid x range is 2..width-3, and y is 3..height-3. Example: a 50 by 40 map allows x
        /// 2..47 and y 3..37.
        /// </summary>
        private bool IsValidCell(int x, int y)
        {
            return x >= 2 && x < _mapWidth - 2 && y > 2 && y < _mapHeight - 2;
        }

        /// <summary>
        /// Matches only segments with exactly the same two end points, in either order. Overlapping
        /// segments or segments sharing one end do not match. The scan is linear over all
        /// corridors.
        /// </summary>
        private bool IsCorridorExist(int x, int y, int x2, int y2)
        {
            for(int i = 0; i < Corridors.Count; i++)
            {
                Corridor cor = Corridors[i];

                // если  x и у принадлежат кроридору или x2 и y2
                if ((cor.Start.X == x && cor.Start.Y == y && cor.End.X == x2 && cor.End.Y == y2) || (
                     cor.Start.X == x2 && cor.Start.Y == y2 && cor.End.X == x && cor.End.Y == y))
                { 
                    return true;
                }
            }
            return false;
        }
    }
}
