/*
 * Runs A* over any IPathGraph, either from one start to one end or from a set of scored starts to
 * the nearest of a set of ends. Both searches share this instance's open queue, closed set, parent
 * map and cost caches, which are cleared on entry, so one instance cannot serve overlapping
 * searches and results survive only in the out cost and the path list. A step is allowed only if
 * every accounted bit on the edge or on its target node is also in the caller's pass mask, and an
 * optional IAdditionalPassCheck can reject further nodes. Path cost adds node weights, the start's
 * included, to edge weights, plus the start's initial score in MultiSourceSearch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class AStar<TNode> where TNode : IPathNode
    {
        private IPathGraph<TNode> _pathGraph;
        /// <summary>
        /// Estimate from a node to an end; its results are cached per node in _hCost.
        /// </summary>
        private AStarHeuristic<TNode> _heuristic;

        //Minimal element at top
        private PriorityQueue<TNode> _openQueue = new (16);
        /// <summary>
        /// Expanded nodes; neighbours found here are skipped, so a node's cost is never lowered
        /// after it has been expanded.
        /// </summary>
        private HashSet<TNode> _closedSet = new ();
        /// <summary>
        /// Predecessor on each node's cheapest known route, used to rebuild the path backwards from
        /// the end.
        /// </summary>
        private Dictionary<TNode, TNode> _nodeToParent = new ();
        /// <summary>
        /// Heuristic per node, filled lazily by GetHeuristic or MultiEndHeuristic; it is only valid
        /// for the current end or end set, which is why every search clears it on entry.
        /// </summary>
        private Dictionary<TNode, float> _hCost = new ();
        /// <summary>
        /// Best known cost from a start to each discovered node; having a key here also means the
        /// node is already queued, which decides between Enqueue and UpdateElement below.
        /// </summary>
        private Dictionary<TNode, float> _gCost = new ();


        public AStar(IPathGraph<TNode> pathGraph, AStarHeuristic<TNode> heuristic)
        {
            _pathGraph = pathGraph;
            _heuristic = heuristic;
        }
        /// <summary>
        /// Convenience overload that discards the path cost.
        /// </summary>
        public bool Search(TNode start, TNode end, List<TNode> path, int passConditionMask, int accountedPassMask = int.MaxValue, IAdditionalPassCheck additionalPassCheck = null)
        {
            return Search(start, end, path, passConditionMask, out _, accountedPassMask, additionalPassCheck);
        }
        /// <summary>
        /// Returns true and fills path from start to end, both included, when end is reachable;
        /// path may be null to test reachability and get the cost only. When end is unreachable,
        /// path is left empty and cost is 0.
        /// </summary>
        public bool Search(TNode start, TNode end, List<TNode> path, int passConditionMask, out float cost, int accountedPassMask = int.MaxValue, IAdditionalPassCheck additionalPassCheck = null)
        {
            cost = 0f;

            _openQueue.Clear();
            _closedSet.Clear();
            _gCost.Clear();
            _hCost.Clear();
            _nodeToParent.Clear();
            
            path?.Clear();
            
            // An end whose own accounted bits are not all in the pass mask can never be entered,
            // so the search stops before doing any work. Example: end 0b0110, pass 0b0010, all
            // bits accounted gives 0b0110 & ~0b0010 = 0b0100, which is nonzero, so it returns
            // false.
            int passConditionMaskExceptions = end.PassConditionMask & accountedPassMask;
            int passConditionMaskPassable = passConditionMask & accountedPassMask;
            if ((passConditionMaskExceptions & ~passConditionMaskPassable) != 0)
            {
                return false;
            }
            
            // The start's own weight counts toward g, so a zero-length path costs start.Weight.
            _gCost[start] = start.Weight;
            // Priority is f = h + g; the start's heuristic is not stored in _hCost.
            _openQueue.Enqueue(start, _heuristic(start, end) + _gCost[start]);
            
            
            // Pooled edge buffer, refilled for each expanded node and returned to the pool before
            // leaving.
            var tempList = UnityEngine.Pool.CollectionPool<List<EdgeInfo<TNode>>, EdgeInfo<TNode>>.Get();

            while (_openQueue.Count > 0)
            {
                TNode current = _openQueue.Dequeue();
                // Nodes leave the queue in f order, so when end is dequeued its g is final, as
                // long as the heuristic never overestimates.
                if (current.Equals(end))
                {
                    break;
                }

                _closedSet.Add(current);
            
                tempList.Clear();
                _pathGraph.GetAllEdges(current, tempList);
                foreach (var edge in tempList)
                {
                    var passCondition = edge.PassConditionMask;
                    // The target node's bits count as well as the edge's, and bits outside
                    // accountedPassMask are ignored. Example: pass 0b0101, edge 0b0100, node
                    // 0b0010 gives check 0b0110; since 0b0110 & ~0b0101 = 0b0010 is nonzero, the
                    // neighbour is skipped.
                    var passCheck = passCondition | edge.To.PassConditionMask;
                    passCheck &= accountedPassMask;
                    TNode neighbour = edge.To;
                    if (_closedSet.Contains(neighbour) || (passCheck & ~passConditionMask) != 0)
                    {
                        continue;
                    }

                    if (additionalPassCheck != null && !additionalPassCheck.PassCheck(neighbour))
                    {
                        continue;
                    }

                    
                    // Entering a node costs the edge weight plus that node's weight. Example:
                    // g(current) 5, edge 2, neighbour weight 1 gives 8.
                    float tentativeGCost = _gCost[current] + edge.Weight + neighbour.Weight;

                    if (!_gCost.TryGetValue(neighbour, out var neighbourGCost) || tentativeGCost < neighbourGCost)
                    {
                        // Closed nodes were filtered out above, so a node that already has a g
                        // value is still queued; it needs its priority lowered, not a second
                        // entry.
                        bool alreadyInQueue = _gCost.ContainsKey(neighbour);
                        _gCost[neighbour] = tentativeGCost;
                        float updatedFCost = tentativeGCost + GetHeuristic(neighbour, end);

                        if (alreadyInQueue)
                        {
                            _openQueue.UpdateElement(neighbour, updatedFCost);
                        }
                        else
                        {
                            _openQueue.Enqueue(neighbour, updatedFCost);
                        }
                        _nodeToParent[neighbour] = current;
                    }
                }
            }

            bool pathExists = false;
            //Construct path
            if (_nodeToParent.ContainsKey(end) || start.Equals(end))
            {
                if (path != null)
                {
                    TNode tmp = end;
                    // Follows parent links from end until start, then reverses them into
                    // start-to-end order.
                    while (!tmp.Equals(start))
                    {
                        path.Add(tmp);
                        tmp = _nodeToParent[tmp];
                    }
                    path.Add(start);
                    path.Reverse();
                }

                pathExists = true;
                cost = _gCost[end];
            }
        
            UnityEngine.Pool.CollectionPool<List<EdgeInfo<TNode>>, EdgeInfo<TNode>>.Release(tempList);
            return pathExists;
        }

        public bool MultiSourceSearch(Dictionary<TNode, float> startsToinitialScores,
            Dictionary<TNode, float> endsToinitialScores, List<TNode> path, int passConditionMask, int accountedPassMask = int.MaxValue, IAdditionalPassCheck additionalPassCheck = null)
        {
            return MultiSourceSearch(startsToinitialScores, endsToinitialScores, path, passConditionMask, out _, accountedPassMask, additionalPassCheck);
        }
        /// <summary>
        /// Seeds every start with its initial score plus its weight and stops at the first end that
        /// is dequeued. Only the keys of endsToinitialScores are read. path runs from the start
        /// that was reached to the chosen end.
        /// </summary>
        public bool MultiSourceSearch(Dictionary<TNode, float> startsToinitialScores,
            Dictionary<TNode, float> endsToinitialScores, List<TNode> path, int passConditionMask, out float cost, int accountedPassMask = int.MaxValue, IAdditionalPassCheck additionalPassCheck = null)
        {
            cost = 0f;
            _openQueue.Clear();
            _closedSet.Clear();
            _gCost.Clear();
            _hCost.Clear();
            _nodeToParent.Clear();
            path?.Clear();
            

            foreach (var (node, initialScore) in startsToinitialScores)
            {
                // Example: initial score 3 and weight 1 give g 4.
                _gCost[node] = initialScore + node.Weight;
                _openQueue.Enqueue(node, _gCost[node] + MultiEndHeuristic(node, endsToinitialScores));
            }

            var tempList = UnityEngine.Pool.CollectionPool<List<EdgeInfo<TNode>>, EdgeInfo<TNode>>.Get();
            TNode end = default;
            bool pathExists = false;
            while (_openQueue.Count > 0)
            {
                var current = _openQueue.Dequeue();
                // A start that is also an end finishes the search as soon as it is dequeued,
                // giving a one-node path.
                if (endsToinitialScores.ContainsKey(current))
                {
                    pathExists = true;
                    end = current;
                    break;
                }

                _closedSet.Add(current);
                
                tempList.Clear();
                _pathGraph.GetAllEdges(current, tempList);
                foreach (EdgeInfo<TNode> edge in tempList)
                {
                    var passCondition = edge.PassConditionMask;
                    var passCheck = passCondition | edge.To.PassConditionMask;
                    passCheck &= accountedPassMask;
                    TNode neighbour = edge.To;

                    if (_closedSet.Contains(neighbour) || (passCheck & ~passConditionMask) != 0)
                    {
                        continue;
                    }

                    if (additionalPassCheck != null && !additionalPassCheck.PassCheck(neighbour))
                    {
                        continue;
                    }
                    
                    float tentativeGCost = _gCost[current] + edge.Weight + neighbour.Weight;

                    if (!_gCost.TryGetValue(neighbour, out var neighbourGCost) || tentativeGCost < neighbourGCost)
                    {
                        bool alreadyInQueue = _gCost.ContainsKey(neighbour);
                        _gCost[neighbour] = tentativeGCost;
                        float updatedFCost = tentativeGCost + MultiEndHeuristic(neighbour, endsToinitialScores);

                        if (alreadyInQueue)
                        {
                            _openQueue.UpdateElement(neighbour, updatedFCost);
                        }
                        else
                        {
                            _openQueue.Enqueue(neighbour, updatedFCost);
                        }
                        _nodeToParent[neighbour] = current;
                    }
                }
            }

            if (pathExists)
            {
                if (path != null)
                {
                    TNode tmp = end;
                    // Stops at whichever start the parent chain reaches first.
                    while (!startsToinitialScores.ContainsKey(tmp))
                    {
                        path.Add(tmp);
                        tmp = _nodeToParent[tmp];
                    }

                    path.Add(tmp);
                    path.Reverse();
                }

                cost = _gCost[end];
            }

            // Clears the shared state on exit as well, so no node of this search stays referenced.
            _openQueue.Clear();
            _closedSet.Clear();
            _gCost.Clear();
            _hCost.Clear();
            _nodeToParent.Clear();
            UnityEngine.Pool.CollectionPool<List<EdgeInfo<TNode>>, EdgeInfo<TNode>>.Release(tempList);
            return pathExists;
        }

        /// <summary>
        /// Smallest single-end estimate over all ends, cached per node. Example: estimates 7 and 4
        /// to two ends give 4. With no ends it logs an error and returns float.MaxValue.
        /// </summary>
        private float MultiEndHeuristic(TNode node, Dictionary<TNode, float> ends)
        {
            if (_hCost.TryGetValue(node, out float hCost))
            {
                return hCost;
            }

            if (ends.Count == 0)
            {
                Debug.LogError($"Cannot find heuristic, no end points!");
                return float.MaxValue;
            }
            
            
            float minHeuristic = float.MaxValue;
            
            foreach (var (end, _) in ends)
            {
                minHeuristic = Mathf.Min(_heuristic(node, end), minHeuristic);
            }
            
            _hCost[node] = minHeuristic;
            return minHeuristic;

        }
        /// <summary>
        /// The cache key ignores end. This holds only because end is fixed for one Search call and
        /// the cache is cleared on entry.
        /// </summary>
        private float GetHeuristic(TNode node, TNode end)
        {
            if (_hCost.TryGetValue(node, out float hCost))
            {
                return hCost;
            }

            var heuristic = _heuristic(node, end);
            _hCost[node] = heuristic;
            return heuristic;
        }

        

        /// <summary>
        /// Per-node filter applied after the mask test; returning false makes that node unreachable
        /// for the current search.
        /// </summary>
        public interface IAdditionalPassCheck
        {
            public bool PassCheck(TNode node);
        }
    }
}
