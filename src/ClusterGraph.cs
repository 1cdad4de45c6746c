/*
 * Builds an abstract graph over a MapGrid for hierarchical pathfinding. The grid is cut into
 * square clusters, portals are placed where neighbouring clusters meet, and portals that share a
 * cluster are joined by edges whose costs come from a grid-level AStar confined to that cluster.
 * After construction, Initialize must run once before the class serves as an IPathGraph, so that
 * an AStar over ClusterPortal can search from portal to portal. Each portal id is listed in both
 * of its clusters under opposite directions, each edge id in both of its portals, and the removal
 * methods undo both sides. Map changes go through SetClusterDirty followed by
 * RecalculateDirtyClusters.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{

    public class ClusterGraph : IPathGraph<ClusterPortal>
    {
        //Fields that must be passed through object construction:
        private int _passableObstaclesMask;
        private int _barrierObstaclesMask;
        /// <summary>
        /// Union of passable and barrier bits; every mask stored or compared here is cut down to
        /// these bits, so other grid bits never affect portals or edges.
        /// </summary>
        private int _accountedObstaclesMask;


        /// <summary>
        /// Grid-level search reused for every intra-cluster edge cost; since it is shared, edge
        /// building runs one search at a time.
        /// </summary>
        private AStar<MapCell> _aStar;
        private MapGrid _mapGrid;
        private MapCell[,] _mapReference;
        
        private PassChecker _passChecker;
        /// <summary>
        /// Every subset of the passable mask, in ascending numeric order starting with 0; filled by
        /// InitializeSubMasks.
        /// </summary>
        private List<int> _passableSubMasks;

        /// <summary>
        /// Indexed by cluster coordinates, not by cell coordinates.
        /// </summary>
        private PathCluster[,] _clusters;
        private readonly int _clusterSize;
        /// <summary>
        /// Portals and edges are kept by id, and those ids are how clusters, portals and edges
        /// refer to one another.
        /// </summary>
        private IndexList<ClusterPortal> _portals = new();
        private IndexList<PortalEdge> _edges = new();

        public IReadOnlyDictionary<long, ClusterPortal> Portals => _portals;
        public IReadOnlyDictionary<long, PortalEdge> Edges => _edges;
        public int DirtyClustersCount => _dirtyClusterIds.Count;
        
        /// <summary>
        /// Holds cluster coordinates, so a cluster marked twice is rebuilt only once.
        /// </summary>
        private HashSet<CellPosition> _dirtyClusterIds = new HashSet<CellPosition>();


        /// <summary>
        /// Confines the grid search to one cluster's rectangle, bounds included. AllowedCluster
        /// must be set before each use and is overwritten per cluster in SetEdgesForPortal.
        /// </summary>
        private class PassChecker : AStar<MapCell>.IAdditionalPassCheck
        {
            public PathCluster AllowedCluster;
            public bool PassCheck(MapCell node)
            {
                return (node.X >= AllowedCluster.LeftDown.X && node.X <= AllowedCluster.RightUp.X
                       && node.Y >= AllowedCluster.LeftDown.Y && node.Y <= AllowedCluster.RightUp.Y);
            }
        }

        /// <summary>
        /// Only stores settings; Initialize must be called before the graph is used. Overlapping
        /// passable and barrier bits are logged but still accepted.
        /// </summary>
        public ClusterGraph(AStar<MapCell> aStar, MapGrid mapGrid, int clusterSize, int passableObstaclesMask, int barrierObstaclesMask)
        {
            _passChecker = new ();
            _aStar = aStar;
            _mapGrid = mapGrid;
            _mapReference = mapGrid.GetReference();
            _clusterSize = clusterSize;
            if ((passableObstaclesMask & barrierObstaclesMask) != 0)
            {
                Debug.LogError("passable and barrier mask are colliding!");
            }

            _passableObstaclesMask = passableObstaclesMask;
            _barrierObstaclesMask = barrierObstaclesMask;
            _accountedObstaclesMask = passableObstaclesMask | barrierObstaclesMask;
        }

        /// <summary>
        /// Enumerates subsets with the (subset - 1) &amp; mask step, which visits them in
        /// descending order down to 0; the reversal makes the list ascending. Example: mask 0b101
        /// yields 101, 100, 001, 000, stored as 000, 001, 100, 101. Ascending order puts every
        /// subset before any of its supersets, which the pruning in SetEdgesForPortal relies on.
        /// </summary>
        private void InitializeSubMasks()
        {
            _passableSubMasks = new List<int>();
            int subset = _passableObstaclesMask;
            while (true)
            {
                _passableSubMasks.Add(subset);
                if (subset == 0) break;
                subset = (subset - 1) & _passableObstaclesMask;
            }
            _passableSubMasks.Reverse();
        }

        /// <summary>
        /// Works in three passes, each completed before the next: remove every portal of the dirty
        /// clusters, recreate their portals, then link them. Removing first empties the direction
        /// lists, which is what lets InitializePortalsInCluster rebuild them. Portals on sides
        /// facing clean clusters are removed too, and SetNewEdges on their replacements searches
        /// inside those neighbours as well, so the neighbours' interiors are relinked.
        /// </summary>
        public void RecalculateDirtyClusters()
        {
            if (_dirtyClusterIds.Count == 0)
            {
                return;
            }

            // A set, because a portal between two dirty clusters is listed under both. Ids are
            // collected before any removal so the direction lists are not changed while being
            // read.
            var portalsToRemoveIds = CollectionPool<HashSet<long>, long>.Get();


            try
            {
                foreach (var clusterId in _dirtyClusterIds)
                {
                    foreach (var portalsByCluster in _clusters[clusterId.X, clusterId.Y].DirectionsToPortalsId.Values)
                    {
                        foreach (var portalId in portalsByCluster)
                        {
                            portalsToRemoveIds.Add(portalId);
                        }
                    }
                }

                foreach (var portalId in portalsToRemoveIds)
                {
                    RemovePortal(portalId);
                }

                foreach (var clusterId in _dirtyClusterIds)
                {
                    var cluster = _clusters[clusterId.X, clusterId.Y];
                    InitializePortalsInCluster(cluster);
                }
            
                // The previous pass listed the new portals in the dirty clusters, including those
                // shared with clean neighbours.
                foreach (var clusterId in _dirtyClusterIds)
                {
                    foreach (var portalsByCluster in _clusters[clusterId.X, clusterId.Y].DirectionsToPortalsId.Values)
                    {
                        foreach (var portalId in portalsByCluster)
                        {
                            var portal = _portals[portalId];
                            SetNewEdges(portal);
                        }
                    }
                }
            
                // Cleared only after a full rebuild; if a step throws, the clusters stay marked
                // while the pooled set is still released.
                _dirtyClusterIds.Clear();
            }
            finally
            {
                CollectionPool<HashSet<long>, long>.Release(portalsToRemoveIds);
            }
        }

        public void SetClusterDirty(CellPosition clusterPosition)
        {
            _dirtyClusterIds.Add(clusterPosition);
        }

        /// <summary>
        /// Order matters: edge building reads the sub-masks, portal creation reads the clusters,
        /// and edge creation reads the portals.
        /// </summary>
        public void Initialize()
        {
            InitializeSubMasks();
            InitializeClusters();
            InitializePortals();
            InitializeEdges();
        }

        private void InitializeClusters()
        {
            // Rounded up so a partial strip still forms a cluster. Example: MaxWidth 10 and size 4
            // give 3 columns, and the clamp below makes the last one cover x 8 to 9.
            int clustersX = Mathf.CeilToInt((float)_mapGrid.MaxWidth / _clusterSize);
            int clustersY = Mathf.CeilToInt((float)_mapGrid.MaxHeight / _clusterSize);
            
            _clusters = new PathCluster[clustersX, clustersY];
            for (int x = 0; x < clustersX; x++)
            {
                for (int y = 0; y < clustersY; y++)
                {
                    int startX = x * _clusterSize;
                    int startY = y * _clusterSize;
                    int endX = Mathf.Min(startX + _clusterSize - 1, _mapGrid.MaxWidth - 1);
                    int endY = Mathf.Min(startY + _clusterSize - 1, _mapGrid.MaxHeight - 1);
                    CellPosition leftDown =  new CellPosition(startX, startY);
                    CellPosition rightUp = new CellPosition(endX, endY);

                    // PathCluster takes the upper-right corner before the lower-left one.
                    var cluster = new PathCluster(new CellPosition(x, y), rightUp, leftDown);
                    _clusters[x, y] = cluster;
                }
            }
        }

        /// <summary>
        /// Each shared side is built by whichever of its two clusters comes first in this loop.
        /// AddPortal lists the new portals under the neighbour's opposite direction, so the
        /// neighbour's own call skips that side. A side that got no portals is evaluated again from
        /// the other cluster.
        /// </summary>
        private void InitializePortals()
        {
            for (int x = 0; x < _clusters.GetLength(0); x++)
            {
                for (int y = 0; y < _clusters.GetLength(1); y++)
                {
                    var cluster = _clusters[x, y];
                    InitializePortalsInCluster(cluster);
                }
            }
        }

        /// <summary>
        /// Covers the four sides and the four corners; a direction with no neighbouring cluster
        /// returns early inside the called methods.
        /// </summary>
        private void InitializePortalsInCluster(PathCluster cluster)
        {
            CreateBorderPortalsAlt(cluster, Direction.Down);
            CreateBorderPortalsAlt(cluster, Direction.Up);
            CreateBorderPortalsAlt(cluster, Direction.Left);
            CreateBorderPortalsAlt(cluster, Direction.Right);

            CreateDiagonalPortal(cluster, Direction.LeftDown);
            CreateDiagonalPortal(cluster, Direction.LeftUp);
            CreateDiagonalPortal(cluster, Direction.RightUp);
            CreateDiagonalPortal(cluster, Direction.RightDown);
        }

        /// <summary>
        /// Each portal is reached from both of its clusters, so SetNewEdges runs twice per portal;
        /// the second run skips pairs that are already linked.
        /// </summary>
        private void InitializeEdges()
        {
            for (int x = 0; x < _clusters.GetLength(0); x++)
            {
                for (int y = 0; y < _clusters.GetLength(1); y++)
                {
                    foreach (var (_, portalIds) in _clusters[x, y].DirectionsToPortalsId)
                    {
                        foreach (var portalId in portalIds)
                        {
                            var portal = _portals[portalId];
                            SetNewEdges(portal);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Links portal to every other portal of both its clusters, creating one edge per minimal
        /// passable sub-mask that gives a path inside that cluster. Portals already linked to it
        /// are gathered first and skipped.
        /// </summary>
        private void SetNewEdges(ClusterPortal portal)
        {
            HashSet<long> existingNeighbors = CollectionPool<HashSet<long>, long>.Get();
            // An edge may store its ends in either order, so the neighbour is whichever id is not
            // this portal's.
            foreach (var edgeId in portal.EdgesId)
            {
                var edge = _edges[edgeId];
                if (edge.Portal1Id != portal.Id)
                {
                    existingNeighbors.Add(edge.Portal1Id);
                }
                else
                {
                    existingNeighbors.Add(edge.Portal2Id);
                }
            }


            // existingNeighbors is filled once, before both clusters are searched, so a portal on
            // the same side as this one gets linked through each of the two clusters separately.
            var cluster1 = _clusters[portal.Cluster1Pos.X, portal.Cluster1Pos.Y];
            SetEdgesForPortal(cluster1);
            var cluster2 = _clusters[portal.Cluster2Pos.X, portal.Cluster2Pos.Y];
            SetEdgesForPortal(cluster2);

            CollectionPool<HashSet<long>, long>.Release(existingNeighbors);
            


            void SetEdgesForPortal(PathCluster cluster)
            {
                var tempMaskList = CollectionPool<List<int>, int>.Get();
                var tempNodeList = CollectionPool<List<MapCell>, MapCell>.Get();
                // Every grid search below stays inside this cluster.
                _passChecker.AllowedCluster = cluster;
                foreach (var (neighborDirection, portalsToNeighbor) in cluster.DirectionsToPortalsId)
                {
                    foreach (var neighborPortalId in portalsToNeighbor)
                    {
                        if (neighborPortalId == portal.Id)
                        {
                            continue;
                        }

                        if (existingNeighbors.Contains(neighborPortalId))
                        {
                            continue;
                        }

                        var neighborPortal = _portals[neighborPortalId];

                        // A portal has one entrance cell per cluster; both ends use the entrance
                        // on this cluster's side.
                        var startPos = cluster.Position.Equals(portal.Cluster1Pos) ? portal.Cluster1Entrance : portal.Cluster2Entrance;
                        var endPos = cluster.Position.Equals(neighborPortal.Cluster1Pos) ? neighborPortal.Cluster1Entrance : neighborPortal.Cluster2Entrance;
                        
                        var start = _mapGrid.GetCell(startPos);
                        var end = _mapGrid.GetCell(endPos);
                        
                        tempMaskList.Clear();

                        // Masks arrive in ascending order, so every subset of mask has already
                        // been tried. If one of those found a path, mask allows at least as much
                        // and its edge would add nothing. Example: with passable bits 0b11, paths
                        // under 0b01 and 0b10 but none under 0b00 give two edges, and 0b11 is
                        // skipped.
                        foreach (var mask in _passableSubMasks)
                        {
                            bool skip = false;
                            foreach (var usedMask in tempMaskList)
                            {
                                if ((usedMask & ~mask) == 0)
                                {
                                    skip = true;
                                    break;
                                }
                            }

                            if (skip)
                            {
                                continue;
                            }

                            tempNodeList.Clear();
                            // The cost returned here is the grid path cost, including both
                            // entrance cells' weights. Two portals sharing an entrance cell get
                            // that cell's weight as their cost.
                            bool pathExists = _aStar.Search(start, end, tempNodeList, mask,
                                out float heuristic, _accountedObstaclesMask, _passChecker);

                            if (pathExists)
                            {
                                tempMaskList.Add(mask);
                                CreateEdge(portal.Id, neighborPortalId, heuristic, mask);
                            }
                        }
                    }
                }

                CollectionPool<List<int>, int>.Release(tempMaskList);
                CollectionPool<List<MapCell>, MapCell>.Release(tempNodeList);
            }
        }

        /// <summary>
        /// Walks the side facing clusterToNeighbor, pairing each border cell with the facing cell
        /// of the neighbour, and splits the side into runs whose combined crossing mask stays the
        /// same. Each run becomes one portal at its middle unless its mask has barrier bits. When
        /// overrideExisting is false, a side that already holds portals is left as is.
        /// </summary>
        private void CreateBorderPortalsAlt(PathCluster cluster, Direction clusterToNeighbor, bool overrideExisting = false)
        {
            void TryAddPortalBetween(PathCluster cluster, PathCluster neighbor, MapCell clusterStart, MapCell clusterEnd, MapCell neighborStart, MapCell neighborEnd)
            { 
                // Integer midpoint of the run, rounded down. Example: a run from index 3 to 7 puts
                // the portal at 5. All pairs in a run share one combined mask, so the barrier test
                // on the middle pair stands for the whole run.
                int xC = (clusterEnd.X + clusterStart.X) / 2;
                int yC = (clusterEnd.Y + clusterStart.Y) / 2;
                var clusterPortalCell = _mapGrid.GetCell(xC, yC);

                int xN = (neighborEnd.X + neighborStart.X) / 2;
                int yN = (neighborEnd.Y + neighborStart.Y) / 2;
                var neighborPortalCell = _mapGrid.GetCell(xN, yN);
                
                var combinedEdgeMask = GetCombinedEdgeMask(clusterPortalCell, neighborPortalCell);
                if ((combinedEdgeMask & _barrierObstaclesMask) != 0)
                {
                    return;
                }
                AddPortal(cluster, neighbor, clusterPortalCell, neighborPortalCell, clusterToNeighbor);
                
            }
            // Index 0 is the left end of a top or bottom row, or the bottom end of a left or right
            // column. Called for the neighbour with the inverted direction, it returns the cell
            // facing the same index; for example, Up takes the cluster's top row and the
            // neighbour's bottom row.
            MapCell GetWorldCell(PathCluster cluster, Direction directionToOther, int indexFromBase)
            {
                switch (directionToOther)
                {
                    case Direction.Up:
                        int upX = cluster.LeftDown.X + indexFromBase;
                        int upY = cluster.RightUp.Y;
                        return _mapGrid.GetCell(upX, upY);
                    case Direction.Down:
                        int downX = cluster.LeftDown.X + indexFromBase;
                        int downY = cluster.LeftDown.Y;
                        return _mapGrid.GetCell(downX, downY);
                    case Direction.Right:
                        int rightX = cluster.RightUp.X;
                        int rightY = cluster.LeftDown.Y + indexFromBase;
                        return _mapGrid.GetCell(rightX, rightY);
                    case Direction.Left:
                        int leftX = cluster.LeftDown.X;
                        int leftY = cluster.LeftDown.Y + indexFromBase;
                        return _mapGrid.GetCell(leftX, leftY);
                    default:
                        throw new System.ArgumentException();
                }
            }

            int GetSpan(PathCluster pathCluster)
            {
                // Highest index along the side. Clusters across a side lie in the same cluster row
                // or column, so both have this length, including clusters cut short at the map
                // edge.
                return (clusterToNeighbor == Direction.Up || clusterToNeighbor == Direction.Down) ? pathCluster.Width - 1 : pathCluster.Height - 1;
            }

            if (!overrideExisting && cluster.DirectionsToPortalsId[clusterToNeighbor].Count > 0)
            {
                return;
            }
            
            var pClusterPosition = cluster.Position;
            var neighborOffset = CellPosition.DirectionToVec2Int(clusterToNeighbor);
            var otherClusterPos = new CellPosition(pClusterPosition.X + neighborOffset.x, pClusterPosition.Y + neighborOffset.y);
            // A missing neighbour means the side lies on the map edge.
            if (!HasCluster(otherClusterPos))
            {
                return;
            }
            
            //DESTROY all portals on the corresponding sides
            var portalsIdsToRemove = CollectionPool<List<long>, long>.Get();
            // Copied first because RemovePortal deletes ids from this same list.
            portalsIdsToRemove.AddRange(cluster.DirectionsToPortalsId[clusterToNeighbor]);

            foreach (var portalId in portalsIdsToRemove)
            {
                RemovePortal(portalId);
            }
            CollectionPool<List<long>, long>.Release(portalsIdsToRemove);
            
            //Start: always from left to right, bottom to up
            var otherCluster = _clusters[otherClusterPos.X, otherClusterPos.Y];
            // Inverted so the neighbour's facing side is addressed: Up on this cluster pairs with
            // Down on the neighbour.
            var directionToClusterBase = CellPosition.InvertDirection(clusterToNeighbor);
            int i = 0;
            var portalClusterStart = GetWorldCell(cluster, clusterToNeighbor, 0);
            var portalNeighborStart = GetWorldCell(otherCluster, directionToClusterBase, 0);
            // Index 0 opens the first run, so the first comparison always matches and i - 1 below
            // is never negative.
            var currentPassMask = GetCombinedEdgeMask(portalClusterStart, portalNeighborStart);
            int span = GetSpan(cluster);
            while (i <= span)
            {
                var clusterToEval = GetWorldCell(cluster, clusterToNeighbor, i);
                var neighborToEval = GetWorldCell(otherCluster, directionToClusterBase, i);
                if (GetCombinedEdgeMask(clusterToEval, neighborToEval) == currentPassMask)
                {
                    if (i == span)
                    {
                        // The run that reaches the last index has no later change to close it, so
                        // it is emitted here.
                        TryAddPortalBetween(cluster, otherCluster, portalClusterStart, clusterToEval, portalNeighborStart, neighborToEval);
                    }
                    //safe; we are in range
                    i++;
                    continue;
                }

                //Passability has changed, create portal between corresponding cells of the border
                var clusterPrevious = GetWorldCell(cluster, clusterToNeighbor, i - 1);
                var neighborPrevious = GetWorldCell(otherCluster, directionToClusterBase, i - 1);
                TryAddPortalBetween(cluster, otherCluster, portalClusterStart, clusterPrevious, portalNeighborStart, neighborPrevious);
                
                //setup the new starting point with cells we evaluated
                portalClusterStart = clusterToEval;
                portalNeighborStart = neighborToEval;
                // i is not advanced, so the next pass reads index i again, matches the new mask
                // and continues the run. A change at the last index therefore gives a one-cell run
                // there.
                currentPassMask = GetCombinedEdgeMask(portalClusterStart, portalNeighborStart);
            }
        }

        /// <summary>
        /// Places at most one portal per corner, between this cluster's corner cell and the
        /// touching corner cell of the diagonal neighbour.
        /// </summary>
        private void CreateDiagonalPortal(PathCluster cluster, Direction direction, bool overrideExisting = false)
        {
            if (!overrideExisting && cluster.DirectionsToPortalsId[direction].Count > 0)
            {
                return;
            }
            
            var neighborOffset = CellPosition.DirectionToVec2Int(direction);
            var pClusterPosition = cluster.Position;
            var otherClusterPos = new CellPosition(pClusterPosition.X + neighborOffset.x, pClusterPosition.Y + neighborOffset.y);
            if (!HasCluster(otherClusterPos))
            {
                return;
            }
            var otherCluster = _clusters[otherClusterPos.X, otherClusterPos.Y];
           

            var directionInverted = CellPosition.InvertDirection(direction);

            var portalIdsToRemove = CollectionPool<List<long>, long>.Get();
            portalIdsToRemove.AddRange(cluster.DirectionsToPortalsId[direction]);
            
            foreach (var portalId in portalIdsToRemove)
            {
                RemovePortal(portalId);
            }
            CollectionPool<List<long>, long>.Release(portalIdsToRemove);
            

            CellPosition centerCellOnClusterPos;
            CellPosition centerCellOnOtherPos;
            switch (direction)
            {
                case Direction.LeftUp:
                    // For LeftUp, this cluster's top-left corner touches the neighbour's
                    // bottom-right corner; the other cases mirror this.
                    centerCellOnClusterPos = new CellPosition(cluster.LeftDown.X, cluster.RightUp.Y);
                    centerCellOnOtherPos = new CellPosition(otherCluster.RightUp.X, otherCluster.LeftDown.Y);
                    break;
                case Direction.RightUp:
                    centerCellOnClusterPos = cluster.RightUp;
                    centerCellOnOtherPos = otherCluster.LeftDown;
                    break;
                
                case Direction.RightDown:
                    centerCellOnClusterPos = new CellPosition(cluster.RightUp.X, cluster.LeftDown.Y);
                    centerCellOnOtherPos = new 
                        CellPosition(otherCluster.LeftDown.X, otherCluster.RightUp.Y);
                    break;
                case Direction.LeftDown:
                    centerCellOnClusterPos = cluster.LeftDown;
                    centerCellOnOtherPos = otherCluster.RightUp;
                    break;
                default:
                    throw new System.ArgumentException("Wrong direction for creating diagonal portal");
            }

            //cluster is processed first, it owns portals if overlapping with another non-processed cell
            
            var centerCellOnCluster = _mapGrid.GetCell(centerCellOnClusterPos);
            var centerCellOnOther = _mapGrid.GetCell(centerCellOnOtherPos);
            
            // Both directed edges between the corner cells must exist; if either is missing, it
            // throws instead of leaving the corner without a portal.
            if (!_mapGrid.TryGetEdgeInfo(centerCellOnCluster, centerCellOnOther, out var edgeCluster))
            {
                throw new System.ArgumentException(
                    $"no edge between {centerCellOnCluster} ({centerCellOnCluster.Position}) {centerCellOnOther} ({centerCellOnOther.Position}). Cluster: {cluster.Position}; Neighbor: {otherClusterPos}");
            }
            if (!_mapGrid.TryGetEdgeInfo(centerCellOnOther, centerCellOnCluster, out var edgeNeighbor))
            {
                throw new System.ArgumentException(
                    $"no edge between {centerCellOnCluster} ({centerCellOnCluster.Position}) {centerCellOnOther} ({centerCellOnOther.Position}). Cluster: {cluster.Position}; Neighbor: {otherClusterPos}");
            }

            var combinedEdgeMask = GetCombinedEdgeMask(centerCellOnCluster, centerCellOnOther);
            if ((combinedEdgeMask & _barrierObstaclesMask) != 0)
            {
                //cannot add portals, as there is a forbidden cell in-between, so no point in adding portals
                return;
            }
            
            AddPortal(cluster, otherCluster, centerCellOnCluster, centerCellOnOther, direction);
        }

        /// <summary>
        /// Portal cost is the mean of the two directed grid edge weights. Example: 1 one way and 3
        /// back give 2. The id is listed under clusterToNeighbor in cluster and under the opposite
        /// direction in neighbor, which is how later calls see the side as done.
        /// </summary>
        private void AddPortal(PathCluster cluster, PathCluster neighbor, MapCell clusterCell, MapCell neighborCell, Direction clusterToNeighbor)
        {
            var invertedDirection = CellPosition.InvertDirection(clusterToNeighbor);

            if (!_mapGrid.TryGetEdgeInfo(clusterCell, neighborCell, out var edgeInfo))
            {
                throw new System.ArgumentException(
                    $"no edge between {clusterCell} -> {neighborCell}. Cluster: {cluster}; Neighbor: {neighbor}");
            }
            
            if (!_mapGrid.TryGetEdgeInfo(neighborCell, clusterCell, out var edgeInfo1))
            {
                throw new System.ArgumentException(
                    $"no edge between {neighborCell} -> {clusterCell}. Cluster: {neighbor}; Neighbor: {cluster}");
            }

            int combinedEdgeMask = GetCombinedEdgeMask(clusterCell, neighborCell);
            
            var portal = new ClusterPortal(cluster.Position, neighbor.Position, clusterCell.Position, 
                neighborCell.Position, combinedEdgeMask,  
                clusterCell.Position.ToVector2(), (edgeInfo.Weight + edgeInfo1.Weight) / 2f);

            // _portals assigns the id, which is then written back so the portal carries its own
            // id.
            var id = _portals.Add(portal);
            portal.Id = id;
            cluster.DirectionsToPortalsId[clusterToNeighbor].Add(id);
            neighbor.DirectionsToPortalsId[invertedDirection].Add(id);
        }

        /// <summary>
        /// ORs both directed edge masks with both cells' masks, so argument order does not matter,
        /// then keeps only accounted bits. Throws when the cells are not linked both ways.
        /// </summary>
        private int GetCombinedEdgeMask(MapCell a, MapCell b)
        {
            if (!_mapGrid.TryGetEdgeInfo(a, b, out var edgeInfo))
            {
                throw new System.ArgumentException(
                    $"no edge between {a} -> {b}");
            }
            if (!_mapGrid.TryGetEdgeInfo(b, a, out var edgeInfo1))
            {
                throw new System.ArgumentException(
                    $"no edge between {b} -> {a}");
            }

            int combinedEdgeMask = (edgeInfo.PassConditionMask | edgeInfo1.PassConditionMask | (int)a.PassConditionMask | (int)b.PassConditionMask);
            combinedEdgeMask &= _accountedObstaclesMask;
            return combinedEdgeMask;
        }

        /// <summary>
        /// Deletes the portal's edges first, which also detaches them from the other ends, then
        /// removes the id from every direction list of both clusters. The edge ids are copied
        /// because RemoveEdge shrinks portal.EdgesId.
        /// </summary>
        private void RemovePortal(long id)
        {
            var edgesToRemove = CollectionPool<List<long>, long>.Get();
            var portal = _portals[id];
            edgesToRemove.AddRange(portal.EdgesId);


            foreach (var edgeId in edgesToRemove)
            {
                RemoveEdge(edgeId);
            }
            var cluster1 = _clusters[portal.Cluster1Pos.X, portal.Cluster1Pos.Y];
            var cluster2 = _clusters[portal.Cluster2Pos.X, portal.Cluster2Pos.Y];


            foreach (var (direction, portals) in cluster1.DirectionsToPortalsId)
            {
                portals.Remove(id);
            }
            
            foreach (var (direction, portals) in cluster2.DirectionsToPortalsId)
            {
                portals.Remove(id);
            }
            
            _portals.Remove(id);
            CollectionPool<List<long>, long>.Release(edgesToRemove);
        }

        /// <summary>
        /// Both end portals must still exist here, which is why RemovePortal removes edges before
        /// removing the portal.
        /// </summary>
        private void RemoveEdge(long id)
        {
            var edge = _edges[id];
            var portal1 = _portals[edge.Portal1Id];
            var portal2 = _portals[edge.Portal2Id];
            portal1.EdgesId.Remove(id);
            portal2.EdgesId.Remove(id);
            _edges.Remove(id);
        }

        /// <summary>
        /// Adds the edge id to both portals; edges are undirected, and GetAllEdges turns each one
        /// into a step in either direction.
        /// </summary>
        private long CreateEdge(long portal1Id, long portal2Id, float cost, int passConditionMask)
        {
            var edgeInfo = new PortalEdge(portal1Id, portal2Id, cost, passConditionMask & _accountedObstaclesMask);
            var edgeInfoId = _edges.Add(edgeInfo);
            edgeInfo.Id = edgeInfoId;

            var portal1 = _portals[portal1Id];
            var portal2 = _portals[portal2Id];
            portal1.EdgesId.Add(edgeInfoId);
            portal2.EdgesId.Add(edgeInfoId);
            return edgeInfo.Id;
        }

        /// <summary>
        /// Bounds check in cluster coordinates.
        /// </summary>
        public bool HasCluster(CellPosition clusterPosition) =>
            clusterPosition.X >= 0 && clusterPosition.X < _clusters.GetLength(0)
                                   && clusterPosition.Y >= 0 && clusterPosition.Y < _clusters.GetLength(1);

        /// <summary>
        /// Example: with size 4, cell (9, 3) maps to cluster (2, 0).
        /// </summary>
        public CellPosition CellToClusterPos(CellPosition cellPosition)
        {
            int x = cellPosition.X / _clusterSize;
            int y = cellPosition.Y / _clusterSize;
            return new CellPosition(x, y);
        }

        /// <summary>
        /// Expects cluster coordinates inside the array; HasCluster can check them first.
        /// </summary>
        public PathCluster GetCluster(CellPosition clusterPosition) => _clusters[clusterPosition.X, clusterPosition.Y];

        /// <summary>
        /// Returns true if two cell positions in the same cluster
        /// </summary>
        public bool AreInOneCluster(CellPosition pos1, CellPosition pos2)
        {
            var cluster1 = CellToClusterPos(pos1);
            var cluster2 = CellToClusterPos(pos2);
            return cluster1.Equals(cluster2);
        }

        /// <summary>
        /// Inquires all connected portals by one edge
        /// </summary>
        public void GetAllEdges(ClusterPortal node, List<EdgeInfo<ClusterPortal>> edges)
        {
            // Emits one step to the opposite portal per stored edge. Several edges to the same
            // portal, one per sub-mask or per cluster, are all emitted, and AStar keeps the
            // cheapest one whose mask it allows.
            foreach (long edgeInfo in node.EdgesId)
            {
                var portalEdge = _edges[edgeInfo];
                EdgeInfo<ClusterPortal> connectionEdge = new ()
                {
                    From = node, 
                    To = node.Id == portalEdge.Portal1Id ? _portals[portalEdge.Portal2Id]: _portals[portalEdge.Portal1Id], 
                    Weight = portalEdge.Weight,
                    PassConditionMask = portalEdge.PassConditionMask
                };
                edges.Add(connectionEdge);
            }
        }

        public bool IsPassable(ClusterPortal from, ClusterPortal to, int passConditionMask)
        {
            return false;
        }


        /// <summary>
        /// Collects every stored edge between the two portals, whichever order its ends were
        /// recorded in.
        /// </summary>
        public void GetEdgeInfos(ClusterPortal from, ClusterPortal to, List<EdgeInfo<ClusterPortal>> edgeInfos)
        {
            foreach (long edgeInfoId in from.EdgesId)
            {
                PortalEdge portalEdge = _edges[edgeInfoId];
                bool foundEdge = portalEdge.Portal1Id == to.Id;
                bool foundReverseEdge = portalEdge.Portal2Id == to.Id;
                if (foundEdge || foundReverseEdge)
                {
                    var connectionEdgeInfo = new EdgeInfo<ClusterPortal>
                    {
                        From = from, 
                        To = to, 
                        Weight = portalEdge.Weight,
                        PassConditionMask = portalEdge.PassConditionMask
                    };
                    edgeInfos.Add(connectionEdgeInfo);
                }
            }
        }
    }
}
