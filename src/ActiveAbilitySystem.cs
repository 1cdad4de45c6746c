/*
 * Resolves active implant and perk abilities. ProcessAbility picks a handler by the perk's string
 * id. Each handler checks its target if it has one, starts the ability's cooldown through
 * TryStartCooldown, and then applies its result: it adds effects to a creature, launches
 * projectile entities, queues explosions at the caster's cell, or changes creature or map state.
 * Cooldowns are ordinary AbilityCooldown effects in the caster's EffectsController, so
 * HasCooldown, GetCurrentCooldown and the global recovery helper all read or change that one
 * collection. Per-ability numbers come from the perk through string keys such as IDuration or
 * SExplosionId. A true result from any shown handler means the cooldown was started and the effect
 * was applied.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
/// <summary>
/// Has no fields and keeps no state of its own. Every map, turn and creature system comes in as a
/// parameter or is reached through a singleton or the Data tables.
/// </summary>
public static class ActiveAbilitySystem
{
    /// <summary>
    /// Dispatches on ability.PerkId and hands each handler only the systems it uses. Returns false
    /// for an unknown id or when the handler declines, and every shown handler declines before its
    /// cooldown starts. True therefore always means the cooldown effect was added.
    /// </summary>
    public static bool ProcessAbility(
        Creature creature,
        Perk ability,
        CellPosition targetCell,
        MapGrid mapGrid,
        MapRenderer mapRenderer,
        TurnController turnController,
        MapController mapController,
        MapObstacles mapObstacles,
        MapEntities mapEntities,
        Creatures creatures,
        ItemsOnFloor itemsOnFloor,
        FireController fireController,
        Visibilities visibilities,
        Entities entities,
        RaidMetadata raidMetadata,
        MagnumProgression magnumProgression,
        CombatLog combatLog,
        Difficulty difficulty,
        PerkFactory perkFactory)
    {
        // Matching is exact on the string id. An id not listed here falls to default and returns
        // false without touching cooldowns.
        switch (ability.PerkId)
        {
            case "holographic_projector":
                // The projector needs difficulty, raid metadata, turn order and the perk factory
                // because it spawns a complete monster through CreatureSystem.
                return ActivateHolographicProjector(creature, ability, targetCell,
                    mapGrid, creatures, mapEntities, difficulty, raidMetadata, turnController, perkFactory);

            case "rocket_injector":
                // The projectile abilities (rocket, web, acid and thermal) need only the grid, to
                // build a ballistic path, and the entity store, to hold the new projectile. None
                // of them validates targetCell.
                return ActivateRocketInjector(creature, ability, targetCell, mapGrid, entities);

            case "web_gland":
                return ActivateWebGland(creature, ability, targetCell, mapGrid, entities);

            case "acid_gland":
                return ActivateAcidGland(creature, ability, targetCell, mapGrid, entities);

            case "ethereal_barrier":
                // The shield, injector, relaxant and other self-buff branches take only the caster
                // and the perk. Adrenaline also needs the turn controller, to put the caster back
                // into the turn order.
                return ActivateEtherealBarrier(creature, ability);

            case "energy_shield":
                return ActivateEnergyShield(creature, ability);

            case "adrenaline_injector":
                return ActivateAdrenalineInjector(creature, ability, turnController);

            case "neuro_relaxant":
                return ActivateNeuroRelaxant(creature, ability);

            case "magnetic_generator":
                // Magnetic generator needs the floor item store and the grid because it puts
                // weapons of nearby creatures on the floor.
                return ActivateMagneticGenerator(creature, ability, creatures, itemsOnFloor, mapGrid, mapRenderer, turnController);

            case "ripper":
                // Ripper, cyber trojan and radio jack act on whatever creature stands on
                // targetCell, so they need the creature lookup.
                return ActivateRipper(creature, ability, creatures, targetCell);

            case "warp_accelerator":
                return ActivateWarpAccelerator(creature, ability, creatures, targetCell, mapEntities, mapGrid);

            case "cyber_trojan":
                return ActivateCyberTrojan(creature, ability, creatures, targetCell);

            case "radio_jack":
                return ActivateRadioJack(creature, ability, creatures, targetCell);

            case "thermal_emitter":
                return ActivateThermalEmitter(creature, ability, targetCell, mapGrid, entities);

            case "field_emitter":
                return ActivateFieldEmitter(creature, ability, mapRenderer, turnController);

            case "med_auto_injector":
                return ActivateMedAutoInjector(creature, ability);

            case "blood_pump":
                return ActivateBloodPump(creature, ability);

            case "gavaah_injector":
                return ActivateGavaahInjector(creature, ability);

            case "seismic_generator":
                return ActivateSeismicGenerator(creature, ability, mapRenderer, turnController);

            case "quasi_generator":
                return ActivateQuasiGenerator(creature, ability);

            case "cortex_bomb":
                // Cortex bomb needs the floor items, combat log and progression systems because it
                // also amputates the caster's own head.
                return ActivateCortexBomb(creature, ability, mapRenderer, turnController, mapGrid, itemsOnFloor,
                    raidMetadata, combatLog, magnumProgression);

            case "ultravoice":
                return ActivateUltravoice(creature, ability, mapRenderer, turnController);

            case "neural_sonar":
                // Neural sonar passes every system that the fog and minimap refresh reads.
                return ActivateNeuralSonar(creature, ability,
                    mapController, creatures, itemsOnFloor, mapObstacles, mapRenderer, mapEntities,
                    mapGrid, fireController, visibilities);

            case "blood_filtration":
                return ActivateBloodFiltration(creature, ability);

            case "discharge_chamber":
                return ActivateDischargeChamber(creature, ability, mapRenderer, turnController);

            // Unknown ids change nothing and report failure.
            default:
                return false;
        }
    }

    // ─── Helpers ──────────────────────────────────────────────────────────────

    /// <summary>Returns true if the creature currently has a cooldown effect for the given ability ID.</summary>
    public static bool HasCooldown(CreatureData creatureData, string id)
    {
        // Linear scan over all active effects. It stops at the first AbilityCooldown whose
        // AbilityId equals id, so the cost grows with the number of effects on the creature.
        foreach (BaseEffect effect in creatureData.EffectsController)
        {
            if (effect is AbilityCooldown { AbilityId: var cd } && cd == id)
                return true;
        }

        return false;
    }

    /// <summary>Returns the remaining cooldown duration, or 0 if not on cooldown.</summary>
    public static int GetCurrentCooldown(CreatureData creatureData, string id)
    {
        int remaining = 0;
        foreach (BaseEffect effect in creatureData.EffectsController)
        {
            // Does not stop at the first match. If several cooldowns share the id, the one seen
            // last in iteration order decides the result. With no match the result stays 0.
            if (effect is AbilityCooldown { AbilityId: var cd } cooldown && cd == id)
                remaining = cooldown.Duration;
        }

        return remaining;
    }

    /// <summary>Applies implant-based cooldown recovery bonuses to a base value.</summary>
    public static int GetCooldownValue(CreatureData creatureData, int baseValue)
    {
        // The Value of every implant cooldown wound effect is summed, rounded to an int and added
        // to the base. Example: base 5 with values summing to -2.4 gives 5 + (-2) = 3.
        baseValue += Mathf.RoundToInt(
            creatureData.EffectsController.SumEffectsValue<WoundEffectImplantCooldown>(w => w.Value));
        // Floor of 1, so a cooldown is at least one unit long even when the reductions exceed the
        // base. Example: base 2 with a sum of -3 gives -1, which is raised to 1.
        return Mathf.Max(baseValue, 1);
    }

    /// <summary>
    /// Shortens every running ability cooldown at once, whatever its ability id, by passing the
    /// same amount to each one.
    /// </summary>
    public static void ImplantAdditionalGlobalRecovery(EffectsController effects, int value)
    {
        // Zero or negative values return early, so ApplyCooldownRecovery is only ever called with
        // a positive amount.
        if (value <= 0) return;
        foreach (BaseEffect effect in effects)
        {
            if (effect is AbilityCooldown cooldown)
                cooldown.ApplyCooldownRecovery(value);
        }
    }

    // ─── Ability implementations ──────────────────────────────────────────────

    private static bool ActivateHolographicProjector(
        Creature creature, Perk ability, CellPosition targetCell,
        MapGrid mapGrid, Creatures creatures, MapEntities mapEntities,
        Difficulty difficulty, RaidMetadata raidMetadata, TurnController turnController, PerkFactory perkFactory)
    {
        // The target is rejected before any cost in four cases: the cell is null, unexplored, not
        // currently seen, or the caster's own cell.
        MapCell mapCell = mapGrid.GetCell(targetCell);
        if (mapCell == null || !mapCell.IsExplored || !mapCell.isSeen ||
            targetCell.Equals(creature.CreatureData.Position))
            return false;

        // The cell must also be floor, with no passage-blocking object, no door, no creature and
        // no map entity on it. warp_accelerator uses the same set of checks.
        if (!mapCell.IsFloor || mapCell.IsObjBlockPass || mapCell.IsDoor ||
            creatures.GetCreature(targetCell.X, targetCell.Y) != null ||
            mapEntities.Get(targetCell.X, targetCell.Y) != null)
            return false;

        // The cooldown starts only after every placement check passes, so a rejected target does
        // not use up the ability.
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // IDuration is the phantom's lifetime and goes into the Phantom effect below.
        int duration = ability.Get("IDuration").IntVal;
        CreatureData data = creature.CreatureData;
        Player player = creature as Player;
        // A non-player caster's copy uses the caster's own mob class and no actor override. A
        // player's copy uses a fixed phantom class and an illusion actor chosen from the mercenary
        // profile.
        string mobClassId = data.MobClassId;
        string actorId = null;
        if (player != null)
        {
            mobClassId = "merc_phantom";
            // Any profile actor id ending in _male gets the male illusion actor, and every other
            // id gets the female one.
            actorId = Data.MercenaryProfiles.GetRecord(player.Mercenary.ProfileId, true).ActorId.EndsWith("_male")
                ? "merc_illusion_male"
                : "merc_illusion_female";
        }

        // Phantom stores the duration, the caster's UniqueId and whether a player made the copy.
        Phantom phantom = new Phantom(duration, data.UniqueId, player != null);
        // The copy is spawned at targetCell with the caster's skin index, hair type and hair
        // colour, so it matches the caster's look.
        Monster spawnedPhantom = CreatureSystem.SpawnMonsterFromMobClass(perkFactory, difficulty, creatures,
            raidMetadata, turnController, mobClassId, targetCell, -1, true, -1, false, -1, data.SkinIndex,
            actorId, data.HairType, data.HairColorHex, "", null);
        // After spawning, the copy is reclassed as an Illusion and given the caster's maximum
        // health as its health pool. It is then tagged with the Phantom effect and placed in the
        // caster's alliance.
        spawnedPhantom.CreatureData.CreatureClass = CreatureClass.Illusion;
        spawnedPhantom.CreatureData.Health.Reinitialize(creature.CreatureData.Health.MaxValue);
        spawnedPhantom.CreatureData.EffectsController.Add(phantom, true);
        spawnedPhantom.CreatureData.CreatureAlliance = creature.CreatureData.CreatureAlliance;
        spawnedPhantom.CreatureData.BaseDodge = 0.99f;
        // The copy is set to Stay and then transitions are disabled, which keeps its behaviour
        // from switching to another state.
        spawnedPhantom.Behaviour.SetState<Stay>();
        spawnedPhantom.Behaviour.AllowTransitions = false;
        // Only a player caster's mercenary inventory is cloned onto the copy. A monster's copy
        // keeps whatever its mob class spawned with.
        if (spawnedPhantom != null && player != null)
            MercenarySystem.CloneInventoryForPhantom(player.Mercenary, spawnedPhantom);

        return true;
    }

    private static bool ActivateRocketInjector(
        Creature creature, Perk ability, CellPosition targetCell, MapGrid mapGrid, Entities entities)
    {
        // There is no target check, so the cooldown is spent and rockets fly toward targetCell
        // whatever stands there.
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // All salvo settings are read up front. IMinCount is used as the number of rockets in the
        // salvo.
        string projId = ability.Get("SProjectileId").StrVal;
        int calculatedMin = ability.Get("IMinDamage").IntVal;
        int calculatedMax = ability.Get("IMaxDamage").IntVal;
        string damageType = ability.Get("SDamageType").StrVal;
        int projCount = ability.Get("IMinCount").IntVal;
        string explosionStr = ability.Get("SExplosionId").StrVal;
        float salvoIntervalSec = ability.Get("FSalvoInterval").FloatVal;

        CreatureData data = creature.CreatureData;
        // A caster the player cannot see fires instantly, with no bullet visuals and no pause
        // between rockets.
        bool instant = !creature.IsSeenByPlayer;
        // The projectile record supplies the speed, the blood decal flag and, through its content
        // descriptor, the bullet view used for visuals.
        ProjectileRecord projRecord = Data.Projectiles.GetRecord(projId, true);
        ProjectileView bullet = ((ProjectileDescriptor)projRecord.ContentDescriptor).Bullet;

        // The damage type's primary status effect, and the caster's on-hit bonus for that status,
        // are attached to each rocket.
        string primaryStatus = StatusEffectsSystem.GetPrimaryStatusEffectId(damageType);
        // Damage is the perk's min-max range with crits turned off (chance 0, multiplier 1).
        DmgInfoRuntime dmgInfo = new DmgInfoRuntime
        {
            DamageTypeId = SharedStringIds.Register(damageType),
            MinDmg = calculatedMin,
            MaxDmg = calculatedMax,
            CritChance = 0.0f,
            CritDmg = 1f
        };
        // These settings go to every rocket in the salvo: accuracy 1, range 15, and explosion
        // chance 1 with the SExplosionId explosion. Explosion damage is scaled by the caster's
        // grenade damage multiplier, and pain uses the caster's inflict-pain bonus added to 1.
        ProjectileRuntimeData baseRuntimeData = new ProjectileRuntimeData
        {
            Speed = projRecord.Speed,
            Accuracy = 1f,
            OverallDmgMult = 1f,
            Range = 15,
            WeaponDamage = dmgInfo,
            StatusEffectId = SharedStringIds.Register(primaryStatus),
            StatusEffectDmgMult = data.GetStatusEffectOnHitMultBonus(primaryStatus),
            WeaponId = SharedStringIds.Register(ability.PerkId),
            OwnerNameTagId = SharedStringIds.Register(data.LocalizationId),
            CreatureOwnerAlliance = data.CreatureAlliance,
            WoundBonus = new WoundBonus(),
            PainMult = 1f + data.GetInflictPainMult(),
            ExtraSkipAP = data.GetExtraPainSkipAP(),
            ShotFromCover = false,
            ProjectileExplosionChance = 1f,
            ProjectileExplosionId = SharedStringIds.Register(explosionStr),
            MakeBloodDecals = projRecord.MakeBloodDecals,
            ExplosionDamageMult = data.GrenadeDamageMult
        };

        // The salvo runs as a coroutine on the shared CoroutineRunner, so this method returns true
        // at once while the rockets keep launching over later frames.
        SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(LaunchRocketSalvo(
            creature, targetCell, mapGrid, entities, projRecord, bullet, baseRuntimeData,
            projCount, salvoIntervalSec, instant));
        return true;
    }

    private static IEnumerator LaunchRocketSalvo(
        Creature creature, CellPosition targetCell, MapGrid mapGrid, Entities entities,
        ProjectileRecord projectileRecord, ProjectileView bullet, ProjectileRuntimeData runTimeData,
        int projCount, float salvoIntervalSec, bool instant)
    {
        // A negative interval is clamped to 0, then the result is scaled by the global animation
        // speed setting. Example: 0.2 with a multiplier of 0.5 gives 0.1 seconds.
        float dt = Mathf.Max(0f, salvoIntervalSec) * SingletonMonoBehaviour<GameSettings>.Instance.AnimationsGlobalTimeScaleMult();
        CreatureData cd = creature.CreatureData;

        // With projCount 0 no rocket is fired, although the cooldown has already been spent.
        for (int i = 0; i < projCount; i++)
        {
            // The muzzle position is read again for each rocket, so later rockets start from
            // wherever the caster's model muzzle is at that moment.
            Vector3 muzzlePos = creature.Creature3dView.GetMuzzleRoot().position;

            Ballistic ballistic = BallisticSystem.CreateBallistic(mapGrid, cd.Position, targetCell,
                muzzlePos, projectileRecord.Speed, 15f, -1, 0, false);
            // The owner uid is set on each ballistic, so every rocket is tied to the caster.
            ballistic.OwnerUid = cd.UniqueId;

            // Each rocket becomes its own entity that holds its ballistic path and the salvo's
            // runtime settings.
            int entity = entities.CreateEntity();
            entities.Add(entity, ballistic);
            entities.Add(entity, runTimeData);
            // The bullet view is spawned only when the caster is visible. The entity is created
            // either way.
            if (!instant)
                SingletonMonoBehaviour<BulletFactory>.Instance.SpawnBullet(muzzlePos, cd.Position, bullet, entity);

            // No wait follows the last rocket, and none happens when dt is 0 or the caster is
            // unseen. Example: 3 rockets with dt 0.2 wait after the first and second only, 0.4
            // seconds in all.
            if (!instant && i + 1 < projCount && dt > 0f)
                yield return new WaitForSeconds(dt);
        }
    }

    private static bool ActivateWebGland(
        Creature creature, Perk ability, CellPosition targetCell, MapGrid mapGrid, Entities entities)
    {
        // Like the other projectile abilities, web gland starts its cooldown without checking
        // targetCell.
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        string projId = ability.Get("SProjectileId").StrVal;
        // IDuration here is the root duration carried by the projectile, not a buff on the caster.
        int rootDuration = ability.Get("IDuration").IntVal;
        float rootChance = ability.Get("FRootChance").FloatVal;

        CreatureData data = creature.CreatureData;
        bool instant = !creature.IsSeenByPlayer;

        Vector3 muzzlePos = creature.Creature3dView.GetMuzzleRoot().position;
        ProjectileRecord projRecord = Data.Projectiles.GetRecord(projId, true);
        ProjectileView bullet = ((ProjectileDescriptor)projRecord.ContentDescriptor).Bullet;

        // A single shot whose path runs from the caster's cell to targetCell, starting at the
        // muzzle's world position.
        Ballistic ballistic = BallisticSystem.CreateBallistic(
            mapGrid, data.Position, targetCell,muzzlePos, projRecord.Speed);
        ballistic.OwnerUid = data.UniqueId;

        // Damage is fixed at 0 blunt. What the shot adds over other projectiles is the perk's
        // RootChance and RootDuration in the runtime data.
        string primaryStatus = StatusEffectsSystem.GetPrimaryStatusEffectId("blunt");
        DmgInfoRuntime dmgInfo = new DmgInfoRuntime
        {
            DamageTypeId = SharedStringIds.Register("blunt"),
            MinDmg = 0,
            MaxDmg = 0,
            CritChance = 0.0f,
            CritDmg = 1f
        };
        ProjectileRuntimeData runTimeData = new ProjectileRuntimeData
        {
            Speed = projRecord.Speed,
            Accuracy = 1f,
            OverallDmgMult = 1f,
            Range = 15,
            WeaponDamage = dmgInfo,
            StatusEffectId = SharedStringIds.Register(primaryStatus),
            StatusEffectDmgMult = data.GetStatusEffectOnHitMultBonus(primaryStatus),
            WeaponId = SharedStringIds.Register(ability.PerkId),
            OwnerNameTagId = SharedStringIds.Register(data.LocalizationId),
            CreatureOwnerAlliance = data.CreatureAlliance,
            WoundBonus = new WoundBonus(),
            PainMult = 1f + data.GetInflictPainMult(),
            ExtraSkipAP = data.GetExtraPainSkipAP(),
            ShotFromCover = false,
            RootChance = rootChance,
            RootDuration = rootDuration,
            ProjectileExplosionChance = 0f,
            ProjectileExplosionId = -1,
            MakeBloodDecals = projRecord.MakeBloodDecals,
            ExplosionDamageMult = data.GrenadeDamageMult
        };

        // The shot is stored as a new entity with its path and settings. The visual bullet follows
        // only if the caster is seen.
        int entity = entities.CreateEntity();
        entities.Add(entity, ballistic);
        entities.Add(entity, runTimeData);
        if (!instant)
            SingletonMonoBehaviour<BulletFactory>.Instance.SpawnBullet(muzzlePos, data.Position, bullet, entity);
        return true;
    }

    private static bool ActivateAcidGland(
        Creature creature, Perk ability, CellPosition targetCell, MapGrid mapGrid, Entities entities)
    {
        // Single acid shot: the damage range and type come from the perk. There is no explosion,
        // since the chance is 0 and the explosion id is -1.
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        string projId = ability.Get("SProjectileId").StrVal;
        int calculatedMin = ability.Get("IMinDamage").IntVal;
        int calculatedMax = ability.Get("IMaxDamage").IntVal;
        string damageType = ability.Get("SDamageType").StrVal;

        CreatureData data = creature.CreatureData;
        bool instant = !creature.IsSeenByPlayer;

        Vector3 muzzlePos = creature.Creature3dView.GetMuzzleRoot().position;
        ProjectileRecord projRecord = Data.Projectiles.GetRecord(projId, true);
        ProjectileView bullet = ((ProjectileDescriptor)projRecord.ContentDescriptor).Bullet;

        Ballistic ballistic = BallisticSystem.CreateBallistic(
            mapGrid, data.Position, targetCell,
            muzzlePos, projRecord.Speed);
        ballistic.OwnerUid = data.UniqueId;

        // The status effect comes from the perk's damage type, so changing SDamageType also
        // changes which status the shot applies.
        string primaryStatus = StatusEffectsSystem.GetPrimaryStatusEffectId(damageType);
        DmgInfoRuntime dmgInfo = new DmgInfoRuntime
        {
            DamageTypeId = SharedStringIds.Register(damageType),
            MinDmg = calculatedMin,
            MaxDmg = calculatedMax,
            CritChance = 0.0f,
            CritDmg = 1f
        };
        ProjectileRuntimeData runTimeData = new ProjectileRuntimeData
        {
            Speed = projRecord.Speed,
            Accuracy = 1f,
            OverallDmgMult = 1f,
            Range = 15,
            WeaponDamage = dmgInfo,
            StatusEffectId = SharedStringIds.Register(primaryStatus),
            StatusEffectDmgMult = data.GetStatusEffectOnHitMultBonus(primaryStatus),
            WeaponId = SharedStringIds.Register(ability.PerkId),
            OwnerNameTagId = SharedStringIds.Register(data.LocalizationId),
            CreatureOwnerAlliance = data.CreatureAlliance,
            WoundBonus = new WoundBonus(),
            PainMult = 1f + data.GetInflictPainMult(),
            ExtraSkipAP = data.GetExtraPainSkipAP(),
            ShotFromCover = false,
            ProjectileExplosionChance = 0f,
            ProjectileExplosionId = -1,
            MakeBloodDecals = projRecord.MakeBloodDecals,
            ExplosionDamageMult = data.GrenadeDamageMult
        };

        // The entity setup matches web gland and thermal emitter: a new entity holding the
        // ballistic and the runtime data, plus a bullet view only when the caster is seen.
        int entity = entities.CreateEntity();
        entities.Add(entity, ballistic);
        entities.Add(entity, runTimeData);
        if (!instant)
            SingletonMonoBehaviour<BulletFactory>.Instance.SpawnBullet(muzzlePos, data.Position, bullet, entity);
        return true;
    }

    private static bool ActivateEtherealBarrier(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // If a barrier is already present, the first one is refilled to the new capacity rather
        // than a second being added.
        EffectsController eff = creature.CreatureData.EffectsController;
        int capacity = ability.Get("IShieldCapacity").IntVal;
        if (eff.HasAnyEffect<EtherealBarrierBuff>())
        {
            eff.First<EtherealBarrierBuff>().ReApplyShield(capacity);
        }
        else
        {
            // A new barrier is built with the perk capacity and a second argument of 1, and added
            // with the same true flag the phantom effect uses.
            eff.Add(new EtherealBarrierBuff(capacity, 1), true);
        }

        return true;
    }

    private static bool ActivateEnergyShield(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        EffectsController eff = creature.CreatureData.EffectsController;
        int capacity = ability.Get("IShieldCapacity").IntVal;
        // Same refill-or-add logic as ethereal_barrier, applied to EnergyShieldBuff.
        if (eff.HasAnyEffect<EnergyShieldBuff>())
        {
            eff.First<EnergyShieldBuff>().ReApplyShield(capacity);
        }
        else
        {
            eff.Add(new EnergyShieldBuff(capacity, 1), true);
        }

        return true;
    }

    private static bool ActivateAdrenalineInjector(Creature creature, Perk ability, TurnController turnController)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // The buff records the added AP for its duration. InsertNext is then given the caster and
        // the same AP value, placing the caster next in the turn order.
        int addedAP = ability.Get("IAddedAP").IntVal;
        int duration = ability.Get("IDuration").IntVal;
        creature.CreatureData.EffectsController.Add(new AdrenalinInjectionBuff(addedAP, duration));
        turnController.InsertNext(creature, addedAP);
        return true;
    }

    private static bool ActivateNeuroRelaxant(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // Adds a pain regeneration buff for IDuration. No turn order change here.
        int duration = ability.Get("IDuration").IntVal;
        int painRegen = ability.Get("IPainRegen").IntVal;
        creature.CreatureData.EffectsController.Add(new NeuroRelaxantBuff(painRegen, duration));
        return true;
    }

    private static bool ActivateMagneticGenerator(
        Creature creature, Perk ability, Creatures creatures, ItemsOnFloor itemsOnFloor,
        MapGrid mapGrid, MapRenderer mapRenderer, TurnController turnController)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // The explosion is created and queued before the radius scan runs.
        int radius = ability.Get("IRadius").IntVal;
        string explosionStr = ability.Get("SExplosionId").StrVal;
        // The pooled list is returned in finally, so the pool gets it back even if collecting or
        // spawning throws.
        List<Creature> fillCreatures = CollectionPool<List<Creature>, Creature>.Get();
        QueueExplosion(creature, explosionStr, mapRenderer, turnController);
        try
        {
            // The scan is centred on the caster's cell with the perk's radius, and the caster
            // itself is passed to the collector.
            creatures.CollectCreaturesInRadius(creature.CreatureData.Position, radius, fillCreatures,
                creature, false, true);
            foreach (Creature crt in fillCreatures)
            {
                CreatureData item = crt.CreatureData;
                // Creatures without data or already dead are skipped, and implicit weapons are
                // never put on the floor.
                if (item != null && !item.Health.Dead)
                {
                    BasePickupItem currentWeapon = item.Inventory.CurrentWeapon;
                    if (currentWeapon != null && !currentWeapon.IsImplicit)
                        ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, currentWeapon, item.Position);
                }
            }
        }
        finally
        {
            CollectionPool<List<Creature>, Creature>.Release(fillCreatures);
        }

        return true;
    }

    private static bool ActivateRipper(
        Creature creature, Perk ability, Creatures creatures, CellPosition targetCell)
    {
        // A creature must stand on the target cell. This is checked before the cooldown, so an
        // empty cell costs nothing.
        Creature target = creatures.GetCreature(targetCell);
        if (target == null)
            return false;
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        float stunChance = ability.Get("FStunChance").FloatVal;
        int minWounds = ability.Get("IMinCount").IntVal;
        int maxWounds = ability.Get("IMaxCount").IntVal;

        // Integer Random.Range excludes its upper bound, hence the +1. Example: min 1 and max 3
        // gives 1, 2 or 3 lacerations.
        int woundCount = Random.Range(minWounds, maxWounds + 1);
        List<string> wslotTypes = CollectionPool<List<string>, string>.Get();
        // All of the target's wound slot keys are collected as candidates, and each laceration
        // picks one with RandomElement.
        foreach ((string key, ImplantSocketData value) in target.CreatureData.WoundSlotMap)
        {
            string text = key;
            wslotTypes.Add(text);
        }

        for (int i = 0; i < woundCount; i++)
        {
            WoundSystem.AddWound(wslotTypes.RandomElement(), "laceration", target,
                WoundCategory.Normal);
        }

        // Unity's float Random.Range includes both ends, so a stun chance of 1 always passes. A
        // passing roll adds a StunEffect of 2.
        if (Random.Range(0f, 1f) <= stunChance)
            target.CreatureData.EffectsController.Add(new StunEffect(2));

        CollectionPool<List<string>, string>.Release(wslotTypes);
        return true;
    }

    private static bool ActivateWarpAccelerator(
        Creature creature, Perk ability, Creatures creatures,
        CellPosition targetCell, MapEntities mapEntities, MapGrid mapGrid)
    {
        // Warp uses the same visibility, occupancy and terrain checks as the holographic
        // projector, all before the cooldown.
        MapCell mapCell = mapGrid.GetCell(targetCell);
        if (mapCell == null || !mapCell.IsExplored || !mapCell.isSeen ||
            targetCell.Equals(creature.CreatureData.Position))
            return false;

        if (!mapCell.IsFloor || mapCell.IsObjBlockPass || mapCell.IsDoor ||
            creatures.GetCreature(targetCell.X, targetCell.Y) != null ||
            mapEntities.Get(targetCell.X, targetCell.Y) != null)
            return false;

        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // The caster is moved directly to the validated cell.
        creature.WarpToLocation(targetCell);
        return true;
    }

    private static bool ActivateCyberTrojan(
        Creature creature, Perk ability, Creatures creatures, CellPosition targetCell)
    {
        // Only a creature that exists, is not already in PlayerAlliance and is of class Cyborg can
        // be converted.
        Creature target = creatures.GetCreature(targetCell);
        if (target == null
            || target.CreatureData.CreatureAlliance == CreatureAlliance.PlayerAlliance
            || target.CreatureData.CreatureClass != CreatureClass.Cyborg)
            return false;

        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // Conversion is only an alliance change, and it always sets PlayerAlliance, whoever the
        // caster is.
        target.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
        return true;
    }

    private static bool ActivateRadioJack(
        Creature creature, Perk ability, Creatures creatures, CellPosition targetCell)
    {
        Creature target = creatures.GetCreature(targetCell);
        if (target == null)
            return false;

        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        float cyberShockChance = ability.Get("FCyberShockWoundChance").FloatVal;
        // Each slot whose wound-slot record has NatureType cyborg rolls separately. A target with
        // several such slots can take several electrocution wounds, and a target with none takes
        // no wound although the cooldown is spent.
        foreach ((string key, _) in target.CreatureData.WoundSlotMap)
        {
            if (Data.WoundSlots.GetRecord(key).NatureType == "cyborg" &&
                Random.Range(0f, 1f) <= cyberShockChance)
                WoundSystem.AddWound(key, "electrocution", target, WoundCategory.Normal);
        }

        return true;
    }

    private static bool ActivateThermalEmitter(
        Creature creature, Perk ability, CellPosition targetCell, MapGrid mapGrid, Entities entities)
    {
        // No target validation, as with the other projectile abilities.
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        string projId = ability.Get("SProjectileId").StrVal;
        int calculatedMin = ability.Get("IMinDamage").IntVal;
        int calculatedMax = ability.Get("IMaxDamage").IntVal;
        string damageType = ability.Get("SDamageType").StrVal;
        // FBurnChanceBonus becomes the projectile's IncendiaryChance. Otherwise the shot matches
        // the acid gland setup, with no explosion.
        float burnChance = ability.Get("FBurnChanceBonus").FloatVal;

        CreatureData data = creature.CreatureData;
        bool instant = !creature.IsSeenByPlayer;

        Vector3 muzzlePos = creature.Creature3dView.GetMuzzleRoot().position;
        ProjectileRecord projRecord = Data.Projectiles.GetRecord(projId, true);
        ProjectileView bullet = ((ProjectileDescriptor)projRecord.ContentDescriptor).Bullet;

        Ballistic ballistic = BallisticSystem.CreateBallistic(
            mapGrid, data.Position, targetCell, muzzlePos, projRecord.Speed);
        ballistic.OwnerUid = data.UniqueId;

        string primaryStatus = StatusEffectsSystem.GetPrimaryStatusEffectId(damageType);
        DmgInfoRuntime dmgInfo = new DmgInfoRuntime
        {
            DamageTypeId = SharedStringIds.Register(damageType),
            MinDmg = calculatedMin,
            MaxDmg = calculatedMax,
            CritChance = 0.0f,
            CritDmg = 1f
        };
        ProjectileRuntimeData runTimeData = new ProjectileRuntimeData
        {
            Speed = projRecord.Speed,
            Accuracy = 1f,
            OverallDmgMult = 1f,
            Range = 15,
            WeaponDamage = dmgInfo,
            StatusEffectId = SharedStringIds.Register(primaryStatus),
            StatusEffectDmgMult = data.GetStatusEffectOnHitMultBonus(primaryStatus),
            WeaponId = SharedStringIds.Register(ability.PerkId),
            OwnerNameTagId = SharedStringIds.Register(data.LocalizationId),
            CreatureOwnerAlliance = data.CreatureAlliance,
            WoundBonus = new WoundBonus(),
            PainMult = 1f + data.GetInflictPainMult(),
            ExtraSkipAP = data.GetExtraPainSkipAP(),
            ShotFromCover = false,
            IncendiaryChance = burnChance,
            ProjectileExplosionChance = 0f,
            ProjectileExplosionId = -1,
            MakeBloodDecals = projRecord.MakeBloodDecals,
            ExplosionDamageMult = data.GrenadeDamageMult
        };

        // The entity creation and bullet visual follow the same pattern as the other single-shot
        // abilities.
        int entity = entities.CreateEntity();
        entities.Add(entity, ballistic);
        entities.Add(entity, runTimeData);
        if (!instant)
            SingletonMonoBehaviour<BulletFactory>.Instance.SpawnBullet(muzzlePos, data.Position, bullet, entity);
        return true;
    }

    private static bool ActivateFieldEmitter(
        Creature creature, Perk ability, MapRenderer mapRenderer, TurnController turnController)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        string explosionStr = ability.Get("SExplosionId").StrVal;
        float cyberShockChance = ability.Get("FCyberShockWoundChance").FloatVal;
        // Installed implants and augments are counted here, before the explosion is queued, and
        // the counts are captured by the lambda.
        int implCnt = AugmentationSystem.GetInstalledImplantCount(creature.CreatureData);
        int augCnt = AugmentationSystem.GetInstalledAugmentCount(creature.CreatureData);

        // The record's damage is multiplied by the total count. Example: 2 implants and 1 augment
        // triple it, and a caster with neither deals 0.
        QueueExplosion(creature, explosionStr, mapRenderer, turnController,
            p => { p.Damage *= implCnt + augCnt; return p; });
        // The caster itself may also be shocked: one roll, then at most one electrocution wound on
        // a random slot that holds at least one implant.
        if (Random.Range(0f, 1f) <= cyberShockChance)
        {
            List<string> affectedSlots = CollectionPool<List<string>, string>.Get();
            foreach ((string slotId, ImplantSocketData value) in creature.CreatureData.WoundSlotMap)
            {
                string item = slotId;
                if (value.InstalledImplants.Count > 0)
                    affectedSlots.Add(item);
            }

            // With no implant-bearing slot there is no wound, even when the roll passes.
            if (affectedSlots.Count > 0)
                WoundSystem.AddWound(affectedSlots.RandomElement(), "electrocution", creature,
                    WoundCategory.Normal);

            CollectionPool<List<string>, string>.Release(affectedSlots);
        }

        return true;
    }

    private static bool ActivateMedAutoInjector(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        int duration = ability.Get("IDuration").IntVal;
        int healthRegen = ability.Get("IHealthRegen").IntVal;
        float fixateChance = ability.Get("FFixateAddedChance").FloatVal;
        float poisonChance = ability.Get("FPoisonChance").FloatVal;

        // Each wound effect that is neither fixated nor completely gone is fixated and then given
        // the perk's fixate chance and duration.
        foreach (BaseEffect effect in creature.CreatureData.EffectsController)
        {
            if (effect is BodyPartWound { IsFixated: false, IsCompletelyGone: false } wound)
            {
                wound.Fixate();
                wound.ApplyCoefs(fixateChance, duration);
            }
        }

        // Health regeneration is added for the same duration. The poison roll is then applied by
        // status id through StatusEffectsSystem.
        creature.CreatureData.EffectsController.Add(new HealthRegenEffect(healthRegen, duration));
        if (Random.Range(0f, 1f) <= poisonChance)
            StatusEffectsSystem.ApplyStatusEffect("poisonEffect",
                creature.CreatureData.EffectsController);

        return true;
    }

    private static bool ActivateBloodPump(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        float healthRecovery = ability.Get("FHealthRecovery").FloatVal;
        // Restores a rounded fraction of maximum health. Example: max 80 with recovery 0.25
        // restores 20.
        int restoreValue = Mathf.RoundToInt(creature.CreatureData.Health.MaxValue * healthRecovery);
        creature.CreatureData.Health.Restore(restoreValue, false);
        return true;
    }

    private static bool ActivateGavaahInjector(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        int duration = ability.Get("IDuration").IntVal;
        float damageBonus = ability.Get("FDamage").FloatVal;
        float accuracyBonus = ability.Get("FAccuracyBonus").FloatVal;
        int losBonus = ability.Get("ILosBonus").IntVal;
        // All four bonuses share one buff with a single duration.
        creature.CreatureData.EffectsController.Add(
            new GavaahInjectorBuff(damageBonus, accuracyBonus, losBonus, duration));
        return true;
    }

    private static bool ActivateSeismicGenerator(
        Creature creature, Perk ability, MapRenderer mapRenderer, TurnController turnController)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        string explosionStr = ability.Get("SExplosionId").StrVal;
        // A plain explosion from the record, centred on the caster's cell, with no parameter
        // changes.
        QueueExplosion(creature, explosionStr, mapRenderer, turnController);
        return true;
    }

    private static bool ActivateQuasiGenerator(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        int duration = ability.Get("IDuration").IntVal;
        float dodgeBonus = ability.Get("FDodge").FloatVal;
        // Dodge bonus buff for IDuration, with no other effect.
        creature.CreatureData.EffectsController.Add(new QuasiGeneratorBuff(dodgeBonus, duration));
        return true;
    }

    private static bool ActivateCortexBomb(
        Creature creature, Perk ability, MapRenderer mapRenderer, TurnController turnController,
        MapGrid mapGrid, ItemsOnFloor itemsOnFloor, RaidMetadata raidMetadata, CombatLog combatLog,
        MagnumProgression magnumProgression)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        string explosionStr = ability.Get("SExplosionId").StrVal;
        string damageType = ability.Get("SDamageType").StrVal;
        // The head slot is looked up first. The explosion, the combat log entry and the amputation
        // all apply to the caster itself.
        string headWoundSlot = WoundSystem.GetWoundSlotBySlotType(creature.CreatureData.WoundSlotMap, "Head");
        QueueExplosion(creature, explosionStr, mapRenderer, turnController);
        // The log entry records the head loss as an Amputation of the perk's damage type before
        // AmputationSystem removes the head.
        CombatLogSystem.AddWoundReceivedEntry(raidMetadata, combatLog, creature,
            headWoundSlot, damageType, WoundCategory.Amputation);
        AmputationSystem.Amputate(magnumProgression, mapRenderer, mapGrid, itemsOnFloor,
            creature, headWoundSlot, damageType, 0f, new WoundBonus());
        return true;
    }

    private static bool ActivateUltravoice(
        Creature creature, Perk ability, MapRenderer mapRenderer, TurnController turnController)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        int radius = ability.Get("IRadius").IntVal;
        int stunDuration = ability.Get("IDuration").IntVal;
        string explosionStr = ability.Get("SExplosionId").StrVal;
        // Overrides the record's radius with the perk radius and sets falloff to 0. It also forces
        // stun chance to 1 with the perk's duration, and marks the blast as player fire when a
        // Player cast it.
        QueueExplosion(creature, explosionStr, mapRenderer, turnController, p =>
        {
            p.Radius = radius;
            p.DistanceDamageFalloff = 0f;
            p.StunChance = 1f;
            p.StunDuration = stunDuration;
            p.IsPlayerFire = creature is Player;
            return p;
        });

        return true;
    }

    private static bool ActivateDischargeChamber(
        Creature creature, Perk ability, MapRenderer mapRenderer, TurnController turnController)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        int minDmg = ability.Get("IMinDamage").IntVal;
        int maxDmg = ability.Get("IMaxDamage").IntVal;
        int radius = ability.Get("IRadius").IntVal;
        string dmgType = ability.Get("SDamageType").StrVal;

        // Reuses the stun_explosion record but replaces its damage, radius, falloff, damage type
        // and stun chance. GainDmgToCreature is set and SelfDamaging is cleared.
        QueueExplosion(creature, "stun_explosion", mapRenderer, turnController, p =>
        {
            p.GainDmgToCreature = true;
            // Damage is rolled once, when the explosion is queued, and the roll includes maxDmg.
            // Example: 4 and 8 gives any value from 4 to 8.
            p.Damage = Random.Range(minDmg, maxDmg + 1);
            p.Radius = radius;
            p.DistanceDamageFalloff = 0f;
            p.DamageType = dmgType;
            p.StunChance = 0f;
            p.IsPlayerFire = creature is Player;
            p.SelfDamaging = false;
            return p;
        });

        return true;
    }

    private static bool ActivateBloodFiltration(Creature creature, Perk ability)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        // A status effect whose renewal type is not Damage drops to level 0, and so does poison
        // whatever its renewal type. Other Damage-renewal statuses are left alone, and drunk
        // accuracy penalties end by setting their duration to 0.
        foreach (BaseEffect effect in creature.CreatureData.EffectsController)
        {
            if (effect is StatusEffect { RenewalType: not StatusEffectRenewalType.Damage } or StatusEffect { StatusEffectId: "poisonEffect" })
                ((StatusEffect)effect).Level = 0;
            else if (effect is DrunkAccuracyReduce)
                effect.Duration = 0;
        }

        return true;
    }

    private static bool ActivateNeuralSonar(
        Creature creature, Perk ability,
        MapController mapController, Creatures creatures, ItemsOnFloor itemsOnFloor,
        MapObstacles mapObstacles, MapRenderer mapRenderer, MapEntities mapEntities,
        MapGrid mapGrid, FireController fireController, Visibilities visibilities)
    {
        if (!TryStartCooldown(creature.CreatureData, ability))
            return false;

        int radius = ability.Get("IRadius").IntVal;
        int duration = ability.Get("IDuration").IntVal;
        // The sonar effect is added before the fog and minimap refresh, so the refresh already
        // includes it.
        creature.CreatureData.EffectsController.Add(new NeuralSonar(duration, radius));
        MapSystem.RefreshFogAndMinimap(mapController, creatures, itemsOnFloor, mapObstacles, mapRenderer,
            mapEntities, mapGrid, fireController, visibilities);
        return true;
    }

    // ─── Private helpers ──────────────────────────────────────────────────────

    private static bool TryStartCooldown(CreatureData data, Perk ability)
    {
        // Rejects the call when any cooldown with this PerkId is running. Otherwise it adds a
        // cooldown of the perk's ICooldown adjusted by GetCooldownValue, so the cooldown is at
        // least 1.
        if (HasCooldown(data, ability.PerkId))
            return false;
        int rawCooldown = ability.Get("ICooldown").IntVal;
        int cooldown = GetCooldownValue(data, rawCooldown);
        data.EffectsController.Add(new AbilityCooldown(cooldown, ability.PerkId), false);
        return true;
    }

    private static ExplosionEntity.ExplosionVisualParameters BuildExplosionVisuals(MapRenderer mapRenderer, CellPosition pos, ExplosionRecord record)
    {
        // A direct cast: a null descriptor falls through to default visuals, while a descriptor of
        // another type throws InvalidCastException.
        ExplosionDescriptor descriptor = (ExplosionDescriptor)record.ContentDescriptor;
        ExplosionEntity.ExplosionVisualParameters visuals = default;
        if (descriptor == null) return visuals;
        // Delay, camera shake, sound bank and the gib-clearing radius are copied even when no
        // visual object is created.
        visuals.VisualDelay                          = descriptor.visualExplosionDelay;
        visuals.ShakeOnExplosion                     = descriptor.shakeCameraOnExplosion;
        visuals.ExpSoundBank                         = descriptor.explosionSoundBank;
        visuals.ClearGibsRadiusInPixels              = descriptor.clearGibsRadiusInPixels;
        // A visual object is created only when the record asks for one. It is parented to the
        // DungeonGameMode instance and placed at the cell centre, plus the descriptor offset and a
        // fixed nudge.
        if (record.Parameters.VisualExplosion)
        {
            Vector3 pivot = mapRenderer.CoordsToPositionCenterPivot(pos);
            GameObject gameObject = Object.Instantiate(descriptor.explosion,
                SingletonMonoBehaviour<DungeonGameMode>.Instance.transform);
            gameObject.transform.position  = pivot + descriptor.visualExplosionOffset + new Vector3(-0.1f, -0.24f);
            visuals.ExpLightUpdater        = gameObject.GetComponentInChildren<ExplosionLightUpdater>(true);
            visuals.ExpAnimator            = gameObject.GetComponent<FrameAnimator>();
            // The animator's renderer starts hidden. The visuals struct carries the animator and
            // light updater on to the explosion entity.
            visuals.ExpAnimator.Renderer.enabled = false;
        }
        return visuals;
    }

    /// <summary>
    /// Every ability explosion is centred on the caster's cell. When given, mutate receives the
    /// record's parameters, and whatever it returns is what the explosion uses.
    /// </summary>
    private static void QueueExplosion(Creature caster, string explosionId, MapRenderer mapRenderer,
        TurnController turnController, System.Func<ExplosionEntity.ExplosionParameters, ExplosionEntity.ExplosionParameters> mutate = null)
    {
        ExplosionRecord record = Data.Explosions.GetRecord(explosionId);
        ExplosionEntity.ExplosionParameters parameters = record.Parameters;
        if (mutate != null)
            parameters = mutate(parameters);
        // Visuals are built before the entity because CreateExplosion takes them as an argument.
        ExplosionEntity.ExplosionVisualParameters visuals =
            BuildExplosionVisuals(mapRenderer, caster.CreatureData.Position, record);
        // The caster is passed as the explosion's owner. InsertNext then puts the new explosion
        // entity next in the turn order.
        ExplosionEntity entity = SingletonMonoBehaviour<ExplosionFactory>.Instance.CreateExplosion(
            caster.CreatureData.Position, parameters, visuals, caster);
        turnController.InsertNext(entity);
    }
}
}
