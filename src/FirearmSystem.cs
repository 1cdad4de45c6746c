/*
 * Static helpers turn a creature's current weapon and ammo into shots on the tile map. They
 * compute trajectories, create ballistic entities that carry fire or liquid spread components,
 * resolve grenade throws and launcher shots, and apply bullet damage to walls, map obstacles and
 * the creatures around a hit obstacle. Ammo traits, read by key through ItemTraitSystem, decide
 * which extra components a projectile gets. GetShootPath is the shared path builder, and
 * ApproximateHits calls it three times to estimate a hit rate. TryPierceObstacle and
 * IsTreatedAsCover decide whether a bullet gets past each obstacle that ProcessGunshotOnObstacles
 * meets, and that routine shares two static lists, so its calls must not overlap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public static class FirearmSystem
    {
        /// <summary>
        /// Splits a flamer shot into one ballistic entity per cell of the computed flame way, each
        /// aimed straight at its own cell, and shows a single bullet view for the whole spread.
        /// </summary>
        public static void SpawnFlamerProjectiles(Entities entities, MapGrid mapGrid, CreatureData creatureData, ProjectileRecord projectileRecord,
             Vector3 emitterWorldPos, CellPosition targetPos, float scatterAngle, int weaponRange, float projectileSpeed, ProjectileView bulletPrefab, bool isShootFromCover = false)
        {
            var creatureDataPosition = creatureData.Position;
            // Pooled list that receives the flame way cells; it goes back to the pool after the
            // loop.
            var pool = CollectionPool<List<CellPosition>, CellPosition>.Get();
            var weaponComponent = creatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>();
            var firstBulletSpawned = false;
            
            // Fills the pooled list with the cells the flame reaches from the shooter's cell
            // toward the target, bounded by scatterAngle and weaponRange.
            TrajectoryCalculator.CalculateFlamerWayToList(mapGrid, creatureDataPosition, targetPos, pool, scatterAngle, weaponRange, 30f, true);
            
            // Runtime data is built once, and the same value is added to every entity in the loop;
            // if it cannot be built, no projectile is spawned.
            if (!BallisticSystem.TryCreateProjRuntimeData(creatureData, projectileRecord, out var projectileRuntimeData,isShootFromCover))
            {
                Debug.LogError("Creating Projectile Runtime Data failed. Stop processing ballistic.");
                return;
            }
            
            foreach (var cellPos in pool)
            {
                // The shooter-to-cell distance sizes this ballistic and, further down, the visual
                // delay of its spread effects.
                var distance = CellPosition.Distance(creatureDataPosition, cellPos);
                // Scatter is zero here because the spread comes from the cell list itself, not
                // from random deviation.
                var createBallistic = BallisticSystem.CreateBallistic(mapGrid, creatureDataPosition, cellPos, emitterWorldPos, projectileSpeed, 0f, distance, 0, true);
                createBallistic.OwnerUid = creatureData.UniqueId;
                createBallistic.OnlyFinalCollision = true;

                var ballisticEntity = entities.CreateEntity();
                entities.Add(ballisticEntity, createBallistic);
                entities.Add(ballisticEntity, projectileRuntimeData);

                // Time the projectile needs to reach this cell, used as VisualDelay so fire or
                // liquid appears when the flame gets there; for example, 0.1 per tile over 5 cells
                // gives 0.5.
                var passTileDuration = createBallistic.PassTileDuration * distance;
                // Fire spread adds the creature's burn chance bonus on top of the ammo trait
                // value, while the toxic and water blocks below use their trait chance unchanged
                // with a fixed liquid level of 3.
                if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FFireSpread", out float tileBurningChance))
                {
                    ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IStartSpreadDistance", out int startSpreadDistance);
                    entities.Add(ballisticEntity, new Flammable()
                    {
                        TileBurningChance = tileBurningChance + creatureData.GetBurnChanceBonus(),
                        StartSpreadDistance = startSpreadDistance,
                        VisualDelay = passTileDuration
                    });
                }
                
                if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FToxicSpread", out float tileToxicChance))
                {
                    ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IStartSpreadDistance", out int startSpreadDistance);
                    entities.Add(ballisticEntity, new LiquidSpread()
                    {
                        TileLiquidChance = tileToxicChance,
                        StartSpreadDistance = startSpreadDistance,
                        LiquidType = LiquidType.Toxic,
                        LiquidLevel = 3,
                        VisualDelay = passTileDuration
                    });
                }
                
                if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FWaterSpread", out float tileWaterChance))
                {
                    ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IStartSpreadDistance", out int startSpreadDistance);
                    entities.Add(ballisticEntity, new LiquidSpread()
                    {
                        TileLiquidChance = tileWaterChance,
                        StartSpreadDistance = startSpreadDistance,
                        LiquidType = LiquidType.Water,
                        LiquidLevel = 3,
                        VisualDelay = passTileDuration
                    });
                }

                // Only the first ballistic entity gets a visible bullet, and it is handed the
                // whole cell list; the other entities run without a view of their own.
                if (!firstBulletSpawned)
                {
                    BulletFactory.Instance.SpawnBullet(emitterWorldPos, creatureDataPosition, bulletPrefab, ballisticEntity, pool);
                    firstBulletSpawned = true;
                }
            }
            CollectionPool<List<CellPosition>, CellPosition>.Release(pool);
        }
        
        /// <summary>
        /// Creates one ballistic entity aimed at targetPos with the given scatter and speed. It
        /// attaches spread components from the ammo traits as the flamer does, but without a
        /// VisualDelay, and returns the new entity id.
        /// </summary>
        public static int SpawnBallisticProjectile(Entities entities, MapGrid mapGrid, CreatureData creatureData, Vector3 emitterWorldPos, CellPosition targetPos, 
            float scatterAngle, float speed)
        {
            var ballisticEntity = entities.CreateEntity();
            var weaponComponent = creatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>();
            
            // The defaults of -1 and 0 hold unless the ammo has the IRicochet trait; with that
            // trait, the ricochet count comes from IRicochet and the first value comes from
            // IMaxDistance.
            var penetratedCellsAmount = -1;
            var ricochetsMaxAmount = 0;
           
            if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IRicochet", out int ricochetsAmount))
            {
                ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IMaxDistance", out int maxRange);
                penetratedCellsAmount = maxRange;
                ricochetsMaxAmount = ricochetsAmount;
            }
            
            var bullet = BallisticSystem.CreateBallistic(mapGrid, creatureData.Position, targetPos,emitterWorldPos, speed ,scatterAngle, penetratedCellsAmount, ricochetsMaxAmount, false);
            bullet.OwnerUid = creatureData.UniqueId;
            entities.Add(ballisticEntity, bullet);

            // Same trait checks as in SpawnFlamerProjectiles: fire adds the creature's burn bonus,
            // and toxic and water spread at liquid level 3.
            if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FFireSpread", out float tileBurningChance))
            {
                ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IStartSpreadDistance", out int startSpreadDistance);
                entities.Add(ballisticEntity, new Flammable()
                {
                    TileBurningChance = tileBurningChance + creatureData.GetBurnChanceBonus(),
                    StartSpreadDistance = startSpreadDistance
                });
            }
            
            if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FToxicSpread", out float tileToxicChance))
            {
                ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IStartSpreadDistance", out int startSpreadDistance);
                entities.Add(ballisticEntity, new LiquidSpread()
                {
                    TileLiquidChance = tileToxicChance,
                    StartSpreadDistance = startSpreadDistance,
                    LiquidType = LiquidType.Toxic,
                    LiquidLevel = 3
                });
            }
            
            if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FWaterSpread", out float tileWaterChance))
            {
                ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IStartSpreadDistance", out int startSpreadDistance);
                entities.Add(ballisticEntity, new LiquidSpread()
                {
                    TileLiquidChance = tileWaterChance,
                    StartSpreadDistance = startSpreadDistance,
                    LiquidType = LiquidType.Water,
                    LiquidLevel = 3
                });
            }
            return ballisticEntity;
        }

        /// <summary>
        /// Ammo percentage thresholds paired with perk level-up actions, ordered from 50 down to
        /// 20.
        /// </summary>
        public static readonly (int threshold, PerkLevelUpActionType action)[] AmmoThresholdsDesc =
        {
            (50, PerkLevelUpActionType.AmmoBelow50Percent),
            (40, PerkLevelUpActionType.AmmoBelow40Percent),
            (30, PerkLevelUpActionType.AmmoBelow30Percent),
            (20, PerkLevelUpActionType.AmmoBelow20Percent)
        };
        
        /// <summary>
        /// Throws grenadeItem from the user's cell toward desiredTarget. It builds a path that may
        /// ricochet, cuts that path to a length that includes a random under- or overthrow, then
        /// turns the user and passes the path to the creature's own throw.
        /// </summary>
        public static void ThrowGrenade(MapGrid mapGrid, MapRenderer mapRenderer, Creature user, BallisticPath pathContainer, BasePickupItem grenadeItem, CellPosition desiredTarget)
        {
            // pathContainer is reused, so its earlier contents are cleared before the trajectory
            // is written into it.
            pathContainer.Clear();
            var initialPosition = user.CreatureData.Position;

            var grenadeRecord = grenadeItem.Record<GrenadeRecord>();
            // Example: Range 5 and MaxOverthrowDistance 2 give standardRange 6 and maxRange 8. The
            // trajectory is computed out to maxRange so that an overthrow still has cells to land
            // on.
            var standardRange = grenadeRecord.Range + 1;
            var maxRange = standardRange + grenadeRecord.MaxOverthrowDistance;
            
            // Grenades with a ricochet trajectory pass -1 as the ricochet limit and other grenades
            // pass 0; the two calls are otherwise the same.
            if (grenadeRecord.RicochetTrajectory)
            {
                pathContainer = TrajectoryCalculator.CalculateWayWithRicochets(mapGrid, mapRenderer, pathContainer, initialPosition, desiredTarget, false, 0, maxRange, -1, false);
            }
            else
            {
                pathContainer = TrajectoryCalculator.CalculateWayWithRicochets(mapGrid, mapRenderer, pathContainer, initialPosition, desiredTarget, false, 0, maxRange, 0, false);
            }

            // The path is cut first to the chosen length and then at walls.
            var grenadePathRange = CalculateGrenadeRange(desiredTarget, pathContainer, standardRange, maxRange, grenadeRecord);
            pathContainer = pathContainer.GetWithRange(grenadePathRange);
            pathContainer.CutWalls(mapGrid);

            // Throwing at one's own cell replaces the path with that single cell, so the grenade
            // lands where the user stands.
            if (initialPosition.Equals(desiredTarget))
            {
                pathContainer.Clear();
                pathContainer.Path.Add(desiredTarget);
            }

            // The user faces the target and the hand action is sent to the effects controller
            // before the throw itself starts.
            user.ChangeDirection(desiredTarget, true, true, false);
            user.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
            
            user.ThrowGrenade(pathContainer, grenadeItem, false);
        }
        
        /// <summary>
        /// Picks how many path cells the grenade travels. With no ricochet before the target, the
        /// count is the target's index plus one within the first standardRange cells, or all of
        /// those cells if the target is not among them; an empty path gives 1. If the path
        /// ricochets first, the count is standardRange. Then, unless a roll falls within
        /// IgnorePenaltyChance, a random offset is added and the result is clamped to 1..maxRange.
        /// </summary>
        private static int CalculateGrenadeRange(CellPosition cellPosition, BallisticPath ballisticPath, int standardRange, int maxRange, GrenadeRecord grenadeRecord)
        {
            var grenadePathRange = 0;

            if (!HasRicochetOnPath(ballisticPath, cellPosition))
            {
                var pathCount = Mathf.Min(standardRange, ballisticPath.Path.Count);
                // Example: for the path [start, a, b, target] with standardRange 6, the loop
                // breaks at i 3, so the range is 4; a penalty of -2 would then make it 2.
                for (var i = 0; i < pathCount; i++)
                {
                    grenadePathRange = i;
                    if (ballisticPath.Path[i].Equals(cellPosition))
                    {
                        break;
                    }
                }
                grenadePathRange++;
            }
            else
            {
                grenadePathRange = standardRange;
            }

            var ignorePenalty = grenadeRecord.IgnorePenaltyChance;
            // Random.Range with float arguments includes both ends, so IgnorePenaltyChance 1
            // always skips the penalty, and 0 applies it unless the roll is exactly 0.
            var randomValue = Random.Range(0f, 1f);
            
            if (randomValue > ignorePenalty)
            {
                var distancePenalty = GetDistancePenalty(grenadeRecord);
                grenadePathRange = Mathf.Clamp(grenadePathRange + distancePenalty, 1, maxRange);
            }
            
            return grenadePathRange;
        }
        
        /// <summary>
        /// Returns a random offset from -MaxUnderthrowDistance up to MaxOverthrowDistance that is
        /// never 0, unless both limits are 0 or less and the list stays empty. For example, limits
        /// 2 and 1 give one of -2, -1 or 1.
        /// </summary>
        private static int GetDistancePenalty(GrenadeRecord record)
        {
            var list = CollectionPool<List<int>, int>.Get();
            // The finally block returns the pooled list to the pool even when a value is returned
            // from inside the try.
            try
            {
                for (var i = -record.MaxUnderthrowDistance; i < 0; i++)
                {
                    list.Add(i);
                }

                for (var i = 1; i <= record.MaxOverthrowDistance; i++)
                {
                    list.Add(i);
                }

                if (list.Count == 0)
                {
                    return 0;
                }

                return list.GetRandomItem();
            }
            finally
            {
                CollectionPool<List<int>, int>.Release(list);
            }
        }

        /// <summary>
        /// True only when the path has a ricochet and target is not among the cells before the
        /// first ricochet, that is, when the path bounces before reaching the target.
        /// </summary>
        private static bool HasRicochetOnPath(BallisticPath ballisticPath, CellPosition target)
        {
            if (ballisticPath.RicochetIndexes.Count == 0) return false;

            var firstRicochetIndex = ballisticPath.RicochetIndexes[0];
            
            for (var i = 0; i < firstRicochetIndex; i++)
            {
                var cell = ballisticPath.Path[i];
                
                if(cell.Equals(target))
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Fires the first grenade id loaded in the launcher as a map entity that follows shootPath
        /// and its ricochet indexes and explodes with no delay. LoadedGrenadesIds must hold at
        /// least one id.
        /// </summary>
        public static void InstantShootLauncher(TurnController turnController, Creatures creatures, MapEntities mapEntities, 
            BasePickupItem weaponItem, BallisticPath shootPath, Creature shooter, float grenadeDamageMult, bool isInstant = false)
        {
            var loader = weaponItem.Comp<LauncherComponent>();
            
            var firstGrenadeId = loader.LoadedGrenadesIds[0];
            
            var magazineGrenadeItem = ItemFactory.Instance.CreateForInventory(firstGrenadeId, false);
            var grenadeEntity = MapEntityFactory.Instance.CreateGrenade(shooter, magazineGrenadeItem, shootPath.Path, 
                shootPath.RicochetIndexes, grenadeDamageMult, isInstant);
            grenadeEntity.SetExplosionDelay(0);
            // The id is removed only after the grenade entity has been built from it, so the
            // loaded list shrinks by one per shot.
            loader.LoadedGrenadesIds.RemoveAt(0);
            
            MapEntitiesSystem.SpawnEntity(turnController, mapEntities, creatures, grenadeEntity);
        }
        
        /// <summary>
        /// Builds the trajectory for a shot with weaponItem, where isPrecise replaces the shooter's
        /// scatter with preciseScatterAngle. Grenade launchers get a ricochet way cut at the
        /// target's distance and at walls. Other weapons branch on the ammo ballistic type, and a
        /// type with no matching case returns null. delayAfterShot is 0.5 for flame ammo and 0
        /// otherwise.
        /// </summary>
        public static BallisticPath GetShootPath(MapRenderer mapRenderer, MapGrid mapGrid, Creature shooter, BallisticPath ballisticPath, 
            BasePickupItem weaponItem, CellPosition target, out float delayAfterShot, bool isPrecise = false, float preciseScatterAngle = -1f)
        {
            var weaponRecord = weaponItem.Record<WeaponRecord>();
            
            var scatterAngle = shooter.CreatureData.GetScatterAngle(weaponItem);
            if (isPrecise)
            {
                scatterAngle = preciseScatterAngle;
            }
            
            delayAfterShot = 0;
            if (weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher)
            {
                var ballisticPathWithoutWalls = TrajectoryCalculator.CalculateWayWithRicochets(mapGrid, mapRenderer,
                    ballisticPath, shooter.CreatureData.Position, target, false, scatterAngle, weaponRecord.Range,
                    maxRicochets: 4, isPrecise: isPrecise);
                // The way is limited to the shooter-to-target distance before walls are cut.
                var distance = CellPosition.Distance(shooter.CreatureData.Position, target);
                var ballisticPathWithoutWallsWithLimit = ballisticPathWithoutWalls.GetStoppedAtDistanceWithoutRicochet(distance);
                ballisticPathWithoutWallsWithLimit.CutWalls(mapGrid);
                if (ballisticPathWithoutWallsWithLimit.RicochetIndexes.Count > 0) delayAfterShot = 0;
                return ballisticPathWithoutWallsWithLimit;
            }

            switch (weaponItem.Comp<WeaponComponent>().OverridenAmmo.BallisticType)
            {
                case AmmoBallisticType.Ballistic:
                    return TrajectoryCalculator.CalculateDirectWay(mapGrid, ballisticPath, shooter.CreatureData.Position, target, scatterAngle, isPrecise: isPrecise);

                case AmmoBallisticType.Richoshet:
                    // Ricochet ammo uses a fixed range of 25 and up to 4 ricochets instead of the
                    // weapon record's range.
                    return TrajectoryCalculator.CalculateWayWithRicochets(mapGrid, mapRenderer, ballisticPath, shooter.CreatureData.Position, target, true, scatterAngle, 25, 4, isPrecise);

                case AmmoBallisticType.Flame:
                case AmmoBallisticType.ToxicFlame:
                    delayAfterShot = 0.5f;
                    return TrajectoryCalculator.CalculateFlamerWay(mapGrid, mapRenderer, ballisticPath, shooter.CreatureData.Position, target, scatterAngle, isPrecise: isPrecise);
            }

            return null;
        }
        
        /// <summary>
        /// Applies a bullet hit to a wall, facade wall or door cell; any other cell type is left
        /// unchanged. On a facade wall, the hit goes first to the obstacle on that cell, and an
        /// obstacle that survives blocks the shot. Otherwise, unless isUltimate is set, the cell
        /// takes the original final damage, and fog and minimap are refreshed when that damage
        /// changes the cell type.
        /// </summary>
        public static void ProcessGunshotOnWall(MapController mapController, FireController fireController, MapRenderer mapRenderer, MapObstacles mapObstacles, 
            Creatures creatures, ItemsOnFloor itemsOnFloor, CellPosition shooterPos, MapGrid mapGrid, Visibilities visibilities, MapEntities mapEntities, 
            DamageHitInfo originalDmgHit, MapCell cell, bool isUltimate = false)
        {
            var x = cell.X;
            var y = cell.Y;

            var wallDmgHit = new DamageHitInfo();
            if (cell.Type == MapCellType.Wall || cell.Type == MapCellType.FacadeWall || cell.IsDoor)
            {
                var shootBlocked = false;
                if (cell.Type == MapCellType.FacadeWall)
                {
                    // An elevator obstacle takes precedence, with an ImplictedToWall obstacle as
                    // the fallback. If neither exists, the cell itself takes the damage further
                    // down.
                    MapObstacle facadeWall = mapObstacles.Get<InteractElevator>(x, y);
                    if (facadeWall == null)
                    {
                        facadeWall = mapObstacles.Get<ImplictedToWall>(x, y);
                    }

                    if (facadeWall != null)
                    {
                        // The hit is copied before resistances apply, so originalDmgHit stays
                        // unchanged for the cell damage later.
                        wallDmgHit.Clone(originalDmgHit);
                        wallDmgHit.ProcessResist(facadeWall);

                        // A door takes damage only from a hit that did not miss. A missed hit on a
                        // door, or a hit on any obstacle without a door, goes through Injure, and
                        // an obstacle killed that way is removed from the map.
                        if (facadeWall.Door != null && !wallDmgHit.wasMiss)
                        {
                            facadeWall.Door.ReceiveDamage((short)wallDmgHit.finalDmg);
                        }
                        else
                        {
                            facadeWall.Injure(wallDmgHit, out var killed, shooterPos);
                            if (killed)
                            {
                                mapObstacles.Remove(facadeWall);
                            }
                        }
                        // An obstacle with no health component counts as alive and blocks the
                        // shot.
                        if (facadeWall.ObstacleHealth == null || facadeWall.ObstacleHealth.Health > 0)
                        {
                            shootBlocked = true; //if facadeWall is alive
                        }
                    }
                }

                if (shootBlocked | isUltimate)
                {
                    return;
                }

                var oldType = cell.Type;
                mapController.DoDamageToCell(x, y, originalDmgHit.finalDmg);

                // Comparing the cell type before and after the damage detects a wall that the
                // damage turned into another type, and only then is the view refreshed.
                if (oldType != cell.Type)
                {
                    MapSystem.RefreshFogAndMinimap(mapController, creatures, itemsOnFloor, mapObstacles, mapRenderer, mapEntities, mapGrid, fireController, visibilities);
                }
            }
        }
        
        /// <summary>
        /// Scratch lists shared by every call of ProcessGunshotOnObstacles: one holds the raycast
        /// result and the other holds obstacles already let through. Both are cleared on entry and
        /// on exit, so calls must not overlap or nest.
        /// </summary>
        private static readonly List<MapObstacle> _mapObjectSearchCache = new();
        private static readonly List<MapObstacle> _mapObstacleIgnoredCache = new();
        
        /// <summary>
        /// Resolves a bullet crossing cell (curX, curY) against each obstacle there and returns
        /// whether the shot is blocked. Hit obstacles that have health or a door take damage:
        /// light-destroyable ones through DoDamage, and all others through resisted damage delayed
        /// by the bullet's flight time.
        /// </summary>
        public static bool ProcessGunshotOnObstacles(MapRenderer mapRenderer, MapObstacles mapObstacles, float pierceValue, int curX, int curY,
            DamageHitInfo originalDmgHit, CellPosition shooterPos, CellPosition targetPos, float bulletSpeed)
        {
            _mapObstacleIgnoredCache.Clear();
            _mapObjectSearchCache.Clear();

            var shootBlocked = false;
            var obstDmgHit = new DamageHitInfo();
            mapObstacles.RaycastMapObstacles(curX, curY, _mapObjectSearchCache);
            foreach (var obstacle in _mapObjectSearchCache)
            {
                // Obstacles already in the ignored list are skipped, so an obstacle that the
                // raycast lists twice is handled once.
                if (_mapObstacleIgnoredCache.IndexOf(obstacle) != -1) continue;

                Vector3 shooterPosWorld = mapRenderer.ConvertPosToWorld(shooterPos, Vector2.zero);
                
                // The second out value of TryPierceObstacle is its cover flag, so shootContinue
                // here is true only for obstacles treated as cover, and only those obstacles enter
                // the ignored list.
                shootBlocked = !TryPierceObstacle(shooterPos, targetPos, obstacle, originalDmgHit.wasOutOfRange, pierceValue, out var shootContinue, out var wasHit);

                if ((obstacle.ObstacleHealth != null & wasHit) || (obstacle.Door != null & wasHit))
                {
                    var ld = obstacle.GetComponent<LightDestroyble>();
                    if (ld != null)
                    {
                        ld.DoDamage();
                    }
                    else
                    {
                        obstDmgHit.Clone(originalDmgHit);
                        obstDmgHit.ProcessResist(obstacle);

                        CellPosition obsPos = obstacle.OccupiedCells.Count > 0 ? obstacle.OccupiedCells[0] : obstacle.pos;
                        Vector3 obsPosWorld = mapRenderer.ConvertPosToWorld(obsPos, Vector2.zero);

                        // Flight time is the world distance divided by bullet speed, times the
                        // global animation scale, so damage lands when the bullet arrives. For
                        // example, 6 units at speed 12 gives 0.5 before scaling, and speed 0 gives
                        // immediate damage.
                        var distanceInWorld = Vector3.Distance(shooterPosWorld, obsPosWorld);
                        float flyTime;
                        if (bulletSpeed == 0)
                        {
                            flyTime = 0;
                        }
                        else
                        {
                            flyTime = distanceInWorld / bulletSpeed * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult();
                        }
                        
                        // The same rule as for facade walls applies: a hit that did not miss
                        // damages the door, and every other case goes through Injure with the
                        // flight delay.
                        if (obstacle.Door != null && obstDmgHit.wasMiss == false)
                        {
                            obstacle.Door.ReceiveDamage((short)obstDmgHit.finalDmg);
                        }
                        else
                        {
                            obstacle.Injure(obstDmgHit, out var killed, shooterPos, flyTime);
                            if (killed)
                            {
                                mapObstacles.Remove(obstacle);
                            }
                        }
                    }
                }

                if (shootContinue)
                {
                    _mapObstacleIgnoredCache.Add(obstacle);
                }
            }

            _mapObstacleIgnoredCache.Clear();
            _mapObjectSearchCache.Clear();

            return shootBlocked;
        }
        
        /// <summary>
        /// Returns true when a bullet from initialPos gets past mapObstacle. A null obstacle, or a
        /// door that is open or in its remains state, passes with no hit. Cover next to the shooter
        /// passes and sets shootFromCover. Obstacles with health roll separately for hit and for
        /// pierce. Doors without health always count as hit and pass only when shattered, on a 50
        /// percent roll. Anything else passes.
        /// </summary>
        public static bool TryPierceObstacle(CellPosition initialPos, CellPosition targetPos, MapObstacle mapObstacle, bool wasOutOfRange, float pierceValue, out bool shootFromCover, out bool wasHit)
        {
            shootFromCover = false;
            wasHit = false;
            if (mapObstacle == null)
            {
                return true;
            }
            var obstacleHealth = mapObstacle.ObstacleHealth;
            var shootContinue = false;
            
            if (mapObstacle.Door != null)
            {
                if(mapObstacle.Door.State == Door.DoorState.Opened ||  mapObstacle.Door.State == Door.DoorState.Remains)
                {
                    return true;
                }
            }
            
            if(IsTreatedAsCover(mapObstacle, initialPos, targetPos))
            {
                shootFromCover = true;
                return true;
            }
            
            if (obstacleHealth != null)
            {
                // Random.Range with int arguments excludes the upper bound, so rolls run from 1 to
                // 100, and HitChanceOnShoot 70 gives a 70 percent hit chance.
                wasHit = Random.Range(1, 101) <= obstacleHealth.HitChanceOnShoot;

                // The pierce chance starts as pierceValue minus the block chance; a shot that is
                // not out of range adds pierceValue times 100, rounded. The result is compared
                // with a 1 to 100 roll.
                var pierceChance = pierceValue - obstacleHealth.BlockChance;
                if (!wasOutOfRange)
                {
                    pierceChance += Mathf.RoundToInt((pierceValue * 100));
                }

                shootContinue = Random.Range(1, 101) <= pierceChance;
            }
            else if (mapObstacle.Door != null)
            {
                wasHit = true;
                if (mapObstacle.Door.State == Door.DoorState.Shattered)
                {
                    shootContinue = Random.Range(1, 101) <= 50;
                }
            }
            else
            {
                shootContinue = true;
            }
            return shootContinue;
        }
        
        /// <summary>
        /// Sends shards from a hit obstacle into creatures on the eight cells around obstacle.pos.
        /// Damage is the hit's final damage times shardDamageMult, rounded, dealt as pierce damage
        /// with no crit; for example, 25 times 0.4 gives 10. Nothing happens on a miss, on damage
        /// of 0 or less, or when the obstacle has health and that health is already 0 or below.
        /// </summary>
        public static void ProcessShardDamage(Creatures creatures, MapObstacle obstacle, float delay, DamageHitInfo obstacleDmgHit, float shardDamageMult)
        {
            var dmgMult = shardDamageMult;
            var dmgValue = Mathf.RoundToInt(obstacleDmgHit.finalDmg * dmgMult);

            if (obstacleDmgHit.wasMiss || dmgValue <= 0)
            {
                return;
            }

            if (obstacle.ObstacleHealth != null && obstacle.ObstacleHealth.Health <= 0)
            {
                return;
            }

            var shardHitData = new DmgInfo
            {
                damage = "pierce",
                minDmg = dmgValue,
                maxDmg = dmgValue,
                critChance = 0
            };
            var shardDmgHit = new DamageHitInfo(1, 1f, shardHitData, 1, 0, 0, 1, 
                0, false, false)
            {
                woundChanceBonus = 0,
                silenceDmg = false,
                dangerPosition = obstacle.Position
            };

            for (var x = obstacle.pos.X - 1; x <= obstacle.pos.X + 1; x++)
            {
                for (var y = obstacle.pos.Y - 1; y <= obstacle.pos.Y + 1; y++)
                {
                    // The obstacle's own cell is skipped, so only the eight neighbours are hit.
                    if(x == obstacle.pos.X && y == obstacle.pos.Y)
                    {
                        continue;
                    }

                    var atc = creatures.GetCreature(x, y);
                    // Empty cells and creatures that are dead or being thrown back are skipped;
                    // each remaining creature gets delay as its ShootDelayTime before the injury
                    // is applied.
                    if (atc == null || atc.Creature3dView.ThrowBackInProgress || atc.CreatureData.Health.Dead)
                        continue;
                    
                    atc.ShootDelayTime = delay;
                    atc.Injure(shardDmgHit, false, atc.Creature3dView.Descriptor.PutBlood);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as any path cell is seen; cells the grid returns as null are passed
        /// over.
        /// </summary>
        public static bool IsSeenTrajectory(BallisticPath shootPath, MapGrid mapGrid)
        {
            foreach (var cell in shootPath.Path)
            {
                var mapCell = mapGrid.GetCell(cell, true);
                if(mapCell is { isSeen: true })
                {
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Any cell whose surface is not a floor type stops bullets.
        /// </summary>
        public static bool IsBarrierOnWayForBullets(MapGrid mapGrid, int curX, int curY)
        {
            return !(mapGrid.GetCell(curX, curY, true).IsFloorSurfaceType);
        }
        
        /// <summary>
        /// An ally gives cover to a shooter only when it is a different creature standing next to
        /// that shooter.
        /// </summary>
        public static bool CanMonsterBeAllyCover(Creature shooter, Creature creature)
        {
            return creature != shooter && creature.IsAlly(shooter) && MapSystem.IsAdjacent(creature.CreatureData.Position, shooter.CreatureData.Position);
        }

        /// <summary>
        /// Decides whether an obstacle counts as cover for the shooter, which lets shots pass it. A
        /// door that rejects being cover, or anything with a Window component, never counts, and
        /// neither does an obstacle on the target's cell. Otherwise the obstacle counts when one of
        /// its cells is at a Distance of 1 or less from the shooter.
        /// </summary>
        public static bool IsTreatedAsCover(MapObstacle mapObstacle, CellPosition shooterPos, CellPosition shootTarget)
        {
            if (mapObstacle.Door != null)
            {
                if (!mapObstacle.Door.CanBeTreatedAsCover())
                {
                    return false;
                }
            }
            
            if (mapObstacle != null)
            {
                var window = mapObstacle.GetComponent<Window>();
                if (window != null)
                {
                    return false;
                }
            }

            foreach (var obstacleCell in mapObstacle.OccupiedCells)
            {
                if (CellPosition.Distance(shootTarget, obstacleCell) == 0)
                {
                    return false;
                }
            }
            
            foreach (var cell in mapObstacle.OccupiedCells)
            {
                var distance = CellPosition.Distance(shooterPos, cell);
                if (distance <= 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Instantiates the muzzle effect under the shooter's muzzle root and aims it from the
        /// centre of pos toward the centre of the neighbouring cell in direction. LookRotation with
        /// Vector3.forward keeps the effect's forward axis on z and turns its up axis along that
        /// step, and Play receives the neighbouring cell's position.
        /// </summary>
        public static void SpawnMuzzle(Creature3dView shooterView, MapRenderer mapRenderer, Muzzle muzzle, HandsGrip grip, CellPosition pos, Direction direction)
        {
            Transform muzzleRoot = shooterView.GetMuzzleRoot();
            var muzzleParticle = UnityEngine.Object.Instantiate(muzzle.gameObject, muzzleRoot, false).GetComponent<Muzzle>();
            int x = pos.X, y = pos.Y;
            var transform = mapRenderer.CoordsToPositionCenterPivot(x, y);
            CellPosition.ChangePositionByDir(direction, ref x, ref y);
            var lookAt = mapRenderer.CoordsToPositionCenterPivot(x, y);
            muzzleParticle.transform.rotation = Quaternion.LookRotation(Vector3.forward, lookAt - transform);
            muzzleParticle.Play(lookAt);
        }

        /// <summary>
        /// Drops shell gibs at (x, y) for weaponItem. The projectile id comes from the weapon
        /// record's override when one is set, and from the loaded ammo otherwise. The projectile
        /// descriptor must have a bullet prefab, and gibs spawn only when that prefab puts shells
        /// on the floor and the ammo descriptor has gibs.
        /// </summary>
        public static void SpawnShell(GibsController gibsController, int x, int y, BasePickupItem weaponItem)
        {
            var weaponComponent = weaponItem.Comp<WeaponComponent>();
            var ammoDescriptor = weaponComponent.OverridenAmmo.ContentDescriptor as AmmoDescriptor;
            var projectileId = weaponItem.Record<WeaponRecord>().OverrideProjectileId;
            if (string.IsNullOrEmpty(projectileId))
            {
                projectileId = weaponComponent.OverridenAmmo.ProjectileId;
            }
            ProjectileView bullet = (Data.Projectiles.GetRecord(projectileId, true).ContentDescriptor as ProjectileDescriptor).Bullet;
            var pos = new CellPosition(x, y);
            if (bullet == null)
            {
                Debug.LogError($"No bullet prefab is set for weapon {weaponItem.Id}");
                return;
            }

            if (bullet.PutBulletShellsOnFloor && ammoDescriptor.Gibs != null)
            {
                gibsController.SpawnGibs(pos, pos, ammoDescriptor.Gibs);
            }
        }

        /// <summary>
        /// Same as the overload below, but discards the total hits and allAps.
        /// </summary>
        public static float GetAverageHits(MapRenderer mapRenderer, MapGrid mapGrid, Creature shooter, BallisticPath ballisticPath, BasePickupItem weaponItem, CellPosition target)
        {
            return GetAverageHits(mapRenderer, mapGrid, shooter, ballisticPath, weaponItem, target, out _, out _);
        }
        
        /// <summary>
        /// Returns the expected hits for a full magazine divided by allAps, which is the shot count
        /// plus reload duration; melee weapons return 1. For example, capacity 30 with 3 ammo per
        /// shot gives 10 shots; at 0.5 hits each that is 5 hits, and with reload 2 the result is 5
        /// / 12, about 0.42.
        /// </summary>
        public static float GetAverageHits(MapRenderer mapRenderer, MapGrid mapGrid, Creature shooter, BallisticPath ballisticPath, BasePickupItem weaponItem, CellPosition target, 
            out float allHits, out float allAps)
        {
            var weaponRecord = weaponItem.Record<WeaponRecord>();
            var weaponComponent = weaponItem.Comp<WeaponComponent>();
            if (weaponRecord.IsMelee)
            {
                allHits = 1;
                allAps = 1;
                return 1;
            }
            
            var avgHitsInSingleShot = ApproximateHits(mapRenderer, mapGrid, shooter, ballisticPath, weaponItem, target);
            var shootsAmount = weaponRecord.MagazineCapacity / weaponComponent.CurrentFireMode.AmmoPerShot;
            allHits = avgHitsInSingleShot * shootsAmount;
            allAps = shootsAmount + weaponRecord.ReloadDuration;
            
            return allHits / allAps;
        }
        
        /// <summary>
        /// Estimates hits from one shot. The zero-scatter path must contain the target, or the
        /// result is 0. Two more paths, at plus and minus the shooter's scatter, give border cells
        /// at the target's index, clamped to each path's last cell. The hits per shot are divided
        /// by the cell width between those borders and scaled by range accuracy clamped to 0..1.
        /// For example, borders 3 apart give a width of 4, and accuracy 0.8 with 2 base hits gives
        /// 0.4.
        /// </summary>
        public static float ApproximateHits(MapRenderer mapRenderer, MapGrid mapGrid, Creature shooter, BallisticPath ballisticPath, BasePickupItem weaponItem, CellPosition target)
        {
            // All three GetShootPath calls receive the same ballisticPath, so each result is read
            // before the next call is made.
            ballisticPath.Clear();
            
            var weaponComponent = weaponItem.Comp<WeaponComponent>();
            // Bullets per shot are ammo per shot times bullet casts per shot.
            var baseHits = weaponComponent.CurrentFireMode.AmmoPerShot * weaponComponent.BulletCastsPerShot;
            
            
            var centerWayPath = GetShootPath(mapRenderer, mapGrid, shooter, ballisticPath, weaponItem, target, out _, 
                isPrecise: true, preciseScatterAngle:0f);
            
            if(!centerWayPath.Path.Contains(target))
            {
                return 0f;
            }
            
            var targetIndex = centerWayPath.Path.IndexOf(target);

            var scatterAngle = shooter.CreatureData.GetScatterAngle(weaponItem);
            
            var leftborderWayPath = GetShootPath(mapRenderer, mapGrid, shooter, ballisticPath, weaponItem, target, out _,
                isPrecise: true, preciseScatterAngle: scatterAngle);
            var leftBorderCell = leftborderWayPath.Path.Count > 0 ? leftborderWayPath.Path[Mathf.Min(targetIndex, leftborderWayPath.Path.Count - 1)] : target;
            
            var rightBorderWayPath = GetShootPath(mapRenderer, mapGrid, shooter, ballisticPath, weaponItem, target, out _, 
                isPrecise: true, preciseScatterAngle: -scatterAngle);
            var rightBorderCell = rightBorderWayPath.Path.Count > 0
                ? rightBorderWayPath.Path[Mathf.Min(targetIndex, rightBorderWayPath.Path.Count - 1)]
                : target;
            var maxDistance = CellPosition.Distance(rightBorderCell, leftBorderCell) + 1;

            return Mathf.Clamp(shooter.CreatureData.GetRangeAccuracyNorm(weaponItem), 0f, 1f) * (1f / maxDistance) *
                     baseHits;
        }
        
        /// <summary>
        /// A shot counts as being from cover when an obstacle on the first ray cell toward the
        /// target counts as cover under IsTreatedAsCover. The pooled list is released on both
        /// return paths.
        /// </summary>
        public static bool IsShotFromCover(MapGrid mapGrid, MapObstacles mapObstacles, CellPosition shooterPos, CellPosition targetPos)
        {
            var visionException = VisionRayMath.CreateRay(mapGrid, shooterPos.X, shooterPos.Y, targetPos.X, targetPos.Y, 0, false, false, false, false, false);
            // A single Step gives the ray's first position after its start, which is the only cell
            // checked for cover.
            VisionRayMath.Step(ref visionException);
            var rayfirstPos = visionException.CurrentPosition;
            
            var obstacles = CollectionPool<List<MapObstacle>, MapObstacle>.Get();

            mapObstacles.RaycastMapObstacles(rayfirstPos.X, rayfirstPos.Y, obstacles);
            foreach (var obstacle in obstacles)
            {
                if (IsTreatedAsCover(obstacle, shooterPos, targetPos))
                {
                    CollectionPool<List<MapObstacle>, MapObstacle>.Release(obstacles);
                    return true;
                }
            }

            CollectionPool<List<MapObstacle>, MapObstacle>.Release(obstacles);
            return false;
        }
    }
}
