/*
 * Holds the generation data of a room preset laid out on a MapGrid. This covers joint cells on the
 * room's outer wall, where other pieces may attach, sorted by the side they face, plus spawn table
 * ids, spawn counts, a weight and a uniqueness flag. CalculateValidJoints scans the grid from all
 * four sides, filters candidates through IsUnallowedCell and the ignore list, and sorts them with
 * GetDirectionForRoomIntegration. RandomizeJointOnRoomEdge then picks from those arrays with
 * UnityEngine.Random. Set the ignore list through CalculateNoPassJoints before running the scan,
 * since the scan reads it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MELLAFEN
{
    public class MapGenMetadata
    {
        /// <summary>
        /// Grid the room is read from; every cell lookup goes through it, and neither Clone nor
        /// Deserialize replaces it.
        /// </summary>
        private readonly MapGrid _mapGrid;

        /// <summary>
        /// These arrays stay null until CalculateValidJoints, Clone or Deserialize fills them. The
        /// exception is IgnoreConnectionJoints, which the constructor sets to an empty array. Clone
        /// and RandomizeJointOnRoomEdge read their Length, so fill them first.
        /// </summary>
        public CellPosition[] AllowedJoints;
        public CellPosition[] IgnoreConnectionJoints;

        public CellPosition[] UpperJoints;
        public CellPosition[] BottomJoints;
        public CellPosition[] LeftJoints;
        public CellPosition[] RightJoints;

        public List<string> ItemsTableIds = new List<string>();
        public List<string> MonstersTableIds = new List<string>();
        public List<string> SpecialItemsTableIds = new List<string>();
        public List<string> SpecialMonstersTableIds = new List<string>();

        public int SpecialItemsSpawnCount = 0;
        public int SpecialMonstersSpawnCount = 0;

        public int PresetWeight = 100;
        public bool SpawnUnique = false;

        public MapGenMetadata(MapGrid mapGrid)
        {
            _mapGrid = mapGrid;
            IgnoreConnectionJoints = Array.Empty<CellPosition>();
        }

        /// <summary>
        /// Copies each array and list into new storage, so later edits to one object leave the
        /// other unchanged. Every joint array of the source must be non-null, and the MapGrid
        /// reference is not copied.
        /// </summary>
        public void Clone(MapGenMetadata mapGenMetadata)
        {
            AllowedJoints = new CellPosition[mapGenMetadata.AllowedJoints.Length];
            Array.Copy(mapGenMetadata.AllowedJoints, AllowedJoints, AllowedJoints.Length);

            IgnoreConnectionJoints = new CellPosition[mapGenMetadata.IgnoreConnectionJoints.Length];
            Array.Copy(mapGenMetadata.IgnoreConnectionJoints, IgnoreConnectionJoints, IgnoreConnectionJoints.Length);

            UpperJoints = new CellPosition[mapGenMetadata.UpperJoints.Length];
            Array.Copy(mapGenMetadata.UpperJoints, UpperJoints, UpperJoints.Length);

            BottomJoints = new CellPosition[mapGenMetadata.BottomJoints.Length];
            Array.Copy(mapGenMetadata.BottomJoints, BottomJoints, BottomJoints.Length);

            LeftJoints = new CellPosition[mapGenMetadata.LeftJoints.Length];
            Array.Copy(mapGenMetadata.LeftJoints, LeftJoints, LeftJoints.Length);

            RightJoints = new CellPosition[mapGenMetadata.RightJoints.Length];
            Array.Copy(mapGenMetadata.RightJoints, RightJoints, RightJoints.Length);

            ItemsTableIds = new List<string>();
            ItemsTableIds.AddRange(mapGenMetadata.ItemsTableIds);
            MonstersTableIds = new List<string>();
            MonstersTableIds.AddRange(mapGenMetadata.MonstersTableIds);
            SpecialItemsTableIds = new List<string>();
            SpecialItemsTableIds.AddRange(mapGenMetadata.SpecialItemsTableIds);
            SpecialMonstersTableIds = new List<string>();
            SpecialMonstersTableIds.AddRange(mapGenMetadata.SpecialMonstersTableIds);

            PresetWeight = mapGenMetadata.PresetWeight;
            SpawnUnique = mapGenMetadata.SpawnUnique;
            
            SpecialItemsSpawnCount = mapGenMetadata.SpecialItemsSpawnCount;
            SpecialMonstersSpawnCount = mapGenMetadata.SpecialMonstersSpawnCount;
        }

        /// <summary>
        /// Positions where GetCell returns null count as not a wall; both Wall and FacadeWall count
        /// as walls.
        /// </summary>
        public bool IsWallCell(int x, int y)
        {
            var cell = _mapGrid.GetCell(x, y);
            return cell != null && cell.IsWallSurfaceType;
        }

        /// <summary>
        /// Returns false with (-1, -1) when no joints exist. Otherwise it picks a random index from
        /// 0 to Length - 1, since the int overload of Random.Range excludes its upper bound.
        /// </summary>
        public bool RandomizeJointOnRoomEdge(out CellPosition resultJoint)
        {
            if (AllowedJoints.Length == 0)
            {
                resultJoint = new CellPosition(-1, -1);
                return false;
            }

            resultJoint = AllowedJoints[UnityEngine.Random.Range(0, AllowedJoints.Length)];
            return true;
        }

        /// <summary>
        /// Picks only from the array for the requested side. Center, an empty side array or any
        /// other direction falls through to the (-1, -1) failure result.
        /// </summary>
        public bool RandomizeJointOnRoomEdge(out CellPosition resultJoint, Direction limitDir)
        {
            switch (limitDir)
            {
                case Direction.Left:
                    if (LeftJoints.Length > 0)
                    {
                        resultJoint = LeftJoints[UnityEngine.Random.Range(0, LeftJoints.Length)];
                        return true;
                    }

                    break;
                case Direction.Right:
                    if (RightJoints.Length > 0)
                    {
                        resultJoint = RightJoints[UnityEngine.Random.Range(0, RightJoints.Length)];
                        return true;
                    }

                    break;
                case Direction.Up:
                    if (UpperJoints.Length > 0)
                    {
                        resultJoint = UpperJoints[UnityEngine.Random.Range(0, UpperJoints.Length)];
                        return true;
                    }

                    break;
                case Direction.Down:
                    if (BottomJoints.Length > 0)
                    {
                        resultJoint = BottomJoints[UnityEngine.Random.Range(0, BottomJoints.Length)];
                        return true;
                    }

                    break;
            }

            resultJoint = new CellPosition(-1, -1);
            return false;
        }

        /// <summary>
        /// The outward side is the first neighbour that is null or of type None, checked in the
        /// order right, left, up, down. A corner open both to the right and above therefore reports
        /// Right, and a joint surrounded by real cells yields Center.
        /// </summary>
        public Direction GetDirectionForRoomIntegration(int x, int y)
        {
            var upCell = _mapGrid.GetCell(x, y + 1);
            var bottomCell = _mapGrid.GetCell(x, y - 1);
            var leftCell = _mapGrid.GetCell(x - 1, y);
            var rightCell = _mapGrid.GetCell(x + 1, y);

            if (rightCell == null || rightCell.Type == MapCellType.None)
                return Direction.Right;
            if (leftCell == null || leftCell.Type == MapCellType.None)
                return Direction.Left;
            if (upCell == null || upCell.Type == MapCellType.None)
                return Direction.Up;
            if (bottomCell == null || bottomCell.Type == MapCellType.None)
                return Direction.Down;

            return Direction.Center;
        }

        /// <summary>
        /// Replaces the ignore list with the given positions; both the candidate filter and
        /// IsUnallowedCell read it during CalculateValidJoints.
        /// </summary>
        public void CalculateNoPassJoints(List<CellPosition> noConnectionPoints)
        {
            IgnoreConnectionJoints = noConnectionPoints.ToArray();
        }

        /// <summary>
        /// Each column is scanned bottom-up and top-down, and each row left-to-right and
        /// right-to-left. Each scan yields at most one joint: the first Wall cell reached, unless a
        /// neighbour check ends the scan first. A corner wall can be found by both a column scan
        /// and a row scan, so allJoints may hold the same position twice.
        /// </summary>
        public void CalculateValidJoints()
        {
            var allJoints = new List<CellPosition>();

            for (var x = 0; x < _mapGrid.MaxWidth; x++)
            {
                for (var y = 0; y < _mapGrid.MaxHeight; y++)
                {
                    // Null and None cells are passed over until the scan reaches the room itself.
                    if (IsNoneCell(x, y)) continue;

                    // The check runs on the first real cell even if it is not a wall. The inward
                    // cell above must not be Wall, Deep, LowGround, None or ignored, and the
                    // outward cell below must avoid the same types except None. For example, a
                    // Wall with Floor above and None below passes.
                    if (IsUnallowedCell(x, y + 1, checkNoneCell: true) ||
                        IsUnallowedCell(x, y - 1))
                        break;

                    // A non-wall cell that passed the checks lets the scan continue to the next
                    // cell upward.
                    var cell = _mapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.Wall)
                    {
                        allJoints.Add(new CellPosition(x, y));
                        break;
                    }
                }

                for (var y = _mapGrid.MaxHeight - 1;
                     y >= 0;
                     y--)
                {
                    if (IsNoneCell(x, y)) continue;

                    // The top-down scan also requires the cell two below to be allowed, and the
                    // inward cell directly below may not be None.
                    if (IsUnallowedCell(x, y + 1) ||
                        IsUnallowedCell(x, y - 2) ||
                        IsUnallowedCell(x, y - 1, checkNoneCell: true))
                        break;

                    var cell = _mapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.Wall)
                    {
                        allJoints.Add(new CellPosition(x, y));
                        break;
                    }
                }
            }

            for (var y = 0; y < _mapGrid.MaxHeight; y++)
            {
                for (var x = 0; x < _mapGrid.MaxWidth; x++)
                {
                    if (IsNoneCell(x, y)) continue;

                    var cell = _mapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.Wall)
                    {
                        // Row scans test neighbours only once a Wall is reached. The inward cell
                        // on the right may also not be FacadeWall or None, and a failed check ends
                        // the row scan without a joint.
                        if (IsUnallowedCell(x - 1, y) ||
                            IsUnallowedCell(x + 1, y, checkPrefloorWall: true, checkNoneCell: true))
                            break;
                        allJoints.Add(new CellPosition(x, y));
                        break;
                    }
                }

                for (var x = _mapGrid.MaxWidth - 1;
                     x >= 0;
                     x--)
                {
                    if (IsNoneCell(x, y)) continue;

                    var cell = _mapGrid.GetCell(x, y);
                    if (cell.Type == MapCellType.Wall)
                    {
                        // Mirror of the left-to-right test, with the inward side now on the left.
                        if (IsUnallowedCell(x - 1, y, checkPrefloorWall: true, checkNoneCell: true) ||
                            IsUnallowedCell(x + 1, y))
                            break;

                        allJoints.Add(new CellPosition(x, y));
                        break;
                    }
                }
            }

            var leftJoints = new List<CellPosition>();
            var rightJoints = new List<CellPosition>();
            var upperJoints = new List<CellPosition>();
            var bottomJoints = new List<CellPosition>();

            // Candidates on the ignore list and those classified as Center reach no side array,
            // while AllowedJoints below keeps every scanned candidate.
            foreach (var altJoint in allJoints)
            {
                if (IsNoConnectionJoint(altJoint.X, altJoint.Y))
                    continue;

                switch (GetDirectionForRoomIntegration(altJoint.X, altJoint.Y))
                {
                    case Direction.Up:
                        upperJoints.Add(altJoint);
                        break;
                    case Direction.Down:
                        bottomJoints.Add(altJoint);
                        break;
                    case Direction.Left:
                        leftJoints.Add(altJoint);
                        break;
                    case Direction.Right:
                        rightJoints.Add(altJoint);
                        break;
                }
            }

            AllowedJoints = allJoints.ToArray();
            UpperJoints = upperJoints.ToArray();
            BottomJoints = bottomJoints.ToArray();
            LeftJoints = leftJoints.ToArray();
            RightJoints = rightJoints.ToArray();
        }

        bool IsNoConnectionJoint(int x, int y)
        {
            for (int i = 0; i < IgnoreConnectionJoints.Length; i++)
            {
                if (IgnoreConnectionJoints[i].X == x && IgnoreConnectionJoints[i].Y == y)
                    return true;
            }

            return false;
        }

        bool IsNoneCell(int x, int y)
        {
            var cell = _mapGrid.GetCell(x, y);

            if (cell == null)
                return true;
            return cell.Type == MapCellType.None;
        }

        /// <summary>
        /// Null positions are allowed and ignore-list positions are refused. Deep, Wall and
        /// LowGround are refused in every call, None and FacadeWall only when the matching flag is
        /// set.
        /// </summary>
        bool IsUnallowedCell(int x, int y, bool checkPrefloorWall = false, bool checkNoneCell = false)
        {
            var cell = _mapGrid.GetCell(x, y);
            if (cell == null)
                return false;

            if (IsNoConnectionJoint(x, y))
            {
                return true;
            }

            return cell.Type == MapCellType.Deep ||
                   cell.Type == MapCellType.Wall ||
                   (checkNoneCell && cell.Type == MapCellType.None) ||
                   (checkPrefloorWall && cell.Type == MapCellType.FacadeWall) ||
                   cell.Type == MapCellType.LowGround;
        }

        /// <summary>
        /// Joint arrays come first, then the four table id lists, then the weight, the uniqueness
        /// flag and the two spawn counts. Deserialize reads in this same order, so a change to one
        /// must be mirrored in the other.
        /// </summary>
        public void Serialize(BinaryWriter stream)
        {
            SerializationHelper.SerializePosStructArray(stream, AllowedJoints);
            SerializationHelper.SerializePosStructArray(stream, IgnoreConnectionJoints);
            SerializationHelper.SerializePosStructArray(stream, UpperJoints);
            SerializationHelper.SerializePosStructArray(stream, BottomJoints);
            SerializationHelper.SerializePosStructArray(stream, LeftJoints);
            SerializationHelper.SerializePosStructArray(stream, RightJoints);

            SerializationHelper.SerializeStringList(stream, ItemsTableIds);
            SerializationHelper.SerializeStringList(stream, MonstersTableIds);
            SerializationHelper.SerializeStringList(stream, SpecialItemsTableIds);
            SerializationHelper.SerializeStringList(stream, SpecialMonstersTableIds);
            stream.Write(PresetWeight);
            stream.Write(SpawnUnique);
            stream.Write(SpecialItemsSpawnCount);
            stream.Write(SpecialMonstersSpawnCount);
        }

        /// <summary>
        /// Joint arrays are replaced through out parameters, while the string lists are filled into
        /// the list objects this instance already holds.
        /// </summary>
        public void Deserialize(BinaryReader stream)
        {
            SerializationHelper.DeserializePosStructArray(stream, out AllowedJoints);
            SerializationHelper.DeserializePosStructArray(stream, out IgnoreConnectionJoints);
            SerializationHelper.DeserializePosStructArray(stream, out UpperJoints);
            SerializationHelper.DeserializePosStructArray(stream, out BottomJoints);
            SerializationHelper.DeserializePosStructArray(stream, out LeftJoints);
            SerializationHelper.DeserializePosStructArray(stream, out RightJoints);

            SerializationHelper.DeserializeStringList(stream, ItemsTableIds);
            SerializationHelper.DeserializeStringList(stream, MonstersTableIds);
            SerializationHelper.DeserializeStringList(stream, SpecialItemsTableIds);
            SerializationHelper.DeserializeStringList(stream, SpecialMonstersTableIds);
            PresetWeight = stream.ReadInt32();
            SpawnUnique = stream.ReadBoolean();
            SpecialItemsSpawnCount = stream.ReadInt32();
            SpecialMonstersSpawnCount = stream.ReadInt32();
        }
    }
}
