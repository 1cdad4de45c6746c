/*
 * Builds grid projectiles, assembles per-shot stats from a shooter's weapon, ammo and perks, and
 * moves every Ballistic entity cell by cell each dungeon frame. CreateBallistic sets up the ray
 * and tile timing. Update adds frame time and, for each full tile duration, calls Next to step the
 * ray, then creates collision entities for obstacles, walls and creatures in the new cell. Next
 * applies the distance and ricochet limits and calls TryReflect to rebuild the ray off a wall.
 * Update puts the world collections in static fields so its per-entity lambda reads them instead
 * of capturing them, and nulls them when done.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public static class BallisticSystem
    {
        /// <summary>
        /// How far, in cells, an aim direction is extended to pick the cell a ray aims at, so an
        /// imprecise shot keeps going past the clicked target. Also the default for
        /// CreateRayFromDirection.
        /// </summary>
        private const float SCATTER_CALCULATION_DISTANCE = 20f;
        private const double VISION_RAY_SHIFT = 0.15;

        /// <summary>
        /// These four are set at the start of Update and nulled at its end, so they are only
        /// non-null while Update runs.
        /// </summary>
        private static Entities _cacheEntities;
        private static MapGrid _cacheMapGrid;
        private static Creatures _cacheCreatures;
        private static MapObstacles _cacheMapObstacles;

        /// <summary>
        /// When set, Update uses OverridenDeltaTime as the frame step instead of Time.deltaTime.
        /// </summary>
        public static bool IsOverridenDeltaTime;
        public static float OverridenDeltaTime;
        /// <summary>
        /// Holds the step chosen by the most recent Update.
        /// </summary>
        public static float DeltaTime = 0f;

        /// <summary>
        /// Rotates the aim by a uniform random angle in [-scatterAngle, scatterAngle], then aims
        /// the ray either at the exact target (isPreciseTarget) or at a far cell on the rotated
        /// line. Example with no scatter: source (2,3), target (5,3) gives direction (3,0),
        /// targetAt = floor((2.5,3.5)+(20,0)) = (22,3) and target2 = floor((2.5,3.5)+(3,0)) =
        /// (5,3); the ray aims at (22,3) unless the target is precise.
        /// </summary>
        public static Ballistic CreateBallistic(MapGrid mapGrid, CellPosition source, CellPosition target, Vector3 sourceWorldPos, float speed, 
            float scatterAngle = 0f, int maxDistance = -1, int maxRicochets = 0, bool isPreciseTarget = false)
        {
            Ballistic ballistic = new();
            
            Vector2 direction = new Vector2(target.X - source.X, target.Y - source.Y);
            float scatter = UnityEngine.Random.Range(-scatterAngle, scatterAngle);
            direction = direction.Rotate(scatter);
            // Cell centres are used (the +0.5), so flooring the shifted point picks the cell the
            // line actually lands in.
            Vector2 landingPerPos = new Vector2(source.X + 0.5f, source.Y + 0.5f) + (direction.normalized * SCATTER_CALCULATION_DISTANCE);
            CellPosition targetAt = new CellPosition((int)Mathf.FloorToInt(landingPerPos.x), (int)Mathf.FloorToInt(landingPerPos.y));
            Vector2 targetPerPos = new Vector2(source.X + 0.5f, source.Y + 0.5f) + direction;
            CellPosition target2 = new CellPosition((int)Mathf.FloorToInt(targetPerPos.x), (int)Mathf.FloorToInt(targetPerPos.y));
            CellPosition target3 = isPreciseTarget ? target : targetAt;

            VisionRay ray = VisionRayMath.CreateRay(mapGrid, 
                source.X, source.Y, 
                target3.X, target3.Y, 
                target2.X, target2.Y,
                VISION_RAY_SHIFT, true);
            
            // All three positions start at the source, so the first Next step compares against the
            // shooter's own cell.
            ballistic.Ray = ray;
            ballistic.TargetAtPosition = target;
            ballistic.InitialWorldPos = sourceWorldPos;
            ballistic.InitialPosition = source;
            ballistic.PreviousPosition = source;
            ballistic.CurrentPosition = source;
            // MaxDistance at or below zero means no distance limit in Next; the default -1 is
            // unlimited.
            ballistic.MaxDistance = maxDistance;
            ballistic.MaxRicochets = maxRicochets;
            // Seconds per tile: speed 10 with a time-scale multiplier of 1 gives 0.1. A speed of 0
            // yields infinity, so Time never reaches it and the projectile never advances.
            ballistic.PassTileDuration = (1.0f / speed) * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsBulletGlobalTimeScaleMult();
            // Starting halfway through a tile means the first step happens after half the normal
            // wait; with 0.1 per tile, after 0.05.
            ballistic.Time = ballistic.PassTileDuration * 0.5f;
            return ballistic;
        }
        
        /// <summary>
        /// Returns false and logs an error when the current weapon, its WeaponComponent, its
        /// WeaponRecord, a projectile id or the ammo is missing; runTimeData is then a default
        /// value. On success it holds a snapshot of the shooter's stats taken at call time.
        /// </summary>
        public static bool TryCreateProjRuntimeData(CreatureData creatureData, ProjectileRecord projectileRecord, out ProjectileRuntimeData runTimeData, bool isShootFromCover = false)
        {
            runTimeData = new ProjectileRuntimeData();

            BasePickupItem weapon = creatureData.Inventory.CurrentWeapon;
            if (weapon == null)
            {
                Debug.LogError("[ProjRuntimeData] weaponItem is null, creature=" + creatureData?.LocalizationId);
                return false;
            }
            
            WeaponComponent weaponComponent = weapon.Comp<WeaponComponent>();
            if (weaponComponent == null)
            {
                Debug.LogError("[ProjRuntimeData] weapon.Comp<WeaponComponent>() is null, itemId=" + weapon.Id);
                return false;
            }

            var weaponRecord = weapon.Record<WeaponRecord>();
            if (weaponRecord == null)
            {
                Debug.LogError("[ProjRuntimeData] weaponRecord is null, itemId=" + weapon.Id);
                return false;
            }

            // Grenade launchers never take the id from their ammo, so they only get an id through
            // OverrideProjectileId; any non-empty override beats the ammo's id for every weapon
            // class.
            string projectileId = weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher ? null : weaponComponent.OverridenAmmo?.ProjectileId;
            if (!string.IsNullOrEmpty(weaponRecord.OverrideProjectileId))
            {
                projectileId = weaponRecord.OverrideProjectileId;
            }
            
            if (string.IsNullOrEmpty(projectileId))
            {
                Debug.LogError("[ProjRuntimeData] projectileId is null or empty, weapon=" + weapon.Id);
                return false;
            }

            
            
            // Multi-cast shots split damage evenly: 8 casts per shot give each cast a 0.125
            // multiplier before the creature's range multiplier is applied. Grenade launchers
            // always count as one cast.
            int bulletCasts = weaponRecord.WeaponClass == WeaponClass.GrenadeLauncher ? 1 : weaponComponent.BulletCastsPerShot;
            float overallDamageMult = 1f;
            if (bulletCasts > 1)
            {
                overallDamageMult *= 1f / bulletCasts;
            }
            
            overallDamageMult *= creatureData.OverallRangeDamageMult(weapon);

            var damage = weaponComponent.Damage;
            
            // Overclock effect values are summed and rounded to whole points before being added to
            // the weapon damage.
            damage += Mathf.RoundToInt(creatureData.EffectsController.SumEffectsValue<OverclockEffect>(w => w.Value));
            
            var weaponDmgInfo = new DmgInfoRuntime
            {
                DamageTypeId = SharedStringIds.Register(damage.damage),
                MinDmg = damage.minDmg,
                MaxDmg = damage.maxDmg,
                CritChance = damage.critChance,
                CritDmg = damage.critDmg
            };
            
            if (weaponComponent.OverridenAmmo == null)
            {
                Debug.LogError("[ProjRuntimeData] OverridenAmmo is null, itemId=" + weapon.Id);
                return false;
            }
            
            bool isPhysicalDamage = Data.DamageTypes.GetRecord(damage.damage).IsPhysical;
            
            string statusEffect = StatusEffectsSystem.GetPrimaryStatusEffectId(damage.damage, weaponComponent);
            
            float projExplosionChance = 0f;
            int expId = -1;
            float woundDamageBonus = 0f;
            // Only the ammo type adds these bonuses. SuperHeavy gets a perk explosion chance and
            // an explosion id, the id being looked up only when the chance is positive, so expId
            // stays -1 otherwise. Medium and Bullets add a perk wound chance.
            switch (weaponRecord.RequiredAmmo)
            {
                case "SuperHeavy":
                    projExplosionChance += PerkSystem.GetPerkParameterSumFloat(creatureData, "FProjectileExplosionChance", weaponRecord.WeaponClass, weaponRecord.WeaponSubClass);
                    if (projExplosionChance > 0)
                    {
                        expId = SharedStringIds.Register(PerkSystem.GetPerkParameterString(creatureData, "SProjectileExplosionId"));
                    }
                    break;
                
                case "Medium":
                case "Bullets":
                    woundDamageBonus += PerkSystem.GetPerkParameterSumFloat(creatureData, "F9mm42WoundChance", WeaponClass.None, WeaponSubClass.None);
                    break;
            }
            
            float rangeCritChanceBonus = creatureData.GetRangeCritChanceBonus();
            float critDamageBonus = creatureData.GetCritDamageBonus();
            // Implicit weapons also take the barehand crit chance and crit damage perks.
            if (weaponRecord.IsImplicit)
            {
                rangeCritChanceBonus += PerkSystem.GetPerkParameterSumFloat(creatureData, "FBarehandCritChance", WeaponClass.None, WeaponSubClass.None);
                critDamageBonus += PerkSystem.GetPerkParameterSumFloat(creatureData, "FBarehandCritDmg", WeaponClass.None, WeaponSubClass.None);
            }

            float incendiaryChance = 0f;
            // The shooter's burn chance bonus only counts when the ammo itself has an incendiary
            // trait; with no trait the chance stays 0.
            if (ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FIncendiaryChance", out float incendiaryChanceAmmo))
            {
                incendiaryChance = incendiaryChanceAmmo + creatureData.GetBurnChanceBonus();
            }
            
            // The success flags are ignored and only the out values are used. Suppressed accuracy
            // is read from the weapon's traits, the rest from the ammo's.
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FStunChance", out float ammoStunChance);
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "IEnemyStunDuration", out int ammoStunDuration);
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FThrowbackChance", out float knockBackChanceAmmo);
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FCorrosiveEffect", out float corrosiveModifier);
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FBackstabCritDmg", out float backstabCritDmg);
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FBackstabCritChance", out float backstabCritChance);
            ItemTraitSystem.TryGetValue(weaponComponent.Traits, "FSuppressedAccuracy", out float suppressedAccuracy);
            ItemTraitSystem.TryGetValue(weaponComponent.OverridenAmmo.Traits, "FPainDamageMult", out float painMult);
            
            // The physical wound bonus only applies when the weapon's damage type is physical.
            var woundBonus = new WoundBonus
            {
                DotDamage = creatureData.GetAddedBleedDamageBonus(weapon),
                PhysicalWoundDamage = isPhysicalDamage ? creatureData.GetAddedPhysicalWoundDamageBonus() : 0,
            };
            
            // Boolean traits are tested only for presence; the stored bool is discarded.
            // BLaserSight sets both IsMaxHitChance and NoCrit. PainMult starts at 1: an ammo pain
            // value of 0.25 and a creature bonus of 0.1 give 1.35.
            runTimeData = new ProjectileRuntimeData
            {
                Speed = projectileRecord.Speed,
                Accuracy = creatureData.GetAccuracy(weapon, isShootFromCover),
                PierceChance = creatureData.GetPierceBonus(),
                OverallDmgMult = overallDamageMult,
                Range = weaponComponent.Range + creatureData.GetFirearmRangeBonus(weaponRecord),
                CritDamageBonus = critDamageBonus,
                CritChanceBonus = rangeCritChanceBonus,
                EffectiveRangeStarts = weaponComponent.EffectiveRangeStarts,
                Falloff = creatureData.GetFalloff(weaponComponent),
                WeaponDamage = weaponDmgInfo,
                WoundChanceBonus = creatureData.GetAttackWoundChanceBonus() + woundDamageBonus,
                WoundChanceMult = creatureData.AttackWoundChanceMult,
                ArmorPen = creatureData.GetArmorPenetration(),
                DoAmpOnWound = ItemTraitSystem.TryGetValue(weaponComponent.Traits, "BMutilate", out bool _),
                DoSilentDmg = weaponComponent.Suppressor,
                StatusEffectId = SharedStringIds.Register(statusEffect),
                StatusEffectDmgMult = creatureData.GetStatusEffectOnHitMultBonus(statusEffect),
                StatusEffectChanceToApplyBonus = weaponComponent.OverridenAmmo.ChanceToApply,
                StatusEffectDamageModBonus = weaponComponent.OverridenAmmo.StatusDamageModifier,
                StatusEffectResistModBonus = weaponComponent.OverridenAmmo.StatusResistModifier,
                WeaponId = SharedStringIds.Register(weapon.Id),
                OwnerNameTagId = SharedStringIds.Register(creatureData.LocalizationId),
                CreatureOwnerAlliance = creatureData.CreatureAlliance,
                IncendiaryChance = incendiaryChance,
                AmmoStunChance = ammoStunChance,
                AmmoStunDuration = ammoStunDuration,
                AmmoKnockBackChance = knockBackChanceAmmo,
                HasExtraKnockback = ItemTraitSystem.TryGetValue(weaponComponent.Traits, "BExtraKnockback", out bool _),
                IsMaxHitChance = ItemTraitSystem.TryGetValue(weaponComponent.Traits, "BLaserSight", out bool _),
                NoCrit = ItemTraitSystem.TryGetValue(weaponComponent.Traits, "BLaserSight", out bool _),
                CorrosiveModifier = corrosiveModifier,
                WoundBonus = woundBonus,
                BackstabCritDamage = backstabCritDmg,
                BackstabCritChance = backstabCritChance,
                SuppressedAccuracy = suppressedAccuracy,
                PainMult = 1f + painMult + creatureData.GetInflictPainMult(),
                ExtraSkipAP = creatureData.GetExtraPainSkipAP(),
                ShotFromCover = isShootFromCover,
                RootChance = 0f,
                ProjectileExplosionChance = projExplosionChance,
                ProjectileExplosionId = expId,
                MakeBloodDecals = projectileRecord.MakeBloodDecals,
                ExplosionDamageMult = creatureData.GrenadeDamageMult,
            };
            
            return true;
        }


        /// <summary>
        /// Runs in the dungeon loop group. For each Ballistic, leftover time can cover several
        /// tiles in one frame: with 0.1 per tile, Time 0.05 and a 0.17 step, Time becomes 0.22, two
        /// steps run and 0.02 carries over. Every return inside the lambda ends that entity's work
        /// for this frame only. ProjectileReachedMax goes on the projectile entity itself; each
        /// collision becomes a new entity.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Dungeon)]
        public static void Update(Entities entities, MapGrid mapGrid, Creatures creatures, MapObstacles mapObstacles)
        {
            _cacheEntities = entities;
            _cacheMapGrid = mapGrid;
            _cacheCreatures = creatures;
            _cacheMapObstacles = mapObstacles;

            DeltaTime = IsOverridenDeltaTime
                ? OverridenDeltaTime
                : Time.deltaTime;
            
            entities
            .Filter()
            .ForEach(((int id, ref Ballistic ballistic) =>
            {
                ballistic.Time += DeltaTime;
                
                // The duration is subtracted before stepping, so a step that returns early still
                // uses up its time.
                while (ballistic.Time >= ballistic.PassTileDuration)
                {
                    ballistic.Time -= ballistic.PassTileDuration;

                    // ReachedMax is checked before stepping, so the cell where the limit was set
                    // is still checked for collisions, and the projectile ends on the next tile
                    // tick.
                    if (ballistic.ReachedMax)
                    {
                        _cacheEntities.Add(id, new ProjectileReachedMax());
                        return;
                    }
                    
                    // Next returns false only when the new cell is outside the grid.
                    if (!Next(_cacheMapGrid, ref ballistic, out bool hitWall))
                    {
                        _cacheEntities.Add(id, new ProjectileReachedMax());
                        return;
                    }
                    
                    var currentCell  = ballistic.CurrentPosition;
                    var prevCell = ballistic.PreviousPosition;

                    MapCell cell = _cacheMapGrid.GetCell(currentCell);
                    if (cell == null)
                    {
                        _cacheEntities.Add(id, new ProjectileReachedMax());
                        return;
                    }

                    bool shouldWaitForDoor = false;
                    
                    // A pooled list avoids allocating once per tile. It is handed back after the
                    // obstacle loop.
                    List<MapObstacle> mapObstacles = CollectionPool<List<MapObstacle>, MapObstacle>.Get();
                    _cacheMapObstacles.RaycastMapObstacles(currentCell.X, currentCell.Y, mapObstacles);
                    foreach (MapObstacle mapObstacle in mapObstacles)
                    {
                        // With OnlyFinalCollision, nothing in a cell counts until the ray reaches
                        // its target cell; leaving here skips the wall and creature checks for
                        // this frame too.
                        if (ballistic.OnlyFinalCollision && !ballistic.Ray.CurrentPosition.Equals(ballistic.Ray.TargetPosition))
                        {
                            return;
                        }

                        // Obstacles next to the shooter that count as cover are passed over, so
                        // firing out from behind cover does not hit one's own cover.
                        if (IsValidObstacleTarget(cell, mapObstacle))
                        {
                            if (IsTreatedAsCover(mapObstacle, ballistic.InitialPosition, ballistic.TargetAtPosition))
                            {
                                continue;
                            }
                            
                            // A closed door turns off the wall collision below. Door cells count
                            // as walls in IsWall, so the door is hit as an obstacle instead of as
                            // a wall.
                            if (mapObstacle.Door != null && mapObstacle.Door.State != Door.DoorState.Opened)
                            {
                                shouldWaitForDoor = true;
                            }
                            
                            // Each collision is its own entity: a ProjectileCollision with
                            // distance, cells and owner, plus a component naming what was hit.
                            int entId = _cacheEntities.CreateEntity();
                            _cacheEntities.Add(entId, new ProjectileCollision
                            {
                                Distance = ballistic.PassedDistance,
                                Position = currentCell,
                                PrevPosition = prevCell,
                                ProjectileId = id,
                                OwnerUid = ballistic.OwnerUid
                            });

                            _cacheEntities.Add(entId, new CollisionWithObstacle
                            {
                                ObstacleUid = mapObstacle.UniqueId
                            });
                        }
                    }
                    CollectionPool<List<MapObstacle>, MapObstacle>.Release(mapObstacles);

                    // hitWall comes from Next and is also set when the wall caused a ricochet, so
                    // a bounce still records a wall collision.
                    if (hitWall && !shouldWaitForDoor)
                    {
                        if (ballistic.OnlyFinalCollision && !ballistic.Ray.CurrentPosition.Equals(ballistic.Ray.TargetPosition))
                        {
                            return;
                        }
                        
                        int entId = _cacheEntities.CreateEntity();
                        
                        _cacheEntities.Add(entId, new ProjectileCollision
                        {
                            Distance = ballistic.PassedDistance,
                            Position = ballistic.CurrentPosition,
                            PrevPosition = ballistic.PreviousPosition,
                            ProjectileId = id,
                            OwnerUid = ballistic.OwnerUid
                        });

                        _cacheEntities.Add(entId, new CollisionWithWall());
                    }

                    var creature = _cacheCreatures.GetCreature(currentCell);
                    if (creature != null)
                    {
                        var owner = _cacheCreatures.GetCreature(ballistic.OwnerUid);
                        // && binds tighter than ||, so the ally-cover test skips the creature
                        // whether or not OnlyFinalCollision is set.
                        if (ballistic.OnlyFinalCollision && !ballistic.Ray.CurrentPosition.Equals(ballistic.Ray.TargetPosition) ||
                            FirearmSystem.CanMonsterBeAllyCover(owner, creature))
                        {
                            return;
                        }
                        
                        int entId = _cacheEntities.CreateEntity();
                        
                        _cacheEntities.Add(entId, new ProjectileCollision
                        {
                            Distance = ballistic.PassedDistance,
                            Position = currentCell,
                            PrevPosition = prevCell,
                            ProjectileId = id,
                            OwnerUid = ballistic.OwnerUid
                        });

                        _cacheEntities.Add(entId, new CollisionWithCreature
                        {
                            CreatureUid = creature.CreatureData.UniqueId
                        });
                    }
                }
            }));

            // Cleared so the static fields keep no world references between frames.
            _cacheEntities = null;
            _cacheMapGrid = null;
            _cacheCreatures = null;
            _cacheMapObstacles = null;
        }

        /// <summary>
        /// Advances the ray to the next cell, adds one to PassedDistance per cell, and sets
        /// ReachedMax when PassedDistance equals a positive MaxDistance. A wall cell sets hitWall
        /// and, if ricochets are allowed, tries to reflect. With MaxRicochets 1, the first bounce
        /// sets the count to 1 and travel continues; a second wall contact raises it to 2 and sets
        /// ReachedMax, so the next tick ends the projectile.
        /// </summary>
        private static bool Next(MapGrid mapGrid, ref Ballistic ballistic, out bool hitWall)
        {
            hitWall = false;
            
            CellPosition currentCell;
            
            // The ray can take several sub-steps inside one cell, so stepping repeats until the
            // cell changes. Right after a ricochet one step is accepted even if it lands on the
            // previous cell, so a bounced projectile can go back the way it came.
            do
            {
                VisionRayMath.Step(ref ballistic.Ray);
                currentCell = ballistic.Ray.CurrentPosition;
            } while (currentCell.Equals(ballistic.PreviousPosition) && !ballistic.AfterRicochet);

            ballistic.PassedDistance++;
            ballistic.PreviousPosition = ballistic.CurrentPosition;
            ballistic.CurrentPosition = currentCell;
			// Reset on every step, so the exception above covers only the first step after a
			// bounce.
			ballistic.AfterRicochet = false;
            
            if (ballistic.MaxDistance > 0 && ballistic.PassedDistance == ballistic.MaxDistance)
            {
                ballistic.ReachedMax = true;
            }

            MapCell mapCell = mapGrid.GetCell(ballistic.CurrentPosition);
            if (mapCell == null)
            {
                return false;
            }

            if (IsWall(mapCell))
            {
                hitWall = true;
                // MaxRicochets of zero or less means the wall stops the projectile without a
                // reflection.
                if (ballistic.MaxRicochets <= 0)
                {
                    return true;
                }

                Vector2 normal;
                // A failed reflection leaves the ray and the count unchanged.
                if (TryReflect(mapGrid, ballistic.CurrentPosition, ref ballistic, out normal))
                {
                    ballistic.AfterRicochet = true;
                    ballistic.CurrentRicochets++;
                    if (ballistic.CurrentRicochets > ballistic.MaxRicochets && ballistic.MaxRicochets != -1)
                    {
                        ballistic.ReachedMax = true;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Rebuilds the ray from the wall cell with one axis of its direction flipped. A purely
        /// horizontal or vertical ray simply reverses. A diagonal ray flips whichever axis has an
        /// open neighbour on the side it bounces toward, choosing first by dir. Returns false with
        /// a zero normal when neither candidate neighbour is open.
        /// </summary>
        private static bool TryReflect(MapGrid mapGrid, CellPosition cellPosition, ref Ballistic ballistic, out Vector2 normal)
        {
            // Unity's Mathf.Sign returns 1 for zero, so a zero delta would read as positive; the
            // epsilon checks below catch zero deltas before the quadrant tests.
            float xDir = Mathf.Sign((float)ballistic.Ray.DeltaX);
            float yDir = Mathf.Sign((float)ballistic.Ray.DeltaY);
            if (Mathf.Abs((float)ballistic.Ray.DeltaX) < Mathf.Epsilon)
            {
                // A ray moving down (negative DeltaY) gets a positive DeltaY, and the reverse.
                ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, ballistic.Ray.DeltaY < 0);
                normal = yDir > 0 ? Vector2.down : Vector2.up;
                
                return true;
            }

            if (Mathf.Abs((float)ballistic.Ray.DeltaY) < Mathf.Epsilon)
            {
                ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, ballistic.Ray.DeltaX < 0);
                normal = xDir > 0 ? Vector2.left : Vector2.right;
                
                return true;
            }
            
            // Off-grid neighbours come back null, and IsWall(null) is false, so they count as
            // open.
            MapCell rightCell = GetNearCell(mapGrid, cellPosition, 1, 0);
            MapCell leftCell = GetNearCell(mapGrid, cellPosition, -1, 0);
            MapCell upCell = GetNearCell(mapGrid, cellPosition, 0, 1);
            MapCell downCell = GetNearCell(mapGrid, cellPosition, 0, -1);

            bool isLeftEmpty = !IsWall(leftCell);
            bool isRightEmpty = !IsWall(rightCell);
            bool isUpEmpty = !IsWall(upCell);
            bool isDownEmpty = !IsWall(downCell);

            // Uses the signed deltas. For a left-down ray with DeltaX -1 and DeltaY -3, dir is 2,
            // above the 0.005 threshold, so flipping X toward an open right-hand cell is tried
            // before flipping Y.
            double dir = ballistic.Ray.DeltaX - ballistic.Ray.DeltaY;
            
            // In every quadrant the force-shift flag passed matches the new direction: X flipped
            // positive uses forceRightShift, Y flipped positive forceUpShift, Y negative
            // forceDownShift, X negative forceLeftShift.
            if (xDir < 0 && yDir < 0)
            {
                if (dir > 0.005f)
                {
                    if (isRightEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }
                    
                    if (isUpEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }
                }
                else
                {
                    if (isUpEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }
                    if (isRightEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }
                    
                }
            }
            else if (xDir < 0 && yDir > 0)
            {
                if (dir > 0.005f)
                {
                    if (isRightEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }
                    
                    if (isDownEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }
                }
                else
                {
                    if (isDownEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }
                    if (isRightEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, true, false, true);
                        normal = Vector2.right;
                        return true;
                    }
                    
                }
            }
            else if (xDir > 0 && yDir < 0)
            {
                if (dir > 0.005f)
                {
                    if (isLeftEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }

                    if (isUpEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }
                }
                else
                {
                    if (isUpEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, true, false, false, true);
                        normal = Vector2.up;
                        return true;
                    }
                    if (isLeftEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }

                    
                }
            }
            else if (xDir > 0 && yDir > 0)
            {
                if (dir > 0.005f)
                {
                    if (isLeftEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }

                    if (isDownEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }
                }
                else
                {
                    if (isDownEmpty)
                    {
                        ballistic.Ray = GetRayWithY(mapGrid, cellPosition, ref ballistic.Ray, false, false, false, false, true);
                        normal = Vector2.down;
                        return true;
                    }
                    if (isLeftEmpty)
                    {
                        ballistic.Ray = GetRayWithX(mapGrid, cellPosition, ref ballistic.Ray, false, true);
                        normal = Vector2.left;
                        return true;
                    }
                    
                }
            }

            normal = Vector2.zero;
            
            return false;
        }

        /// <summary>
        /// Returns whatever the grid gives for the offset cell, which may be null off the map.
        /// </summary>
        private static MapCell GetNearCell(MapGrid mapGrid, CellPosition cellPosition, int xDeviation, int yDeviation)
        {
            var target = new CellPosition(cellPosition.X + xDeviation, cellPosition.Y + yDeviation);
            return mapGrid.GetCell(target);

        }

        /// <summary>
        /// Keeps DeltaY and forces the sign of DeltaX. For example DeltaX 2, DeltaY -1 with
        /// isXPositive false becomes direction (-2,-1), and a new ray is cast from source.
        /// </summary>
        private static VisionRay GetRayWithX(MapGrid mapGrid, CellPosition source, ref VisionRay ray, bool isXPositive,
            bool forceLeftShift = false, 
            bool forceRightShift = false, 
            bool forceUpShift = false, 
            bool forceDownShift = false)
        {
            int xDir = isXPositive ? 1 : -1;
            
            float x = Mathf.Abs((float)ray.DeltaX) * xDir;
            float y = (float)ray.DeltaY;
            return CreateRayFromDirection(mapGrid, 
                source, 
                new Vector2(x, y), 
                forceLeftShift: forceLeftShift, 
                forceRightShift: forceRightShift, 
                forceUpShift: forceUpShift,
                forceDownShift: forceDownShift);
        }

        /// <summary>
        /// Mirror of GetRayWithX: keeps DeltaX and forces the sign of DeltaY.
        /// </summary>
        private static VisionRay GetRayWithY(MapGrid mapGrid, CellPosition source, ref VisionRay ray, bool isYPositive,
            bool forceLeftShift = false, 
            bool forceRightShift = false, 
            bool forceUpShift = false, 
            bool forceDownShift = false)
        {
            float x = (float)ray.DeltaX;
            int yDir = isYPositive ? 1 : -1;
            float y = Mathf.Abs((float)ray.DeltaY) * yDir;
            return CreateRayFromDirection(mapGrid, 
                source, 
                new Vector2(x, y), 
                forceLeftShift: forceLeftShift, 
                forceRightShift: forceRightShift, 
                forceUpShift: forceUpShift,
                forceDownShift: forceDownShift);
        }

        /// <summary>
        /// A negative scatterCalculationDistance becomes SCATTER_CALCULATION_DISTANCE.
        /// shiftCalculationDistance is passed to VisionRayMath unchanged, including its -1 default.
        /// </summary>
        private static VisionRay CreateRayFromDirection(
            MapGrid mapGrid, 
            CellPosition source, 
            Vector2 direction,
            double maxShift = 0.3f,
            float scatterCalculationDistance = -1f,
            float shiftCalculationDistance = -1f,
            bool forceLeftShift = false,
            bool forceRightShift = false,
            bool forceUpShift = false,
            bool forceDownShift = false)
        {
            if (scatterCalculationDistance < 0)
            {
                scatterCalculationDistance = SCATTER_CALCULATION_DISTANCE;
            }
            return VisionRayMath.CreateRayFromDirection(mapGrid, source, direction, scatterCalculationDistance, maxShift, shiftCalculationDistance, forceLeftShift, forceRightShift, forceUpShift, forceDownShift);
        }

        /// <summary>
        /// Null means off-grid and is not a wall. Door cells count as walls regardless of door
        /// state.
        /// </summary>
        private static bool IsWall(MapCell mapCell)
        {
            if (mapCell == null)
            {
                return false;
            }
            return mapCell.IsWallSurfaceType || mapCell.IsDoor;
        }

        /// <summary>
        /// Order matters. Corpse storages never count. Any obstacle with positive health counts,
        /// even an open door. Otherwise, a door on a floor cell that is Opened or Remains is passed
        /// through. Light destroyables count at any health, and the last case is a door with
        /// positive door health. For example, an opened door with ObstacleHealth 0 on a floor cell
        /// is not hit.
        /// </summary>
        private static bool IsValidObstacleTarget(MapCell cell, MapObstacle mapObstacle)
        {
            if (mapObstacle.HasComponent<CorpseStorage>()) // skip corpse storages
            {
                return false;
            }
            if (mapObstacle.ObstacleHealth != null && mapObstacle.ObstacleHealth.Health > 0)
            {
                return true;
            }

            if (mapObstacle.Door != null && cell.IsFloorSurfaceType)
            {
                if (mapObstacle.Door.State == Door.DoorState.Opened || mapObstacle.Door.State == Door.DoorState.Remains)
                {
                    return false;
                }
            }

            if (mapObstacle.HasComponent<LightDestroyble>())
            {
                return true;
            }
                        
            return mapObstacle.Door != null && mapObstacle.Door.Health > 0;
        }
        
        /// <summary>
        /// True only when the obstacle lies within a CellPosition.Distance of 1 of the shooter and
        /// does not occupy the target cell. Doors that refuse to act as cover never do, and neither
        /// do windows. The target check runs over all occupied cells first, so an obstacle covering
        /// both shooter and target is never cover.
        /// </summary>
        private static bool IsTreatedAsCover(MapObstacle mapObstacle, CellPosition shooterPos, CellPosition shootTarget)
        {
            if (mapObstacle.Door != null && !mapObstacle.Door.CanBeTreatedAsCover())
            {
                return false;
            }

            if (mapObstacle != null && mapObstacle.GetComponent<Window>() != null)
            {
                return false;
            }
            
            foreach (var pos in mapObstacle.OccupiedCells)
            {
                if (CellPosition.Distance(shootTarget, pos) == 0)
                {
                    return false;
                }
            }

            foreach (var pos in mapObstacle.OccupiedCells)
            {
                if (CellPosition.Distance(shooterPos, pos) <= 1)
                {
                    return true;
                }
            }

            return false;
        }   
    }
}
