/*
 * Places monsters and container items into a generated level and records what it placed in
 * DungeonGeneratedDebugData. SpawnFixedGroup picks one random anchor cell and spiral-searches
 * around it so the group stands together. SpawnMonsters instead builds units from a point budget
 * and drops every member at an independent random cell away from the player.
 * SpawnManualItemDropForContainers fills map containers with weighted random drops charged against
 * point budgets that are shared across containers through ref parameters. SpawnLandMines turns
 * mine items lying on the floor into activated mine entities at fresh positions.
 * FindValidSpawnPoint returns CellPosition.Zero as its failure value, and every caller checks for
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MELLAFEN;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN {
    public static class SpawnSystem {
        /// <summary>
        /// Returns only the monsters that actually spawned, which is an empty list when no anchor
        /// is found; a maxRadiusFromObject of 0 leaves the anchor distance unbounded.
        /// </summary>
        public static List<Monster> SpawnFixedGroup(PerkFactory perkFactory, Difficulty difficulty, TurnController turnController, DungeonGeneratedDebugData debugData, MapGrid mapGrid, Creatures creatures, RaidMetadata raidMetadata, CellPosition startingPoint, Unit unit, int minRadiusFromObject, int minRadiusGroup, int maxRadiusSpiral, int maxRadiusFromObject = 0, bool autoSetGroupIndex = true, string debugLabel = null) {
            List<Monster> monsters = new List<Monster>();
            // The anchor must lie farther than minRadiusFromObject from startingPoint and is
            // searched with 1000 random attempts.
            CellPosition cellPosition = FindValidSpawnPoint(mapGrid, creatures, startingPoint, minRadiusFromObject, 1000, maxRadiusFromObject);
            Debug.Log($"The starting point is: {cellPosition}");
            if (cellPosition.Equals(CellPosition.Zero)) {
                Debug.LogError("Failed to find a valid starting point for the monster group.");
                return monsters;
            }

            List<CellPosition> spawnPoints = null;
            int maxAttempts = 10;
            if (autoSetGroupIndex) {
                // The new index is one above the highest GroupIndex among existing monsters, with
                // non-Monster entries counted as -1; indices 2 and 5 give 6, and an empty list
                // gives 1.
                unit.GroupIndex = creatures.Monsters.Count == 0 ? 1 : creatures.Monsters.Max((c) => (c as Monster) == null ? -1 : (c as Monster).GroupIndex) + 1;
            }
            for (int attempt = 1; attempt <= maxAttempts; attempt++) {
                spawnPoints = FindValidGroupSpawnPoints(mapGrid, creatures, cellPosition, unit.GetMembersCount(), minRadiusGroup, maxRadiusSpiral);
                // A partial result is accepted: only as many members as there are points are
                // spawned, in member order.
                if (spawnPoints.Count > 0) {
                    if (spawnPoints.Count >= unit.GetMembersCount()) {
                        // Success
                        break;
                    }
                    else {
                        Debug.LogWarning($"Found {spawnPoints.Count} valid spawn points out of {unit.GetMembersCount()} required. Spawning available monsters.");
                        break;
                    }
                }
                else {
                    Debug.LogWarning($"Attempt {attempt}: Failed to find valid spawn points, retrying...");
                }
            }

            if (spawnPoints.Count == 0) {
                Debug.LogError($"Failed to find any valid spawn points after {maxAttempts} attempts.");
                return monsters;
            }

            DungeonGeneratedDebugData.MonsterGroupData monsterGroupData = new DungeonGeneratedDebugData.MonsterGroupData {
                Points = unit.Points,
                GroupIndex = unit.GroupIndex,
                IsQuestGroup = unit.IsQuestGroup,
                TechLevelLimit = unit.TechLevelLimit,
                DebugLabel = debugLabel
            };
            // Member i goes to point i, so member 0 takes the anchor cell itself.
            for (int i = 0; i < spawnPoints.Count; i++) {
                string member = unit.GetMember(i, out bool member_isLeader);
                CellPosition cellPosition2 = spawnPoints[i];
                Monster monster = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController, member, cellPosition2, unit.GroupIndex, 
                    true, -1, member_isLeader, unit.TechLevelLimit, -1, null, "", "", unit.FactionId, null);
                if (monster != null) {
                    // Only successfully spawned monsters get endless hunt and appear in the
                    // returned list and in the debug data.
                    monster.Behaviour.SetEndlessHunt(true, true);
                    monsters.Add(monster);
                    monsterGroupData.Monsters.Add(new DungeonGeneratedDebugData.MonsterData {
                    MonsterId = member,
                    IsLeader = member_isLeader,
                    Position = cellPosition2});
                }
                else {
                    Debug.LogError($"Failed to spawn monster {member} at position {cellPosition2}.");
                }
            }
            // The group record is added even when some members failed to spawn.
            debugData.MonstersData.Add(monsterGroupData);

            return monsters;
        }

        public static void SpawnMonsters(Statistics statistics, Difficulty difficulty, TurnController turnController, DungeonGeneratedDebugData debugData, MapGrid mapGrid, Creatures creatures, RaidMetadata raidMetadata, PerkFactory perkFactory, string biomeId, Faction faction, Mission mission, float pointsToSpawn, int bonusTechLevel = 0, bool ignorePrevTechLevels = false, string debugLabel = null) {
            // Wraps the single biome id in a list and forwards it to the list overload.
            SpawnMonsters(statistics, difficulty, turnController, debugData, mapGrid, creatures, raidMetadata, perkFactory, new List<string> { biomeId }, faction, mission, pointsToSpawn, bonusTechLevel, ignorePrevTechLevels, debugLabel);
        }

        public static void SpawnMonsters(Statistics statistics, Difficulty difficulty, TurnController turnController, DungeonGeneratedDebugData debugData, MapGrid mapGrid, Creatures creatures, RaidMetadata raidMetadata, PerkFactory perkFactory, List<string> locationIds, Faction faction, Mission mission, float pointsToSpawn, int bonusTechLevel = 0, bool ignorePrevTechLevels = false, string debugLabel = null) {
            int minSpawnRadius = 10;
            int maxAttempts = 1000;
            // The tech cap is the higher of the mission minimum and the faction's current level,
            // plus the bonus: 2, 3 and a bonus of 1 give 4.
            int techLevelLimit = Mathf.Max(mission.MinTechLevel, faction.CurrentTechLevel) + bonusTechLevel;
            List<Unit> units = UnitGenerationSystem.GenerateUnitsByPoints(statistics, difficulty, locationIds, faction.Id, pointsToSpawn, techLevelLimit, new UnitGenerationConditions { IgnoreImmobile = true, IgnorePrevTechLevels = ignorePrevTechLevels });
            // Starts from the highest existing group index, or 0 when there are no monsters, so
            // each generated unit below gets the next free index.
            int maxGroupIndex = creatures.Monsters.Count == 0 ? 0 : creatures.Monsters.Max((c) => (c as Monster) == null ? -1 : (c as Monster).GroupIndex);

            // An empty generation result still leaves a debug entry, labelled in red, carrying the
            // requested points and tech cap.
            if(units.Count == 0) {
                DungeonGeneratedDebugData.MonsterGroupData failedGroupData = new DungeonGeneratedDebugData.MonsterGroupData {
                    Points = pointsToSpawn,
                    DebugLabel = debugLabel + " " + FormatHelper.WrapInColor("<b>FAILED TO SPAWN</b>", Color.red),
                    TechLevelLimit = techLevelLimit
                };
                debugData.MonstersData.Add(failedGroupData);
            }
            foreach (Unit unit in units) {
                unit.GroupIndex = ++maxGroupIndex;
                DungeonGeneratedDebugData.MonsterGroupData monsterGroupData = new DungeonGeneratedDebugData.MonsterGroupData {
                    Points = unit.Points,
                    GroupIndex = unit.GroupIndex,
                    IsQuestGroup = unit.IsQuestGroup,
                    TechLevelLimit = techLevelLimit,
                    DebugLabel = debugLabel
                };
                foreach (UnitMember unit2 in unit) {
                    // Each member is placed separately at a random cell more than 10 cells from
                    // the player, so members of one unit are not kept near each other.
                    CellPosition cellPosition = FindValidSpawnPoint(mapGrid, creatures, creatures.Player.CreatureData.Position, minSpawnRadius, maxAttempts);
                    if (!cellPosition.Equals(CellPosition.Zero)) {
                        Monster monster = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController, unit2.MobClassId, cellPosition, unit.GroupIndex, true, -1, unit2.IsLeader, unit.TechLevelLimit, -1, null, "", "", unit.FactionId, null);
                        monsterGroupData.Monsters.Add(new DungeonGeneratedDebugData.MonsterData {
                            MonsterId = unit2.MobClassId,
                            IsLeader = unit2.IsLeader,
                            Position = cellPosition
                        });
                        monster.Behaviour.SetEndlessHunt(true, true);
                    } else {
                        // A member with no spawn point is skipped, and its group record is still
                        // added after the loop.
                        Debug.LogError("Failed to spawn monster " + unit2.MobClassId + ".");
                    }
                }
                debugData.MonstersData.Add(monsterGroupData);
            }
        }

        /// <summary>
        /// Each container with a ManualDropId first draws up to ManualDropItemCount items paid from
        /// totalPoints, then up to extraItems unpaid items. Because totalPoints and filterLimit are
        /// passed by ref, what one container spends reduces what later containers and the caller
        /// see.
        /// </summary>
        public static void SpawnManualItemDropForContainers(RaidMetadata raidMetadata, MapObstacles mapObstacles, ItemsPrices itemsPrices, DungeonGeneratedDebugData debugData, int techLevelLimit, ref int totalPoints, List<ItemClass> filterClasses, ref int filterLimit, int extraItems = 0) {
            StationRecord stationRecord = Data.Stations.GetRecord(raidMetadata.StationId);
            foreach (MapObstacle obstacle in mapObstacles.Obstacles) {
                if (obstacle.Store == null || string.IsNullOrEmpty(obstacle.Store.ContainerId)) {
                    continue;
                }
                ObstacleContainerRecord obstacleContainerRecord = Data.ObstacleContainers.GetRecord(obstacle.Store.ContainerId);
                // Containers are skipped when the station record is missing or when both the point
                // budget and extraItems are exhausted.
                if (!string.IsNullOrEmpty(obstacleContainerRecord.ManualDropId) && stationRecord != null && (totalPoints > 0 || extraItems > 0)) {
                    List<Tuple<float, string>> drop = Data.ContainerItemDrop.GetDrop(obstacleContainerRecord.ManualDropId, stationRecord.StationType);
                    // The item count is drawn again for each container.
                    int manualDropItemCount = obstacleContainerRecord.ManualDropItemCount.RandomValue;
                    // Use CollectionPool for temporary lists
                    List<Tuple<float, string>> availableDrop = CollectionPool<List<Tuple<float, string>>, Tuple<float, string>>.Get();
                    List<Tuple<float, string>> availableExtraDrop = CollectionPool<List<Tuple<float, string>>, Tuple<float, string>>.Get();
                    foreach (Tuple<float, string> item in drop) {
                        string item2 = item.Item2;
                        ItemRecord itemRecord = (Data.Items.GetRecord(item2) as CompositeItemRecord).PrimaryRecord as ItemRecord;
                        // Point cost is the item price times ContainerManualDropPointsConversion,
                        // rounded; a price of 150 with a factor of 0.1 costs 15.
                        int num = Mathf.RoundToInt(itemsPrices.GetPrice(item2) * Data.Global.ContainerManualDropPointsConversion);
                        // Eligibility is judged against totalPoints once, when the pool is built,
                        // so later draws can push the budget below zero, which then ends the loop.
                        if (techLevelLimit >= itemRecord.TechLevel && num <= totalPoints) {
                            availableDrop.Add(item);
                        }
                    }

                    // check if we spawn extra items?
                    if (extraItems > 0) {
                        // The extra pool ignores cost but drops entries without a primary
                        // ItemRecord and quest-item trash.
                        foreach (Tuple<float, string> item3 in drop) {
                            string item2 = item3.Item2;
                            CompositeItemRecord compositeItemRecord = Data.Items.GetRecord(item2) as CompositeItemRecord;
                            ItemRecord itemRecord = compositeItemRecord?.PrimaryRecord as ItemRecord;
                            if (itemRecord != null) {
                                if (compositeItemRecord != null) {
                                    TrashRecord trashRecord = compositeItemRecord.GetRecord<TrashRecord>();
                                    if (trashRecord != null && trashRecord.SubType == TrashSubtype.QuestItem) {
                                        // skip quest record because we do not want them to spawn
                                        continue;
                                    }
                                }
                                if (itemRecord.TechLevel <= techLevelLimit) {
                                    availableExtraDrop.Add(item3);
                                }
                            }
                        }
                    }

                    for (int i = 0; i < manualDropItemCount; i++) {
                        // Stops when nothing is eligible or the shared budget is spent.
                        if (availableDrop.Count == 0 || totalPoints <= 0) {
                            break;
                        }
                        string text = DropManager.GenerateDrop(availableDrop);
                        int pointsValue = Mathf.RoundToInt(itemsPrices.GetPrice(text) * Data.Global.ContainerManualDropPointsConversion);
                        CompositeItemRecord compositeItemRecord = Data.Items.GetRecord(text) as CompositeItemRecord;
                        if (compositeItemRecord != null) {
                            ItemRecord itemRecord = compositeItemRecord.PrimaryRecord as ItemRecord;
                            // A filtered-class item that fits within filterLimit is charged to
                            // filterLimit instead of totalPoints and is not placed, yet still uses
                            // one of the draws: with a limit of 20 and a cost of 15, the limit
                            // drops to 5 and no item appears.
                            if (itemRecord != null && filterClasses != null && filterClasses.Contains(itemRecord.ItemClass) && pointsValue <= filterLimit) {
                                filterLimit -= Mathf.RoundToInt(pointsValue);
                                continue;
                            }
                        }
                        // Charged items lower the shared budget and add to the debug total.
                        totalPoints -= pointsValue;
                        debugData.ItemsTotalPoints += pointsValue;
                        debugData.AddItemData(new DungeonGeneratedDebugData.ItemData {
                            ItemId = text,
                            Points = pointsValue,
                            SpawnedInContainer = true,
                            IsManualContainerDrop = true,
                            Position = obstacle.Position,
                            ContainerId = obstacle.Store.ContainerId
                        });
                        // The item is created, added to the container's storage and the obstacle's
                        // visual is refreshed.
                        obstacle.Store.storage.AddItemAndReshuffle(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(text, true), true);
                        obstacle.RefreshVisual();
                    }

                    for (int i = 0; i < extraItems; i++) {
                        if (availableExtraDrop.Count == 0) {
                            break;
                        }
                        string text = DropManager.GenerateDrop(availableExtraDrop);
                        // A null draw consumes an iteration without placing anything.
                        if (text != null) {
                            int pointsValue = Mathf.RoundToInt(itemsPrices.GetPrice(text) * Data.Global.ContainerManualDropPointsConversion);
                            CompositeItemRecord compositeItemRecord = Data.Items.GetRecord(text) as CompositeItemRecord;
                            if (compositeItemRecord != null) {
                                ItemRecord itemRecord = compositeItemRecord.PrimaryRecord as ItemRecord;
                                if (itemRecord != null && filterClasses != null && filterClasses.Contains(itemRecord.ItemClass) && pointsValue <= filterLimit) {
                                    filterLimit -= pointsValue;
                                    continue;
                                }
                            }
                            // Extra items are logged but charged to neither totalPoints nor
                            // ItemsTotalPoints.
                            debugData.AddItemData(new DungeonGeneratedDebugData.ItemData {
                                ItemId = text,
                                Points = pointsValue,
                                SpawnedInContainer = true,
                                IsManualContainerDrop = true,
                                Position = obstacle.Position,
                                ContainerId = obstacle.Store.ContainerId
                            });
                            obstacle.Store.storage.AddItemAndReshuffle(SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(text, true), true);
                            obstacle.RefreshVisual();
                        }
                    }
                    CollectionPool<List<Tuple<float, string>>, Tuple<float, string>>.Release(availableDrop);
                    CollectionPool<List<Tuple<float, string>>, Tuple<float, string>>.Release(availableExtraDrop);
                }
            }
        }

        private class Drop : IDroppableInfo {
            public float Weight { get; set; }
            public float Points { get; set; }
            public List<string> Content { get; set; }
        }

        /// <summary>
        /// Returns startPosition followed by up to groupSize - 1 accepted cells taken ring by ring
        /// outward up to maxSpiralRadius; the start cell itself is never validated.
        /// </summary>
        private static List<CellPosition> FindValidGroupSpawnPoints(MapGrid mapGrid, Creatures creatures, CellPosition startPosition, int groupSize, int minRadius, int maxSpiralRadius) {
            var groupSpawnPoints = new List<CellPosition> { startPosition };

            // A cell qualifies when it is reachable floor, not blocked, unoccupied, and at least
            // minRadius from every point accepted so far, including the start; doors are not
            // rejected here.
            bool IsValidCell(MapCell cell, CellPosition targetPosition) {
                if (!cell.ReachableCellFlag || !cell.IsFloor || cell.IsObjBlockPass || creatures.GetCreature(cell.X, cell.Y) != null) {
                    return false;
                }

                foreach (CellPosition point in groupSpawnPoints) {
                    if (CellPosition.Distance(point, targetPosition) < minRadius) {
                        return false;
                    }
                }
                return true;
            }

            // The count starts at 1 because the start cell already occupies the first slot.
            int mobsFound = 1;  // Start with the leader position
            int radius = 1;

            while (mobsFound < groupSize && radius <= maxSpiralRadius) { 
                int pointsFoundInRadius = 0;

                const int n = 4;
                // Each ring visits 4 × radius cells from GetSpiralPosition; only cells with
                // coordinates from 1 up to but excluding the map size are tested.
                for (int step = 0; step < n * radius; step++) {
                    CellPosition candidatePosition = GetSpiralPosition(startPosition, radius, step);
                    if (candidatePosition.X >= 1 && candidatePosition.X < mapGrid.MaxWidth 
                        && candidatePosition.Y >= 1 && candidatePosition.Y < mapGrid.MaxHeight 
                        && IsValidCell(mapGrid.GetCell(candidatePosition.X, candidatePosition.Y), candidatePosition)) {
                        groupSpawnPoints.Add(candidatePosition);
                        pointsFoundInRadius++;
                        mobsFound++;

                        if (mobsFound >= groupSize) {
                            break;
                        }
                    }
                }

                radius++;
            }

            return groupSpawnPoints;
        }

        /// <summary>
        /// Returns the first qualifying cell found by random probing, or CellPosition.Zero after
        /// maxAttempts failed probes; a maxRadius of 0 means no upper distance.
        /// </summary>
        private static CellPosition FindValidSpawnPoint(MapGrid mapGrid, Creatures creatures, CellPosition startingPoint, int minRadius, int maxAttempts, int maxRadius = 0) {
            int attempts = maxAttempts;
            bool hasMaxRadius = maxRadius > 0;

            bool IsValidCell(MapCell cell) {
                int distance = CellPosition.Distance(startingPoint, new CellPosition(cell.X, cell.Y));
                // A valid cell is reachable floor, not a door, not blocked, unoccupied, and
                // strictly farther than minRadius from startingPoint.
                if (!cell.ReachableCellFlag || !cell.IsFloor || cell.IsDoor || cell.IsObjBlockPass || creatures.GetCreature(cell.X, cell.Y) != null || distance <= minRadius) {
                    return false;
                }

                // Check if the cell is within the maxRadius
                if (hasMaxRadius && distance > maxRadius) {
                    return false;
                }

                return true;
            }

            while (attempts > 0) {
                // Random point on the map
                int x = UnityEngine.Random.Range(1, mapGrid.MaxWidth - 1);
                int y = UnityEngine.Random.Range(1, mapGrid.MaxHeight - 1);

                MapCell cell = mapGrid.GetCell(x, y);
                if (IsValidCell(cell)) {
                    return new CellPosition(x, y); // x,y!
                }

                // Incremental search for a valid point
                for (int i = x + 1; i < mapGrid.MaxWidth; i++) {
                    cell = mapGrid.GetCell(i, y);
                    if (IsValidCell(cell)) {
                        return new CellPosition(i, y); // x,y!
                    }
                }

                attempts--;
            }

            return CellPosition.Zero; // Default value when no valid spawn point is found
        }

        /// <summary>
        /// Scans every floor storage for mine devices and removes them, then re-creates each one as
        /// an activated mine entity at a position chosen by MapSystem.FindMineSpawnPos.
        /// </summary>
        public static void SpawnLandMines(TurnController turnController, MapGrid mapGrid, MapEntities mapEntities, Creatures creatures, ItemsOnFloor itemsOnFloor) {
            List<string> list = new List<string>();
            List<BasePickupItem> list2 = new List<BasePickupItem>();
            for (int i = 0; i < mapGrid.MaxWidth; i++) {
                for (int j = 0; j < mapGrid.MaxHeight; j++) {
                    _ = mapGrid.GetCell(i, j);
                    var itemOnFloor = itemsOnFloor.Get(i, j);
                    if (itemOnFloor == null || itemOnFloor.Storage.Empty) {
                        continue;
                    }

                    // Mines are collected first and removed after the inner loop, so the storage
                    // is not changed while it is being enumerated.
                    list2.Clear();
                    foreach (var item in itemOnFloor.Storage.Items) {
                        // Only items whose PlaceableDeviceRecord has ItemClass.Mine are taken, and
                        // the record id is kept for re-creation.
                        if (item.Record<PlaceableDeviceRecord>() is { ItemClass: ItemClass.Mine } record) {
                            list.Add(record.Id);
                            list2.Add(item);
                        }
                    }

                    foreach (var item2 in list2) {
                        itemOnFloor.Storage.Remove(item2);
                    }
                }
            }

            foreach (string item3 in list) {
                // A mine with no free position is lost, since it was already removed from the
                // floor.
                if (!MapSystem.FindMineSpawnPos(mapGrid, creatures, itemsOnFloor, mapEntities, out var position)) {
                    Debug.LogError("Failed find land mine position");
                    continue;
                }
                var device = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(item3);
                var mineEntity = SingletonMonoBehaviour<MapEntityFactory>.Instance.CreateMine(device, position);
                mineEntity.ForceActivate();
                MapEntitiesSystem.SpawnEntity(turnController, mapEntities, creatures, mineEntity);
            }

            if (list.Count > 0) {
                Debug.Log("Spawned land mines on level.");
            }
        }

        /// <summary>
        /// Walks one square ring around startPosition, one side per radius steps: top, right,
        /// bottom, then left. Radius 1 yields (x, y-1), (x+1, y), (x, y+1), (x-1, y). Radius 2
        /// yields 8 cells starting at (x, y-2), (x+1, y-2), (x+2, y).
        /// </summary>
        private static CellPosition GetSpiralPosition(CellPosition startPosition, int radius, int step) {
            int x = 0, y = 0;

            if (step < radius) {
                x = startPosition.X + step;
                y = startPosition.Y - radius;
            } else if (step < 2 * radius) {
                x = startPosition.X + radius;
                y = startPosition.Y + (step - radius);
            } else if (step < 3 * radius) {
                x = startPosition.X - (step - 2 * radius);
                y = startPosition.Y + radius;
            } else {
                x = startPosition.X - radius;
                y = startPosition.Y - (step - 3 * radius);
            }

            return new CellPosition(x, y);
        }
    }
}
