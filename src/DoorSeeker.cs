/*
 * Scans the integer grid of a `DungeonGenerator` for wall cells that can become doors, and for
 * short runs of wall that can be opened as passes between two floor areas. `Initialize` must
 * supply the generator first. `SeekDoors` rebuilds both door lists, and `SeekPasses` rebuilds both
 * pass lists; each list stays null until its method has run. Every candidate and every cell it
 * touches must be unmarked in the generator's `NoConnectionCells`. Repeated doors or passes are
 * held back by linear lookups in the lists built so far, so what is found depends on the scan
 * order.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    public class DoorSeeker
    {

        /// <summary>
        /// Cell codes as they appear in `_dunGen.Canvas`.
        /// </summary>
        private const int NoneCell = 0;
        private const int WallCell = 2;
        private const int FloorCell = 1;
        private const int FacadeWallCell = 4;
        private const int DoorCell = 3;

        /// <summary>
        /// Source of `Canvas`, `NoConnectionCells` and the canvas size for every scan, so it must
        /// be set before any Seek call.
        /// </summary>
        private DungeonGenerator _dunGen;
        private ISysTilesDrawer _debugDrawer;

        public void Initialize(DungeonGenerator dunGen, ISysTilesDrawer sysTilesDrawer)
        {
            _dunGen = dunGen; 
            this._debugDrawer = sysTilesDrawer;
        }

        /// <summary>
        /// Auto-properties without initializers, so they read null until `SeekDoors` runs.
        /// </summary>
        public List<CellPosition> HorizontalDoors { get; private set; }
        public List<CellPosition> VerticalDoors { get; private set; }

        /// <summary>
        /// Null until `SeekPasses` runs.
        /// </summary>
        public List<FloorPass> HorizontalPasses { get; private set; }
        public List<FloorPass> VerticalPasses { get; private set; }

        /// <summary>
        /// Horizontal doors are found before vertical ones. Each scan consults only its own list.
        /// </summary>
        public void SeekDoors()
        {
            HorizontalDoors = new List<CellPosition>();
            VerticalDoors = new List<CellPosition>();

            SeekHorizontalDoors();
            SeekVerticalDoors();
        }

        /// <summary>
        /// Each pass direction is checked only against earlier passes of the same direction.
        /// </summary>
        public void SeekPasses()
        {
            HorizontalPasses = new List<FloorPass>();
            VerticalPasses = new List<FloorPass>();

            SeekHorizontalPasses();
            SeekVerticalPasses();
        }

        /// <summary>
        /// A horizontal door is a wall cell with floor directly left and right and wall two cells
        /// above and below. Candidates next to a door one or two rows lower in the same column are
        /// skipped, as is any wall stretch already holding a door.
        /// </summary>
        private void SeekHorizontalDoors()
        {
            int[,] canvas = _dunGen.Canvas;
            bool[,] noConnectionCells = _dunGen.NoConnectionCells;

            int width = _dunGen.CanvasWidth;
            int height = _dunGen.CanvasHeight;

            // The bounds keep x±1 and y±2 on the canvas. y runs upward, so (x, y-1) and (x, y-2)
            // were already visited.
            for (int x = 1; x < width - 2; x++)
            {
                for (int y = 2; y < height - 2; y++)
                {
                    // ищем клетку которая может выступать в качестве двери
                    // для этого смотрим на боковых клетках стоят пол
                    // а на месте дверной клетки стоит стена
                    // за стеной смотрим на клетки идет пол 
                    if (canvas[x - 1, y] == FloorCell && canvas[x, y] == WallCell && canvas[x + 1, y] == FloorCell
                        && canvas[x, y - 1] == WallCell && canvas[x, y - 2] == WallCell && 
                        canvas[x, y + 1] == WallCell && canvas[x, y + 2] == WallCell
                        && noConnectionCells[x, y] == false && noConnectionCells[x, y-1] == false
                        && noConnectionCells[x, y - 2] == false && noConnectionCells[x, y + 1] == false
                        && noConnectionCells[x, y + 2] == false && noConnectionCells[x - 1, y] == false
                        && noConnectionCells[x + 1, y] == false
                        && !AlreadyExistDoor(x, y-1, HorizontalDoors) && !AlreadyExistDoor(x, y-2, HorizontalDoors)
                        && !AlreadyExistHorizontalDoorInRoom(canvas, x, y, height))
                    {
                        // Stored as the wall cell that would become the door.
                        HorizontalDoors.Add(new CellPosition(x, y));
                    }
                }
            }
        }

        /// <summary>
        /// A vertical door separates floor at y+1 from floor at y-2, across the wall at y and the
        /// facade at y-1.
        /// </summary>
        private void SeekVerticalDoors()
        {
            int[,] canvas = _dunGen.Canvas;
            bool[,] noConnectionCells = _dunGen.NoConnectionCells;

            int width = _dunGen.CanvasWidth;
            int height = _dunGen.CanvasHeight;

            for (int x = 1; x < width - 1; x++)
            {
                // y starts at 3 and ends at height-4, keeping y-2 and y+1 on the canvas.
                for (int y = 3; y < height - 3; y++)
                {
                    // ищем клетку которая может выступать в качестве двери
                    // для этого смотрим на боковых клетках стоят пол
                    // а на месте дверной клетки стоит стена
                    // за стеной смотрим на клетки идет пол 
                    if (canvas[x, y + 1] == FloorCell) 
                    {

                        // Either test passes this stage. The room check below, which starts at x
                        // itself, still rejects a candidate whose own cell at y is not a wall.
                        if (canvas[x, y] == WallCell || canvas[x, y - 1] == FacadeWallCell)
                        {
                            // Both side columns must show the wall-over-facade pair. A door in the
                            // column just left or right in the same row blocks this one.
                            if ( canvas[x, y - 2] == FloorCell 
                                && canvas[x - 1, y] == WallCell && canvas[x - 1, y - 1] == FacadeWallCell
                                && canvas[x + 1, y] == WallCell && canvas[x + 1, y - 1] == FacadeWallCell
                                && noConnectionCells[x, y] == false && noConnectionCells[x, y - 1] == false
                                && noConnectionCells[x, y - 2] == false && noConnectionCells[x, y + 1] == false
                                && !AlreadyExistDoor(x-1, y, VerticalDoors) && !AlreadyExistDoor(x + 1, y, VerticalDoors)
                                && !AlreadyExistVerticalDoorInRoom(canvas, x, y, width)
                                )
                            {
                                // The stored cell is the wall row y, not the facade row.
                                VerticalDoors.Add(new CellPosition(x, y));
                            }
                        }

                    }

                }
            }
        }

        // Поиск горизонтальных проходов в стене
        private void SeekHorizontalPasses()
        {
            int[,] canvas = _dunGen.Canvas;
            bool[,] noConnectionCells = _dunGen.NoConnectionCells;

            int width = _dunGen.CanvasWidth;
            int height = _dunGen.CanvasHeight;

            // The bounds keep x+2 and y±2 on the canvas for the pattern test and the pass walk.
            for (int x = 1; x < width - 2; x++)
            {
                for (int y = 3; y < height - 3; y++)
                {
                    // ищем Пол и стена за ним            [x,y] 
                    if (canvas[x, y] == FloorCell && canvas[x + 1, y] == WallCell && (canvas[x+2, y] == WallCell || canvas[x+2, y] == NoneCell)
                        && noConnectionCells[x, y] == false && noConnectionCells[x + 1, y] == false && noConnectionCells[x + 2, y] == false)
                    {
                        int foundedPassEndX = 0;
                        int passLength = 0;

                        // A pass may hold at most 5 wall cells, because the walk fails when its
                        // step count reaches 6 on a wall or empty cell.
                        if(SeekHorizontalPass(x+1, y, canvas, width, 6, out foundedPassEndX, out passLength)){
                            // Skips a pass whose first cell sits directly above or below, or two
                            // rows away, from an already stored pass start, so parallel passes in
                            // adjacent rows are not both kept.
                            if( !AlreadyExistPassStart(x + 1, y - 1, HorizontalPasses)
                                && !AlreadyExistPassStart(x + 1, y + 1, HorizontalPasses) && !AlreadyExistPassStart(x + 1, y - 2, HorizontalPasses))
                            {

                                if(canvas[x+1, y] == FloorCell || canvas[x+1,y] == WallCell)
                                {
                                    // The last wall cell of the pass must be floor or wall and
                                    // free of the no-connection mark.
                                    if (canvas[foundedPassEndX - 1, y] == FloorCell || canvas[foundedPassEndX - 1, y] == WallCell)
                                    {
                                        if (noConnectionCells[x + 1, y] == false && noConnectionCells[foundedPassEndX - 1, y] == false)
                                        {
                                            // Example: floor at x 10, walls at 11..13 and floor at
                                            // 14 give start (11, y), end (13, y), floors at (10,
                                            // y) and (14, y), and length 3.
                                            HorizontalPasses.Add(new FloorPass() { start = new CellPosition(x + 1, y),
                                                end = new CellPosition(foundedPassEndX - 1, y), floorBeforeStart = new CellPosition(x, y), floorAfterEnd = new CellPosition(foundedPassEndX, y),
                                                length = passLength}); ;
                                        }
                                       
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
        }

        // Поиск вертикальных проходов
        private void SeekVerticalPasses()
        {

            // Vertical passes are found from a floor cell downward. y descends from height-3 to 3,
            // and the pass runs toward smaller y.
            int[,] canvas = _dunGen.Canvas;
            bool[,] noConnectionCells = _dunGen.NoConnectionCells;

            int width = _dunGen.CanvasWidth;
            int height = _dunGen.CanvasHeight;

            for (int x = 1; x < width - 2; x++)
            {
                for (int y = height - 3; y > 2; y--)
                {
                    // ищем пол и стена за ним            [x,y] 
                    if (canvas[x, y] == FloorCell && canvas[x, y - 1] == WallCell && (canvas[x, y - 2] == WallCell || canvas[x, y - 2] == NoneCell)
                        && noConnectionCells[x, y] == false && noConnectionCells[x, y - 1] == false && noConnectionCells[x, y - 2] == false)
                    {
                        int foundedPassEndY = 0;
                        int passLength = 0;

                        // Starts at the wall just below the floor cell. The limit of 6 caps the
                        // wall run as in the horizontal case.
                        if(SeekVerticalPass(x, y-1, canvas, 6, out foundedPassEndY, out passLength))
                        {
                            // Rejects the candidate when the neighbouring columns already have a
                            // pass starting in the same row, or when the first or last pass cell
                            // is marked as no-connection.
                            if( !AlreadyExistPassStart(x + 1, y - 1, VerticalPasses) && !AlreadyExistPassStart(x - 1, y - 1, VerticalPasses) 
                                && !noConnectionCells[x, foundedPassEndY + 1] && !noConnectionCells[x, y - 1])
                            {
                                // Here the start has the larger y. Example: floor at 20, walls
                                // 19..17 and floor at 16 give start (x, 19), end (x, 17) and
                                // length 3.
                                VerticalPasses.Add(new FloorPass() { start = new CellPosition(x, y - 1), end = new CellPosition(x, foundedPassEndY + 1),
                                    floorBeforeStart = new CellPosition(x, y), floorAfterEnd = new CellPosition(x, foundedPassEndY),
                                    length = passLength});
                            }
                        }
                    }
                }
            }
        }

        // поиск горизонтального прохода в стене
        private bool SeekHorizontalPass(int startX, int y, int[,] canvas, int width, int maxLength, out int findedEndX,out int passLength)
        {
            // `passLength` counts steps, including the final floor step, which is subtracted on
            // success so the result counts only the cells between the two floors.
            passLength = 0;
            findedEndX = 0;

            bool[,] noConnectionCells = _dunGen.NoConnectionCells;

            // The floor before the pass and its first cell must both lie on the canvas and be
            // unmarked.
            if (!FreeCellFromMapObjects(startX - 1, y) || !FreeCellFromMapObjects(startX, y)) {
                return false;
            }

            // The walk stops at width-3. Running off that edge without meeting floor returns
            // false.
            for (int x = startX; x < width - 2; x++)
            {
                passLength++;
                int currentCell = canvas[x, y];

                // если обнаружен пол и длина больше 1
                if (currentCell == FloorCell && passLength > 1)
                {
                    // если за стеной не пол то
                    if (!FreeCellFromMapObjects(x, y))
                    {
                        return false;
                    }

                    // Example: walls at steps 1..3 and floor at step 4 give length 3 and end x at
                    // the floor.
                    passLength--;
                    findedEndX = x;
                    return true;
                }
                else
                {
                    // The two rows on each side of the pass row must be wall or empty and
                    // unmarked, so a pass is cut only through a solid block of wall.
                    if ((canvas[x, y - 1] == WallCell || canvas[x, y - 1] == NoneCell)
                    && (canvas[x, y + 2] == WallCell || canvas[x, y + 2] == NoneCell) && (canvas[x, y + 1] == WallCell || canvas[x, y + 1] == NoneCell))
                    {
                        if (noConnectionCells[x, y - 1] == false && noConnectionCells[x, y + 1] == false && noConnectionCells[x, y+2] == false)
                        {
                            // конечно  снизу не должно быть текущей координаты стены
                            if (!(canvas[x, y - 2] == WallCell || canvas[x, y - 2] == NoneCell))
                            {
                                return false;
                            }

                            if(noConnectionCells[x, y - 2])
                            {
                                return false;
                            }

                            // The length cap applies only to wall or empty cells on the pass row.
                            // Other codes are crossed without this check.
                            if (currentCell == WallCell || currentCell == NoneCell)
                            {
                                if (passLength == maxLength)
                                {
                                    return false;
                                }
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Walks down from `startY` until it meets floor. Each cell on the way must have wall,
        /// facade or empty cells on both sides, and must not be marked as no-connection. The pass
        /// needs at least 3 and at most 5 cells between the floors, and a failure at any check
        /// returns false.
        /// </summary>
        private bool SeekVerticalPass(int x, int startY, int[,] canvas, int maxLength, out int findedEndY, out int passLength)
        {
            passLength = 0;
            findedEndY = 0;

            bool[,] noConnectionCells = _dunGen.NoConnectionCells;

            // The wall just below the starting floor, and that floor itself, must be on the canvas
            // and unmarked.
            if (!FreeCellFromMapObjects(x, startY) || !FreeCellFromMapObjects(x, startY+1))
            {
                return false;
            }

            // The walk stops above y = 1. Reaching that edge without finding floor fails.
            for (int y = startY; y > 1; y--)
            {
                passLength++;
                int currentCell = canvas[x, y];

                if (currentCell == FloorCell)
                {
                    // Floor within 3 steps means fewer than 3 cells between the floors, which is
                    // rejected.
                    if (passLength <= 3)
                    {
                        // если коридор слишком мал то не совершаем процедуру дальше
                        return false;
                    }

                    // если за стеной не пол то
                    if (!FreeCellFromMapObjects(x, y))
                    {
                        return false;
                    }

                    // Example: floor at step 4 below the start gives length 3 and end y at that
                    // floor.
                    passLength--;
                    findedEndY = y;
                    return true;

                }
                else
                {
                    // Unlike the horizontal walk, the side cells may be facade walls as well as
                    // wall or empty.
                    if (((canvas[x - 1, y] == WallCell || canvas[x - 1, y] == FacadeWallCell) || canvas[x-1, y] == NoneCell)
                    && ((canvas[x + 1, y] == WallCell || canvas[x + 1, y] == FacadeWallCell) || canvas[x+1, y] == NoneCell))
                    {
                        if (noConnectionCells[x, y] == false)
                        {
                            // конечно  снизу не должно быть текущей координаты стены и фасадной клетки
                            if ((canvas[x, y] == WallCell || canvas[x,y] == NoneCell))
                            {
                                // A sixth wall or empty step ends the search, capping the run at 5
                                // cells.
                                if(passLength == maxLength)
                                {
                                    return false;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cells off the canvas count as not free, so edge checks are safe to call with any
        /// coordinates.
        /// </summary>
        private bool FreeCellFromMapObjects(int x, int y)
        {
            if (x < 0 || y < 0 || x >= _dunGen.CanvasWidth || y >= _dunGen.CanvasHeight)
            {
                return false;
            }
            return _dunGen.NoConnectionCells[x, y] == false;
        }
      

        /// <summary>
        /// Walks up, then down, from the candidate while both sides stay floor. If any cell on this
        /// wall stretch is not a wall or is already a door, the two floors are treated as connected
        /// and true is returned.
        /// </summary>
        private bool AlreadyExistHorizontalDoorInRoom(int[,] canvas, int x, int y, int height)
        {
            int yUp = y;
            for(; yUp < height; yUp++)
            {
                // Двигаем влево и вправо по полу
                if(canvas[x - 1, yUp] == FloorCell && canvas[x + 1, yUp] == FloorCell)
                {
                    // после того как мы прошли стену и опять встретили пол имеем запись о наличии двери
                    if(canvas[x, yUp] != WallCell || AlreadyExistDoor(x, yUp, HorizontalDoors))
                    {
                        return true;
                    }
                }
                else
                {
                    break;
                }
            }

            yUp = y;
            // The first step repeats row y, where the candidate is still a wall with no stored
            // door, so it cannot trigger a match.
            for (; yUp > 0; yUp--)
            {
                // Двигаем влево и вправо по полу
                if (canvas[x - 1, yUp] == FloorCell && canvas[x + 1, yUp] == FloorCell)
                {
                    // после того как мы прошли стену и опять встретили пол имеем запись о наличии двери
                    if (canvas[x, yUp] != WallCell || AlreadyExistDoor(x, yUp, HorizontalDoors))
                    {
                        return true;
                    }
                }
                else
                {
                    break;
                }
            }

            return false;
        }
        /// <summary>
        /// Same walk as the horizontal check but along x, following the stretch where floor lies
        /// both at y+1 and at y-2. Any non-wall cell or stored door in row y counts as an existing
        /// link.
        /// </summary>
        private bool AlreadyExistVerticalDoorInRoom(int[,] canvas, int x, int y, int width)
        {
            int xLeft = x;
            for (; xLeft < width; xLeft++)
            {
                // Двигаем влево и вправо по полу
                if (canvas[xLeft, y + 1] == FloorCell && canvas[xLeft, y - 2] == FloorCell )
                {
                    // после того как мы прошли стену и опять встретили пол имеем запись о наличии двери
                    if (canvas[xLeft, y] != WallCell || AlreadyExistDoor(xLeft, y, VerticalDoors))
                    {
                        return true;
                    }
                }
                else
                {
                    break;
                }
            }

            xLeft = x;
            for (; xLeft > 0; xLeft--)
            {
                // Двигаем влево и вправо по полу
                if (canvas[xLeft, y + 1] == FloorCell && canvas[xLeft, y - 2] == FloorCell)
                {
                    // после того как мы прошли стену и опять встретили пол имеем запись о наличии двери
                    if (canvas[xLeft, y] != WallCell || AlreadyExistDoor(xLeft, y, VerticalDoors))
                    {
                        return true;
                    }
                }
                else
                {
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// Linear scan that matches only an exact start cell.
        /// </summary>
        private bool AlreadyExistPassStart(int x, int y ,List<FloorPass> passes)
        {
            for (int i = 0; i < passes.Count; i++)
            {
                FloorPass pass = passes[i];
                if (pass.start.X == x && pass.start.Y == y)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Linear scan for an exact cell. It is called several times per candidate, so cost grows
        /// with the number of doors already found.
        /// </summary>
        private bool AlreadyExistDoor(int x, int y, List<CellPosition> doors)
        {
            for (int i = 0; i < doors.Count; i++)
            {
                CellPosition pos = doors[i];
                if (pos.X == x && pos.Y == y)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
