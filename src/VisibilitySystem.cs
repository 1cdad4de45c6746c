/*
 * Keeps a remembered view of the map for fog of war: Visibilities stores the last seen tiles,
 * liquids, fires and per-cell hazard flags, and pooled render decoys stand in for obstacles that
 * have dropped out of sight. UpdateVisibility is the per-update pass: it refreshes fire memory,
 * items, monsters and obstacles, snapshots tiles and liquids for every seen cell, then
 * re-evaluates hazards and redraws liquids and tiles in a square around the player. Whether a cell
 * is in view comes from MapCell.isSeen. RestoreRenderDecoys and RestoreHazardInfo rebuild this
 * state from saved data, while SetObstacleVisibilityMode and ExploreAll relax the rules for
 * showing unseen content.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public static class VisibilitySystem
    {

        public static void UpdateVisibility(
            ItemsOnFloor itemsOnFloor,
            Creatures creatures,
            MapObstacles mapObstacles,
            MapRenderer mapRenderer,
            MapGrid mapGrid,
            MapEntities mapEntities,
            FireController fireController,
            Visibilities visibilities)
        {
            UpdateFiresVisibility(visibilities, fireController, mapGrid);

            UpdateItemsVisibility(itemsOnFloor);

            UpdateCreatureVisibility(creatures);

            UpdateMapObstaclesRender(mapRenderer, mapGrid, mapObstacles, visibilities);

            // Tile and liquid snapshots cover the whole grid, while the hazard update and redraws
            // below are limited to the area around the player.
            UpdateLastVisibleTiles(visibilities, mapGrid);

            UpdateLastVisibleLiquids(visibilities, mapGrid);

            UpdateEntitiesVisibility(mapEntities);

            var x = creatures.Player.CreatureData.Position.X;
            var y = creatures.Player.CreatureData.Position.Y;
            // The square reaches two cells past the line-of-sight level. Example: player at (10,
            // 10) with LOS level 5 gives a radius of 7 and the square from (3, 3) to (17, 17); its
            // edges may fall outside the map.
            var radiusWithEnv = creatures.Player.CreatureData.GetLosLevel() + 2;

            UpdateHazardVisibilityInRect(
                x - radiusWithEnv,
                y - radiusWithEnv, 
                x + radiusWithEnv, 
                y + radiusWithEnv, 
                mapGrid, 
                visibilities);

            mapRenderer.UpdateLiquidRenderInRect(
                x - radiusWithEnv,
                y - radiusWithEnv,
                x + radiusWithEnv,
                y + radiusWithEnv);

            mapRenderer.RefreshMapTilesInRect(
                x - radiusWithEnv,
                y - radiusWithEnv,
                x + radiusWithEnv,
                y + radiusWithEnv);
        }

        /// <summary>
        /// Redraws liquids and tiles over the full grid, from (0, 0) to the grid's maximum width
        /// and height, regardless of where the player is.
        /// </summary>
        public static void UpdateAllMap(MapRenderer mapRenderer, MapGrid mapGrid)
        {
            mapRenderer.UpdateLiquidRenderInRect(0, 0, mapGrid.MaxWidth, mapGrid.MaxHeight);
            mapRenderer.RefreshMapTilesInRect(0, 0, mapGrid.MaxWidth, mapGrid.MaxHeight);
        }

        /// <summary>
        /// Copies the tile and tileset indices of each seen cell into TileInfos; unseen cells keep
        /// whatever was stored when they were last seen, and allowNotSeen copies every existing
        /// cell.
        /// </summary>
        public static void UpdateLastVisibleTiles(Visibilities visibilities, MapGrid mapGrid, bool allowNotSeen = false)
        {
            for (int i = 0; i < mapGrid.MaxWidth; i++)
            {
                for (int j = 0; j < mapGrid.MaxHeight; j++)
                {
                    var cell = mapGrid.GetCell(i, j);
                    if (cell == null)
                        continue;

                    if (cell.isSeen 
                        || allowNotSeen)
                    {
                        visibilities.TileInfos[i, j] = new CellTileInfo()
                        {
                            Tile1TileIndex = cell.Tile1TileIndex,
                            Tile2TileIndex = cell.Tile2TileIndex,
                            Tile1TilesetIndex = cell.Tile1TilesetIndex,
                            Tile2TilesetIndex = cell.Tile2TilesetIndex
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Same snapshot rule as for tiles, applied to the cell's liquid type and liquid decal
        /// tile.
        /// </summary>
        public static void UpdateLastVisibleLiquids(Visibilities visibilities, MapGrid mapGrid, bool allowNotSeen = false)
        {
            for (int i = 0; i < mapGrid.MaxWidth; i++)
            {
                for (int j = 0; j < mapGrid.MaxHeight; j++)
                {
                    MapCell cell = mapGrid.GetCell(i, j);
                    if (cell == null)
                        continue;

                    if (cell.isSeen
                        || allowNotSeen)
                    {
                        visibilities.LiquidInfos[i, j] = new CellLiquidInfo()
                        {
                            LiquidType = cell.LiquidType,
                            LiquidDecalsTileId = cell.LiquidDecalsTileId
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Each floor item decides its own visibility in RefreshVisibility.
        /// </summary>
        public static void UpdateItemsVisibility(ItemsOnFloor itemsOnFloor)
        {
            for (int i = 0; i < itemsOnFloor.Values.Count; i++) 
            {
                itemsOnFloor.Values[i].RefreshVisibility();
            }
        }

        public static void UpdateCreatureVisibility(Creatures creatures)
        {
            // Every entry of Monsters is treated as a Monster to reach its UpdateVisibility.
            foreach (Creature creature in creatures.Monsters)
            {
                (creature as Monster).UpdateVisibility();
            }
        }

        public static void UpdateEntitiesVisibility(MapEntities mapEntities)
        {
            foreach (var kv in mapEntities.Values) 
            { 
                kv.UpdateVisibility();
            }
        }

        /// <summary>
        /// Keeps FireInfos as remembered fires: for cells in view it mirrors the fires burning now,
        /// while entries in unseen cells stay as they were. A null list turns fire memory off.
        /// </summary>
        public static void UpdateFiresVisibility(Visibilities visibilities, FireController fireController, MapGrid mapGrid)
        {
            if (visibilities.FireInfos == null)
                return;
            #region TryRemove
            // Walks backwards so RemoveAt does not shift entries still to be visited. Entries in
            // seen cells are dropped, as are those whose cell no longer exists, and the loop below
            // re-adds any fire still burning in a seen cell; a fire that went out in view
            // therefore vanishes from memory.
            for (int i = visibilities.FireInfos.Count - 1; i >= 0 ; i--)
            {
                var pos = visibilities.FireInfos[i].pos;
                var cell = mapGrid.GetCell(pos);

                if (cell == null || cell.isSeen)
                {
                    visibilities.FireInfos.RemoveAt(i);
                }
            }
            #endregion
            foreach (var fire in fireController.FireInCells)
            {
                var cell = mapGrid.GetCell(fire.pos);
                if (cell == null)
                    continue;

                if (cell.isSeen)
                {
                    visibilities.FireInfos.Add(CellFireInfo.FromCell(fire));
                }
            }
        }

        public static void UpdateMapObstaclesRender(
            MapRenderer mapRenderer,
            MapGrid mapGrid,
            MapObstacles mapObstacles,
            Visibilities visibilities,
            bool allowNotSeen = false)
        {
            // Decoys for obstacles leaving sight are created first, then decoys whose obstacle is
            // gone or now ignored are returned to their pools.
            ManageObstacleDecoys(mapRenderer, mapGrid, mapObstacles, visibilities, allowNotSeen);
            RemoveDeadDecoys(mapRenderer, mapGrid, mapObstacles, visibilities, allowNotSeen);
        }

        public static void ManageObstacleDecoys(
            MapRenderer mapRenderer,
            MapGrid mapGrid,
            MapObstacles mapObstacles,
            Visibilities visibilities,
            bool allowNotSeen = false)
        {
            foreach (MapObstacle obstacle in mapObstacles.Obstacles)
            {
                if (!obstacle.IgnoreVisibilitySystem)
                {
                    // An obstacle counts as seen when any occupied cell or its position cell is
                    // seen; allowNotSeen treats every obstacle as seen.
                    bool isSeen = false;

                    if (allowNotSeen)
                        isSeen = true;
                    else
                    {
                        foreach (var cellPos in obstacle.OccupiedCells)
                        {
                            if (mapGrid.GetCell(cellPos).isSeen)
                            {
                                isSeen = true;
                                break;
                            }
                        }
                        if (!isSeen)
                        {
                            MapCell cell2 = mapGrid.GetCell(obstacle.Position);
                            isSeen |= cell2.isSeen;
                        }
                    }

                    // This method only ever sets WasExplored to true, never back, so once an
                    // obstacle has been seen the check below no longer hides it outright.
                    if (isSeen)
                        obstacle.WasExplored = true;

                    // Obstacles never seen are hidden and get no decoy.
                    if (!obstacle.WasExplored)
                    {
                        obstacle.SetRendering(false);
                        continue;
                    }

                    if (!isSeen && !visibilities.AllowNotSeenObstacles)
                    {
                        // A decoy is made only while the obstacle is still rendering with a sprite
                        // renderer, so it copies the obstacle's last drawn look; on later updates
                        // the obstacle is already hidden, and the ContainsKey check also prevents
                        // a second decoy.
                        if (!visibilities.IdToDecoy.ContainsKey(obstacle.UniqueId)
                            && obstacle.IsRendering
                            && obstacle.spRenderer != null)
                        {
                            var decoy = GetRenderDecoy(obstacle, mapRenderer);
                            decoy.Initialize(obstacle);

                            visibilities.IdToDecoy.Add(obstacle.UniqueId, decoy);
                        }
                        obstacle.SetRendering(false);
                    }
                    else
                    {

                        // In view, or with AllowNotSeenObstacles set, the live obstacle is drawn
                        // and any decoy standing in for it is released.
                        if (!obstacle.IsRendering)
                        {
                            obstacle.SetRendering(true);
                        }
                        if (visibilities.IdToDecoy.TryGetValue(obstacle.UniqueId, out var renderDecoy))
                        {
                            //If we have a decoy, put it back into its pool.
                            PutRenderDecoy(renderDecoy, mapRenderer);
                            visibilities.IdToDecoy.Remove(obstacle.UniqueId);
                        }
                    }
                }
            }
        }
        public static void RemoveDeadDecoys(
            MapRenderer mapRenderer,
            MapGrid mapGrid,
            MapObstacles mapObstacles,
            Visibilities visibilities,
            bool allowNotSeen = false)
        {
            // Ids to drop are gathered in a pooled list because entries cannot be removed from
            // IdToDecoy while it is being enumerated; the list goes back to the pool at the end.
            var listPool = CollectionPool<List<int>, int>.Get();

            foreach (var kv in visibilities.IdToDecoy) 
            {
                var id = kv.Key;
                var decoy = kv.Value;
                var obstacle = mapObstacles.Get(id);
                if (obstacle == null)
                {
                    //The decoy's obstacle is destroyed.

                    bool isSeen = false;

                    if (allowNotSeen)
                        isSeen = true;
                    else
                    {
                        // The decoy's own cells are used because the obstacle no longer exists;
                        // the remembered obstacle stays on screen until one of those cells is
                        // seen.
                        foreach (var cellPos in decoy.OccupiedCells)
                        {
                            if (mapGrid.GetCell(cellPos).isSeen)
                            {
                                isSeen = true;
                                break;
                            }
                        }
                    }
                    //If the player sees it, or we don't care about it, put the decoy back into its pool.
                    if (isSeen || visibilities.AllowNotSeenObstacles)
                    {
                        PutRenderDecoy(decoy, mapRenderer);
                        listPool.Add(id);
                    }
                }
                else if (obstacle.IgnoreVisibilitySystem)
                {
                    //Something else hid the decoy.
                    PutRenderDecoy(decoy, mapRenderer);
                    listPool.Add(id);
                }
            }
            for (int i = 0; i < listPool.Count; i++)
            {
                visibilities.IdToDecoy.Remove(listPool[i]);
            }
            CollectionPool<List<int>, int>.Release(listPool);
        }

        /// <summary>
        /// Rebuilds IdToDecoy from the JSON in DecoysInfo, which holds four arrays keyed Sprite,
        /// HorDoor, VertDoor and Corpse; each array's entries are taken from the matching pool so
        /// PutRenderDecoy can later return them to the same one. A null DecoysInfo leaves the
        /// current decoys untouched.
        /// </summary>
        public static void RestoreRenderDecoys(
            MapObstacles mapObstacles,
            MapRenderer mapRenderer,
            Visibilities visibilities)
        {
            if(visibilities.DecoysInfo == null)
                return;
            //This needs to be done in two stages, so the dictionary isn't reset before obstacles are loaded.
            var decoyInfo = visibilities.DecoysInfo;
            var spriteInfo = decoyInfo["Sprite"].AsArray;
            var horDoorInfo = decoyInfo["HorDoor"].AsArray;
            var vertDoorInfo = decoyInfo["VertDoor"].AsArray;
            var corpseInfo = decoyInfo["Corpse"].AsArray;
            // The dictionary is replaced rather than cleared; decoys it held before are not put
            // back into their pools here.
            visibilities.IdToDecoy = new Dictionary<int, RenderDecoy>();
            foreach (var info in spriteInfo.Children)
            {
                var spriteDecoy = mapRenderer.SpriteDecoyPool.Take().GetComponent<RenderDecoy>();
                spriteDecoy.OnManualLoad(info);
                if (visibilities.IdToDecoy.ContainsKey(spriteDecoy.UniqueId))
                {
                    Debug.LogError("Tried to restore a duplicate obstacle!");
                }
                visibilities.IdToDecoy.Add(spriteDecoy.UniqueId, spriteDecoy);
            }

            foreach (var info in horDoorInfo.Children)
            {
                var spriteDecoy = mapRenderer.HorizontalDecoyPool.Take().GetComponent<RenderDecoy>();
                spriteDecoy.OnManualLoad(info);
                if (visibilities.IdToDecoy.ContainsKey(spriteDecoy.UniqueId))
                {
                    Debug.LogError("Tried to restore a duplicate obstacle!");
                }
                visibilities.IdToDecoy.Add(spriteDecoy.UniqueId, spriteDecoy);
            }

            foreach (var info in vertDoorInfo.Children)
            {
                var spriteDecoy = mapRenderer.VerticalDecoyPool.Take().GetComponent<RenderDecoy>();
                spriteDecoy.OnManualLoad(info);
                if (visibilities.IdToDecoy.ContainsKey(spriteDecoy.UniqueId))
                {
                    Debug.LogError("Tried to restore a duplicate obstacle!");
                }
                visibilities.IdToDecoy.Add(spriteDecoy.UniqueId, spriteDecoy);
            }

            foreach (var info in corpseInfo.Children)
            {
                var spriteDecoy = mapRenderer.CorpseDecoyPool.Take().GetComponent<RenderDecoy>();
                spriteDecoy.OnManualLoad(info);
                if (visibilities.IdToDecoy.ContainsKey(spriteDecoy.UniqueId))
                {
                    Debug.LogError("Tried to restore a duplicate obstacle!");
                }
                visibilities.IdToDecoy.Add(spriteDecoy.UniqueId, spriteDecoy);
            }

            // Each decoy takes its visuals from the live obstacle with the same id or, when that
            // obstacle no longer exists, from the factory prefab named by ObjName; if neither is
            // found the error is logged and the decoy keeps only what OnManualLoad set.
            foreach (var kv in visibilities.IdToDecoy) 
            {
                var decoy = kv.Value;
                var obstacle = mapObstacles.Get(decoy.UniqueId);

                if (obstacle == null)
                {
                    obstacle = MapObstacleFactory.Instance.GetObstaclePrefab(decoy.ObjName);
                    if (obstacle == null)
                    {
                        Debug.LogError("Couldn't restore prefab!");
                        continue;
                    }
                } 
                decoy.UpdateVisuals(obstacle, onRestore: true);
            }
        }

        /// <summary>
        /// Writes the saved hazard flags back into every existing cell, the reverse of the snapshot
        /// taken in UpdateHazardVisibilityInRect.
        /// </summary>
        public static void RestoreHazardInfo(Visibilities visibilities, MapGrid mapGrid)
        {
            for (int i = 0; i < mapGrid.MaxWidth; i++)
            {
                for (int j = 0; j < mapGrid.MaxHeight; j++)
                {
                    var cell = mapGrid.GetCell(i, j);
                    if (cell == null)
                        continue;

                    cell.SetVisibleHazardMap(visibilities.HazardInfos[i, j]);
                }
            }
        }

        public static void SetObstacleVisibilityMode(
            bool allowNotSeen,
            Visibilities visibilities,
            MapGrid mapGrid,
            MapObstacles mapObstacles,
            MapRenderer mapRenderer)
        {
            // The flag is stored on Visibilities rather than passed on, so ManageObstacleDecoys
            // reads it as AllowNotSeenObstacles while the update's own allowNotSeen stays false.
            visibilities.AllowNotSeenObstacles = allowNotSeen;
            UpdateMapObstaclesRender(mapRenderer, mapGrid, mapObstacles, visibilities);
        }

        /// <summary>
        /// Treats the single cell as a one-by-one rectangle.
        /// </summary>
        public static void UpdateHazardVisibility(int x, int y, MapGrid mapGrid, Visibilities visibilities)
        {
            UpdateHazardVisibilityInRect(x,y,x,y, mapGrid, visibilities);
        }

        /// <summary>
        /// Both ends are inclusive, so (2, 2) to (4, 4) visits nine cells; cells for which GetCell
        /// returns null are skipped.
        /// </summary>
        public static void UpdateHazardVisibilityInRect(int startX, int startY, int endX, int endY, MapGrid mapGrid, Visibilities visibilities)
        {
            for (int i = startX; i <= endX; i++)
            {
                for (int j = startY; j <= endY; j++)
                {
                    var cell = mapGrid.GetCell(i, j);
                    if (cell == null)
                        continue;

                    // Hazards are recomputed for every cell in range, seen or not, but only seen
                    // cells update the stored snapshot.
                    cell.UpdateHazardsVisibility();
                    if (cell.isSeen)
                    {
                        // The flags are copied into a new array so later changes to the cell's
                        // VisibleHazardMap do not alter the remembered state.
                        var arr = new bool[cell.VisibleHazardMap.Length];
                        System.Array.Copy(cell.VisibleHazardMap, arr, arr.Length);
                        visibilities.HazardInfos[i, j] = arr;
                    }
                } 
            }
        }

        public static bool IsVisible(MapGrid mapGrid, MapRenderer mapRenderer, Vector3 position)
        {
            // The offset from the cell center is not used; a position with no cell counts as not
            // visible.
            mapRenderer.ConvertWorldPosToCell(position, out CellPosition cellPos, out CellPosition offsetFromCellCenter);
            MapCell cell = mapGrid.GetCell(cellPos);
            return cell != null && cell.isSeen;
        }

        /// <summary>
        /// Marks obstacles explored without touching their rendering; ManageObstacleDecoys later
        /// shows them when in view or when AllowNotSeenObstacles is set. Obstacles that ignore the
        /// visibility system are left as they are.
        /// </summary>
        public static void ExploreAll(MapObstacles mapObstacles, ItemsOnFloor itemsOnFloor)
        {
            foreach (var mapObstacle in mapObstacles.Obstacles)
            {
                if (!mapObstacle.IgnoreVisibilitySystem)
                    mapObstacle.WasExplored = true;
            }

            foreach (var item in itemsOnFloor.Values)
            {
                item.ManualExplore();
            }
        }

        /// <summary>
        /// Picks the pool by obstacle kind: a door takes precedence over corpse storage, and
        /// anything else gets a plain sprite decoy.
        /// </summary>
        private static RenderDecoy GetRenderDecoy(MapObstacle mapObstacle, MapRenderer mapRenderer)
        {
            if (mapObstacle.Door != null)
            {
                if (mapObstacle.Door.DoorOrientation == Door.Orientation.Horizontal)
                    return mapRenderer.HorizontalDecoyPool.Take().GetComponent<RenderDecoy>();
                else
                    return mapRenderer.VerticalDecoyPool.Take().GetComponent<RenderDecoy>();
            }
            else if (mapObstacle.CorpseStorage != null)
            {
                return mapRenderer.CorpseDecoyPool.Take().GetComponent<RenderDecoy>();
            }
            return mapRenderer.SpriteDecoyPool.Take().GetComponent<RenderDecoy>();
        }

        /// <summary>
        /// Must mirror GetRenderDecoy so each decoy goes back to the pool it came from; door decoys
        /// choose by their own stored orientation. A decoy of any other type is logged and not
        /// pooled.
        /// </summary>
        private static void PutRenderDecoy(RenderDecoy decoy, MapRenderer mapRenderer)
        {
            if (decoy is SpriteDecoy)
                mapRenderer.SpriteDecoyPool.Put(decoy.gameObject);
            else if (decoy is DoorDecoy dDecoy)
            {
                if (dDecoy.Orientation == Door.Orientation.Horizontal)
                    mapRenderer.HorizontalDecoyPool.Put(decoy.gameObject);
                else
                    mapRenderer.VerticalDecoyPool.Put(decoy.gameObject);
            }
            else if (decoy is CorpseDecoy)
            {
                mapRenderer.CorpseDecoyPool.Put(decoy.gameObject);
            }
            else
                Debug.LogError("Couldn't put decoy in pool!");
        }
    }
}
