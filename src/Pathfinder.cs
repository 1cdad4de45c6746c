/*
 * Finds the next cell a creature should step to, using A* over map cells for moves and A* over
 * cluster portals for longer routes. TryGetNextPos first tries a grid search confined to a shared
 * cluster. Otherwise it builds a portal route and walks toward the first portal not under the
 * start cell, keeping the search inside that portal's two clusters. If no such portal exists, it
 * falls back to an unconstrained grid search. Portal routes are cached per creature and tagged
 * with a version that ProcessActionPoint bumps, clearing the cache, whenever SetDirtyAt has marked
 * clusters dirty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    [RegisterInState]
    public class Pathfinder : Turnable
    {
        /// <summary>
        /// Passed to ClusterGraph as its cluster size.
        /// </summary>
        public const int CLUSTER_SIZE = 5;

        [Inject(false)] private MapGrid _mapGrid;

        /// <summary>
        /// Pass check that limits a grid search to cells inside AllowedCluster. One instance is
        /// shared, so AllowedCluster must be set right before each search that uses it.
        /// </summary>
        private class AllowOneClusterChecker : AStar<MapCell>.IAdditionalPassCheck
        {
            public PathCluster AllowedCluster;

            public bool PassCheck(MapCell node)
            {
                return AllowedCluster.ContainsWorld(node.Position);
            }
        }

        /// <summary>
        /// Pass check that lets a grid search use cells of either cluster the portal joins. Both
        /// clusters are looked up on every call, and AllowedPortal must be set before each search.
        /// </summary>
        private class PortalOrientedChecker : AStar<MapCell>.IAdditionalPassCheck
        {
            private readonly ClusterGraph _clusterGraph;
            public ClusterPortal AllowedPortal;

            public PortalOrientedChecker(ClusterGraph clusterGraph)
            {
                _clusterGraph = clusterGraph;
            }

            public bool PassCheck(MapCell node)
            {
                PathCluster cluster1 = _clusterGraph.GetCluster(AllowedPortal.Cluster1Pos);
                PathCluster cluster2 = _clusterGraph.GetCluster(AllowedPortal.Cluster2Pos);

                return cluster1.ContainsWorld(node.Position) || cluster2.ContainsWorld(node.Position);
            }
        }

        private AStar<MapCell> _gridPathfinding;
        private AStar<ClusterPortal> _clusterPathfinding;

        private AllowOneClusterChecker _oneClusterChecker;
        private PortalOrientedChecker _portalChecker;

        private ClusterGraph _clusterGraph;

        /// <summary>
        /// Portal route remembered for one creature, stored as portal ids along with the clusters,
        /// goal cell, target and graph version it was computed under. PortalPath comes from a
        /// collection pool and goes back to it when the entry is removed.
        /// </summary>
        private struct CachedClusterPath
        {
            public CellPosition StartClusterPos;
            public CellPosition EndClusterPos;
            public long GraphVersion;
            public List<long> PortalPath;
            public AiTarget Target;
            public CellPosition EndPosition;
        }

        /// <summary>
        /// Incremented by ProcessActionPoint whenever dirty clusters exist; cached routes carrying
        /// a different GraphVersion are rejected.
        /// </summary>
        private long _currentVersion;
        private Dictionary<int, CachedClusterPath> _cachedPaths = new Dictionary<int, CachedClusterPath>();

        public ClusterGraph ClusterGraph => _clusterGraph;

        public void Initialize()
        {
            // Order matters: the cluster graph receives this grid A* instance, the portal-level A*
            // searches that graph, and the portal checker keeps a reference to it.
            _gridPathfinding = new AStar<MapCell>(_mapGrid, OctileDistanceHeuristic);

            const int passableMask = 2;
            const int barrierMask = 529;
            InitializeClusterGraph(passableMask, barrierMask);

            _clusterPathfinding = new AStar<ClusterPortal>(_clusterGraph, EuclideanDistanceHeuristic);

            _oneClusterChecker = new AllowOneClusterChecker();
            _portalChecker = new PortalOrientedChecker(_clusterGraph);
        }
        
        private void InitializeClusterGraph(int passableMask, int barrierMask)
        {
            _clusterGraph = new ClusterGraph(_gridPathfinding, _mapGrid, CLUSTER_SIZE, passableMask, barrierMask);
            _clusterGraph.Initialize();
        }

        /// <summary>
        /// Эвристическая функция - октильное расстояние: максимальное из расстояний по двум осям
        /// плюс доля минимального за движение по диагонали.
        /// </summary>
        private float OctileDistanceHeuristic(MapCell node, MapCell goal)
        {
            int dx = Mathf.Abs(node.X - goal.X);
            int dy = Mathf.Abs(node.Y - goal.Y);
            // Octile distance: diagonal steps cover min(dx, dy) and straight steps cover the rest,
            // with 0.414 approximating the extra cost of a diagonal. For example, dx 3 and dy 1
            // give 3 + 0.414 = 3.414.
            return Mathf.Max(dx, dy) + 0.41400003f * Mathf.Min(dx, dy);
        }

        private float EuclideanDistanceHeuristic(ClusterPortal node, ClusterPortal goal)
        {
            float dx = Mathf.Abs(node.Pos.x - goal.Pos.x);
            float dy = Mathf.Abs(node.Pos.y - goal.Pos.y);

            // Straight-line distance between portal positions, e.g. (0,0) to (3,4) gives 5.
            return Mathf.Sqrt(dx * dx + dy * dy);
        }

        public bool TryGetNextPos(MapCell start, MapCell end, ObstacleType passConditionMask, out MapCell nextCell, Creature user = null,
            AiTarget target = default)
        {
            // The pooled list is released in finally on every exit, so nothing may keep a
            // reference to portalPath after this method returns.
            List<ClusterPortal> portalPath = CollectionPool<List<ClusterPortal>, ClusterPortal>.Get();
            try
            {
                nextCell = null;
                // если цель находится в одном кластере с начальной точкой, поищем путь внутри кластера
                if (_clusterGraph.AreInOneCluster(start.Position, end.Position))
                {
                    CellPosition startEndClusterPos = _clusterGraph.CellToClusterPos(start.Position);
                    PathCluster commonCluster = _clusterGraph.GetCluster(startEndClusterPos);

                    // If the search confined to the cluster fails, control falls through to the
                    // portal search instead of returning false.
                    if (TryGetNextPosInCluster(start, end, commonCluster, passConditionMask, out MapCell nextCellOneCluster))
                    {
                        nextCell = nextCellOneCluster;
                        return true;
                    }
                }

                // if failed then check graph search
                if (!FindClusterPath(start, end, passConditionMask, portalPath, user, target))
                {
                    return false;
                }

                // Skips portals with an entrance on the start cell, so a creature standing on an
                // entrance heads for a later portal instead of its own cell.
                ClusterPortal nextPortal = GetFirstValidPortal(start, portalPath);
                // if graph search successfully find path it must return at least end cell as a path
                // that's why portalPath.Count shouldn't be <= 0
                // but there is might be very low chances of failure or just incorrect cluster pathfinding version in some cases
                // So there we doing accurate lookup(imitate old approach) 
                if(nextPortal == null)
                { 
                    return TryGetAccurateNextPos(start, end, passConditionMask, out nextCell);
                }
                
                // The step target is always the portal's Cluster1Entrance, and the search is
                // confined to the two clusters the portal joins.
                MapCell entranceCell = _mapGrid.GetCell(nextPortal.Cluster1Entrance, true);

                return TryGetNextPosToPortal(start, entranceCell, nextPortal, passConditionMask, out nextCell);
            }
            finally
            {
                CollectionPool<List<ClusterPortal>, ClusterPortal>.Release(portalPath);
            }
        }

        // if null that means creature is already on portal1 entrance and portal2 enter it's the only path to the target
        // we can start accurate lookup from second portal
        private ClusterPortal GetFirstValidPortal(MapCell start, List<ClusterPortal> portalPath)
        {
            foreach (ClusterPortal portal in portalPath)
            {
                if (!portal.Cluster1Entrance.Equals(start.Position) && !portal.Cluster2Entrance.Equals(start.Position))
                    return portal;
            }
            return null;
        }

        private bool TryGetNextPosInCluster(MapCell start, MapCell end, PathCluster cluster, ObstacleType passConditionMask, out MapCell nextCell)
        {
            // Set before searching because the same checker instance is reused by
            // GetReachablePortals.
            _oneClusterChecker.AllowedCluster = cluster;

            List<MapCell> posInCluster = CollectionPool<List<MapCell>, MapCell>.Get();

            try
            {
                if (_gridPathfinding.Search(start, end, posInCluster, (int) passConditionMask, int.MaxValue, _oneClusterChecker))
                {
                    // The first path cell whose position differs from start is the move. If every
                    // cell equals start, nextCell stays null and false is returned.
                    foreach (MapCell pos in posInCluster)
                    {
                        if (pos.Position.Equals(start.Position))
                            continue;
                        nextCell = pos;
                        return true;
                    }
                }

                nextCell = null;
                return false;
            }
            finally
            {
                CollectionPool<List<MapCell>, MapCell>.Release(posInCluster);
            }
        }

        private bool TryGetNextPosToPortal(MapCell start, MapCell end, ClusterPortal portal, ObstacleType passConditionMask, out MapCell nextCell)
        {
            _portalChecker.AllowedPortal = portal;

            List<MapCell> finalPath = CollectionPool<List<MapCell>, MapCell>.Get();

            try
            {
                if (_gridPathfinding.Search(start, end, finalPath, (int) passConditionMask, int.MaxValue, _portalChecker))
                {
                    foreach (MapCell pos in finalPath)
                    {
                        if (pos.Position.Equals(start.Position))
                            continue;
                        nextCell = pos;
                        return true;
                    }
                }

                nextCell = null;
                return false;
            }
            finally
            {
                CollectionPool<List<MapCell>, MapCell>.Release(finalPath);
            }
        }

        /// <summary>
        /// Unconstrained grid search over the whole map, used as the fallback. Unlike the cluster
        /// variants, it skips start by reference rather than by position.
        /// </summary>
        public bool TryGetAccurateNextPos(MapCell start, MapCell end, ObstacleType passConditionMask, out MapCell nextCell)
        {
            List<MapCell> path = CollectionPool<List<MapCell>, MapCell>.Get();
            try
            {
                nextCell = null;
                GetFullPath(start, end, passConditionMask, path);

                if (path.Count == 0)
                    return false;

                foreach (MapCell pos in path)
                {
                    if (!ReferenceEquals(pos, start))
                    {
                        nextCell = pos;
                        return true;
                    }
                }

                return false;
            }
            finally
            {
                CollectionPool<List<MapCell>, MapCell>.Release(path);
            }
        }


        /// <summary>
        /// Reuses a valid cached route for user when one exists. Otherwise it collects the portals
        /// reachable from start inside its cluster and from end inside its cluster, each with its
        /// grid cost, and runs a multi-source A* between the two sets. A successful search is
        /// cached only when a user is given.
        /// </summary>
        private bool FindClusterPath(MapCell start, MapCell end, ObstacleType passConditionMask, List<ClusterPortal> path, Creature user = null, AiTarget target = default)
        {
            // Cleared first so the cached route or the search result is not appended to leftover
            // entries.
            path.Clear();

            if (TryGetCachedClusterPath(start, end, path, user, target))
                return true;

            Dictionary<ClusterPortal, float> startPortalsToCost = CollectionPool<Dictionary<ClusterPortal, float>, KeyValuePair<ClusterPortal, float>>.Get();
            Dictionary<ClusterPortal, float> endPortalsToCost = CollectionPool<Dictionary<ClusterPortal, float>, KeyValuePair<ClusterPortal, float>>.Get();

            try
            {
                CellPosition startClusterPos = _clusterGraph.CellToClusterPos(start.Position);
                PathCluster startCluster = _clusterGraph.GetCluster(startClusterPos);

                CellPosition endClusterPos = _clusterGraph.CellToClusterPos(end.Position);
                PathCluster endCluster = _clusterGraph.GetCluster(endClusterPos);

                GetReachablePortals(startCluster, start, passConditionMask, startPortalsToCost);
                GetReachablePortals(endCluster, end, passConditionMask, endPortalsToCost);

                if (endPortalsToCost.Count == 0 || startPortalsToCost.Count == 0) // если клетка цели недостижима или сама клетка цели - барьер/холл
                    return false;

                bool result = _clusterPathfinding.MultiSourceSearch(startPortalsToCost, endPortalsToCost, path, (int) passConditionMask, int.MaxValue, null);
                if (result && user != null)
                    AddCachedClusterPath(user, start, end, target, path);

                return result;
            }
            finally
            {
                CollectionPool<Dictionary<ClusterPortal, float>, KeyValuePair<ClusterPortal, float>>.Release(startPortalsToCost);
                CollectionPool<Dictionary<ClusterPortal, float>, KeyValuePair<ClusterPortal, float>>.Release(endPortalsToCost);
            }
        }


        private bool TryGetCachedClusterPath(MapCell start, MapCell end, List<ClusterPortal> path, Creature user, AiTarget target)
        {
            if (user == null)
                return false;

            // Cache entries are keyed by the creature's UniqueId.
            if (!_cachedPaths.TryGetValue(user.CreatureData.UniqueId, out CachedClusterPath cachedClusterPath))
                return false;

            if (!IsCachedPathValid(cachedClusterPath, target, start, end))
                return false;

            foreach (long portalId in cachedClusterPath.PortalPath)
            {
                // Ids are resolved through the graph's Portals dictionary at read time, and only
                // after the version check has passed.
                path.Add(_clusterGraph.Portals[portalId]);
            }

            return true;
        }

        private bool IsCachedPathValid(CachedClusterPath cachedClusterPath, AiTarget target, MapCell start, MapCell end)
        {
            CellPosition startClusterPos = _clusterGraph.CellToClusterPos(start.Position);
            CellPosition endClusterPos = _clusterGraph.CellToClusterPos(end.Position);
            if (cachedClusterPath.StartClusterPos.Equals(startClusterPos) && cachedClusterPath.EndClusterPos.Equals(endClusterPos))
            {
                // A hit needs the same start and end clusters, the current graph version, and
                // either the same goal cell or the same non-None target type and value. For
                // example, a goal that moved to another cell of the same end cluster still reuses
                // the route when the target matches.
                return cachedClusterPath.GraphVersion == _currentVersion &&
                       (end.Position.Equals(cachedClusterPath.EndPosition) ||
                        (cachedClusterPath.Target.Type == target.Type && target.Type != AiTargetType.None && cachedClusterPath.Target.Value == target.Value));
            }

            return false;
        }

        private void GetReachablePortals(PathCluster cluster, MapCell cell, ObstacleType passConditionMask, Dictionary<ClusterPortal, float> portalToCost)
        {
            if (!cluster.ContainsWorld(cell.Position)) //если клетка находится не на портале и не в кластере - путь невозможен
                return;

            // Portals listed under every direction are tested. Each test is a grid A* from cell to
            // the portal's entrance on this cluster's side, kept inside the cluster, and the
            // resulting cost seeds the portal-level search.
            foreach ((Direction _, HashSet<long> portalsId) in cluster.DirectionsToPortalsId)
            {
                foreach (long portalId in portalsId)
                {
                    ClusterPortal portal = _clusterGraph.Portals[portalId];
                    if (IsPortalReachable(cell, portal, cluster.Position, out float cost))
                    {
                        portalToCost[_clusterGraph.Portals[portalId]] = cost;
                    }
                }
            }

            bool IsPortalReachable(MapCell mapCell, ClusterPortal portal, CellPosition clusterPos, out float cost)
            {
                // This cluster may be either side of the portal, so the entrance is picked from
                // the side whose position equals this cluster.
                CellPosition entrance = portal.Cluster1Pos.Equals(clusterPos) ? portal.Cluster1Entrance : portal.Cluster2Entrance;

                MapCell entranceCell = _mapGrid.GetCell(entrance, true);

                _oneClusterChecker.AllowedCluster = cluster;
                // A null path is passed because only reachability and cost are needed here.
                return _gridPathfinding.Search(mapCell, entranceCell, null, (int) passConditionMask, out cost, int.MaxValue, _oneClusterChecker);
            }
        }


        public bool GetFullPath(MapCell start, MapCell end, ObstacleType passConditionMask, /*can be null*/ List<MapCell> path)
        {
            // No pass check is supplied, so the search may cross any cluster; path may be null
            // when only success matters.
            return _gridPathfinding.Search(start, end, path, (int) passConditionMask, int.MaxValue, null);
        }


        /// <summary>
        /// Only marks the cluster holding the cell; the recalculation happens later in
        /// ProcessActionPoint.
        /// </summary>
        public void SetDirtyAt(CellPosition cellPosition)
        {
            CellPosition cellClusterPos = _clusterGraph.CellToClusterPos(cellPosition);
            _clusterGraph.SetClusterDirty(cellClusterPos);
        }

        public void AddCachedClusterPath(Creature user, MapCell start, MapCell end, AiTarget target, List<ClusterPortal> path)
        {
            CellPosition startClusterPos = _clusterGraph.CellToClusterPos(start.Position);
            CellPosition endClusterPos = _clusterGraph.CellToClusterPos(end.Position);
            // The id list is drawn from a pool and belongs to the cache entry until
            // RemoveCachedClusterPath releases it.
            List<long> portalPath = CollectionPool<List<long>, long>.Get();
            foreach (ClusterPortal portal in path)
            {
                portalPath.Add(portal.Id);
            }

            _cachedPaths[user.CreatureData.UniqueId] = new CachedClusterPath
                {GraphVersion = _currentVersion, PortalPath = portalPath, StartClusterPos = startClusterPos, EndClusterPos = endClusterPos, Target = target, EndPosition = end.Position};
        }

        /// <summary>
        /// userId must already be cached, because the entry is read through the indexer before
        /// removal and the indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        public void RemoveCachedClusterPath(int userId)
        {
            CollectionPool<List<long>, long>.Release(_cachedPaths[userId].PortalPath);
            _cachedPaths.Remove(userId);
        }

        public override void ProcessActionPoint()
        {
            // With nothing dirty, the cached routes stay valid and the step ends at once.
            if (_clusterGraph.DirtyClustersCount == 0)
            {
                IsProcessing = false;
                return;
            }

            _currentVersion++;

            List<int> keys = CollectionPool<List<int>, int>.Get();
            // Keys are copied first because RemoveCachedClusterPath changes the dictionary, which
            // cannot be modified while it is being enumerated.
            keys.AddRange(_cachedPaths.Keys);
            foreach (int key in keys)
            {
                RemoveCachedClusterPath(key);
            }

            CollectionPool<List<int>, int>.Release(keys);

            // Recalculation runs after the version bump and cache clear, so no route computed on
            // the old graph is reused.
            _clusterGraph.RecalculateDirtyClusters();

            IsProcessing = false;
        }
    }
}
