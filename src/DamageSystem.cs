/*
 * Resolves queued projectile damage requests once per dungeon loop tick, after hit resolution.
 * Update stores the services it receives in static fields, runs the creature, obstacle and wall
 * passes in that order, then clears the fields. The passes and ApplyObstacleDamage therefore only
 * work while Update is running. Each pass filters entities by a request marker component, reads
 * projectile data from the projectile entity named in the request, applies the hit, and schedules
 * the request entity for destruction. Creature hits can also create follow-up entities (traitor,
 * root, ignite, stun, knockback) for other systems. The public helpers compute hit and crit
 * chances, damage after resistance, and range falloff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    public static class DamageSystem
    {
        /// <summary>
        /// These cached services are set only for the length of one Update call and are null at
        /// every other time; the private passes and ApplyObstacleDamage read them instead of taking
        /// parameters.
        /// </summary>
        private static Entities _cacheEntities;
        private static Creatures _cacheCreatures;
        private static MapGrid _cacheMapGrid;
        private static MapController _cacheMapController;
        private static FireController _cacheFireController;
        private static MapRenderer _cacheMapRenderer;
        private static MapObstacles _cacheMapObstacles;
        private static ItemsOnFloor _cacheItemsOnFloor;
        private static Visibilities _cacheVisibilities;
        private static MapEntities _cacheMapEntities;
        private static RaidMetadata _cacheRaidMetadata;
        private static CombatLog _cacheCombatLog;


        /// <summary>
        /// Registers the method in the dungeon loop group so that it runs after
        /// HitResolveSystem.Update, which makes that system's damage requests available in the same
        /// tick.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Dungeon, GameLoopExecuteOrder.After, "HitResolveSystem.Update")]
        public static void Update(Entities entities, Creatures creatures, MapGrid mapGrid, MapController mapController, FireController fireController, MapRenderer mapRenderer, MapObstacles mapObstacles, ItemsOnFloor itemsOnFloor, Visibilities visibilities, MapEntities mapEntities, RaidMetadata raidMetadata, CombatLog combatLog)
        {
            // The ForEach lambdas below read these statics, so they must be assigned before any
            // pass runs.
            _cacheEntities = entities;
            _cacheCreatures = creatures;
            _cacheMapGrid = mapGrid;
            _cacheMapController = mapController;
            _cacheFireController = fireController;
            _cacheMapRenderer = mapRenderer;
            _cacheMapObstacles = mapObstacles;
            _cacheItemsOnFloor = itemsOnFloor;
            _cacheVisibilities = visibilities;
            _cacheMapEntities = mapEntities;
            _cacheRaidMetadata = raidMetadata;
            _cacheCombatLog = combatLog;

            // Creature, obstacle and wall requests are handled in separate passes; each pass
            // destroys only the request entities that carry its own marker component.
            ProceedCreatureDamage();
            ProceedObstacleDamage();
            ProceedWallDamage();

            // Clearing the fields drops the references after the tick; any call to a pass or to
            // ApplyObstacleDamage outside Update would then find null services.
            _cacheEntities = null;
            _cacheCreatures = null;
            _cacheMapGrid = null;
            _cacheMapController = null;
            _cacheFireController = null;
            _cacheMapRenderer = null;
            _cacheMapObstacles = null;
            _cacheItemsOnFloor = null;
            _cacheVisibilities = null;
            _cacheMapEntities = null;
            _cacheRaidMetadata = null;
            _cacheCombatLog = null;
        }

        /// <summary>
        /// Turns each creature damage request into a DamageHitInfo, applies it to the target or to
        /// a channel redirect target, writes the combat log and flying damage when visible, fires
        /// the dealer's triggers, and creates status and knockback request entities.
        /// </summary>
        private static void ProceedCreatureDamage()
        {
            _cacheEntities
                .Filter()
                .With<DamageRequestCreature>()
                .ForEach((int e, ref DamageRequest req) =>
                {
                    Creature targetCreature = _cacheCreatures.GetCreature(req.TargetUid);
                    // If the target creature no longer exists, the request is dropped before any
                    // projectile data is read.
                    if (targetCreature == null)
                    {
                        _cacheEntities.ScheduleDestroy(e);
                        return;
                    }

                    ProjectileRuntimeData runtime = _cacheEntities.GetRef<ProjectileRuntimeData>(req.ProjEntityId);

                    ref Ballistic ballistic = ref _cacheEntities.GetRef<Ballistic>(req.ProjEntityId);

                    ref DamageRequestCreature reqData = ref _cacheEntities.GetRef<DamageRequestCreature>(e);

                    DmgInfo weaponDamage = DmgInfo.ToLegacy(runtime.WeaponDamage);
                    // Backstab bonuses are added only when the target allows backstabs. For
                    // example, a crit bonus of 0.1 plus a backstab chance of 0.15 passes 0.25 to
                    // CalculateHitInfo, which then adds the weapon's base crit and any accuracy
                    // overcap.
                    float effectiveCrit = runtime.CritChanceBonus;
                    float effectiveCritDmg = runtime.CritDamageBonus;
                    if (targetCreature.CanBeBackstabbed)
                    {
                        effectiveCrit += runtime.BackstabCritChance;
                        effectiveCritDmg += runtime.BackstabCritDamage;
                    }

                    // Dodge comes from the request. autoCrit is false and autoHit is true, so this
                    // pass never rolls a miss on its own terms.
                    DamageHitInfo hitInfo = CalculateHitInfo(
                        ballistic.PassedDistance,
                        runtime.Accuracy,
                        req.Dodge,
                        effectiveCrit,
                        weaponDamage,
                        runtime.OverallDmgMult,
                        runtime.WoundChanceBonus,
                        runtime.EffectiveRangeStarts,
                        runtime.Range,
                        runtime.Falloff,
                        false,
                        true,
                        effectiveCritDmg,
                        runtime.WoundChanceMult,
                        runtime.NoCrit,
                        runtime.IsMaxHitChance);

                    // These fields are set after construction. The += fields stack on top of
                    // whatever CalculateHitInfo and the constructor left in them, and
                    // ampChanceBonus receives the same WoundChanceBonus that CalculateHitInfo
                    // already stored as woundChanceBonus.
                    hitInfo.ampChanceBonus += runtime.WoundChanceBonus;
                    hitInfo.doAmpOnWound = runtime.DoAmpOnWound;
                    hitInfo.silenceDmg = runtime.DoSilentDmg;
                    hitInfo.dangerPosition = ballistic.InitialPosition;
                    hitInfo.weaponArmorPen += runtime.ArmorPen;
                    hitInfo.statusEffectId = SharedStringIds.Get(runtime.StatusEffectId);
                    hitInfo.statusEffectDmgMult += runtime.StatusEffectDmgMult;
                    hitInfo.statusEffectChanceToApplyBonus += runtime.StatusEffectChanceToApplyBonus;
                    hitInfo.statusEffectDmgModBonus += runtime.StatusEffectDamageModBonus;
                    hitInfo.statusEffectResistModBonus += runtime.StatusEffectResistModBonus;
                    hitInfo.woundBonus = runtime.WoundBonus;
                    hitInfo.painMult *= runtime.PainMult;
                    hitInfo.extraSkipAP = runtime.ExtraSkipAP;
                    // The corrosive modifier is copied only when the hit info reports that the hit
                    // was within the effective range band.
                    if (hitInfo.wasOutOfRange == false)
                    {
                        hitInfo.corrosiveModifier = runtime.CorrosiveModifier;
                    }

                    // The owner may no longer exist, so damageDealer can be null; every later use
                    // of it is guarded.
                    Creature damageDealer = _cacheCreatures.GetCreature(req.OwnerUid);
                    hitInfo.damageDealer = damageDealer;

                    Creature damageTarget = targetCreature;
                    // When the target redirects through a direct channel, the damage goes to the
                    // channel target. The request's TargetUid and the log name and alliance are
                    // rewritten, so the traitor check, the follow-up entities and the log all use
                    // the redirected creature.
                    if (targetCreature.TryPickDirectChannelRedirectTarget(out Creature channelTarget))
                    {
                        damageTarget = channelTarget;
                        req.TargetUid = damageTarget.CreatureData.UniqueId;
                        reqData.TargetNameTagId = SharedStringIds.Register(damageTarget.CreatureData.LocalizationId);
                        reqData.CreatureTargetAlliance = damageTarget.CreatureData.CreatureAlliance;
                    }

                    // Taken before Injure so that a kill is detected only when the target goes
                    // from alive to dead during this hit, not when it was already dead.
                    bool creatureAliveBefore = damageTarget.CreatureData.Health.Alive;

                    // Check if bullet was seen by player
                    bool isBulletSeen = _cacheMapGrid.GetCell(ballistic.InitialPosition, false).isSeen
                                     || _cacheMapGrid.GetCell(req.Position, false).isSeen;
                    // A log entry is created only if the shooter's starting cell or the impact
                    // cell is seen. The finish call and the flying damage check the same flag, so
                    // logEntry is never read while it is null.
                    RangeAttackLogEntry logEntry = null;
                    if (isBulletSeen)
                    {
                        logEntry = CombatLogSystem.BeginAddRangeAttackEntry(
                            _cacheRaidMetadata,
                            _cacheCombatLog,
                            runtime.OwnerNameTagId,
                            reqData.TargetNameTagId,
                            runtime.CreatureOwnerAlliance,
                            reqData.CreatureTargetAlliance,
                            runtime.WeaponId);
                    }

                    // Blood decals are requested only when both the target's view descriptor and
                    // the projectile allow them.
                    InjureResult injureResult = damageTarget.Injure(hitInfo, true, damageTarget.Creature3dView.Descriptor.PutBlood && runtime.MakeBloodDecals);

                    if (isBulletSeen)
                    {
                        // The entry is finished after Injure so it can take its values from the
                        // applied hitInfo. Its FinalDmg is then shown as flying damage, with a
                        // wound damage type only if a wound happened.
                        CombatLogSystem.FinishRangeAttackLogEntry(_cacheCombatLog, logEntry, hitInfo);
                        UI.Get<DungeonHudScreen>().AddFlyingDamage(targetCreature, logEntry.FinalDmg, hitInfo.wasCrit, hitInfo.wasWound ? hitInfo.woundDmgType : string.Empty);
                    }

                    if (damageDealer != null)
                    {
                        if (hitInfo.wasCrit)
                        {
                            damageDealer.OnCrit();
                        }

                        if (injureResult.WasAmputation)
                        {
                            damageDealer.ActivateAmputationTrigger(false);
                        }

                        if (damageTarget.CreatureData.Health.Dead && creatureAliveBefore)
                        {
                            damageDealer.ActivateRangeKillTrigger();
                        }
                    }

                    // A hit on the shooter's own alliance, as recorded in the possibly redirected
                    // request, creates a BecomeTraitor entity for the owner.
                    if (runtime.CreatureOwnerAlliance == reqData.CreatureTargetAlliance)
                    {
                        int becomeTraitorE = _cacheEntities.CreateEntity();
                        _cacheEntities.Add<BecomeTraitor>(becomeTraitorE, new BecomeTraitor { TraitorUid = req.OwnerUid });
                    }

                    // Root, ignite, stun and knockback are only considered for in-range hits on a
                    // target that is still alive after Injure. Each one creates a separate entity
                    // that carries its chance and parameters.
                    if (hitInfo.wasOutOfRange == false && damageTarget.CreatureData.Health.Dead == false)
                    {
                        if (runtime.RootChance > 0f)
                        {
                            int rootE = _cacheEntities.CreateEntity();
                            _cacheEntities.Add<RootTarget>(rootE, new RootTarget
                            {
                                TargetUid = req.TargetUid,
                                RootChance = runtime.RootChance,
                                RootDuration = runtime.RootDuration
                            });
                        }

                        if (runtime.IncendiaryChance > 0f)
                        {
                            int igniteE = _cacheEntities.CreateEntity();
                            _cacheEntities.Add<IgniteTarget>(igniteE, new IgniteTarget
                            {
                                TargetUid = req.TargetUid,
                                IgniteChance = runtime.IncendiaryChance,
                                IsPlayerFire = damageDealer is Player
                            });
                        }

                        // hitInfo.wasStun is set only when a stun request entity is created for a
                        // target that does not ignore stuns.
                        if (damageTarget.IgnoreStun == false && runtime.AmmoStunChance > 0f)
                        {
                            hitInfo.wasStun = true;
                            int stunE = _cacheEntities.CreateEntity();
                            _cacheEntities.Add<StunTarget>(stunE, new StunTarget
                            {
                                TargetUid = req.TargetUid,
                                StunChance = runtime.AmmoStunChance,
                                StunDuration = runtime.AmmoStunDuration
                            });
                        }

                        // A knockback is requested only when the target neither ignores nor is
                        // immune to throwback, the ammo has a knockback chance, no throwback
                        // animation is running, and no KnockbackInProgress marker exists for this
                        // target.
                        if (damageTarget.CreatureData.IgnoreThrowback == false
                            && damageTarget.CreatureData.EffectsController.HasAnyEffect<WoundEffectThrowbackImmune>() == false
                            && runtime.AmmoKnockBackChance > 0f
                            && damageTarget.Creature3dView.ThrowBackInProgress == false
                            && WasKnockbackApplied(_cacheEntities, damageTarget.CreatureData.UniqueId) == false)
                        {
                            // The marker records this target as being knocked back, so
                            // WasKnockbackApplied reports it to later checks for the same uid.
                            int knockbackInProgressE = _cacheEntities.CreateEntity();
                            _cacheEntities.Add<KnockbackInProgress>(knockbackInProgressE, new KnockbackInProgress { TargetUid = damageTarget.CreatureData.UniqueId });

                            // The push direction comes from the shooter's starting position toward
                            // the target's position. The knockback is instant when the player
                            // cannot see the target.
                            int knockbackE = _cacheEntities.CreateEntity();
                            _cacheEntities.Add<KnockbackRequest>(knockbackE, new KnockbackRequest
                            {
                                SourcePosition = ballistic.InitialPosition,
                                TargetPosition = damageTarget.CreatureData.Position,
                                KnockbackChance = runtime.AmmoKnockBackChance,
                                HasExtraKnockback = runtime.HasExtraKnockback,
                                IsInstant = damageTarget.IsSeenByPlayer == false
                            });
                        }
                    }

                    // Every path through the lambda ends by scheduling the request entity for
                    // destruction, so each request is handled once.
                    _cacheEntities.ScheduleDestroy(e);
                });
        }

        /// <summary>
        /// Obstacle requests build DamageHitInfo directly from raw projectile accuracy and crit.
        /// There is no dodge, backstab or CalculateHitInfo clamping, and autoHit is false.
        /// </summary>
        private static void ProceedObstacleDamage()
        {
            _cacheEntities
                .Filter()
                .With<DamageRequestObstacle>()
                .ForEach((int e, ref DamageRequest req) =>
                {
                    // A request that points at an obstacle that is gone is dropped.
                    MapObstacle obstacle = _cacheMapObstacles.Get(req.TargetObstacleUid);
                    if (obstacle == null)
                    {
                        _cacheEntities.ScheduleDestroy(e);
                        return;
                    }

                    ProjectileRuntimeData runtime = _cacheEntities.GetRef<ProjectileRuntimeData>(req.ProjEntityId);
                    ref Ballistic ballistic = ref _cacheEntities.GetRef<Ballistic>(req.ProjEntityId);

                    DamageHitInfo hitInfo = new DamageHitInfo(
                        ballistic.PassedDistance,
                        runtime.OverallDmgMult,
                        DmgInfo.ToLegacy(runtime.WeaponDamage),
                        runtime.Accuracy,
                        runtime.CritChanceBonus,
                        runtime.EffectiveRangeStarts,
                        runtime.Range,
                        runtime.Falloff,
                        false,
                        false,
                        0f,
                        false);

                    // The projectile speed is passed so that ApplyObstacleDamage can turn shot
                    // distance into a delay.
                    ApplyObstacleDamage(obstacle, ballistic.InitialPosition, hitInfo, runtime.Speed);
                    _cacheEntities.ScheduleDestroy(e);
                });
        }

        /// <summary>
        /// Wall requests build the same raw hit info as obstacle requests and hand the cell to
        /// FirearmSystem.ProcessGunshotOnWall.
        /// </summary>
        private static void ProceedWallDamage()
        {
            _cacheEntities
                .Filter()
                .With<DamageRequestWall>()
                .ForEach((int e, ref DamageRequest req) =>
                {
                    MapCell mapCell = _cacheMapGrid.GetCell(req.Position, true);
                    // A missing cell, or a cell whose surface is floor, is not a wall, so the
                    // request is discarded.
                    if (mapCell == null || mapCell.IsFloorSurfaceType)
                    {
                        _cacheEntities.ScheduleDestroy(e);
                        return;
                    }

                    ProjectileRuntimeData runtime = _cacheEntities.GetRef<ProjectileRuntimeData>(req.ProjEntityId);
                    ref Ballistic ballistic = ref _cacheEntities.GetRef<Ballistic>(req.ProjEntityId);

                    DmgInfo weaponDamage = DmgInfo.ToLegacy(runtime.WeaponDamage);

                    DamageHitInfo hitInfo = new DamageHitInfo(
                        ballistic.PassedDistance,
                        runtime.OverallDmgMult,
                        weaponDamage,
                        runtime.Accuracy,
                        runtime.CritChanceBonus,
                        runtime.EffectiveRangeStarts,
                        runtime.Range,
                        runtime.Falloff,
                        false,
                        false,
                        0f,
                        false);

                    FirearmSystem.ProcessGunshotOnWall(_cacheMapController, _cacheFireController, _cacheMapRenderer, _cacheMapObstacles, _cacheCreatures, _cacheItemsOnFloor, ballistic.InitialPosition, _cacheMapGrid,
                        _cacheVisibilities, _cacheMapEntities, hitInfo, mapCell, false);
                    _cacheEntities.ScheduleDestroy(e);
                });
        }

        /// <summary>
        /// Resistance is scaled by resModifier minus armor pen, so with resModifier 1 and pen 0.3
        /// only 70 percent of it counts. Then an exponential curve gives the share that is removed.
        /// With coeff 0.5, an incoming 20 loses 10 and leaves 10 before dmgModifier. Abs makes the
        /// removed share positive on either side of 1. Because of Max, the rounded result is at
        /// least 1.
        /// </summary>
        public static int CalculateDamage(int incomeDamage, int resistance, float dmgModifier = 1f, float resModifier = 1f, float weaponArmorPen = 0f)
        {
            float effectiveResist = resistance * (resModifier - weaponArmorPen);
            float coeff = Mathf.Pow(Data.Global.ExponentCoef, -Data.Global.CurveSmoothingCoef * effectiveResist);
            float resistDmg = incomeDamage * Mathf.Abs(1f - coeff);
            float finalDmg = incomeDamage - resistDmg;
            
            return Mathf.RoundToInt(Mathf.Max(1f, dmgModifier * finalDmg));
        }

        /// <summary>
        /// Takes the lowest of the listed resistances, each rounded on its own. An empty list
        /// returns 0 instead of the int.MaxValue seed.
        /// </summary>
        public static int CalculateMinimalResist(Creature creature, DamageTypeRecord record)
        {
            int result = int.MaxValue;

            foreach (string resistType in record.ResistTypes)
            {
                int resist = Mathf.RoundToInt(creature.CreatureData.GetResist(resistType));
                result = Mathf.Min(result, resist);
            }

            if (record.ResistTypes.Count == 0)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Uses the same curve as CalculateDamage and returns the fraction of damage that the given
        /// resist removes.
        /// </summary>
        public static float CalculatePercentResist(float resist)
        {
            return Mathf.Abs(1f - Mathf.Pow(Data.Global.ExponentCoef, -Data.Global.CurveSmoothingCoef * resist));
        }

        /// <summary>
        /// Accuracy minus dodge is clamped between MinHitChance and CapAccuracy, or set to the cap
        /// when isMaxHitChance is true. Overcap and debt are still measured from the unclamped
        /// value. For example, with a cap of 0.95, an effective 1.1 adds 0.15 times
        /// OvercapCritModifier to crit. With a minimum of 0.05, an effective -0.1 is a debt of 0.15
        /// and cuts the wound multiplier by 0.3.
        /// </summary>
        public static DamageHitInfo CalculateHitInfo(int distance, float baseAccuracy, float baseDodge, float critChanceBonus, DmgInfo damage, float overallDmgMult, float woundBaseChance, int rangeBegins = 0,
            int range = 1, float falloff = 0f, bool autoCrit = false, bool autoHit = false, float critDamageBonus = 0f, float woundChanceMult = 1f, bool noCrit = false,
            bool isMaxHitChance = false, bool wasThrown = false)
        {
            float minHitChance = Data.Global.MinHitChance;
            float capAccuracy = Data.Global.CapAccuracy;
            float overcapCritModifier = Data.Global.OvercapCritModifier;

            float effectiveAccuracy = baseAccuracy - baseDodge;

            float accuracy = isMaxHitChance ? capAccuracy : Mathf.Clamp(effectiveAccuracy, minHitChance, capAccuracy);
            float overcap = Mathf.Max(0f, effectiveAccuracy - capAccuracy);
            float hitChanceDebtPercents = Mathf.Max(0f, minHitChance - effectiveAccuracy);

            float critChance = damage.critChance + critChanceBonus + overcap * overcapCritModifier;
            // Crit chance is kept within 0 to 1 after the base, bonus and overcap parts are
            // summed.
            critChance = Mathf.Clamp(critChance, 0f, 1f);
            float woundChanceMultBonus = woundChanceMult - (2f * hitChanceDebtPercents);

            // The wound chance bonus and the wound multiplier are floored at 0, so a large
            // hit-chance debt cannot make them negative.
            return new DamageHitInfo(distance, overallDmgMult, damage, accuracy, critChance, rangeBegins, range, falloff, autoCrit, autoHit, critDamageBonus, noCrit)
            {
                woundChanceBonus = Mathf.Max(0f, woundBaseChance),
                woundChanceMult = Mathf.Max(0f, woundChanceMultBonus),
                wasThrown = wasThrown
            };
        }

        /// <summary>
        /// The damage type comes from the weapon record's default ammo, not from whatever ammo is
        /// loaded.
        /// </summary>
        public static string GetDamageType(BasePickupItem weapon)
        {
            AmmoRecord record = Data.Items.GetSimpleRecord<AmmoRecord>(weapon.Record<WeaponRecord>().DefaultAmmoId, true);
            return record.DmgType;
        }

        /// <summary>
        /// Adds each entry of add onto the entry in source with the same damage type, searching
        /// from the end and updating only the first match found. Sums below zero become 0. Entries
        /// in add that have no match are ignored rather than appended.
        /// </summary>
        public static void SumResistSheets(List<DmgResist> source, List<DmgResist> add)
        {
            foreach (DmgResist sheet in add)
            {
                for (int j = source.Count - 1; j >= 0; j--)
                {
                    if (source[j].damage == sheet.damage)
                    {
                        // The entry is changed through a local and written back by index, so the
                        // result lands in the list.
                        DmgResist singleDmgResist = source[j];
                        singleDmgResist.resistPercent += sheet.resistPercent;

                        if (singleDmgResist.resistPercent < 0f)
                        {
                            singleDmgResist.resistPercent = 0f;
                        }

                        source[j] = singleDmgResist;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Players use a dodge multiplier of 1 plus a bonus based on completed missions and
        /// difficulty. All other creatures use the difficulty preset's enemy dodge multiplier.
        /// </summary>
        public static float GetProgressionDodge(Creature enemy, Statistics statistics, Difficulty difficulty)
        {
            float result = enemy.CreatureData.GetDodge(enemy is Player ? 1f : difficulty.Preset.EnemyDodgeMult);
            if (enemy is Player)
            {
                result += Data.ProgressionDifficulty.GetPlayerDodgeBonus(statistics.GetStatistic(StatisticType.TotalMissionsComplete), difficulty);
            }

            return result;
        }

        /// <summary>
        /// Beyond range, each extra cell costs damage times falloff, and a per-cell amount between
        /// 0 and 1 is raised to 1 in magnitude. For example, damage 20 with falloff 0.03 gives 0.6,
        /// raised to 1; at distance 8 with range 5 that costs 3 and leaves 17. Being closer than
        /// rangeBegins is penalised the same way per missing cell. The result is not clamped, and a
        /// negative falloff raises damage.
        /// </summary>
        public static int FalloffDamage(int damage, int distance, int rangeBegins, int range, float falloff, out bool wasOutOfRange)
        {
            wasOutOfRange = false;
            if (distance > range)
            {
                wasOutOfRange = distance > range;
                int dDist = distance - range;
                float dmgMod1 = damage * falloff;
                dmgMod1 = dmgMod1 > 0f && dmgMod1 < 1f ? 1f : (dmgMod1 < 0f && dmgMod1 > -1f ? -1f : dmgMod1);
                float dmgFalloff = dmgMod1 * dDist;
                damage -= Mathf.RoundToInt(dmgFalloff);
            }
            else if (rangeBegins > 0 && distance < rangeBegins)
            {
                wasOutOfRange = true;
                int dDist = rangeBegins - distance;
                float dmgMod2 = damage * falloff;
                dmgMod2 = dmgMod2 > 0f && dmgMod2 < 1f ? 1f : (dmgMod2 < 0f && dmgMod2 > -1f ? -1f : dmgMod2);
                float dmgFallof2 = dmgMod2 * dDist;
                damage -= Mathf.RoundToInt(dmgFallof2);
            }

            return damage;
        }

        /// <summary>
        /// The world distance from shooter to obstacle, divided by bullet speed and scaled by the
        /// global bullet animation time scale, gives the delay passed to Injure; a speed of 0 gives
        /// 0. Light destructibles take DoDamage and skip resistance. Doors take finalDmg after
        /// resistance, cast to short. Any other obstacle is injured and removed from MapObstacles
        /// if it was destroyed.
        /// </summary>
        private static void ApplyObstacleDamage(MapObstacle obstacle, CellPosition shooterPos, DamageHitInfo dmgHit, float bulletSpeed)
        {
            Vector3 vector = _cacheMapRenderer.ConvertPosToWorld(shooterPos, Vector2.zero);
            Vector3 vector2 = _cacheMapRenderer.ConvertPosToWorld(obstacle.pos, Vector2.zero);
            float time = Vector3.Distance(vector, vector2);
            float arg = bulletSpeed == 0f ? 0f : time / bulletSpeed * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsBulletGlobalTimeScaleMult();
            LightDestroyble lightDestroyble = obstacle.GetComponent<LightDestroyble>();
            if (lightDestroyble != null)
            {
                lightDestroyble.DoDamage();
                return;
            }

            dmgHit.ProcessResist(obstacle);
            if (obstacle.Door != null)
            {
                obstacle.Door.ReceiveDamage((short)dmgHit.finalDmg);
                return;
            }

            bool destroyed;
            obstacle.Injure(dmgHit, out destroyed, shooterPos, arg);

            if (destroyed)
            {
                _cacheMapObstacles.Remove(obstacle);
            }
        }

        /// <summary>
        /// Scans every KnockbackInProgress entity without stopping early and reports whether any of
        /// them targets the given uid.
        /// </summary>
        private static bool WasKnockbackApplied(Entities entities, int targetUid)
        {
            bool found = false;
            entities
                .Filter()
                .ForEach((int e, ref KnockbackInProgress k) =>
                {
                    if (k.TargetUid == targetUid)
                    {
                        found = true;
                    }
                });

            return found;
        }
    }
}
