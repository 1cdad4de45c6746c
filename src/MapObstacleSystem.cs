/*
 * Spawns and removes map obstacles: level obstacles, lights and triggers from map metadata,
 * corpses that merge into a pile once a cell holds enough of them, and the clearing of a cell that
 * turns deep. Everything is created through MapObstacleFactory.Instance. Removal goes through
 * MapObstacles.Remove, through KillObstacle in Release, or through Kill in TryKillAt. The class
 * also decides whether a door's cell is clear enough for the door to be used.
 */
using System.Collections.Generic;
using UnityEngine.Rendering.Universal;

namespace MELLAFEN
{
    public static class MapObstacleSystem
    {
        /// <summary>
        /// All three metadata lists spawn through the same factory call; only lights and triggers
        /// have their components configured afterwards.
        /// </summary>
        public static void SpawnMapObstacles(MapObstacles mapObstacles, MapMetadata mapMetadata)
        {
            foreach (var obstacleMetadata in mapMetadata.MapObstacles)
            {
                MapObstacleFactory.Instance.Spawn(obstacleMetadata.ObstacleName, obstacleMetadata.Pos, obstacleMetadata.Offset, true, false);
            }

            foreach (var lightMetadata in mapMetadata.MapLights)
            {
                var obstacle = MapObstacleFactory.Instance.Spawn(lightMetadata.ObstacleName, lightMetadata.Pos, lightMetadata.Offset, true, false);
                var light = obstacle.GetComponentInChildren<Light2D>();
                obstacle.GetComponent<LightMapComp>().SetDistance(lightMetadata.distance);
                light.lightType = lightMetadata.lightType;
                light.intensity = lightMetadata.intensity;
                // The inner radius is the GetRadius value for one distance unit less than the
                // outer radius. Shadow intensity is fixed at 0.7 whatever the metadata says.
                light.pointLightInnerRadius = LightMapComp.GetRadius(lightMetadata.distance - 1);
                light.pointLightOuterRadius = LightMapComp.GetRadius(lightMetadata.distance);
                light.shadowIntensity = 0.7f;
                light.color = lightMetadata.color;
            }

            foreach (var triggerMetadata in mapMetadata.MapTriggers)
            {
                var obstacle = MapObstacleFactory.Instance.Spawn(triggerMetadata.ObstacleName, triggerMetadata.Pos, triggerMetadata.Offset, true, false);
                var triggerCell = obstacle.GetComponentInChildren<TriggerCell>();
                triggerCell.radius = triggerMetadata.radius;
                triggerCell.triggerId = triggerMetadata.triggerId;
            }

            // сдесь я собираю все obstacles кому в компонентах есть RemoveAfterInit и удаляю из общего списка 
            // это нужно для мутированного ресурса у которого так же есть решетка, которая не нужна для него
            var toRemove = new List<MapObstacle>();
            // Matches are collected first and removed in a second loop, so that Obstacles is not
            // changed while it is being enumerated.
            foreach (var obs in mapObstacles.Obstacles)
            {
                if (obs.HasComponent<RemoveAfterInit>())
                {
                    toRemove.Add(obs);
                }
            }

            foreach (var obs in toRemove)
            {
                mapObstacles.Remove(obs);
            }
        }

