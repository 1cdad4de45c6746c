/*
 * Runs a perk's "ultimate" ability by checking the perk for a fixed series of flag parameters and
 * running each matching effect block in turn. Because the checks are separate ifs rather than
 * else-ifs, one perk can carry several flags and fire several effects in one call. The effects
 * cover explosions, a piercing ray, blood-pool attacks, heals and summons, mutation, corpse
 * resurrection, exploding floor items, alliance conversion, fire, self-buffs and teleport. Map
 * state is shared between blocks: red pools consumed by one block are gone for the next, and
 * explosions are queued on the turn controller rather than resolved on the spot. The public
 * helpers for max-health loss, wound clearing and blood collection are also used inside this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    using System.Linq;
    public static class UltimateSystem
    {
        /// <summary>
        /// Flags are tested in source order, which matters where blocks share state: BBloodStrike,
        /// BBloodLust and BBloodRessurect all consume red pools, so with both strike and lust
        /// present, lust only finds pools that strike left behind, which within the same radius is
        /// none.
        /// </summary>
        public static void ProcessUltimate(RaidMetadata raidMetadata, TurnController turnController, FireController fireController, MapController mapController, MapGrid mapGrid, Visibilities visibilities, MapRenderer mapRenderer, MapObstacles mapObstacles, MapEntities mapEntities, Creatures creatures, ItemsOnFloor itemsOnFloor, Difficulty difficulty, PerkFactory perkFactory, Creature user, CellPosition target, Perk ultimate, GameCamera gameCamera)
        {
            // Reuses the frag grenade's explosion record for its prefab, timing, sound and base
            // parameters, then overrides damage, radius and the player-fire flag with values from
            // the ultimate.
            if (ultimate.HasParameter("BExplosion"))
            {
                var explosionPerk = Data.Items.GetSimpleRecord<GrenadeRecord>("frag_grenade");
                ExplosionRecord recordExp = Data.Explosions.GetRecord(explosionPerk.Explosion);
                var descrExp = (recordExp.ContentDescriptor as ExplosionDescriptor);

                ExplosionEntity.ExplosionVisualParameters visualParameters = new ExplosionEntity.ExplosionVisualParameters
                {
                    VisualDelay = descrExp.visualExplosionDelay,
                    ShakeOnExplosion = descrExp.shakeCameraOnExplosion,
                    ExpSoundBank = descrExp.explosionSoundBank,
                    ClearGibsRadiusInPixels = descrExp.clearGibsRadiusInPixels
                };
                // The cell checked here is the user's own cell, not the target's; a user standing
                // on a Deep cell produces no explosion at all, not even the visual.
                if (mapGrid.GetCell(user.CreatureData.Position).Type != MapCellType.Deep)
                {
                    // The visual prefab is only spawned when the record asks for it; its renderer
                    // starts disabled and the animator and light updater are handed to the
                    // explosion through visualParameters.
                    if (recordExp.Parameters.VisualExplosion)
                    {
                        var visual = SingletonMonoBehaviour<DungeonGameMode>.Instance.transform;
                        Vector3 vector = mapRenderer.CoordsToPositionCenterPivot(target);
                        var gameObject = UnityEngine.Object.Instantiate(descrExp.explosion, ((Component)visual).transform);
                        gameObject.transform.position = vector + descrExp.visualExplosionOffset;
                        visualParameters.ExpLightUpdater = gameObject.GetComponentInChildren<ExplosionLightUpdater>(true);
                        visualParameters.ExpAnimator = gameObject.GetComponent<FrameAnimator>();
                        visualParameters.ExpAnimator.Renderer.enabled = false;
                    }

                    var parametersExp = recordExp.Parameters;
                    var minDmgParam = ultimate.Get("IExplosionMinDamage").IntVal;
                    var maxDmgParam = ultimate.Get("IExplosionMaxDamage").IntVal;
                    // Unity's integer Random.Range excludes its upper bound, so the +1 makes the
                    // configured maximum reachable: min 10 and max 20 give any value from 10 to 20
                    // inclusive.
                    parametersExp.Damage = Random.Range(minDmgParam, maxDmgParam + 1);
                    parametersExp.Radius = ultimate.Get("IExplosionRadius").IntVal;
                    parametersExp.IsPlayerFire = (user is Player);

                    // The explosion is only created here; it is passed to
                    // turnController.InsertNext instead of being resolved inside this call.
                    var explosionExp = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(target, parametersExp, visualParameters);
                    turnController.InsertNext(explosionExp);
                }
            }

            // The ray does not stop at the target cell. It keeps stepping along the line past it
            // until the grid returns no cell, a bullet barrier is hit, or an obstacle absorbs it,
            // and every creature it crosses on the way is damaged.
            if (ultimate.HasParameter("BRay"))
            {
                var minDamageBullet = ultimate.Get("IRayMinDamage").IntVal;
                var maxDamageBullet = ultimate.Get("IRayMaxDamage").IntVal;
                var dmgType = ultimate.Get("SDamageType").StrVal;
                var visionRay = VisionRayMath.CreateRay(mapGrid, user.CreatureData.Position.X, user.CreatureData.Position.Y, target.X, target.Y, 0.0, true, false, false, false, false);
                int num = 1;
                CellPosition position = new CellPosition(0, 0);
                // One hit info object is built before the loop and reused for every creature the
                // ray crosses; minimum and maximum damage come from the ultimate's ray range.
                var hitInfo = new DamageHitInfo(num - 1, 1f, new DmgInfo() {
                        minDmg = minDamageBullet,
                        maxDmg = maxDamageBullet,
                        critDmg = 1f,
                        damage = dmgType
                    }, 1f,
                    1f, 9999, 1, 0f, false, false, 0f, false);
                while (true)
                {
                    VisionRayMath.Step(ref visionRay);
                    position = visionRay.CurrentPosition;
                    num++;
                    // A null cell is the only way the loop ends when nothing blocks the ray.
                    MapCell cell = mapGrid.GetCell(position, true);
                    if (cell == null)
                    {
                        break;
                    }

                    // A barrier is processed as a gunshot on that wall and then ends the ray, so
                    // nothing behind it is reached.
                    if (FirearmSystem.IsBarrierOnWayForBullets(mapGrid, position.X, position.Y))
                    {
                        FirearmSystem.ProcessGunshotOnWall(mapController, fireController, mapRenderer, mapObstacles, creatures, itemsOnFloor, user.CreatureData.Position, mapGrid, visibilities, mapEntities, hitInfo, cell, true);
                        break;
                    }

                    // A true result from the obstacle check means the obstacle stopped the shot.
                    // It uses the user's pierce bonus, so a higher bonus can let the ray continue
                    // past obstacles.
                    if (FirearmSystem.ProcessGunshotOnObstacles(mapRenderer, mapObstacles, user.CreatureData.GetPierceBonus(), position.X, position.Y, hitInfo, user.CreatureData.Position, target, 0.0f))
                    {
                        break;
                    }

                    // Creatures do not stop the ray: a hit creature is injured and the loop moves
                    // on to the next cell.
                    Creature creature = creatures.GetCreature(position.X, position.Y);
                    if (creature != null)
                    {
                        // Dead, invulnerable or thrown-back creatures are passed over without
                        // damage.
                        if (creature.CreatureData.Health.Alive)
                        {
                            if (!creature.CreatureData.Health.Invulnerability)
                            {
                                if (!creature.Creature3dView.ThrowBackInProgress)
                                {
                                    // These two fields are written on the shared hit info before
                                    // each injury, so every hit carries the user's wound bonus and
                                    // the user's position as the source.
                                    hitInfo.woundChanceBonus = user.CreatureData.GetAttackWoundChanceBonus();
                                    hitInfo.dangerPosition = user.CreatureData.Position;
                                    creature.ShootDelayTime = 0.0f;
                                    // Amputation on any creature along the ray sets off the user's
                                    // amputation trigger once per amputating hit.
                                    if (creature.Injure(hitInfo, false, creature.Creature3dView.Descriptor.PutBlood).WasAmputation)
                                    {
                                        user.ActivateAmputationTrigger(false);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Blood Strike turns pooled blood into damage. Every red pool in the radius is
            // consumed, and each enemy in the radius takes the per-pool damage times the pool
            // count. For example, IBloodDamage 4 with 6 pools gives 24 damage to each target. With
            // no pools the total is 0 and nobody is hit.
            if (ultimate.HasParameter("BBloodStrike"))
            {
                int radiusBlood = ultimate.Get("IBloodRadius").IntVal;
                int damage = ultimate.Get("IBloodDamage").IntVal;
                string dmgType = ultimate.Get("SDamageType").StrVal;
                int countBlood = CollectBloodDrops(mapGrid, mapRenderer, user.CreatureData.Position, radiusBlood);
                int totalDamage = damage * countBlood;
                if (totalDamage > 0)
                {
                    List<Creature> list = new List<Creature>();
                    // Monsters qualify only when within the radius, not the user itself, and not
                    // allied to the user.
                    foreach (Creature monster in creatures.Monsters)
                    {
                        if (CellPosition.Distance(user.CreatureData.Position, monster.CreatureData.Position) <= radiusBlood)
                        {
                            if (!monster.Equals(user))
                            {
                                if (!monster.IsAlly(user))
                                {
                                    list.Add(monster);
                                }
                            }
                        }
                    }

                    // A hostile player is hit only within the same radius as monsters.
                    if (!creatures.Player.IsAlly(user) && CellPosition.Distance(user.CreatureData.Position, creatures.Player.CreatureData.Position) <= radiusBlood)
                    {
                        list.Add(creatures.Player);
                    }

                    // Minimum and maximum are both the total and the crit chance is zero, so each
                    // target receives exactly totalDamage before any resistances applied inside
                    // Injure.
                    var hitInfo = new DamageHitInfo(1, 1f, new DmgInfo { critChance = 0f, minDmg = totalDamage, maxDmg = totalDamage, damage = dmgType }, 1f, 0f, 0, 1, 0f, false, false, 0f, false);
                    foreach (Creature tr in list)
                    {
                        tr.Injure(hitInfo, true, true);
                    }
                }
            }

            // Blood Lust converts consumed pools into health above the normal cap. For a player,
            // the same amount is also taken off maximum health. For example, 3 health per pool
            // with 5 pools restores 15 and lowers the player's maximum by 15. Non-player users
            // only get the heal.
            if (ultimate.HasParameter("BBloodLust"))
            {
                int radiusBlood = ultimate.Get("IBloodRadius").IntVal;
                int healthBlood = ultimate.Get("IBloodToHealth").IntVal;
                int countBlood = CollectBloodDrops(mapGrid, mapRenderer, user.CreatureData.Position, radiusBlood);
                int totalHeal = healthBlood * countBlood;
                bool flag = user is Player;

                user.CreatureData.Health.RestoreWithoutLimit(totalHeal);
                if (flag)
                {
                    user.CreatureData.Health.IncreaseMaxHealth(-totalHeal, true);
                }

                // Crossing 250 current health as a player plays the laugh sound and mutates the
                // player into the possessed form for int.MaxValue turns, which in practice does
                // not run out.
                if (user.CreatureData.Health.Value >= 250 && flag)
                {
                    SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.DeathDemonLaugh, false, 0f);
                    CreatureSystem.MutateToBaron(perkFactory, difficulty, user, "possesed_BlobMan", true, int.MaxValue, itemsOnFloor);
                }
            }

            // Each qualifying blood pool in the radius is turned into one allied summon of the
            // configured class, and that pool is removed. Unlike CollectBloodDrops, pools on
            // impassable or occupied cells are skipped and left in place.
            if (ultimate.HasParameter("BBloodRessurect"))
            {
                int radiusRes = ultimate.Get("IBloodRadius").IntVal;
                string mobClass = ultimate.Get("SBloodRessurectMonster").StrVal;
                // The loops scan the bounding square and the Distance check trims it to the
                // radius, the same pattern used by CollectBloodDrops and the item-explode block.
                for (int x = user.CreatureData.Position.X - radiusRes; x <= user.CreatureData.Position.X + radiusRes; x++)
                {
                    for (int y = user.CreatureData.Position.Y - radiusRes; y <= user.CreatureData.Position.Y + radiusRes; y++)
                    {
                        var cellPos = new CellPosition(x, y);
                        if (CellPosition.Distance(cellPos, user.CreatureData.Position) <= radiusRes)
                        {
                            MapCell cell = mapGrid.GetCell(cellPos, true);
                            if (cell != null)
                            {
                                if (cell.IsPassable(user.DefaultPassMask))
                                {
                                    if (cell.LiquidType == LiquidType.Red)
                                    {
                                        if (cell.LiquidLevel >= 1)
                                        {
                                            if (!(creatures.GetCreature(x, y) != null))
                                            {
                                                Monster summon = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController, mobClass, new CellPosition(x, y));
                                                summon.CreatureData.CreatureAlliance = user.CreatureData.CreatureAlliance;
                                                // Summons from blood expire after the global
                                                // summoned-expiry turn count, whereas corpse
                                                // resurrection below uses a fixed 15.
                                                summon.CreatureData.EffectsController.Add(new ExpireSummoned(Data.Global.SummonedExpireTurns));
                                                mapRenderer.RemoveLiquid(cell);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // The mutation is always applied to creatures.Player, whoever the user is, for
            // IMutateDuration turns into the configured form.
            if (ultimate.HasParameter("BMutate"))
            {
                int duration = ultimate.Get("IMutateDuration").IntVal;
                string baronId = ultimate.Get("SQuasimorph").StrVal;

                CreatureSystem.MutateToBaron(perkFactory, difficulty, creatures.Player, baronId, false, duration, itemsOnFloor);
            }

            // Corpse Resurrection raises every non-cyborg corpse obstacle within the radius whose
            // cell has no creature on it. Candidates are gathered first and handled in a second
            // loop because that loop calls mapObstacles.Remove, which would otherwise run while
            // mapObstacles.Obstacles is being enumerated.
            if (ultimate.HasParameter("BRessurect"))
            {
                var ressurect = ultimate.Get("IRessurectRadius").IntVal;
                string sRessurectMonster = ultimate.Get("SRessurectMonster").StrVal;
                var obsRes = new List<MapObstacle>();
                foreach (MapObstacle obstacle in mapObstacles.Obstacles)
                {
                    if (obstacle.CorpseStorage != null)
                    {
                        if (obstacle.CorpseStorage.CreatureData.CreatureClass != CreatureClass.Cyborg)
                        {
                            Creature creatureRes = creatures.GetCreature(obstacle.pos.X, obstacle.pos.Y);
                            if (!(creatureRes != null))
                            {
                                if (CellPosition.Distance(obstacle.pos, user.CreatureData.Position) <= ressurect)
                                {
                                    obsRes.Add(obstacle);
                                }
                            }
                        }
                    }
                }

                foreach (MapObstacle mapObstacle in obsRes)
                {
                    // The summon takes the corpse's position and the user's alliance and expires
                    // after 15 turns.
                    Monster summon = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController, sRessurectMonster, mapObstacle.pos);
                    summon.CreatureData.CreatureAlliance = user.CreatureData.CreatureAlliance;
                    summon.CreatureData.EffectsController.Add(new ExpireSummoned(15));

                    // From each non-empty equipment slot only the first item is detached from its
                    // storage and dropped on the corpse's cell.
                    foreach (ItemStorage slot in mapObstacle.CorpseStorage.CreatureData.Inventory.Slots)
                    {
                        if (!slot.Empty)
                        {
                            // чтобы не дюпнуть в оборудование
                            var itemStoragesFromSpot = slot.First;
                            itemStoragesFromSpot.Storage.Remove(itemStoragesFromSpot, true);
                            ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, itemStoragesFromSpot, mapObstacle.pos);
                        }
                    }

                    // Each bag storage's items are copied into list3 before dropping, so the drop
                    // loop walks a snapshot; the list is cleared and refilled for each storage.
                    List<BasePickupItem> list3 = new List<BasePickupItem>();
                    foreach (ItemStorage storage2 in mapObstacle.CorpseStorage.CreatureData.Inventory.Storages)
                    {
                        list3.Clear();
                        list3.AddRange(storage2.Items);
                        foreach (BasePickupItem itemsOnFloorSpot in list3)
                        {
                            ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, itemsOnFloorSpot, mapObstacle.pos);
                        }
                    }


                    // The resurrection event is raised before the corpse obstacle is removed from
                    // the map.
                    creatures.RaiseCreatureRessurected(summon.CreatureData);
                    mapObstacles.Remove(mapObstacle);
                }

                // Players pay 5 health per resurrected corpse but never drop below 1. For example,
                // 4 corpses cost 20, so a player with 12 health is left at 1.
                if (user is Player)
                {
                    int dmgRes = 5 * obsRes.Count;
                    user.CreatureData.Health.Value = Mathf.Max(user.CreatureData.Health.Value - dmgRes, 1);
                }
            }

            // Item Explode turns each floor item pile within the radius on a passable cell into
            // its own explosion centered on that pile. Piles holding any quest item are left
            // untouched, and the items of every exploded pile are destroyed.
            if (ultimate.HasParameter("BItemExplode"))
            {
                var radiusItemExplode = ultimate.Get("IItemExplodeRadius").IntVal;
                var damageItemExplode = ultimate.Get("IItemExplodeDamage").IntVal;
                string dmgType = ultimate.Get("SDamageType").StrVal;

                for (int x = user.CreatureData.Position.X - radiusItemExplode; x <= user.CreatureData.Position.X + radiusItemExplode; x++)
                {
                    for (int y = user.CreatureData.Position.Y - radiusItemExplode; y <= user.CreatureData.Position.Y + radiusItemExplode; y++)
                    {
                        var cellPos = new CellPosition(x, y);
                        if (CellPosition.Distance(cellPos, user.CreatureData.Position) <= radiusItemExplode)
                        {
                            MapCell cell = mapGrid.GetCell(cellPos);
                            if (cell != null)
                            {
                                if (cell.IsPassable(user.DefaultPassMask))
                                {
                                    ItemOnFloor itemOnFloor = itemsOnFloor.Get(cellPos);
                                    if (itemOnFloor != null)
                                    {
                                        if (!itemOnFloor.Storage.Empty)
                                        {
                                            // The quest check covers the whole pile, so one quest
                                            // item protects every item lying with it.
                                            bool flag = false;

                                            foreach (BasePickupItem item in itemOnFloor.Storage.Items)
                                            {
                                                if (MissionSystem.IsQuestItem(raidMetadata, item.Id))
                                                {
                                                    flag = true;
                                                }
                                            }

                                            if (!flag)
                                            {
                                                itemsOnFloor.ClearFloorFromItems(x, y);

                                                // The blast radius reuses the search radius, so the
                                                // area hit can reach past it: with radius 3, a pile
                                                // 3 cells away produces a blast reaching up to 6
                                                // cells from the user.
                                                var parameters = new ExplosionEntity.ExplosionParameters
                                                {
                                                    VisualExplosion = true,
                                                    Radius = radiusItemExplode,
                                                    Damage = damageItemExplode,
                                                    DamageType = dmgType,
                                                    FireDependOnRadius = true,
                                                    GainDmgToCreature = true,
                                                    GainDmgToLocation = false,
                                                    IsPlayerFire = user is Player,
                                                    LargeFireChance = 0f,
                                                    PropagateFire = false
                                                };

                                                // Визуальные параметры
                                                var visualParameters = new ExplosionEntity.ExplosionVisualParameters
                                                {
                                                    VisualDelay = 0.1f, // Задержка перед взрывом
                                                    ShakeOnExplosion = false, // Влияет ли на камеру
                                                    ClearGibsRadiusInPixels = 0 // Нужно ли очищать около себя гибсы
                                                };

                                                var visual = SingletonMonoBehaviour<DungeonGameMode>.Instance.transform;
                                                // As in the explosion block, the visual prefab is
                                                // spawned with its renderer disabled and its
                                                // animator and light updater are handed over through
                                                // visualParameters; this one is placed on the pile's
                                                // cell.
                                                var gameObject = UnityEngine.Object.Instantiate(SingletonMonoBehaviour<FxStorage>.Instance.ItemExplodePrefab, visual.transform);
                                                gameObject.transform.position = mapRenderer.CoordsToPositionCenterPivot(x, y);
                                                visualParameters.ExpLightUpdater = gameObject.GetComponentInChildren<ExplosionLightUpdater>(true);
                                                visualParameters.ExpAnimator = gameObject.GetComponent<FrameAnimator>();
                                                visualParameters.ExpAnimator.Renderer.enabled = false;

                                                var explosion = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(new CellPosition(x, y), parameters, visualParameters);
                                                // Each pile's explosion is queued separately, so
                                                // several piles mean several queued explosions.
                                                turnController.InsertNext(explosion);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (ultimate.HasParameter("BMakeAlly"))
            {
                // Looks up the creature on the target cell.
                Creature gotCreature = creatures.GetCreature(target.X, target.Y);
                // Targeting oneself or an empty cell does nothing.
                if (gotCreature != user)
                {
                    if (gotCreature != null)
                    {
                        Monster monster;
                        // Only Monster instances of the Human class can be converted; the
                        // conversion is an effect lasting IAllyLifetime turns that carries the
                        // user's alliance.
                        if ((monster = (gotCreature as Monster)) != null && monster.CreatureData.CreatureClass == CreatureClass.Human)
                        {
                            var lifetime = ultimate.Get("IAllyLifetime");
                            monster.CreatureData.EffectsController.Add(new ConvertAllianceEffect(lifetime.IntVal, user.CreatureData.CreatureAlliance), true);
                        }
                    }
                }
            }

            // Fire Wall sets strong fire on a ring around the user: the circle of IRadius with the
            // points within IInnerRadius removed, so the user's immediate surroundings stay clear.
            // Cells the fire controller rejects are skipped.
            if (ultimate.HasParameter("BFireWall"))
            {
                int currentRadius = ultimate.Get("IRadius").IntVal;
                int innerRadius = ultimate.Get("IInnerRadius").IntVal;
                CellPosition posUser = user.CreatureData.Position;
                List<CellPosition> circle = GridSystem.GetCircleCellPositions(posUser, currentRadius);
                GridSystem.RemovePointsWithinInnerRadius(circle, posUser, innerRadius);
                foreach (var pos in circle)
                {
                    if (fireController.IsValidCellToStartFire(pos))
                    {
                        fireController.AddFire(pos, EFireType.StrongFire, null, false, user is Player);
                    }
                }
            }

            if (ultimate.HasParameter("BStoneSkin"))
            {
                // The configured duration is raised by one before the effect is created, so
                // IDuration 3 gives an effect lifetime of 4; Massacre Dance below does the same.
                int lifetimeStone = 1 + ultimate.Get("IDuration").IntVal;
                int resists = ultimate.Get("ISSResists").IntVal;
                user.CreatureData.EffectsController.Add(new StoneSkin(lifetimeStone, resists));
            }

            if (ultimate.HasParameter("BMassacreDance"))
            {
                int lifetimeMassacre= 1 + ultimate.Get("IDuration").IntVal;
                var mdBonus = ultimate.Get("FMDMeleeDmgMult").FloatVal;
                int mdDot = ultimate.Get("IMDDot").IntVal;
                user.CreatureData.EffectsController.Add(new MassacreDance(lifetimeMassacre, mdBonus, mdDot));
            }

            if (ultimate.HasParameter("BFireBreath"))
            {
                ActivateFireBreath(ultimate, user, target, mapGrid, fireController, creatures, mapRenderer);
            }

            if (ultimate.HasParameter("BBloodRevival"))
            {
                ActivateBloodRevival(ultimate, user, mapGrid, creatures, mapRenderer, mapController, itemsOnFloor, mapObstacles, gameCamera, fireController, visibilities, mapEntities);
            }

            if (ultimate.HasParameter("BIllusion"))
            {
                ActivateIllusion(ultimate, user, mapGrid, creatures, raidMetadata, turnController, difficulty, perkFactory);
            }
        }


        /// <summary>
        /// Lowers maximum health by 5 and then calls Restore with the whole new maximum. For
        /// example, a maximum of 100 becomes 95 and Restore(95) is requested.
        /// </summary>
        public static void MaxHealthDebuff(HealthInfo health)
        {
            health.IncreaseMaxHealth(-5, false);
            health.Restore(health.MaxValue);
        }

        /// <summary>
        /// Clears wounds and temporary effects when a creature's mutation state changes. Effect IDs
        /// are gathered into a pooled list during enumeration and removed afterwards, so the
        /// effects collection is not modified while it is being iterated. Wounds, their sub-wounds,
        /// status effects, non-permanent buffs and perk triggers are all removed. The pooled list
        /// is released at the end.
        /// </summary>
        public static void HealAllWoundsOnMutationStateChanged(EffectsController effects, CreatureData creatureData, Mercenary mercenary, ItemsOnFloor itemsOnFloor)
        {
            List<int> list = CollectionPool<List<int>, int>.Get();
            foreach (BaseEffect item2 in effects)
            {
                if (item2 is BodyPartWound wound)
                {
                    // An amputated slot that holds an augmentation has the augmentation removed
                    // into the floor storage at the creature's cell, and default wound slots are
                    // restored before the wound heals; this is the only place the mercenary
                    // argument is used.
                    if (wound.IsAmputation)
                    {
                        string woundSlotId = wound.WoundSlotId;
                        if (creatureData.AugmentationMap.ContainsKey(woundSlotId))
                        {
                            ItemStorage storage = itemsOnFloor.GetOrCreate(creatureData.Position).Storage;
                            AugmentationSystem.RemoveAugmentation(mercenary, woundSlotId, storage);
                            AugmentationSystem.RestoreDefaultWoundSlots(mercenary);
                        }
                    }

                    // Healing runs before the wound's own ID and its sub-wound IDs are queued for
                    // removal.
                    wound.HealWound(creatureData);
                    foreach (int subWound in wound.SubWounds)
                    {
                        list.Add(subWound);
                    }

                    list.Add(wound.ID);
                }

                if (item2 is StatusEffect)
                {
                    list.Add(item2.ID);
                }

                if (item2 is Buff { IsPermanent: false } buff)
                {
                    list.Add(buff.ID);
                }

                if (item2 is PerkTrigger)
                {
                    list.Add(item2.ID);
                }
            }

            foreach (int item in list)
            {
                effects.Remove(item);
            }

            CollectionPool<List<int>, int>.Release(list);
        }


        /// <summary>
        /// Counts and removes every red pool of level 1 or more within the given distance of pos,
        /// scanning the bounding square and filtering by CellPosition.Distance. Because pools are
        /// removed as they are counted, a second call over the same area returns 0 for those cells.
        /// A radius of 0 checks only pos itself.
        /// </summary>
        public static int CollectBloodDrops(MapGrid mapGrid, MapRenderer mapRenderer, CellPosition pos, int radius)
        {
            int count = 0;
            for (int x = pos.X - radius; x <= pos.X + radius; x++)
            {
                for (int y = pos.Y - radius; y <= pos.Y + radius; y++)
                {
                    CellPosition currentPos = new CellPosition(x, y);
                    if (CellPosition.Distance(currentPos, pos) <= radius)
                    {
                        MapCell cell = mapGrid.GetCell(currentPos);
                        if (cell != null && cell.LiquidType == LiquidType.Red && cell.LiquidLevel >= 1)
                        {
                            count += 1;
                            mapRenderer.RemoveLiquid(cell);
                        }
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Fire Breath aims along the line from user to target, clamped to IRadius, and asks the
        /// trajectory calculator for a flamer path that takes IInnerRadius into account. Every path
        /// cell gets strong fire, and each living creature on the path is injured with the
        /// ultimate's ray damage range and then set burning. The hit info is rebuilt per creature
        /// with the user recorded as the damage dealer.
        /// </summary>
        private static void ActivateFireBreath(Perk ultimate, Creature user, CellPosition target, MapGrid mapGrid, FireController fireController, Creatures creatures, MapRenderer mapRenderer)
        {
            int innerRadiusToLost = ultimate.Get("IInnerRadius").IntVal;
            int currentRadius = ultimate.Get("IRadius").IntVal;
            CellPosition farthestPoint = CellPosition.GetFarthestPointOnLine(user.CreatureData.Position, target, currentRadius);

            BallisticPath ballisticPath = new BallisticPath();
            TrajectoryCalculator.CalculateFlamerWay(mapGrid, mapRenderer, ballisticPath, user.CreatureData.Position, farthestPoint, 0f, currentRadius, innerRadiusToLost, false);

            foreach (CellPosition path in ballisticPath.Path)
            {
                fireController.AddFire(path, EFireType.StrongFire, null, false, user is Player);
                Creature creature = creatures.GetCreature(path.X, path.Y);

                if (creature != null)
                {
                    if (creature.CreatureData.Health.Alive)
                    {
                        var hitInfo = new DamageHitInfo(1, 1f, new DmgInfo { minDmg = ultimate.Get("IRayMinDamage").IntVal, maxDmg = ultimate.Get("IRayMaxDamage").IntVal, critDmg = 1f, damage = ultimate.Get("SDamageType").StrVal }, 1f, 1f, 9999, 1);
                        hitInfo.damageDealer = user;
                        creature.Injure(hitInfo, false, true);
                        fireController.BurnCreature(creature, EFireType.StrongFire, user is Player);
                    }
                }
            }
        }

        /// <summary>
        /// Blood Revival teleports the user onto a nearby red pool, kills any non-player creature
        /// standing there, clears all of the user's wounds and heals a share of maximum health.
        /// Nothing happens when no pool is found.
        /// </summary>
        private static void ActivateBloodRevival(Perk ultimate, Creature user, MapGrid mapGrid, Creatures creatures, MapRenderer mapRenderer, MapController mapController, ItemsOnFloor itemsOnFloor, MapObstacles mapObstacles, GameCamera gameCamera,
            FireController fireController, Visibilities visibilities, MapEntities mapEntities)
        {
            int radius = ultimate.Get("IRadius").IntVal;
            int counter = ultimate.Get("ICounter").IntVal;
            float healPercentage = ultimate.Get("FBRHeal").FloatVal;
            CellPosition userPosition = user.CreatureData.Position;
            List<CellPosition> positions = new List<CellPosition>();

            // This scan is a plain square with no distance filter, so corner cells beyond the
            // radius are included, unlike the other blood scans. The chosen pool is not removed.
            for (int x = userPosition.X - radius; x <= userPosition.X + radius; x++)
            {
                for (int y = userPosition.Y - radius; y <= userPosition.Y + radius; y++)
                {
                    MapCell cell = mapGrid.GetCell(x, y);
                    if (cell != null && cell.LiquidLevel > 0 && cell.LiquidType == LiquidType.Red)
                    {
                        positions.Add(new CellPosition(x, y));
                    }
                }
            }

            positions.Sort((CellPosition a, CellPosition b) => CellPosition.Distance(userPosition, a).CompareTo(CellPosition.Distance(userPosition, b)));

            if (positions.Count > 0)
            {
                // Pools are sorted nearest first and one is picked at random from the nearest
                // ICounter of them. Integer Random.Range excludes its upper bound, so with counter
                // 3 and 10 pools the index is 0, 1 or 2.
                CellPosition targetPosition = positions[Random.Range(0, Mathf.Min(counter, positions.Count))];
                Creature creature = creatures.GetCreature(targetPosition.X, targetPosition.Y);
                // The occupant is killed by setting health to 0 directly rather than through
                // Injure; players are never affected.
                if (creature != null && creature.CreatureData.Health.Alive && !(creature is Player))
                {
                    creature.CreatureData.Health.Value = 0;
                }

                // After moving, fog and minimap are refreshed and the camera recentred so the view
                // follows the new position.
                CreatureSystem.UpdatePosition(mapRenderer, user, targetPosition, true);
                MapSystem.RefreshFogAndMinimap(mapController, creatures, itemsOnFloor, mapObstacles, mapRenderer, mapEntities, mapGrid, fireController, visibilities);
                gameCamera.CenterOnFollowTarget();

                List<int> list = new List<int>();
                foreach (var effect in user.CreatureData.EffectsController)
                {
                    if (effect is BodyPartWound wound)
                    {
                        wound.HealWound(user.CreatureData);
                        foreach (int subWound in wound.SubWounds)
                        {
                            list.Add(subWound);
                        }

                        list.Add(wound.ID);
                    }
                }

                foreach (int item in list)
                {
                    user.CreatureData.EffectsController.Remove(item);
                }

                // The heal is a fraction of maximum health rounded to an integer: FBRHeal 0.25
                // with a maximum of 120 restores 30.
                var restore = Mathf.RoundToInt(healPercentage * user.CreatureData.Health.MaxValue);
                user.CreatureData.Health.Restore(restore);
            }
        }

        /// <summary>
        /// Illusion spawns one copy of the user on a random free passable cell within 3 cells on
        /// each axis, excluding the user's own cell. A player's copy uses the phantom mob class
        /// with an actor picked by whether the profile's actor ID ends in "_male", plus the
        /// player's stats and inventory. Any other user is copied from its own mob class. The copy
        /// takes the user's skin and hair, alliance and maximum health, and is marked as an
        /// Illusion. With no free cell, only a log message is produced.
        /// </summary>
        private static void ActivateIllusion(Perk ultimate, Creature user, MapGrid mapGrid, Creatures creatures, RaidMetadata raidMetadata, TurnController turnController, Difficulty difficulty, PerkFactory perkFactory)
        {
            Monster creature = null;
            Player player = null;
            string actorId = null;
            string mobClassId = null;

            bool flagPlayer = user is Player;
            CreatureData data = user.CreatureData;
            CellPosition pos = data.Position;

            int lifeTime = ultimate.Get("IAllyLifetime").IntVal;

            if (flagPlayer)
            {
                player = (Player)user;
                mobClassId = "merc_phantom";
                actorId = Data.MercenaryProfiles.GetRecord(player.Mercenary.ProfileId).ActorId.EndsWith("_male") ? "merc_illusion_male" : "merc_illusion_female";
            }
            else
            {
                mobClassId = data.MobClassId;
            }

            var possiblePositions = new List<CellPosition>();

            for (int x = pos.X - 3; x <= pos.X + 3; x++)
            {
                for (int y = pos.Y - 3; y <= pos.Y + 3; y++)
                {
                    CellPosition newPos = new CellPosition(x, y);
                    MapCell cell = mapGrid.GetCell(x, y);
                    if (!newPos.Equals(pos) && cell != null && cell.IsPassable(user.DefaultPassMask) && !(creatures.GetCreature(x, y) != null))
                    {
                        possiblePositions.Add(newPos);
                    }
                }
            }

            if (possiblePositions.Count > 0)
            {
                CellPosition summonPosition = possiblePositions.RandomElement();
                creature = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures, raidMetadata, turnController, mobClassId, summonPosition, -1, true, -1, false, -1, data.SkinIndex, actorId, data.HairType, data.HairColorHex, "");
                int id = user.CreatureData.UniqueId;
                // If the user is itself a phantom, the new illusion records the user's parent
                // instead, so illusions of illusions all point back to the first creature.
                Phantom effect = user.CreatureData.EffectsController.Effects.OfType<Phantom>().FirstOrDefault();
                if (effect != null)
                {
                    id = effect.ParentCreatureId;
                }

                creature.CreatureData.CreatureClass = CreatureClass.Illusion;
                creature.CreatureData.Health.Reinitialize(user.CreatureData.Health.MaxValue);
                creature.CreatureData.EffectsController.Add(new Phantom(lifeTime, id, flagPlayer));
                creature.CreatureData.CreatureAlliance = user.CreatureData.CreatureAlliance;
            }
            else
            {
                Debug.Log("No valid positions to spawn the phantom.");
            }

            // player is assigned only when flagPlayer is true, so this condition also guarantees
            // player is not null here.
            if (creature != null & flagPlayer)
            {
                CloneStatsFromMercenary((player.Mercenary), creature);
                MercenarySystem.CloneInventoryForPhantom(player.Mercenary, creature);
            }
        }

        /// <summary>
        /// Only health is carried over: the phantom's health is reinitialized from the mercenary's
        /// maximum health.
        /// </summary>
        private static void CloneStatsFromMercenary(Mercenary mercenary, Monster phantom)
        {
            phantom.CreatureData.Health.Reinitialize(mercenary.CreatureData.Health.MaxValue);
        }
    }
}
