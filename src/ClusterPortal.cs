/*
 * Represents a link between two neighbouring clusters. It stores both cluster positions, the
 * entrance cell on each side, a pass mask, a position used for distance estimates and a weight.
 * EdgesId collects ids of edges attached to it, and Pathfinder searches over these portals as
 * graph nodes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class ClusterPortal : IPathNode
    {

        /// <summary>
        /// This is used to key this connection
        /// </summary>
        public long Id;
        public CellPosition Cluster1Pos, Cluster2Pos, Cluster1Entrance, Cluster2Entrance;
        public HashSet<long> EdgesId = new HashSet<long>();

        public int PassConditionMask { get; set; }

        public Vector2 Pos { get; set; }

        /// <summary>
        /// Shortcut for when an edge is actually Weighted
        /// </summary>
        public float Weight { get; set; }

        public ClusterPortal(CellPosition cluster1Pos, CellPosition cluster2Pos, CellPosition cluster1Entrance, CellPosition cluster2Entrance, int passConditionMask, Vector2 pos, float cost)
        {
            Cluster1Pos = cluster1Pos;
            Cluster2Pos = cluster2Pos;
            Cluster1Entrance = cluster1Entrance;
            Cluster2Entrance = cluster2Entrance;
            PassConditionMask = passConditionMask;
            Pos = pos;
            Weight = cost;
        }

        /// <summary>
        /// Returns a cluster position that both portals touch, checking each of the four pairings
        /// in turn. If none matches, it returns the sentinel (-1, -1), so callers must test for
        /// that value.
        /// </summary>
        public CellPosition GetSharedClusterPos(ClusterPortal other)
        {
            if (Cluster1Pos.Equals(other.Cluster1Pos))
                return Cluster1Pos;

            if (Cluster1Pos.Equals(other.Cluster2Pos))
                return Cluster1Pos;

            if (Cluster2Pos.Equals(other.Cluster1Pos))
                return Cluster2Pos;

            if (Cluster2Pos.Equals(other.Cluster2Pos))
                return Cluster2Pos;

            return new CellPosition(-1, -1);
        }
    }
}