        /// <summary>
        /// Spawns a corpse obstacle on the creature's cell, configures it from the creature, and
        /// then gathers every obstacle on that cell whose name matches the one the corpse was
        /// spawned with.
        /// </summary>
        public static void SpawnCorpse(MapObstacles mapObstacles, Creature creature, Direction spawnDirection, float visualDelay)
        {
            var toMerge = new List<MapObstacle>();
            var corpse =
                MapObstacleFactory.Instance.Spawn("351b2bd2-730b-4ef3-b377-db4993e2f1d8", creature.CreatureData.Position, CellPosition.Zero, true, true)
                    .GetComponent<CorpseStorage>();
            corpse.ConfigureCorpse(creature, spawnDirection, visualDelay);

            // проверяем, что в этом месте нет больше трупов
            // если есть второй - то надо кидать их в "кучу трупов"    
            foreach (var obstacle in mapObstacles.Obstacles)
            {
                if (obstacle.ObjName != "351b2bd2-730b-4ef3-b377-db4993e2f1d8")
                {
                    continue;
                }
                if (obstacle.Position.Equals(creature.CreatureData.Position))
                {
                    toMerge.Add(obstacle);
                }
            }

            // Once the count reaches Data.Global.MaxCorpsesInTile, all gathered corpses are merged
            // into a pile; below that, only the new corpse's visual is refreshed.
            if (toMerge.Count >= Data.Global.MaxCorpsesInTile)
            {
                SpawnCorpsePile(mapObstacles, toMerge, creature.CreatureData.Position, visualDelay);
            }
            else
            {
                corpse.RefreshVisual();
            }
        }

        /// <summary>
        /// Spawns a pile on pos, moves each corpse's contents into the pile's Store, and then
        /// removes that corpse obstacle. itemsToMerge is reused and cleared for each corpse, and
        /// the pile's visual is refreshed once at the end.
        /// </summary>
        public static void SpawnCorpsePile(MapObstacles mapObstacles, List<MapObstacle> corpsesToMerge, CellPosition pos, float visualDelay)
        {
            var corpsePile = MapObstacleFactory.Instance.Spawn("ddde9740-5021-4e09-aa18-873f6b58f0a3", pos, CellPosition.Zero, true, true);
            var pileStore = corpsePile.GetComponent<Store>();
            var pile = corpsePile.GetComponent<CorpsePile>();

            var itemsToMerge = new List<BasePickupItem>();

            //формируем общuj сторадж, добавляя туда все item который были на ячейках
            pile.ConfigureCorpse(visualDelay);

            //все, что надеваеим на свое устройство пускаем в кучу
            foreach (var obstacle in corpsesToMerge)
            {
                var corpse = obstacle.CorpseStorage;
                var slots = corpse.CreatureData.Inventory.Slots;
                var storages = corpse.CreatureData.Inventory.Storages;
                itemsToMerge.Clear();

                foreach (var storage in storages)
                {
                    foreach (var item in storage.Items)
                    {
                        // Implicit items are left out; only explicit items from storages and
                        // equipped slots are moved.
                        if (!item.IsImplicit)
                        {
                            itemsToMerge.Add(item);
                        }
                    }
                }

                foreach (var slot in slots)
                {
                    foreach (var item in slot.Items)
                    {
                        if (!item.IsImplicit)
                        {
                            itemsToMerge.Add(item);
                        }
                    }
                }

                // For each wound slot of the corpse, one generated limb drop is added unless an
                // amputation wound effect exists for that slot; slots with no AmputatedDrop add
                // nothing.
                foreach (var woundId in corpse.CreatureData.WoundSlotMap.Keys)
                {
                    var woundSlot = Data.WoundSlots.GetRecord(woundId, true);
                    var havePermanentWound = false;
                    foreach (var effect in corpse.CreatureData.EffectsController)
                    {
                        if (effect is BodyPartWound wound)
                        {
                            if (wound.IsAmputation && wound.WoundSlotId == woundSlot.Id)
                            {
                                havePermanentWound = true;
                                break;
                            }
                        }
                    }

                    if (havePermanentWound)
                    {
                        continue;
                    }

                    if (woundSlot.AmputatedDrop != null && woundSlot.AmputatedDrop.Count > 0)
                    {
                        //generate amputated limbs
                        var drop = DropManager.GenerateDrop(woundSlot.AmputatedDrop);
                        itemsToMerge.Add(ItemFactory.Instance.CreateForInventory(drop, corpsePile));
                    }
                }

                //переносим item в общий storage
                foreach (var item in itemsToMerge)
                {
                    pileStore.storage.AddItemAndReshuffleOptional(item);
                }

                //удаляем предыдущие трупы с локации
                mapObstacles.Remove(obstacle);
            }

            pileStore.RefreshVisual();
        }

