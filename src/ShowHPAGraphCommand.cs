/*
 * Console command show_hpa_graph draws the pathfinder's cluster graph in the scene. Execute
 * creates one parent GameObject and places two labelled portal markers per portal, one at each
 * cluster entrance. It also adds one line object per edge, running between the portals that edge
 * joins. Prefabs come from the DungeonGameMode singleton, and MapRenderer converts map cells to
 * world positions, so the command reads DungeonGameMode.Instance directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_hpa_graph")]
public class ShowHPAGraphCommand
{
    [Inject]
    private readonly MapRenderer _mapRenderer;

    [Inject]
    private readonly Pathfinder _pathfinder;

    public static string Help(string command, bool verbose)
    {
        return "Reset all other debug commands. Resets wallhack, cursor, itemscan, invul, freezecam, show_reachable, mars";
    }

    public string Execute(string[] tokens)
    {
        // Each run adds a separate GraphDebug root holding its own copies of the markers and
        // lines.
        GameObject parent = new GameObject("GraphDebug");
        // Portals and Edges are iterated as key/value pairs, and only the values are used.
        foreach (var (_, item) in _pathfinder.ClusterGraph.Portals)
        {
            var portal = item;
            CreatePortalDebugObj(portal, parent);
        }

        foreach (var (_, item2) in _pathfinder.ClusterGraph.Edges)
        {
            var edge = item2;
            CreateEdgeDebugObj(edge, parent);
        }

        return "done!";
    }

    /// <summary>
    /// Spawns the debug portal prefab at both entrances of a portal under the shared parent. The
    /// first label also lists both entrance cells, while the second shows only the cluster
    /// positions.
    /// </summary>
    private void CreatePortalDebugObj(ClusterPortal portal, GameObject parent)
    {
        GameObject debugPortal = SingletonMonoBehaviour<DungeonGameMode>.Instance.DebugPortal;
        Vector3 position1 = _mapRenderer.ConvertPosToWorld(portal.Cluster1Entrance);
        GameObject gameObject1 =
            Object.Instantiate(debugPortal, position1, Quaternion.identity, parent.transform);
        gameObject1.GetComponentInChildren<TextMeshPro>().text =
            $"{portal.Id} Entrance 1 {portal.Cluster1Pos} -> {portal.Cluster2Pos} \n {portal.Cluster1Entrance}; {portal.Cluster2Entrance}";
        Vector3 position2 = _mapRenderer.ConvertPosToWorld(portal.Cluster2Entrance);
        GameObject gameObject2 = Object.Instantiate(debugPortal, position2, Quaternion.identity, parent.transform);
        gameObject2.GetComponentInChildren<TextMeshPro>().text =
            $"{portal.Id} Entrance 2 {portal.Cluster1Pos} -> {portal.Cluster2Pos}";
    }

    /// <summary>
    /// Draws an edge as a two-point line from the first-cluster entrance of one portal to the
    /// first-cluster entrance of the other. Both portals are looked up by id in the graph's
    /// Portals.
    /// </summary>
    private void CreateEdgeDebugObj(PortalEdge edge, GameObject parent)
    {
        GameObject debugEdge = SingletonMonoBehaviour<DungeonGameMode>.Instance.DebugEdge;
        ClusterPortal portal1 = _pathfinder.ClusterGraph.Portals[edge.Portal1Id];
        ClusterPortal portal2 = _pathfinder.ClusterGraph.Portals[edge.Portal2Id];
        Vector3 start = _mapRenderer.ConvertPosToWorld(portal1.Cluster1Entrance);
        Vector3 end = _mapRenderer.ConvertPosToWorld(portal2.Cluster1Entrance);
        // The object sits at the midpoint of start and end, with z left at 0. For example, start
        // (2,4) and end (6,8) give (4,6); the line's own points are set separately to start and
        // end.
        Vector3 position = new Vector3((start.x + end.x) / 2f, (start.y + end.y) / 2f);
        LineRenderer component =
            Object.Instantiate(debugEdge, position, Quaternion.identity, parent.transform)
                .GetComponent<LineRenderer>();
        component.positionCount = 2;
        component.SetPosition(0, start);
        component.SetPosition(1, end);
        // The chained assignment sets both widths to 0.01.
        component.startWidth = (component.endWidth = 0.01f);
    }

    public static List<string> FetchAutocompleteOptions(string command, string[] tokens)
    {
        return null;
    }

    public static bool IsAvailable()
    {
        return true;
    }

    public static bool ShowInHelpAndAutocomplete()
    {
        return true;
    }
}
