/*
 * Static map-editing operations that keep three things in step: map grid cells, map metadata for
 * placed things, and the live editor view lists. Placing an obstacle, light or trigger creates a
 * view and stores metadata under a new unique id. It then snaps the cell and sub-cell offset under
 * the mouse and writes them to both. The overloads that take metadata rebuild views without adding
 * metadata. The clear and remove methods undo placements per cell, or for the object under the
 * cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;

#nullable enable

namespace MELLAFEN
{
    public static class DrawSystem
    {
        /// <summary>
        /// Resets the whole map to a walled room in three passes over every cell: clear everything,
        /// lay surface, then draw corner walls on the border.
        /// </summary>
        public static void FillMapWithRoom(MapGrid mapGrid, MapRenderer mapRenderer, MapMetadata mapMetadata, EditorObstacles mapObstacles, EditorCreatures creatures, EditorItemsOnFloor itemsOnFloor, Brushes brushes)
        {
            // One position value is reused by all loops; only its X and Y are overwritten before
            // each call.
            CellPosition cell = new CellPosition(-1, -1);
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    cell.X = x;
                    cell.Y = y;
                    DrawClearBrush(mapGrid,mapRenderer,mapMetadata,mapObstacles,creatures,itemsOnFloor, cell, ClearBrushType.All);
                }
            }
            
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                for (int y = 0; y < mapGrid.MaxHeight; y++)
                {
                    cell.X = x;
                    cell.Y = y;
                    // Every cell gets surface first; the wall pass then draws over border cells
                    // only.
                    brushes.SurfaceBrush.Draw(mapGrid, cell);
                }
            }
            
            for (int x = 0; x < mapGrid.MaxWidth; x++)
            {
                // Each column is walked from the highest y down to zero.
                for (int y = mapGrid.MaxHeight - 1; y >= 0 ; y--)
                {
                    // Border cells are the first and last column, the first row and the two
                    // highest rows. For a 10x8 grid these are cells with x 0 or 9, or with y 0, 6
                    // or 7.
                    if (x == 0 || y == 0 || x == mapGrid.MaxWidth-1 || y == mapGrid.MaxHeight-1 || y == mapGrid.MaxHeight-2)
                    {
                        cell.X = x;
                        cell.Y = y;
                        brushes.CornerWallBrush.Draw(mapGrid, cell);
                        // After each wall is drawn, facade walls next to it are checked against
                        // it.
                        brushes.CornerWallBrush.CheckNeighbourFacadeWalls(mapGrid, cell);
                    }
                }
            }
        }
        
        /// <summary>
        /// Places a new obstacle from the palette. The view is created at the given cell and its
        /// metadata takes the next unique id. The final position then comes from the mouse, snapped
        /// as the obstacle's snap components ask.
        /// </summary>
        public static void DrawObstacleBrush(MapMetadata mapMetadata, MapRenderer mapRenderer, EditorObstacles obstacles,string objId, CellPosition cellPosition)
        {
            var mapObstacle = SingletonMonoBehaviour<EditorViewsFactory>.Instance.CreateObstacle(objId, cellPosition, default);
            // Returns before any metadata is made, so a failed creation uses no unique id.
            if (mapObstacle == null)
            {
                return;
            }
            
            var metadata = new MapObjectMetadata
            {
                UniqueId = mapMetadata.GetNextObjIdAndIncreaseCounter(),
                ObstacleName = objId,
                Pos = cellPosition,
            };
            // The view and its metadata share one unique id; repositioning and removal find the
            // metadata through the view's id.
            mapObstacle.UniqueId = metadata.UniqueId;
            mapMetadata.AddObject(metadata);
            
            Vector3 mousePosition = mapRenderer.Camera.ScreenToWorldPoint(Input.mousePosition);
            // The cell under the mouse and the offset inside it are read here, and these, not the
            // passed cell position, become the stored position.
            mapRenderer.ConvertWorldPosToCell(mousePosition,out CellPosition cell, out CellPosition offset);
            
            obstacles.Obstacles.Add(mapObstacle);
            if (mapObstacle.gameObject.GetComponentInChildren<SnapToCenter>() != null)
            {
                // Centre-snapped obstacles drop the sub-cell offset.
                offset = CellPosition.Zero;
            }
            else if (mapObstacle.gameObject.GetComponentInChildren<SnapToEdge>() != null)
            {
                // With offset (15, 10), Y lies in 8..19 and X is past 13, so the cell moves one X
                // to the right and the offset becomes (0, 13). With (5, 22), Y is outside that
                // range and past 13, so the cell Y grows by one and the offset becomes (13, 0).
                // With (5, 3), only the offset changes, to (13, 0).
                if (offset.Y > 7 && offset.Y < 20)
                {
                    if (offset.X > 13)
                    {
                        cell.X++;
                    }
                    offset.X = 0;
                    offset.Y = 13;
                }
                else
                {
                    if (offset.Y > 13)
                    {
                        cell.Y++;
                    }
                    offset.Y = 0;
                    offset.X = 13;
                }
            }
            RefreshObstaclePosition(mapMetadata, mapObstacle, cell, offset);
        }
        
        /// <summary>
        /// Same flow as the obstacle brush, but it stores trigger metadata taken from the prefab
        /// and supports only centre snapping.
        /// </summary>
        public static void DrawTriggerBrush(MapMetadata mapMetadata, MapRenderer mapRenderer, EditorObstacles obstacles,string objId, CellPosition cellPosition)
        {
            var mapObstacle = SingletonMonoBehaviour<EditorViewsFactory>.Instance.CreateObstacle(objId, cellPosition, default);
            if (mapObstacle == null)
            {
                return;
            }
            obstacles.Obstacles.Add(mapObstacle);
            // The prefab must contain a TriggerCell, because its radius and trigger id are read
            // straight into the new metadata.
            var trigger = mapObstacle.GetComponentInChildren<TriggerCell>();
            var metadata = new MapTriggerMetadata()
            {
                UniqueId = mapMetadata.GetNextObjIdAndIncreaseCounter(),
                ObstacleName = objId,
                Pos = cellPosition,
                radius = trigger.radius,
                triggerId = trigger.triggerId
            };
            mapObstacle.UniqueId = metadata.UniqueId;
            mapMetadata.AddTrigger(metadata);
            
            Vector3 mousePosition = mapRenderer.Camera.ScreenToWorldPoint(Input.mousePosition);
            mapRenderer.ConvertWorldPosToCell(mousePosition, out CellPosition cell, out CellPosition offset);
            
            if (mapObstacle.gameObject.GetComponentInChildren<SnapToCenter>() != null)
            {
                offset = CellPosition.Zero;
            }
            RefreshObstaclePosition(mapMetadata, mapObstacle, cell, offset);
        }
        
        /// <summary>
        /// Same flow for lights: the prefab's Light2D settings are copied into light metadata, and
        /// only centre snapping applies.
        /// </summary>
        public static void DrawLightBrush(MapMetadata mapMetadata, MapRenderer mapRenderer, EditorObstacles obstacles,string objId, CellPosition cellPosition)
        {
            var mapObstacle = SingletonMonoBehaviour<EditorViewsFactory>.Instance.CreateObstacle(objId, cellPosition, default);
            if (mapObstacle == null)
            {
                return;
            }
            obstacles.Obstacles.Add(mapObstacle);
            // The prefab must carry a Light2D, because its fields are read straight into the
            // metadata.
            var light = mapObstacle.GetComponentInChildren<Light2D>();
            var metadata = new MapLightMetadata(){
                UniqueId = mapMetadata.GetNextObjIdAndIncreaseCounter(),
                ObstacleName = objId, 
                Pos = cellPosition, 
                lightType = light.lightType,
                intensity = light.intensity,
                distance = LightMapComp.GetRadiusByRawValue(light.pointLightOuterRadius),
                color = light.color,
            };
            mapObstacle.UniqueId = metadata.UniqueId;
            mapMetadata.AddLight(metadata);
            
            Vector3 mousePosition = mapRenderer.Camera.ScreenToWorldPoint(Input.mousePosition);
            mapRenderer.ConvertWorldPosToCell(mousePosition, out CellPosition cell, out CellPosition offset);
            
            if (mapObstacle.gameObject.GetComponentInChildren<SnapToCenter>() != null)
            {
                offset = CellPosition.Zero;
            }
            RefreshObstaclePosition(mapMetadata, mapObstacle, cell, offset);
        }

        /// <summary>
        /// Rebuilds an obstacle view from saved metadata, reusing its position, offset and unique
        /// id without adding metadata.
        /// </summary>
        public static void DrawObstacleBrush(MapObjectMetadata objMetadata,EditorObstacles obstacles)
        {
            var mapObstacle = SingletonMonoBehaviour<EditorViewsFactory>.Instance.CreateObstacle(objMetadata.ObstacleName, objMetadata.Pos, objMetadata.Offset);
            if (mapObstacle == null)
            {
                return;
            }
            obstacles.Obstacles.Add(mapObstacle);
            mapObstacle.UniqueId = objMetadata.UniqueId;
            mapObstacle.RefreshVisual();
        }
        /// <summary>
        /// Rebuilds a light view from saved metadata and writes the stored settings back onto its
        /// Light2D.
        /// </summary>
        public static void DrawLightBrush(MapLightMetadata objMetadata,EditorObstacles obstacles)
        {
            var mapObstacle = SingletonMonoBehaviour<EditorViewsFactory>.Instance.CreateObstacle(objMetadata.ObstacleName, objMetadata.Pos, objMetadata.Offset);
            var light = mapObstacle.GetComponentInChildren<Light2D>();
            
            obstacles.Obstacles.Add(mapObstacle);
            mapObstacle.UniqueId = objMetadata.UniqueId;
            
            light.lightType = objMetadata.lightType;
            light.intensity = objMetadata.intensity;
            // The inner radius is one distance step below the outer one: a stored distance of 5
            // gives inner GetRadius(4) and outer GetRadius(5).
            light.pointLightInnerRadius = LightMapComp.GetRadius(objMetadata.distance-1);
            light.pointLightOuterRadius = LightMapComp.GetRadius(objMetadata.distance);
            // Shadow intensity is not kept in metadata and is set to 0.7 on every rebuild.
            light.shadowIntensity = 0.7f;
            light.color = objMetadata.color;
            mapObstacle.RefreshVisual();
        }
        
        /// <summary>
        /// Rebuilds a trigger view and writes the saved radius and trigger id onto its TriggerCell.
        /// </summary>
        public static void DrawTriggerBrush(MapTriggerMetadata objMetadata,EditorObstacles obstacles)
        {
            var mapObstacle = SingletonMonoBehaviour<EditorViewsFactory>.Instance.CreateObstacle(objMetadata.ObstacleName, objMetadata.Pos, objMetadata.Offset);
            var trigger = mapObstacle.GetComponentInChildren<TriggerCell>();
            
            obstacles.Obstacles.Add(mapObstacle);
            mapObstacle.UniqueId = objMetadata.UniqueId;
            
            trigger.radius = objMetadata.radius;
            trigger.triggerId = objMetadata.triggerId;
            
            mapObstacle.RefreshVisual();
        }

        /// <summary>
        /// Adds a level entry or exit at a cell, using the panel's current spawn or exit selection
        /// as its number. Cells outside the grid are ignored.
        /// </summary>
        public static void DrawSysBrush(MapGrid mapGrid, MapMetadata mapMetadata, ToolsPanel toolsPanel, SysBrushType sysBrush, CellPosition cellPosition)
        {
            var mapCell = mapGrid.GetCell(cellPosition);
            if (mapCell == null)
            {
                return;
            }
            
            switch (sysBrush)
            {
                case SysBrushType.Spawn:
                {
                    // Both cases check IsSpawnOccupied, so an exit is refused wherever that check
                    // reports the cell taken, just as a spawn is.
                    if (!mapMetadata.IsSpawnOccupied(cellPosition))
                    {
                        mapMetadata.AddLevelEntry((int) toolsPanel.CurrentSpawnBrush,cellPosition.X, cellPosition.Y);
                    }
                }
                    break;
                case SysBrushType.Exit:
                {
                    if (!mapMetadata.IsSpawnOccupied(cellPosition))
                    {
                        mapMetadata.AddLevelExit((int)toolsPanel.CurrentExitBrush, cellPosition.X,cellPosition.Y);
                    }
                }
                    break;
            }
        } 
        
        /// <summary>
        /// Writes the environment index straight onto the cell, so the position must be inside the
        /// grid.
        /// </summary>
        public static void DrawEnvironmentBrush(MapGrid mapGrid, byte brushType, CellPosition cellPosition)
        {
            mapGrid.GetCell(cellPosition).environmentIndex = brushType;
        }

        /// <summary>
        /// Clears the part of one cell chosen by clearType; cells outside the grid are ignored.
        /// </summary>
        public static void DrawClearBrush(MapGrid mapGrid, MapRenderer mapRenderer, MapMetadata mapMetadata,EditorObstacles mapObstacles, EditorCreatures creatures, EditorItemsOnFloor itemsOnFloor,
            CellPosition cellPosition, ClearBrushType clearType)
        {
            var mapCell = mapGrid.GetCell(cellPosition);
            if (mapCell == null)
            {
                return;
            }
            switch (clearType)
            {
                case ClearBrushType.All:
                {
                    // All resets type and environment and sets tile index 255 with tileset 0 on
                    // layers 1 and 2. It also removes the monster, the items, the spawn and
                    // whatever object the cursor is over.
                    mapCell.Type = MapCellType.None;
                    mapCell.environmentIndex = 0;
                    mapCell.SetTileIndex(1, 255);
                    mapCell.SetTilesetId(1, 0);
                    mapCell.SetTileIndex(2, 255);
                    mapCell.SetTilesetId(2, 0);
                    RemoveMonster(mapMetadata, creatures, cellPosition);
                    RemoveItem(mapMetadata, itemsOnFloor, cellPosition);
                    RemoveMapObjectUnderCursor(mapMetadata, mapRenderer,mapObstacles);
                    mapMetadata.RemoveSpawn(cellPosition);
                    break;
                }
                case ClearBrushType.Sys:
                {
                    mapMetadata.RemoveSpawn(cellPosition);
                }
                    break;
                case ClearBrushType.Monster:
                {
                    RemoveMonster(mapMetadata, creatures, cellPosition);
                }
                    break;
                case ClearBrushType.Object:
                {
                    RemoveMapObjectUnderCursor(mapMetadata, mapRenderer, mapObstacles);
                }
                    break;
                case ClearBrushType.Item:
                {
                    RemoveItem(mapMetadata, itemsOnFloor, cellPosition);
                }
                    break;
                case ClearBrushType.Decals:
                {
                    // Decals is the only case that resets liquid data; All leaves it as it is.
                    mapCell.LiquidDecalsTileId = byte.MaxValue;
                    mapCell.LiquidLevel = 0;
                    mapCell.LiquidType = LiquidType.Red;
                }
                    break;
            }
        }
        
        /// <summary>
        /// Places at most one monster per cell, and only on a floor surface cell with a known mob
        /// class id. With addToMetadata false, only the view is created.
        /// </summary>
        public static void DrawMonsterBrush(MapGrid mapGrid, MapMetadata mapMetadata, EditorCreatures creatures, string monsterId, CellPosition cellPosition, bool addToMetadata = true)
        {
            // A monster view already at this cell stops placement before anything is created.
            foreach (var monster in creatures.Monsters)
            {
                if (monster.pos.Equals(cellPosition))
                {
                    return;
                }
            }
            
            var mapCell = mapGrid.GetCell(cellPosition);
            if (mapCell == null || !mapCell.IsFloorSurfaceType)
            {
                return;
            }
            
            MobClassRecord? record = Data.MobClasses.GetRecord(monsterId);
            if (record == null) 
            {
                Debug.LogError($"Failed to retrieve MobClass record for monsterId '{monsterId}'. Check if the ID is valid and exists in the data.");
                return;
            }
            var creatureEditorView = SingletonMonoBehaviour<EditorViewsFactory>.Instance.Create(record,cellPosition);
            creatures.Monsters.Add(creatureEditorView);
            if (addToMetadata)
            {
                mapMetadata.AddMonster(monsterId,cellPosition.X,cellPosition.Y);
            }
        }

        /// <summary>
        /// Items stack on a cell. An empty cell gets a new view, while an occupied one has the id
        /// added to its existing view's list; either way the view is refreshed.
        /// </summary>
        public static void DrawItemBrush(MapMetadata mapMetadata, EditorItemsOnFloor itemsOnFloor,string itemId, CellPosition cellPosition, bool addToMetadata = true)
        {
            // When requested, the item is added to metadata before any view work.
            if (addToMetadata)
            {
                mapMetadata.AddItem(itemId, cellPosition.X, cellPosition.Y);
            }
            var itemEditorView = itemsOnFloor.GetItem(cellPosition);
            if (itemEditorView == null)
            {
                itemEditorView = SingletonMonoBehaviour<EditorViewsFactory>.Instance.Create(itemId, cellPosition);
                itemsOnFloor.Items.Add(itemEditorView);
            }
            else
            {
                itemEditorView.Items.Add(itemId);
            }
            itemEditorView.Refresh();
        }
        /// <summary>
        /// Removes the monster metadata first, then the first view found at the cell.
        /// </summary>
        public static void RemoveMonster(MapMetadata mapMetadata,EditorCreatures creatures, CellPosition cellPosition)
        {
            mapMetadata.RemoveMonster(cellPosition.X, cellPosition.Y);
            foreach (var monster in creatures.Monsters)
            {
                if (monster.pos.Equals(cellPosition))
                {
                    creatures.Monsters.Remove(monster);
                    SingletonMonoBehaviour<EditorViewsFactory>.Instance.Kill(monster);
                    // Returning straight after Remove keeps the foreach from going on over a list
                    // that was just changed, which would throw.
                    return;
                }
            }
        }
        public static void RemoveItem(MapMetadata mapMetadata, EditorItemsOnFloor itemsOnFloor,  CellPosition cellPosition)
        {
            mapMetadata.RemoveItem(cellPosition.X, cellPosition.Y);
            itemsOnFloor.Remove(cellPosition);
        }
        /// <summary>
        /// Removes the object under the mouse, not at a given cell. The renderer's raycast gives a
        /// view, and its unique id finds the listed view, which is destroyed. The components on
        /// that view then choose which metadata list loses the id.
        /// </summary>
        public static void RemoveMapObjectUnderCursor(MapMetadata mapMetadata, MapRenderer mapRenderer, EditorObstacles mapObstacles)
        {
            var selectedObject = mapRenderer.RaycastMapObject();

            if (selectedObject == null)
            {
                return;
            }
            var uId = selectedObject.UniqueId;
            var go = mapObstacles.Get(uId);
            
            mapObstacles.Remove(go);
            // Components are read after Remove; Unity delays Destroy until the end of the frame,
            // so the object can still be inspected.
            var light = go.GetComponentInChildren<LightMapComp>();
            var trigger = go.GetComponentInChildren<TriggerCell>();
            // When both a light and a trigger are present, the light decides; with neither, it is
            // a plain object.
            if (light == null && trigger == null)
            {
                mapMetadata.RemoveObject(uId);
            }
            else if (light != null)
            {
                mapMetadata.RemoveLight(uId);
            }
            else
            {
                mapMetadata.RemoveTrigger(uId);
            }
        }
        /// <summary>
        /// Finds the obstacle's metadata by the same component test as removal, writes the cell and
        /// offset into it, then moves and redraws the view.
        /// </summary>
        public static void RefreshObstaclePosition(MapMetadata mapMetadata, ObstacleEditorView mapObstacle, CellPosition cell, CellPosition offset)
        {
            MapObjectMetadata? metadata = null;
            var light = mapObstacle.GetComponentInChildren<LightMapComp>();
            var trigger = mapObstacle.GetComponentInChildren<TriggerCell>();
            if (light == null && trigger == null)
            {
                metadata = mapMetadata.GetObjMetadata(mapObstacle.UniqueId);
            }
            else if (light != null)
            {
                metadata = mapMetadata.GetLightMetadata(mapObstacle.UniqueId);
            }
            else
            {
                metadata = mapMetadata.GetTriggerMetadata(mapObstacle.UniqueId);
            }
            
            // Metadata must already exist under the view's unique id; the draw methods add it
            // before calling this.
            metadata!.Pos = cell;
            metadata.Offset = offset;
            
            mapObstacle.InitializePosition(cell,offset);
            mapObstacle.RefreshVisual();
        }
    }
}