        /// <summary>
        /// Kills each obstacle through the factory while the factory instance exists, then empties
        /// both the obstacle and door lists even when it does not.
        /// </summary>
        public static void Release(MapObstacles obstacles)
        {
            for (var i = 0; i < obstacles.Obstacles.Count; i++)
            {
                if (MapObstacleFactory.Instance != null) MapObstacleFactory.Instance.KillObstacle(obstacles.Obstacles[i]);
            }
                
            obstacles.Obstacles.Clear();
            obstacles.Doors.Clear();
        }

        /// <summary>
        /// Returns false when a creature, floor items, a map entity, a corpse or a corpse pile
        /// occupies the door's cell; otherwise returns true unless the door is in the Remains
        /// state.
        /// </summary>
        public static bool IsValidDoorPositionToInteract(Creatures creatures, ItemsOnFloor itemsOnFloor, MapEntities mapEntities, MapObstacles mapObstacles,
            MapObstacle mapObstacle)
        {
            var posX = mapObstacle.Position.X;
            var posY = mapObstacle.Position.Y;
            // существо - блокирует закрытие двери
            // бегающий по земле хлам - блокирует
            // светящиеся объекты - блокирует
            // трупы - блокируют
            // кучи трупов - блокируют
            if (creatures.GetCreature(posX, posY) != null || !itemsOnFloor.IsEmpty(posX, posY) || mapEntities.Get(posX, posY) != null ||
                mapObstacles.Get<CorpseStorage>(posX, posY) != null || mapObstacles.Get<CorpsePile>(posX, posY) != null)
            {
                return false;
            }

            return mapObstacle.Door.State != Door.DoorState.Remains;
        }

        /// <summary>
        /// Empties a cell that becomes deep. Floor items and fire are removed, a creature that
        /// cannot fly dies with FallingDown as the reason, and each obstacle on the cell is damaged
        /// if it has LightDestroyble or removed otherwise.
        /// </summary>
        public static void ClearCellWhenMutateToDeep(ItemsOnFloor itemsOnFloor, Creatures creatures, MapObstacles mapObstacles, FireController fireController,
            MapCell cell)
        {
            var floorPos = new CellPosition(cell.X, cell.Y);
            itemsOnFloor.ClearFloorFromItems(floorPos);
            fireController.RemoveFire(floorPos);

            var c = creatures.GetCreature(cell.X, cell.Y);
            if (c != null && !c.CreatureData.CanFly)
            {
                c.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.FallingDown;
                c.CreatureData.Health.SetInvulnerability(false);
                c.CreatureData.Health.Value = 0;
            }
            
            var obstaclesOnCell = new List<MapObstacle>();
            // The obstacles on the cell are gathered into a local list before any of them is
            // removed.
            mapObstacles.RaycastMapObstacles(cell.X, cell.Y, obstaclesOnCell);
            foreach (var obstacle in obstaclesOnCell)
            {
                var lightDestroyble = obstacle.GetComponent<LightDestroyble>();
                if (lightDestroyble != null)
                {
                    lightDestroyble.DoDamage();
                }
                else
                {
                    mapObstacles.Remove(obstacle);
                }
            }
        }

        /// <summary>
        /// Does nothing if the position has no cell or no obstacle with the given component type.
        /// Otherwise it calls Kill and removes the obstacle only when Kill reports that it can be
        /// destroyed.
        /// </summary>
        public static void TryKillAt<TObstacleComponent>(MapGrid mapGrid, MapObstacles obstacles, CellPosition position) where TObstacleComponent : MapObstacleComponent
        {
            var cell = mapGrid.GetCell(position, true);
            if (cell == null)
            {
                return;
            }

            var mapObstacle = obstacles.Get<TObstacleComponent>(cell.X, cell.Y);
            if (mapObstacle == null)
            {
                return;
            }

            mapObstacle.Kill(out var canDestroy, 0);
            if (canDestroy)
            {
                obstacles.Remove(mapObstacle);
            }
        }
    }
}
