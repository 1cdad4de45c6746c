/*
 * Reads and changes a creature's wounds, which are stored as BodyPartWound effects plus attached
 * wound sub-effects inside an EffectsController. AddWound creates the wound, may apply a status
 * effect, then builds an effect-id-to-value map from the slot and wound records in
 * _woundEffectsCache and turns each entry into a sub-effect attached to the wound.
 * TryToResolveWounds rolls once per slot against an averaged resolution chance and either heals
 * every wound in that slot or resets and unfixates them. GetAllAmputations and
 * GetAllWoundsByDmgType return the same shared _woundsCache list, which the next such call
 * overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;

namespace MELLAFEN
{
    public static class WoundSystem
    {
        /// <summary>
        /// Consumed by IsValidWound, which decides what each value selects.
        /// </summary>
        public enum GetAllWoundsFilter
        {
            All,
            OnlyAmputations,
            OnlyRegularWoundsOrOnlyMinor,
            OnlyRegularWoundsWithMinor
        }

        /// <summary>
        /// The pattern A or B binds before &amp;&amp;. A dot or move damage effect counts unless it
        /// is a WoundEffect whose IsSleep is true, so sleeping effects are skipped.
        /// </summary>
        public static bool HasAnyDotWound(EffectsController effects)
        {
            foreach (var effect in effects)
            {
                if (effect is WoundEffectDotDamage or WoundEffectMoveDamage &&
                    (effect is not WoundEffect { IsSleep: true }))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Matches by slot id only, so a wound of any category in the slot counts.
        /// </summary>
        public static bool HasAnyWoundInSlot(CreatureData creatureData, string woundSlotId)
        {
            foreach (var effect in creatureData.EffectsController)
            {
                if (effect is BodyPartWound bodyPartWound && bodyPartWound.WoundSlotId == woundSlotId)
                    return true;
            }

            return false;
        }

        public static bool HasMinorWound(EffectsController effectsController)
        {
            foreach (var effect in effectsController)
            {
                if (effect is BodyPartWound { IsMinor: true })
                    return true;
            }

            return false;
        }

        public static bool HasAnyStun(EffectsController effects)
        {
            foreach (var effect in effects)
            {
                if (effect is StunEffect or WoundEffectFrozenStun or WoundEffectShockStun)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first record in Data.Wounds.Records whose damage type matches, or null if
        /// none does.
        /// </summary>
        public static string GetWoundTypeIdByDmgType(string damageType)
        {
            foreach (var woundRecord in Data.Wounds.Records)
            {
                if (woundRecord.DamageType == damageType)
                    return woundRecord.Id;
            }

            return null;
        }
        
        /// <summary>
        /// The returned list is _woundsCache itself. Copy it if it must survive another call that
        /// fills that cache.
        /// </summary>
        public static List<BodyPartWound> GetAllAmputations(EffectsController effectsController)
        {
            _woundsCache.Clear();

            foreach (var effect in effectsController)
            {
                if (effect is not BodyPartWound bodyPartWound)
                    continue;

                if (bodyPartWound.IsAmputation)
                {
                    _woundsCache.Add(bodyPartWound);
                }
            }

            return _woundsCache;
        }

        /// <summary>
        /// Reads _woundsCache directly, which is the same list the call above just filled. It
        /// returns true when the creature has no amputations at all.
        /// </summary>
        public static bool AreAllAmputationsFixed(EffectsController effectsController)
        {
            var amputations = GetAllAmputations(effectsController);
            
            foreach (var bodyPartWound in _woundsCache)
            {
                if (!bodyPartWound.IsFixated)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the filter All, so every wound of that damage type must be fixated. It returns true
        /// when there are none.
        /// </summary>
        public static bool AreAllWoundsByDmgTypeFixed(string damageType, EffectsController effectsController)
        {
            var amputations = GetAllWoundsByDmgType(damageType, GetAllWoundsFilter.All, effectsController);
            
            foreach (var bodyPartWound in _woundsCache)
            {
                if (!bodyPartWound.IsFixated)
                    return false;
            }

            return true;
        }

        public static List<BodyPartWound> GetAllWoundsByDmgType(string damageType, GetAllWoundsFilter filter, EffectsController effectsController)
        {
            _woundsCache.Clear();

            foreach (var effect in effectsController)
            {
                if (effect is not BodyPartWound bodyPartWound)
                    continue;

                if (bodyPartWound.DmgType != damageType)
                    continue;

                if (IsValidWound(bodyPartWound, filter))
                {
                    _woundsCache.Add(bodyPartWound);
                }
            }

            return _woundsCache;
        }

        /// <summary>
        /// Returns the first key in the dictionary's enumeration order whose WoundSlots record has
        /// the requested SlotType, or null if none does.
        /// </summary>
        public static string GetWoundSlotBySlotType(Dictionary<string, ImplantSocketData> woundSlots, string slotType)
        {
            foreach (var slot in woundSlots)
            {
                if (Data.WoundSlots.GetRecord(slot.Key).SlotType != slotType)
                    continue;
                
                return slot.Key;
            }

            return null;
        }

        /// <summary>
        /// Returns the wound with that ID, or null if no BodyPartWound in the controller has it.
        /// </summary>
        public static BodyPartWound GetBodyPartWoundById(EffectsController effectsController, int id)
        {
            foreach (var effect in effectsController)
            {
                if (effect is not BodyPartWound bodyPartWound)
                    continue;

                if (bodyPartWound.ID == id)
                    return bodyPartWound;
            }

            return null;
        }

        // RANDOM //
        public static string GetRandomizedSlot(Dictionary<string, ImplantSocketData> allowedSlots, List<string> amputatedSlots, bool ignoreVitalSlots = false)
        {
            // Builds weight-and-id pairs for slots that are allowed, not amputated and, when
            // ignoreVitalSlots is set, not vital. DropManager.GenerateDrop then picks one of them.
            _recordsCache.Clear();

            foreach (var record in Data.WoundSlots.Records)
            {
                if (!allowedSlots.ContainsKey(record.Id) || amputatedSlots.Contains(record.Id) || (record.IsVital && ignoreVitalSlots))
                    continue;
                
                _recordsCache.Add(new Tuple<float, string>(record.SlotWeight, record.Id));
            }

            var result = DropManager.GenerateDrop(_recordsCache);

            // The list is cleared again after the pick, so it holds no entries between calls.
            _recordsCache.Clear();

            return result;
        }
        
        /// <summary>
        /// _slotsCache is used by TryToResolveWounds, _woundsCache by the wound list queries, and
        /// _woundEffectsCache by FillWoundEffectMap and AddEffectsToCache.
        /// </summary>
        private static readonly List<string> _slotsCache = new List<string>();
        private static readonly List<BodyPartWound> _woundsCache = new List<BodyPartWound>();
        private static readonly Dictionary<string, float> _woundEffectsCache = new Dictionary<string, float>();

        /// <summary>
        /// Builds a new dictionary on each call rather than using a shared cache. Records {a:0.1}
        /// and {a:0.2, b:1} give {a:0.3, b:1}.
        /// </summary>
        public static Dictionary<string, float> AggregateWoundEffects<T>(IEnumerable<T> records, Func<T, Dictionary<string, float>> effectExtractor)
        {
            var aggregatedEffects = new Dictionary<string, float>();

            foreach (var record in records)
            {
                var effects = effectExtractor(record);

                foreach (var effect in effects)
                {
                    if (aggregatedEffects.ContainsKey(effect.Key))
                    {
                        aggregatedEffects[effect.Key] += effect.Value;
                    }
                    else
                    {
                        aggregatedEffects[effect.Key] = effect.Value;
                    }
                }
            }

            return aggregatedEffects;
        }


        // WOUNDS ACTIONS //
        public static void AddWound(string woundSlotId, string woundTypeId, Creature creature, WoundCategory woundCategory = WoundCategory.Normal, WoundBonus woundBonus = default)
        {
            // Both records are looked up before anything is added.
            var woundSlotRecord = Data.WoundSlots.GetRecord(woundSlotId);
            var woundTypeRecord = Data.Wounds.GetRecord(woundTypeId);
            
            var bodyWoundPart = new BodyPartWound(woundSlotId, woundTypeRecord.Id, woundCategory);
            
            // The wound is added to the controller before the status effect attempt and the
            // sub-effects, so those steps see it in place.
            creature.CreatureData.EffectsController.Add(bodyWoundPart, false);

            // A status effect is tried only when the wound record names one and
            // StatusEffectsSystem does not rule it out for this creature and slot.
            var canApplyStatusEffect = !string.IsNullOrEmpty(woundTypeRecord.OnWoundEffectId);
            var shouldIgnore = StatusEffectsSystem.ShouldIgnoreStatusEffect(creature.CreatureData, bodyWoundPart.AttachedEffectId, woundSlotRecord);

            if (canApplyStatusEffect && !shouldIgnore)
            {
                StatusEffectsSystem.TryApplyStatusEffectOnWound(woundTypeRecord.OnWoundEffectId, woundTypeRecord.StatusEffectApplyChance, bodyWoundPart, creature.CreatureData.EffectsController);
            }

            // FillWoundEffectMap writes _woundEffectsCache and ProcessWoundEffects reads it, so
            // nothing may run between these two calls.
            FillWoundEffectMap(woundSlotRecord, woundTypeRecord, woundCategory);
            ProcessWoundEffects(_woundEffectsCache, bodyWoundPart, creature.CreatureData.EffectsController, woundBonus);

            // The creature is notified last, after all sub-effects are attached to the wound.
            creature.OnWoundAdded(bodyWoundPart);
        }

        public static void AddCorpseWound(string woundSlotId, string woundId, EffectsController effectsController, WoundCategory woundCategory, WoundBonus woundBonus = default)
        {
            // Adds only the BodyPartWound. There is no status effect, no sub-effects and no
            // creature notification.
            var woundRecord = Data.Wounds.GetRecord(woundId);
            var bodyWoundPart = new BodyPartWound(woundSlotId, woundRecord.Id, woundCategory);
            effectsController.Add(bodyWoundPart, false);
        }

        /// <summary>
        /// Touches only wounds in the given slot that are currently fixated.
        /// </summary>
        public static void UnfixateAllWoundsInSlot(string woundSlotId, EffectsController effectsController)
        {
            foreach (var effect in effectsController)
            {
                if (effect is not BodyPartWound bodyPartWound)
                    continue;

                if (bodyPartWound.WoundSlotId != woundSlotId)
                    continue;

                if (bodyPartWound.IsFixated)
                {
                    bodyPartWound.Unfixate();
                }
            }
        }

        /// <summary>
        /// Averages the resolution chance over every wound in the slot, adding a heal buff by
        /// damage type from the first HealEfficiency effect. Wounds of 0.2 and 0.4, with the first
        /// one buffed by 0.1, average to 0.35. WoundEffectWoundHealChance values are then added and
        /// the result is clamped to [0, 1].
        /// </summary>
        public static float GetWoundSlotAvgResolutionChance(string woundSlotId, EffectsController effectsController)
        {
            float total = 0;
            int count = 0;
            var healEfficiency = effectsController.First<HealEfficiency>();

            foreach (var effect in effectsController)
            {
                if (effect is not BodyPartWound bodyPartWound)
                    continue;

                if (bodyPartWound.WoundSlotId != woundSlotId)
                    continue;
                    
                var resolutionChance = bodyPartWound.ResolutionChance;

                if (healEfficiency != null && healEfficiency.HealBuffs.TryGetValue(bodyPartWound.DmgType, out var buffValue))
                {
                    resolutionChance += buffValue;
                }

                total += resolutionChance;
                count++;
            }

            // An empty slot falls back to the global default chance.
            var baseAverage = count > 0 ? total / count : Data.Global.WoundDefaultResolutionChance;
            var botFinal = baseAverage + effectsController.SumEffectsValue<WoundEffectWoundHealChance>(w => w.Value);
            var final = Mathf.Clamp(botFinal, 0f, 1f);

            return final;
        }

        /// <summary>
        /// Unlike the slot average, this always adds the global default chance on top of baseValue.
        /// Without a controller the result is baseValue plus the default, clamped to [0, 1].
        /// </summary>
        public static float GetResolutionChance(string dmgType, float baseValue, EffectsController effectsController = null)
        {
            if (effectsController != null)
            {
                var healEfficiency = effectsController.First<HealEfficiency>();

                if (healEfficiency != null && healEfficiency.HealBuffs.TryGetValue(dmgType, out var buffValue))
                {
                    baseValue += buffValue;
                }
                
                baseValue += effectsController.SumEffectsValue<WoundEffectWoundHealChance>(w => w.Value);
            }

            baseValue += Data.Global.WoundDefaultResolutionChance;

            return Mathf.Clamp(baseValue, 0f, 1f);
        }

        public static bool HasWoundImmuneByDamage(CreatureData creatureData, string dmgType)
        {
            foreach (var effect in creatureData.EffectsController)
            {
                if (effect is WoundEffectWoundImmune immune && immune.DamageType == dmgType)
                    return true;
            }

            return false;
        }

        public static void TryToResolveWounds(CreatureData creatureData)
        {
            // The first pass collects each distinct slot that holds at least one wound needing
            // resolution, so each slot is rolled only once.
            _slotsCache.Clear();

            foreach (var effect in creatureData.EffectsController)
            {
                if (effect is not BodyPartWound bodyPartWound)
                    continue;
                
                if (!bodyPartWound.NeedsResolution)
                    continue;
                
                if (!_slotsCache.Contains(bodyPartWound.WoundSlotId))
                    _slotsCache.Add(bodyPartWound.WoundSlotId);
            }

            foreach (var woundSlot in _slotsCache)
            {
                // The average covers every wound in the slot, including those that did not need
                // resolution. All of them then succeed or fail together.
                var averageResolutionChance = GetWoundSlotAvgResolutionChance(woundSlot, creatureData.EffectsController);
                var dice = UnityEngine.Random.Range(0.0f, 1.0f);

                // Random.Range with floats can return 1.0, and the comparison is strict, so a
                // chance of 0 never heals and a chance of 1 fails only on that exact value.
                if (dice < averageResolutionChance)
                {
                    foreach (var effect in creatureData.EffectsController)
                    {
                        if (effect is not BodyPartWound bodyPartWound)
                            continue;

                        if (bodyPartWound.WoundSlotId != woundSlot)
                            continue;
                        
                        bodyPartWound.HealWound(creatureData);
                    }
                    
                    // After the slot heals, augmentation bonus effects for that slot are
                    // reapplied.
                    AugmentationSystem.ReapplyBonusEffects(creatureData, woundSlot);
                }
                else
                {
                    foreach (var effect in creatureData.EffectsController)
                    {
                        if (effect is not BodyPartWound bodyPartWound)
                            continue;

                        if (bodyPartWound.WoundSlotId != woundSlot)
                            continue;
                        
                        // On failure each wound in the slot has its resolution flag reset and is
                        // unfixated.
                        bodyPartWound.ResetResolutionFlag();
                        bodyPartWound.Unfixate();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when at least one arm-unavailable effect is present.
        /// </summary>
        public static bool HoldAmputatedArmStill(EffectsController effectsController)
        {
            int count = 0;

            foreach (var effect in effectsController)
            {
                if (effect is WoundEffectArmUnavailable)
                    count++;
            }

            return count > 0;
        }


        /// <summary>
        /// For example, damage 20 with a modifier of 0.01 gives 0.2. Bonus 0.05 plus effects 0.05
        /// gives 0.1. Multiplier effects of -0.2 with ReceiveWoundChanceMult 1 give 0.8. With
        /// attackMult 1 the result is (0.2 + 0.1) × 0.8 = 0.24.
        /// </summary>
        public static float CalculateWoundChance(CreatureData creatureData, int damage, float woundChanceBonus, float attackMult)
        {
            float woundChanceValue = 0;

            // Calc damage base value
            var damageBase = 1.0f;
            // Only the damage part is clamped to [0, 1]. The final value is floored at 0 but has
            // no upper bound.
            var damageChance = Mathf.Clamp01(damage * Data.Global.WoundChanceModifier);

            // Calc all wound adjust effects value
            woundChanceValue += woundChanceBonus;
            woundChanceValue += creatureData.EffectsController.SumEffectsValue<WoundEffectWoundChance>(w => w.Value);

            // Calc all wound chance mult effect
            var multReductionValue = (damageBase + creatureData.EffectsController.SumEffectsValue<WoundEffectWoundChanceMult>(w => w.Value)) * creatureData.ReceiveWoundChanceMult;

            var final = Mathf.Max((damageChance + woundChanceValue) * multReductionValue * attackMult, 0);

            return final;
        }

        public static float CalculateWoundReceiveChance(CreatureData creatureData)
        {
            var damageBase = 1.0f;

            // Calc all wound adjust effects value
            var woundChanceValue = creatureData.EffectsController.SumEffectsValue<WoundEffectWoundChance>(w => w.Value);

            // Calc all wound chance mult effect
            var multReductionValue = (damageBase + creatureData.EffectsController.SumEffectsValue<WoundEffectWoundChanceMult>(w => w.Value)) * creatureData.ReceiveWoundChanceMult;

            // A zero or negative sum is returned unscaled, so the multiplier never changes it. A
            // positive 0.1 with a multiplier of 0.8 gives 0.08.
            return woundChanceValue <= 0 ? woundChanceValue : woundChanceValue * multReductionValue;
        }

        public static float CalculateWoundAttackChance(CreatureData creatureData)
        {
            return creatureData.GetAttackWoundChanceBonus() * creatureData.AttackWoundChanceMult;
        }

        public static void DebugWoundTest(Creature creature, int damage, float dmgChance, float rndVal, bool passTest, bool needAmputation)
        {
            // Any Creature that is not a Player is labeled monster in the log.
            var owner = creature is Player ? "player" : "monster";
            
            Debug.Log($"Wound test for {owner}, damage: {damage}, dmgChance: {dmgChance}, rndVal: {rndVal}, result: {passTest}, amputation: {needAmputation}");
        }

        /// <summary>
        /// Returns the stored value for effectId, or 0 when the dictionary is null, empty or lacks
        /// the key.
        /// </summary>
        public static float AccumulateEffectValues(Dictionary<string, float> effects, string effectId)
        {
            if (effects == null || effects.Count == 0)
                return 0;

            if (effects.TryGetValue(effectId, out var value))
                return value;

            return 0;
        }

        private static void ProcessWoundEffects(Dictionary<string, float> effects, BodyPartWound bodyPartWound, EffectsController effectsController, WoundBonus woundBonus)
        {
            foreach (var woundEffect in effects)
            {
                // Creates one sub-effect per map entry through the factory, passing the entry's
                // summed value. A null result is skipped.
                var effect = Singleton<EffectFactory>.Instance.CreateWoundEffect(
                    woundEffect.Key,
                    bodyPartWound.WoundSlotId,
                    bodyPartWound.WoundTypeId,
                    woundEffect.Value,
                    woundBonus
                );

                if (effect != null)
                {
                    // Each created effect goes into the controller and also onto the wound's
                    // sub-wound list.
                    effectsController.Add(effect, false);
                    bodyPartWound.AddSubWound(effect);

                    var woundEffectRecord = Data.WoundEffects.GetRecord(woundEffect.Key);
                    if (woundEffectRecord != null) 
                    {
                        // IsFixable decides whether the effect sleeps when the wound is fixated.
                        // HasAnyDotWound then ignores it while it sleeps.
                        effect.ShouldSleepWhenFixated = woundEffectRecord.IsFixable;
                    }
                    else
                    {
                        // A missing record only logs a warning. The effect stays added, with its
                        // default sleep setting.
                        UnityEngine.Debug.LogWarning($"WoundEffectRecord not found for key: {woundEffect.Key}");
                    }
                }
            }
        }

        // Map Filling Methods
        private static void FillWoundEffectMap(WoundSlotRecord woundSlotRecord, WoundRecord woundTypeRecord, WoundCategory woundCategory)
        {
            // The map is cleared and rebuilt for each wound. Normal wounds take the slot's core
            // effects plus the wound record's set for the slot's nature type; an unmapped nature
            // type adds only the core effects. Amputations take the slot and wound amputation
            // sets, and Minor takes only the wound's minor set. Any other category leaves the map
            // empty, so no sub-effects are created.
            _woundEffectsCache.Clear();

            switch (woundCategory)
            {
                case WoundCategory.Normal:
                    AddEffectsToCache(woundSlotRecord.CoreEffects, woundSlotRecord.IgnoreEffects);
                    if (_natureTypeEffectMapping.TryGetValue(woundSlotRecord.NatureType, out var effectExtractor))
                    {
                        AddEffectsToCache(effectExtractor(woundTypeRecord), woundSlotRecord.IgnoreEffects);
                    }
                    break;

                case WoundCategory.Amputation:
                    AddEffectsToCache(woundSlotRecord.AmputationCoreEffects, woundSlotRecord.IgnoreEffects);
                    AddEffectsToCache(woundTypeRecord.AmputationEffects, woundSlotRecord.IgnoreEffects);
                    break;

                case WoundCategory.Minor:
                    AddEffectsToCache(woundTypeRecord.MinorEffects, woundSlotRecord.IgnoreEffects);
                    break;
                    
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Skips ids on the slot's ignore list and sums values for ids that repeat across sets. A
        /// core value of 0.5 plus a nature value of 0.25 for the same id gives 0.75.
        /// </summary>
        private static void AddEffectsToCache(Dictionary<string, float> sourceEffects, List<string> ignoreEffects)
        {
            foreach (var kvp in sourceEffects)
            {
                if (ignoreEffects.Contains(kvp.Key))
                    continue;

                _woundEffectsCache[kvp.Key] = _woundEffectsCache.TryGetValue(kvp.Key, out var existing) 
                    ? existing + kvp.Value 
                    : kvp.Value;
            }
        }

        private static bool IsValidWound(BodyPartWound bodyPartWound, GetAllWoundsFilter filter)
        {
            // All matches every wound, OnlyAmputations matches amputations, and
            // OnlyRegularWoundsWithMinor matches every non-amputation. Any other value, including
            // OnlyRegularWoundsOrOnlyMinor, returns false and selects nothing.
            return filter switch
            {
                GetAllWoundsFilter.All => true,
                GetAllWoundsFilter.OnlyAmputations => bodyPartWound.IsAmputation,
                GetAllWoundsFilter.OnlyRegularWoundsWithMinor => !bodyPartWound.IsAmputation,
                _ => false
            };
        }

        /// <summary>
        /// Reused by GetRandomizedSlot. The initial capacity of 10 only presizes the list and does
        /// not limit it.
        /// </summary>
        private static readonly List<Tuple<float, string>> _recordsCache = new List<Tuple<float, string>>(10);

        /// <summary>
        /// Maps a slot's NatureType to the matching per-nature effect set on the wound record. Keys
        /// use the default case-sensitive string comparison.
        /// </summary>
        private static readonly Dictionary<string, Func<WoundRecord, Dictionary<string, float>>> _natureTypeEffectMapping =
            new Dictionary<string, Func<WoundRecord, Dictionary<string, float>>>
            {
                { "human", record => record.HumanWoundEffects },
                { "cyborg", record => record.CyberWoundEffects },
                { "quasimorph", record => record.QuasimorphWoundEffects }
            };
    }
}
