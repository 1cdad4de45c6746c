/*
 * Stores one creature's saved identity, base stats and component objects, and computes its combat,
 * survival and loot values from them when asked. Most getters follow the same path. They start
 * from a base field or a weapon value, add perk parameter sums queried from PerkSystem by string
 * key, add sums over active effects in EffectsController, then clamp or round. Nothing derived is
 * cached, so every read reflects the current perks, effects, inventory and weapon state. Perks is
 * positional: talent first, rank second, ultimate third. OnAfterLoad ensures WoundSlotMap exists
 * and fills it from the WoundSlots list before socket lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public class CreatureData : IAfterLoad
    {
        [Save] public int UniqueId;
        [Save] public string ActorId;
        [Save] public string FactionId = "";
        [Save] public string PortraitId;
        [Save] public string LocalizationId;
        [Save] public string MobClassId;
        [Save] public string BodyTypeId;
        [Save] public Direction LookDirection = Direction.Down;
        [Save] public float LookAngle = 75f;
        [Save] public CreatureMovementState MovementState = CreatureMovementState.Normal;
        /// <summary>
        /// IsAlly compares this value bitwise, so alliance values combine as flags there.
        /// </summary>
        [Save] public CreatureAlliance CreatureAlliance = CreatureAlliance.VictimFaction;
        [Save] public string VoiceBank;
        [Save] public CellPosition Position;

        [Save] public int BaseHealth;
        [Save] public int BaseActionPoints;
        /// <summary>
        /// BaseLosLevel seeds GetLosLevel, and BaseMeleeAccuracy and BaseRangeAccuracy seed the two
        /// accuracy getters. BaseDodge seeds GetDodge before its weight penalty and bonuses.
        /// </summary>
        [Save] public int BaseLosLevel;
        [Save] public float BaseMeleeAccuracy;
        [Save] public float BaseRangeAccuracy;
        [Save] public float BaseDodge;

        [Save] public CreatureClass CreatureClass;
        /// <summary>
        /// Nearly every getter dereferences these sub-objects without null checks, so they must be
        /// assigned before any derived value is read. ClearDependencies reaches Health, Inventory
        /// and EffectsController.
        /// </summary>
        [Save] public HealthInfo Health;
        [Save] public ResistSheet ResistSheet;
        [Save] public Inventory Inventory;
        [Save] public EffectsController EffectsController;
        /// <summary>
        /// Keyed by wound slot record id, with one socket entry per slot. OnAfterLoad creates the
        /// map when it is null and fills it from WoundSlots when it is empty.
        /// </summary>
        [Save] public Dictionary<string, ImplantSocketData> WoundSlotMap;
        /// <summary>
        /// OnAfterLoad reads this list only to fill WoundSlotMap, then empties it.
        /// </summary>
        [Save] public List<string> WoundSlots = new List<string>();
        [Save] public Dictionary<string, string> AugmentationMap = new Dictionary<string, string>();
        [Save] public Dictionary<string, Perk> ImplantActivesMap = new Dictionary<string, Perk>();
        /// <summary>
        /// HasDamageTypeImmune checks this list first. A listed damage type id grants immunity
        /// regardless of effects.
        /// </summary>
        [Save] public List<string> Immunity;
        /// <summary>
        /// Positional list. Index 0 is read as the talent perk and index 1 as the rank perk. Index
        /// 2 is read as the ultimate only while HasUltimate is set. Inserting or removing entries
        /// below index 3 changes which perk fills those roles.
        /// </summary>
        [Save] public List<Perk> Perks;
        [Save] public Gender Gender;
        [Save] public int SkinIndex;
        [Save] public int StarvationLimit;
        [Save] public int PainThresholdLimit;
        [Save] public int PainThresholdBase;
        [Save] public int PainThresholdRegen;
        /// <summary>
        /// Both damage multiplier getters start from BaseOverallDmgMult times QmorphDamageMult.
        /// OverallResistMult scales the flat resist sum inside GetResist.
        /// </summary>
        [Save] public float BaseOverallDmgMult = 1f;
        [Save] public float BaseOverallDodgeMult = 1f;
        [Save] public float OverallResistMult = 1f;
        [Save] public float GrenadeDamageMult = 1f;
        [Save] public float QmorphDamageMult = 1f;

        [Save] public float ReceiveWoundChanceMult = 1f;
        [Save] public float AttackWoundChanceMult = 1f;

        [Save] public string HairType = string.Empty;
        [Save] public string HairColorHex = string.Empty;

        /// <summary>
        /// Its critChance is the starting value of GetFinalMeleeCritChance.
        /// </summary>
        [Save] public DmgInfo MeleeDamage;
        [Save] public float MeleeStunChance;
        [Save] public int MeleeStunDuration;
        [Save] public float MeleeThrowbackChance;

        [Save] public float ReceiveAmputationChance;
        [Save] public bool IsQuestCreature;
        [Save] public bool IsEventCreature;
        [Save] public bool ScaleQuasimorphStats;
        [Save] public bool AllowEccolapse;
        [Save] public bool AllowMutate;
        [Save] public bool IsEccolapsing;
        [Save] public string MutateBodyTypeId;
        [Save] public float MutateBonusChance;

        [Save] public float AugResistBonusMult = 1f;
        [Save] public float AugResistDebuffMult = 1f;

        [Save] public int QuazimorphosisReward;
        /// <summary>
        /// GetResist adds this to the flat resist before OverallResistMult is applied.
        /// </summary>
        [Save] public int QmorphResistBonus;

        /// <summary>
        /// GetFirearmRangeBonus starts from this value.
        /// </summary>
        [Save] public int WeaponDistanceBonus;

        [Save] public bool IgnoreStarvation;
        [Save] public bool IgnoreInfection;
        [Save] public bool IgnoreThrowback;

        [Save] public int CoverHitChanceBonus;
        [Save] public int CoverBlockChanceBonus;

        [Save] public int DeathExplosionRadius;
        [Save] public string DeathExplosionDamageType;
        [Save] public int DeathExplosionDamage;
        [Save] public bool Immobile;
        [Save] public bool CanFly;
        [Save] public int UpgradePerksCount;

        /// <summary>
        /// UltimatePerk checks this flag. RemoveUltimatePerk clears it together with
        /// UltimateSkullItemId.
        /// </summary>
        [Save] public bool HasSecondChance;
        [Save] public bool HasUltimate;

        [Save] public int PerksMaxHealth;
        [Save] public float PerksMaxPain;
        [Save] public float PerksPainMult;
        [Save] public float PerksMaxStarvation;

        /// <summary>
        /// Fixed at 25 and, unlike the surrounding fields, not marked [Save].
        /// </summary>
        public int MaxUpgradePerksCount => 25;

        /// <summary>
        /// Both read fixed indices of Perks. The list indexer throws if Perks holds fewer entries
        /// than the index requires.
        /// </summary>
        public Perk TalentPerk => Perks[0];
        public Perk RankPerk => Perks[1];

        /// <summary>
        /// Returns null while HasUltimate is false, without touching Perks, so callers must handle
        /// a missing ultimate.
        /// </summary>
        public Perk UltimatePerk
        {
            get
            {
                if (HasUltimate == false)
                    return null;
                return Perks[2];
            }
        }

        /// <summary>
        /// Carries no [Save] attribute, unlike most members here.
        /// </summary>
        public Perk CurrentAbility { get; set; }

        [Save] public string UltimateSkullItemId = string.Empty;

        public bool WoundsAutoFixation => PerkSystem.GetPerkParameterBool(this, "BFixAllWounds");
        public bool HumanWoundsAutoFix => PerkSystem.GetPerkParameterBool(this, "BFixAllHumanWounds");
        public bool CyborgWoundsAutoFix => PerkSystem.GetPerkParameterBool(this, "BFixAllCyborgWounds");
        public int ReloadBonus => PerkSystem.GetPerkParameterSumInt(this, "IReloadTime");
        public int FireDurationBonus => PerkSystem.GetPerkParameterSumInt(this, "IFireDuration");

        public int ConsumablesStackBonus =>
            PerkSystem.GetPerkParameterSumInt(this, "IAllConsumablesStack");
        /// <summary>
        /// Durability multipliers are 1 plus the perk sum. For example, a summed FWeaponDurability
        /// of 0.25 gives 1.25 and -0.25 gives 0.75.
        /// </summary>
        public float WeaponDurabilityMult =>
            1 + PerkSystem.GetPerkParameterSumFloat(this, "FWeaponDurability");
        public float ArmorDurabilityMult =>
            1 + PerkSystem.GetPerkParameterSumFloat(this, "FArmorDurability");

        /// <summary>
        /// Rooted is true while any RootEffect is active. Starvation and PainThreshold return the
        /// first effect of their type. GetHungerDamageMult and GetMeleeAddedFlatDamage read members
        /// of those results directly.
        /// </summary>
        public bool Rooted => EffectsController.HasAnyEffect<RootEffect>();
        public StarvationEffect Starvation => EffectsController.First<StarvationEffect>();
        public PainThreshold PainThreshold => EffectsController.First<PainThreshold>();
        /// <summary>
        /// With LocalizationId "x" and UniqueId 12, this yields "x (ID: 12)".
        /// </summary>
        public override string ToString() => $"{LocalizationId} (ID: {UniqueId})";

        /// <summary>
        /// Turns the WoundSlots id list into WoundSlotMap entries, so later code only needs the
        /// map.
        /// </summary>
        public void OnAfterLoad()
        {
            // Guarantees a non-null map, so lookups such as GetImplantsCountForWoundSlot can use
            // it directly.
            if (WoundSlotMap == null)
            {
                WoundSlotMap = new Dictionary<string, ImplantSocketData>();
            }

            //conversion from old saves only runs if WoundSlotMap empty
            if (WoundSlots != null && WoundSlots.Count > 0)
            {
                // Conversion runs only while the map has no entries. A map that already holds data
                // takes precedence, and the list is then left untouched.
                if (WoundSlotMap == null || WoundSlotMap.Count == 0)
                {
                    foreach (string woundSlotRecId in WoundSlots)
                    {
                        // Ids repeated in the list are skipped, so each slot gets exactly one
                        // socket entry.
                        if (WoundSlotMap.ContainsKey(woundSlotRecId) == false)
                        {
                            // Each new entry takes its socket count from the slot record. For
                            // example, a record with ImplantSocketsDefault 2 yields TotalSockets
                            // 2.
                            WoundSlotRecord woundSlotRecord = Data.WoundSlots.GetRecord(woundSlotRecId);
                            ImplantSocketData impl = new ImplantSocketData()
                            {
                                TotalSockets = woundSlotRecord.ImplantSocketsDefault
                            };
                            WoundSlotMap[woundSlotRecId] = impl;
                        }
                    }
                    // Emptying the list keeps this conversion from repeating on a later call. The
                    // map is no longer empty at this point either.
                    WoundSlots.Clear();
                }
            }
        }

        /// <summary>
        ///     This is critical to remove circular dependencies
        /// </summary>
        public void ClearDependencies()
        {
            // None of the three objects is null-checked here, so all of them must be set when this
            // is called.
            Inventory.ClearDependencies();
            this.EffectsController.ClearDependencies();
            this.Health.ClearDependencies();
        }

        public float GetResist(string dmg)
        {
            // Flat part: the sheet value for this damage type, plus the IResists perk sum, every
            // StoneSkin value, and the WoundEffectResist values whose DamageType equals dmg.
            float resist = ResistSheet.GetResist(dmg);
            float mult = 0f;
            resist += PerkSystem.GetPerkParameterSumInt(this, "IResists");
            resist += EffectsController.SumEffectsValue<StoneSkin>(w => w.Value);
            resist += EffectsController.SumEffectsValue<WoundEffectResist>(w => w.DamageType == dmg ? w.Value : 0);
            
            // Fractional part: FResists, the symbiosis bonus, and either the physical or the
            // elemental perk sum, chosen by the damage type record's IsPhysical flag.
            mult += PerkSystem.GetPerkParameterSumFloat(this, "FResists");
            mult += GetSymbiosisResistMult();
            if (Data.DamageTypes.GetRecord(dmg).IsPhysical)
            {
                mult += PerkSystem.GetPerkParameterSumFloat(this, "FPhysicalResists");
            }
            else
            {
                mult += PerkSystem.GetPerkParameterSumFloat(this, "FElementalResists");
            }
            // With no flat resist and a negative fraction, the fraction itself is returned. For
            // example, resist 0 and mult -0.2 give -0.2. This path skips both the clamp to zero
            // and the GlassSkin check below.
            if (Mathf.Abs(resist) <= Mathf.Epsilon && mult < 0f)
            {
                return 1f * mult;
            }
            // Example: sheet 10 plus IResists 2 gives 12. With QmorphResistBonus 0,
            // OverallResistMult 1 and mult 0.1, the result is 12 × 1.1 = 13.2 before the
            // WoundEffectMoreResist factor. A fraction within epsilon of zero leaves the value
            // unscaled.
            float finalResist = (resist + QmorphResistBonus) * OverallResistMult;
            if (Mathf.Abs(mult) > Mathf.Epsilon)
            {
                finalResist *= 1f + mult;
            }
            finalResist *= 1f + this.EffectsController.SumEffectsValue<WoundEffectMoreResist>(w => w.Value);
            // Clamps this path at zero. An active GlassSkin then overrides any result with 0.
            finalResist = Mathf.Max(finalResist, 0);
            if (this.EffectsController.HasAnyEffect<GlassSkin>())
            {
                return 0f;
            }
            return finalResist;
        }

        public float GetFovModifier()
        {
            // Sleeping WoundEffectFov effects count as 0 in the sum.
            return EffectsController.SumEffectsValue<WoundEffectFov>(w => w.IsSleep ? 0 : w.Value);
        }

        public void RefreshResists()
        {
            // GetResist reads ResistSheet, so it reflects the inventory only as of the last
            // refresh.
            ResistSheet.RefreshResists(Inventory);
        }

        public void RemoveUltimatePerk()
        {
            // Removes index 2 unconditionally, so the ultimate must be present in Perks. Any perks
            // stored after it shift down one slot.
            HasUltimate = false;
            UltimateSkullItemId = string.Empty;
            Perks.RemoveAt(2);
        }

        public float GetAccuracy(BasePickupItem weapon, bool isShootFromCover = false)
        {
            // The weapon must be non-null, because its component is read before the branch. The
            // ranged path always uses the current fire mode and ammo, passing the cover flag
            // through.
            if (weapon.Comp<WeaponComponent>().Melee == false)
            {
                return GetRangeAccuracyNorm(weapon, false, false, isShootFromCover);
            }

            return GetMeleeAccuracyNorm(weapon);
        }
        
        public float GetMeleeAccuracyNorm(BasePickupItem weapon = null, bool ignoreFiremode = false, bool ignoreAmmo = false)
        {
            // Result = (base + weapon accuracy + perk sums) × additive bonus × ammo multiplier.
            // Running then reduces it, and the multiplicative malus scales it. bonus starts at 1
            // and collects signed effect amounts; malus starts at 1 and multiplies.
            float accuracy = BaseMeleeAccuracy;
            float bonus = 1f;
            float bonusMult = 1f;
            float malus = 1f;
            foreach (BaseEffect effect in EffectsController)
            {
                // Only the accuracy-reduce wound is skipped while sleeping. The other effect types
                // count whether or not they sleep.
                if (effect is WoundEffectAccuracyReduce accReduce && accReduce.IsSleep == false)
                {
                    bonus += accReduce.ReduceAmount;
                }
                if (effect is WoundEffectMeleeAccuracy woundEffect)
                {
                    bonus += woundEffect.Value;
                }
                if (effect is DrunkAccuracyReduce drunkEffect)
                {
                    bonus += drunkEffect.ReduceAmount;
                }
                if (effect is GavaahInjectorBuff gavaahInjectorBuff)
                {
                    bonus += gavaahInjectorBuff.AccuracyValue;
                }
                if (effect is UnwieldyEffect unwieldyEffect)
                {
                    malus *= unwieldyEffect.Value;
                }
                if (effect is SuppressedEffect suppressedEffect)
                {
                    malus *= suppressedEffect.Value;
                }
            }
            if (weapon != null)
            {
                WeaponRecord record = weapon.Record<WeaponRecord>();
                var weaponComp = weapon.Comp<WeaponComponent>();
                // ignoreFiremode uses the record's BonusAccuracy instead of the component's
                // current Accuracy. ignoreAmmo leaves the ammo multiplier at 1.
                if (ignoreFiremode == false)
                {
                    accuracy += weaponComp.Accuracy;
                }
                else
                {
                    accuracy += record.BonusAccuracy;
                }

                if (ignoreAmmo == false)
                {
                    bonusMult = weaponComp.OverridenAmmo.AccuracyMult;
                }
                
                // Both perk sums are queried with the weapon's class and subclass. Without a
                // weapon, no perk accuracy is added at all.
                accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FMeleeAccuracy", record.WeaponClass, record.WeaponSubClass);
                accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FAccuracyBonus", record.WeaponClass, record.WeaponSubClass);
            }

            // Example: base 0.6 plus weapon 0.1 gives 0.7. A wound reduce of -0.2 makes bonus 0.8,
            // so with ammo multiplier 1 the result is 0.56. An UnwieldyEffect of 0.9 later brings
            // it to 0.504.
            float i = accuracy * bonus * bonusMult;
            if (MovementState == CreatureMovementState.Run)
            {
                // Running scales the value by 1 - RunAccuracyDebuff × GetSprintAccDebuffMult,
                // floored at 0. For example, 0.56 with debuff 0.3 and multiplier 1 becomes 0.392.
                i = Mathf.Max(i * (1f - Data.Global.RunAccuracyDebuff * GetSprintAccDebuffMult()), 0f);
            }
            i *= malus;
            // BrokenFocus zeroes melee accuracy only after the full computation. The ranged getter
            // checks it first.
            if (this.EffectsController.HasAnyEffect<BrokenFocus>())
            {
                return 0f;
            }
            return i;
        }

        public int GetBonusActionPoints()
        {
            // Each effect sum is rounded separately before adding. For example, sums of 0.4 and
            // 0.6 round to 0 and 1, giving 1 plus the perk AP.
            return 0 + 
                   PerkSystem.GetPerkParameterSumInt(this, "IAddedAP") + 
                   Mathf.RoundToInt(EffectsController.SumEffectsValue<WoundEffectAddedAP>(w => w.Value)) +
                   Mathf.RoundToInt(EffectsController.SumEffectsValue<AdrenalinInjectionBuff>(b => b.AddedAp));
        }

        public float GetRestoreActionPointChance()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FRestoreAP");
        }

        public float GetRangeAccuracyNorm(BasePickupItem weapon = null, bool ignoreFiremode = false, bool ignoreAmmo = false, bool shotFromCover = false)
        {
            // BrokenFocus short-circuits to 0 before any other term is evaluated.
            if (this.EffectsController.HasAnyEffect<BrokenFocus>())
            {
                return 0;
            }
            float accuracy = BaseRangeAccuracy;
            float bonus = 1f;
            float bonusMult = 1f;
            float malus = 1f;
            // Set when the weapon has a BLaserSight trait. Only the trait's presence matters; its
            // value is discarded.
            bool hasLaser = false;
            foreach (BaseEffect effect in this.EffectsController)
            {
                // Effect handling matches the melee getter, except that WoundEffectRangedAccuracy
                // replaces the melee wound effect.
                if (effect is WoundEffectAccuracyReduce accReduce && accReduce.IsSleep == false)
                {
                    bonus += accReduce.ReduceAmount;
                }
                if (effect is WoundEffectRangedAccuracy woundEffect)
                {
                    bonus += woundEffect.Value;
                }
                if (effect is DrunkAccuracyReduce drunkEffect)
                {
                    bonus += drunkEffect.ReduceAmount;
                }
                if (effect is GavaahInjectorBuff gavaahInjectorBuff)
                {
                    bonus += gavaahInjectorBuff.AccuracyValue;
                }
                if (effect is UnwieldyEffect unwieldyEffect)
                {
                    malus *= unwieldyEffect.Value;
                }
                if (effect is SuppressedEffect suppressedEffect)
                {
                    malus *= suppressedEffect.Value;
                }
            }
            
            if (weapon != null)
            {
                WeaponRecord record = weapon.Record<WeaponRecord>();
                var weaponComp = weapon.Comp<WeaponComponent>();
                hasLaser = ItemTraitSystem.TryGetValue(weaponComp.Traits, "BLaserSight", out bool _);
                if (ignoreFiremode == false)
                {
                    accuracy += weaponComp.Accuracy;
                }
                else
                {
                    accuracy += record.BonusAccuracy;
                }

                if (ignoreAmmo == false)
                {
                    bonusMult = weaponComp.OverridenAmmo.AccuracyMult;
                }
                
                // Four class- and subclass-filtered perk sums are added to the flat accuracy.
                accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FRangeAccuracy", record.WeaponClass, record.WeaponSubClass);
                accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FPistolAccuracy", record.WeaponClass, record.WeaponSubClass);
                accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FMarksmanAccuracy", record.WeaponClass, record.WeaponSubClass);
                accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FAccuracyBonus", record.WeaponClass, record.WeaponSubClass);
                // From cover, FAccuracyCoverBonus adds to the flat accuracy, while the bipod trait
                // value adds to the bonus factor. The out value is added whether or not the trait
                // was found.
                if (shotFromCover)
                {
                    accuracy += PerkSystem.GetPerkParameterSumFloat(this, "FAccuracyCoverBonus", record.WeaponClass, record.WeaponSubClass);
                    ItemTraitSystem.TryGetValue(weaponComp.Traits, "FBipodAccuracy", out float bipodBonus);
                    bonus += bipodBonus;
                }
            }

            float i = accuracy * bonusMult * bonus;
            if (MovementState == CreatureMovementState.Run)
            {
                i = Mathf.Max(i * (1f - Data.Global.RunAccuracyDebuff * GetSprintAccDebuffMult()), 0f);
            }
            i *= malus;
            // A laser sight replaces the whole result with the global accuracy cap, overriding the
            // running and malus penalties.
            if (hasLaser)
            {
                i = Data.Global.CapAccuracy;
            }
            return i;
        }

        public float OverallMeleeDamageMult(BasePickupItem item = null, bool ignoreFiremode = false)
        {
            // Result = base × Qmorph × fire mode × ammo multipliers, plus an additive sum of
            // bonuses. Example: 1 × 1 × 1 × 1.1 = 1.1, plus 0.2 of bonuses, returns 1.3, not 1.32.
            float mult = BaseOverallDmgMult * QmorphDamageMult;
            float dmgPerkBonus = 0f;
            
            if (item != null)
            {
                var comp = item.Comp<WeaponComponent>();
                var record = item.Record<WeaponRecord>();
                // ignoreFiremode skips only the fire mode factor. The ammo factor applies whenever
                // an item is given.
                if (ignoreFiremode == false)
                {
                    mult *= comp.CurrentFireMode.DamageMult;
                }
                mult *= comp.OverridenAmmo.DamageMult;
                // On the melee path, only battery-cell weapons get an ammo-specific perk bonus.
                if (record.RequiredAmmo == "BatteryCells")
                {
                    dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FBatteryAmmoDamage");
                }
            }
            foreach (var e in EffectsController)
            {
                // Sleeping melee damage reduce wounds are left out of the sum.
                if (e is WoundEffectMeleeDmgReduce meleeEffect && meleeEffect.IsSleep == false)
                {
                    dmgPerkBonus += meleeEffect.ReduceAmount;
                }
            }
            dmgPerkBonus += EffectsController.SumEffectsValue<MassacreDance>(w => w.DamageMult);
            dmgPerkBonus += EffectsController.SumEffectsValue<WoundEffectMoreDamage>(w => w.Value);
            dmgPerkBonus += EffectsController.SumEffectsValue<GavaahInjectorBuff>(w => w.DamageValue);
            dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FDamage");
            dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FMeleeDamage");
            dmgPerkBonus += GetHungerDamageMult();
            dmgPerkBonus += GetSymbiosisDamageMult();
            return mult + dmgPerkBonus;
        }

        public float GetHungerDamageMult()
        {
            // A positive perk sum is multiplied by (MaxLevel - CurrentLevel) / 100 from the
            // starvation effect. Zero or negative sums are returned as they are, without reading
            // Starvation.
            float result = PerkSystem.GetPerkParameterSumFloat(this, "FHungerDamageMult");
            if (result > 0)
            {
                var satietyLoss = (Starvation.MaxLevel - Starvation.CurrentLevel) / 100;
                result *= satietyLoss;
            }
            return result;
        }

        public float GetSymbiosisResistMult()
        {
            float result = PerkSystem.GetPerkParameterSumFloat(this, "FSymbiosisResists");
            // Symbiosis applies only for a positive perk sum, which then scales with the addiction
            // stack count. For example, 0.05 with 3 stacks gives 0.15. GetSymbiosisDamageMult
            // below follows the same rule for damage.
            if (result <= 0)
            {
                return 0;
            }
            return result * StatusEffectsSystem.CountAddictionStacks(this.EffectsController);
        }
        
        public float GetSymbiosisDamageMult()
        {
            float result = PerkSystem.GetPerkParameterSumFloat(this, "FSymbiosisDamage");
            if (result <= 0)
            {
                return 0;
            }
            return result * StatusEffectsSystem.CountAddictionStacks(this.EffectsController);
        }

        public float OverallRangeDamageMult(BasePickupItem item)
        {
            // Same shape as the melee multiplier, but the fire mode factor always applies and item
            // may be null.
            float mult = BaseOverallDmgMult * QmorphDamageMult;
            float dmgPerkBonus = 0f;
            // Without an item, the FRangeDamage query is made with WeaponClass.None.
            var weaponClass = WeaponClass.None;
            if (item != null)
            {
                var comp = item.Comp<WeaponComponent>();
                var record = item.Record<WeaponRecord>();
                weaponClass = record.WeaponClass;
                mult *= comp.CurrentFireMode.DamageMult;
                mult *= comp.OverridenAmmo.DamageMult;
                // The ammo id selects one perk key. Bullets and Medium share a key, and any other
                // ammo id adds nothing.
                switch (record.RequiredAmmo)
                {
                    case "Shells":
                        dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FShellAmmoDamage");
                        break;
                    case "Bullets":
                    case "Medium":
                        dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "F9mm42AmmoDamage");
                        break;
                    case "Heavy":
                        dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FHeavyAmmoDamage");
                        break;
                    case "BatteryCells":
                        dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FBatteryAmmoDamage");
                        break;
                }
                // Machinegun and Minigun classes stack FMachineGunDamage on top of the ammo bonus.
                if (record.WeaponClass == WeaponClass.Machinegun || record.WeaponClass == WeaponClass.Minigun)
                {
                    dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FMachineGunDamage");
                }
            }
            dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FRangeDamage", weaponClass);
            dmgPerkBonus += PerkSystem.GetPerkParameterSumFloat(this, "FDamage");
            dmgPerkBonus += EffectsController.SumEffectsValue<WoundEffectMoreDamage>(w => w.Value);
            dmgPerkBonus += EffectsController.SumEffectsValue<GavaahInjectorBuff>(w => w.DamageValue);
            dmgPerkBonus += GetSymbiosisDamageMult();
            mult += dmgPerkBonus;
            return mult;
        }

        public int GetLosLevel()
        {
            int bonusLevel = 0;
            // Any Blind effect forces a sight level of 1, whatever the other effects. Otherwise
            // the sum is floored at 0, e.g. base 3 with reductions totalling -5 gives 0.
            foreach (BaseEffect effect in EffectsController.Effects)
            {
                // Sleeping LOS-reduce wounds are left out.
                if (effect is WoundEffectLosReduce accReduce && accReduce.IsSleep == false)
                {
                    bonusLevel += accReduce.ReduceAmount;
                }
                if (effect is GavaahInjectorBuff gavaahInjectorBuff)
                {
                    bonusLevel += gavaahInjectorBuff.LosBonusValue;
                }
                if (effect is Blind)
                {
                    return 1;
                }
            }
            return Mathf.Max(BaseLosLevel + bonusLevel, 0);
        }

        public float GetStarvMult()
        {
            // Multiplier is 1 plus the perk and calorie effect sums, never below 0.1. For example,
            // a total of -1.2 still returns 0.1.
            float bonus = 1f;
            bonus += PerkSystem.GetPerkParameterSumFloat(this, "FStarvDelta");
            bonus += EffectsController.SumEffectsValue<WoundEffectCalories>(w => w.CalorieConsumeModifier);
            return Mathf.Max(0.1f, bonus);
        }

        public float GetStarvFlatBonus()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IStarvStanceBonus");
        }

        public int GetPainRegen()
        {
            // Three sources are added, with each effect sum rounded on its own. Sleeping
            // pain-regen wounds count as 0.
            return 0 + Mathf.RoundToInt(EffectsController.SumEffectsValue<WoundEffectPainThresholdRegen>(w => w.IsSleep ? 0 : w.PainValue)) +
                   PerkSystem.GetPerkParameterSumInt(this, "IPainRegen") +
                   Mathf.RoundToInt(EffectsController.SumEffectsValue<NeuroRelaxantBuff>(b => b.PainRegen));
        }
        /// <summary>
        /// How effective is healing medikit?
        /// </summary>
        /// <returns>Healing multiplier value</returns>
        public float GetRegenEfficacyMultiplier()
        {
            // Floored at 0, so the healing multiplier is never negative. For example, an effect
            // sum of -1.3 gives 0.
            return Mathf.Max(1f + EffectsController.SumEffectsValue<WoundEffectRegenEfficacy>(w => w.Value), 0f);
        }
        /// <summary>
        /// Hit more to wound
        /// </summary>
        public float GetAttackWoundChanceBonus()
        {
            // The perk sum is queried with the inventory's current weapon class.
            return 0 + PerkSystem.GetPerkParameterSumFloat(this, "FDoWoundChance", Inventory.CurrentWeaponClass) +
                EffectsController.SumEffectsValue<WoundEffectAddedWoundChanceMult>(w => w.Value);
        }
        /// <summary>
        ///  Hit with more damage to amputate
        /// </summary>
        public float GetAmputationChanceBonus()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FDoAmpChance", Inventory.CurrentWeaponClass);
        }
        public float GetWoundFixateBonus()
        {
            return 0 + PerkSystem.GetPerkParameterSumFloat(this, "FFixateAddedChance");
        }
        public float GetBurnChanceBonus()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FBurnChanceBonus");
        }
        public bool IsReceiptAvailable(Dictionary<string, int> conditions)
        {
            // Every key's integer perk sum must reach its required count. An empty dictionary
            // passes.
            foreach (var pair in conditions)
            {
                (string key, int cnt) = pair;
                if (PerkSystem.GetPerkParameterSumInt(this, key) < cnt)
                {
                    return false;
                }
            }
            return true;
        }
        public float GetArmorPenetration()
        {
            float ammoPenetrationFlat = 0f;
            // Only the current weapon's ammo traits add flat penetration here. With no current
            // weapon, only the class-filtered perk sum remains.
            WeaponComponent currentWeaponComponent = Inventory.CurrentWeapon?.Comp<WeaponComponent>();
            if (currentWeaponComponent != null)
            {
                ItemTraitSystem.TryGetValue(currentWeaponComponent.OverridenAmmo.Traits, "FArmorPenetration", out float result);
                ammoPenetrationFlat += result;
            }
            return PerkSystem.GetPerkParameterSumFloat(this, "FArmorPenetration", Inventory.CurrentWeaponClass) + ammoPenetrationFlat;
        }
        public float GetQmorphLevelPenaltyMult()
        {
            // One minus the perk sum, e.g. 0.25 gives 0.75. Sums above 1 make the multiplier
            // negative. GetQmorphCooldownMult below works the same way.
            return 1f - PerkSystem.GetPerkParameterSumFloat(this, "FPactDebuff");
        }
        
        public float GetQmorphCooldownMult()
        {
            return 1f - PerkSystem.GetPerkParameterSumFloat(this, "FPactCooldown");
        }
        
        public float GetConversionChance()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FConversionChance");
        }

        public float GetPierceBonus()
        {
            float ammoPierceFlat = 0f;
            WeaponComponent currentWeaponComponent = Inventory.CurrentWeapon?.Comp<WeaponComponent>();
            // Unlike armor penetration, both the weapon's own traits and its ammo traits
            // contribute here, on top of the class-filtered perk sum.
            float defResult = PerkSystem.GetPerkParameterSumFloat(this, "FPierce", Inventory.CurrentWeaponClass);
            if (currentWeaponComponent != null)
            {
                ItemTraitSystem.TryGetValue(currentWeaponComponent.Traits, "FPierce", out float result);
                ItemTraitSystem.TryGetValue(currentWeaponComponent.OverridenAmmo.Traits, "FPierce", out float ammoPierce);
                ammoPierceFlat += result;
                ammoPierceFlat += ammoPierce;
            }

            return defResult + ammoPierceFlat;
        }

        public float GetIncomeDmgMult()
        {
            // Sleeping wounds count as 0. The result is 1 plus both sums, with no clamp.
            return 1f + EffectsController.SumEffectsValue<WoundEffectIncomeDamage>(w => w.IsSleep ? 0 : w.DamageValue) +
                   PerkSystem.GetPerkParameterSumFloat(this, "FIncomeDamage");
        }

        public float GetIncomeCritChanceBonus()
        {
            float bonus = 0f;
            foreach (var effect in EffectsController)
            {
                // Only awake WoundEffectIncomeCritChance effects count.
                if (effect is WoundEffectIncomeCritChance incCrit && incCrit.IsSleep == false)
                {
                    bonus += incCrit.IncomeCritValue;
                }
            }
            return bonus;
        }

        public float GetFinalMeleeCritChance()
        {
            // Adds the creature's own melee crit, the current weapon's crit when it is a melee
            // weapon, the general crit bonus and melee crit effects, then clamps to 0..1. For
            // example, 0.05 + 0.1 + 0.2 + 0 = 0.35.
            float final = this.MeleeDamage.critChance;
            float weaponCrit = 0;
            float globalChance = GetCritChanceBonus();
            float metabolicCrit = EffectsController.SumEffectsValue<WoundEffectMeleeCritChance>(w => w.Value);
            var weaponComp = Inventory.CurrentWeapon?.Comp<WeaponComponent>();
            if (weaponComp != null && weaponComp.Melee)
            {
                weaponCrit = weaponComp.Damage.critChance;
            }
            return Mathf.Clamp(final + weaponCrit + globalChance + metabolicCrit, 0f, 1f);
        }

        public float GetThrowCritChanceBonus()
        {
            float throwCrit = PerkSystem.GetPerkParameterSumFloat(this, "FThrowCritChance");
            float chance = GetCritChanceBonus();

            // Floored at 0. The general bonus already includes off-hand and effect crit.
            return Mathf.Max(throwCrit + chance, 0f);
        }

        /// <summary>   Gets crit chance on hit. </summary>
        ///
        /// <returns>   The critical chance bonus. </returns>
        public float GetCritChanceBonus()
        {
            // Shared by the throw, ranged and melee crit getters. It includes crit traits from
            // weapons in inactive slots.
            float basePerkCrit = PerkSystem.GetPerkParameterSumFloat(this, "FCritChance");
            float metabolicCrit = EffectsController.SumEffectsValue<WoundEffectCritChance>(w => w.CritValue);
            float offhand = GetOffhandCritBonus();

            return Mathf.Max(basePerkCrit + offhand + metabolicCrit, 0f);
        }

        /// <summary>   Gets ranged crit chance on hit. </summary>
        ///
        /// <returns>   The range critical chance bonus. </returns>
        public float GetRangeCritChanceBonus()
        {
            float rangeCrit = PerkSystem.GetPerkParameterSumFloat(this, "FRangeCritChance");
            float chance = GetCritChanceBonus();

            return Mathf.Max(rangeCrit + chance, 0f);
        }

        public float GetFalloff(WeaponComponent weaponComp)
        {
            // Starts from the component falloff and adds the FFalloffBonus trait only when
            // present, then the effect sums. The Sandman perk is added only for weapons carrying a
            // BSuppressor trait. The result is floored at 0.
            float falloff = weaponComp.Falloff;
            if (ItemTraitSystem.TryGetValue(weaponComp.Traits, "FFalloffBonus", out float result))
            {
                falloff += result;
            }
            falloff += EffectsController.SumEffectsValue<WoundEffectFalloff>(w => w.Value);
            
            if (ItemTraitSystem.TryGetValue(weaponComp.Traits, "BSuppressor", out bool _))
            {
                falloff += PerkSystem.GetPerkParameterSumFloat(this, "FSandmanFalloff");
            }

            return Mathf.Max(falloff, 0f);
        }

        /// <summary>   Gets the critical chance bonus from weapons in inactive slots. </summary>
        ///
        /// <returns>   The off-hand critical chance bonus. </returns>
        private float GetOffhandCritBonus()
        {
            float bonusFlat = 0f;
            // Every weapon slot except the active one is scanned. An empty slot contributes
            // nothing.
            foreach (ItemStorage slot in Inventory.WeaponSlots)
            {
                if (slot != Inventory.GetCurrentActiveSlot())
                {
                    WeaponComponent comp = slot.First?.Comp<WeaponComponent>();
                    if (comp != null
                        && ItemTraitSystem.TryGetValue(comp.Traits, "FOffHandCritBonus",
                            out float flatChance))
                    {
                        bonusFlat += flatChance;
                    }
                }
            }

            return bonusFlat;
        }
        
        public float GetShardDamageMult()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FShardDamage");
        }

        public float GetPainMult()
        {
            return 1f + PerkSystem.GetPerkParameterSumFloat(this, "FPainMult");
        }
        
        public float GetInflictPainMult()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FPainDamageMult");
        }
        
        public int GetExtraPainSkipAP()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IPainExtraAPSkip", Inventory.CurrentWeaponClass, Inventory.CurrentWeaponSubClass);
        }
        
        public int GetHealthRegenBonus()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IHealthRegen");
        }

        public float GetMaxHealthRegenPercentMult()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FHealthPercentRegen");
        }

        public int GetTurretHealth()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "ITurretHealth");
        }
        
        public int GetAdditionalCorpseDropBonus()
        {
            // A fractional bonus becomes a chance at one extra drop. For example, 1.3 gives 1 plus
            // a 30% chance of 2. A negative sum such as -0.5 floors to -1 and yields -1 or 0.
            var lootCorpseBonus = PerkSystem.GetPerkParameterSumFloat(this, "FLootCorpseItem");
            if (lootCorpseBonus == 0f)
            {
                return 0;
            }

            var intPart = Mathf.FloorToInt(lootCorpseBonus);
            var fracPart = lootCorpseBonus - intPart;
            var rand = UnityEngine.Random.Range(0f, 1f);
            int result = intPart;
            if (fracPart > 0 && rand < fracPart)
            {
                result++;
            }

            return result;
        }

        public int GetAdditionalStorageDropBonus()
        {
            // Same rounding as the corpse bonus, applied to FLootStorageItem. For example, 0.5
            // yields 0 or 1 with roughly equal odds.
            var lootStorageBonus = PerkSystem.GetPerkParameterSumFloat(this, "FLootStorageItem");
            if (lootStorageBonus == 0f)
            {
                return 0;
            }

            var intPart = Mathf.FloorToInt(lootStorageBonus);
            var fracPart = lootStorageBonus - intPart;
            var rand = UnityEngine.Random.Range(0f, 1f);
            int result = intPart;
            if (fracPart > 0 && rand < fracPart)
            {
                result++;
            }

            return result;
        }

        public float GetTurretDamageMult()
        {
            return 1f + PerkSystem.GetPerkParameterSumFloat(this, "FTurretDamage");
        }
        
        public int GetMaxHealthBonus()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IMaxHealth");
        }

        public int GetFoodRegenBonus()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IFoodRegen");
        }

        public int GetStunnedMonsterCount()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IEnemyCount");
        }

        public int GetAppliedStunDuration()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IEnemyStunDuration");
        }

        public float GetMeleeThrowbackChanceBonus()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FThrowbackChance");
        }

        public int GetMeleeThrowBackDistanceBonus()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IMeleeThrowBack");
        }

        public float GetWeightAffectDodgeMult()
        {
            // The absolute perk sum scales the global base, so 0.5 and -0.5 both halve the
            // multiplier GetDodge uses. A zero sum returns the base unchanged.
            var weight = Mathf.Abs(PerkSystem.GetPerkParameterSumFloat(this, "FWeightAffectDodge"));
            if (weight > 0f)
            {
                return Data.Global.BaseWeightAffectDodgeMult * weight;
            }

            return Data.Global.BaseWeightAffectDodgeMult;
        }
        
        public float GetSprintAccDebuffMult()
        {
            // One plus the perk and effect sums, with no clamp. Both accuracy getters multiply the
            // global run debuff by this.
            return 1f + PerkSystem.GetPerkParameterSumFloat(this, "FSprintAccDebuff") +
                EffectsController.SumEffectsValue<WoundEffectSprintAccuracyMult>(w => w.Value);
        }

        public float GetItemsWeightSatietyDrain()
        {
            // Weight is divided by the global mod, rounded and negated. For example, weight 47
            // with mod 10 gives -5.
            var modValue = Data.Global.WeightSatietyDrainMod;
            return -Mathf.RoundToInt(GetItemsWeight() / modValue);
        }

        public float GetItemsWeight()
        {
            float inventoryWeight = Inventory.ItemsWeight;
            float equipmentWeight = Inventory.EquipmentWeight;
            float backpackWeight = Inventory.BackpackStore.TotalWeight;
            var backpackRecord = Inventory.BackpackSlot.First?.Record<BackpackRecord>();
            
            float effectsSum = 1f + EffectsController.SumEffectsValue<WoundEffectItemWeight>(w => w.Value);
            // With no backpack item, the multiplier defaults to 1, meaning no discount. Backpack
            // weight effects are then added to whichever value applies.
            float backpackWeightMult = backpackRecord?.BackpackWeightMult ?? 1; 
            float equipmentWeightMult = 1f + PerkSystem.GetPerkParameterSumFloat(this, "FEquipmentWeight");
            backpackWeightMult += EffectsController.SumEffectsValue<WoundEffectBackpackWeight>(w => w.Value);
            
            // Backpack contents are reduced by the factor (1 - backpack multiplier) and equipment
            // by (1 - equipment multiplier), with negative multipliers counted as 0. Example:
            // inventory 50, backpack 20 at 0.5, equipment 10 at 1 gives 50 - 10 - 0 = 40. The
            // total is then scaled by the effect factor, which never drops below
            // ItemsWeightModCap.
            return (inventoryWeight - (backpackWeight - (backpackWeight * Mathf.Max(0, backpackWeightMult))) - (equipmentWeight - (equipmentWeight * Mathf.Max(0, equipmentWeightMult)))) * Mathf.Max(effectsSum, Data.Global.ItemsWeightModCap);
        }
        
        public float GetDodge(float overallMult = 1f)
        {
            // Perk dodge is granted per installed implant. For example, 2 per implant with 3
            // implants adds 6 before BaseOverallDodgeMult applies.
            var cyberDodge = PerkSystem.GetPerkParameterSumFloat(this, "FCyberCompDodge") * AugmentationSystem.GetInstalledImplantCount(this);
            // The weight penalty is weight / 100 × GetWeightAffectDodgeMult. For example, base 20,
            // no cyber dodge, dodge multiplier 1, weight 50 and weight multiplier 2 give 20 - 1 =
            // 19.
            var baseDodgeValue = (BaseDodge + cyberDodge) * BaseOverallDodgeMult - GetItemsWeight() / 100 * GetWeightAffectDodgeMult();
            var dodgeBonus = PerkSystem.GetPerkParameterSumFloat(this, "FDodge");

            var metabolicDodge = EffectsController.SumEffectsValue<WoundEffectDodgeReduce>(e => e.DodgeValue);
            metabolicDodge += EffectsController.SumEffectsValue<DodgeReduce>(w => w.DodgeValue);
            metabolicDodge += EffectsController.SumEffectsValue<QuasiGeneratorBuff>(w => w.DodgeValue);
            
            // Bonuses are added after the weight penalty, and overallMult scales the whole sum.
            // Nothing clamps it, so dodge can go negative.
            var resultDodge = (baseDodgeValue + dodgeBonus + metabolicDodge) * overallMult;

            return resultDodge;
            
        }

        /// <summary>   Gets the total weapon scatter angle. </summary>
        ///
        /// <param name="item">         The item. </param>
        /// <param name="isShootFromCover">Is Agent shoot from partial cover?</param>
        ///
        /// <returns>   The scatter angle. </returns>
        public float GetScatterAngle(BasePickupItem item, bool isShootFromCover = false)
        {
            WeaponComponent comp = item.Comp<WeaponComponent>();
            WeaponRecord record = item.Record<WeaponRecord>();
            float bipodScat = 0f;
            // Scatter = weapon scatter × (perk multiplier + effect sum + bipod value when in
            // cover), floored at 0.001. The perk multiplier starts at 1, so effects act as
            // offsets. For example, 10 × (1.2 - 0.3 + 0) = 9.
            float perkMult = GetScatterAngleMult(record);
            float metabolicMult = this.EffectsController.SumEffectsValue<WoundEffectScatterAngle>(w => w.Value);
            if (isShootFromCover)
            {
                ItemTraitSystem.TryGetValue(comp.Traits, "FBipodScatter", out float bipodScatter);
                bipodScat += bipodScatter;
            }
            return Mathf.Max(comp.ScatterAngle * (perkMult + metabolicMult + bipodScat), 0.001f);
        }

        public float GetScatterAngleMult(WeaponRecord record)
        {
            float mult = 1f;
            if (record != null)
            {
                mult += PerkSystem.GetPerkParameterSumFloat(this, "FScatter", record.WeaponClass, record.WeaponSubClass);
                // This checks the record's trait list for "suppressor". GetFalloff instead checks
                // the component trait BSuppressor.
                if (record.Traits.Contains("suppressor"))
                {
                    mult += PerkSystem.GetPerkParameterSumFloat(this, "FSandmanScatter", record.WeaponClass,
                        record.WeaponSubClass);
                }
            }

            return mult;
        }
        
        public float GetSkipTurnOnMoveChance()
        {
            float skipTurnChance = 0f;
            foreach (BaseEffect effect in EffectsController)
            {
                // Every vomiting effect adds its chance, with no sleep check and no upper clamp.
                if (effect is WoundEffectVomiting vomEffect)
                {
                    skipTurnChance += vomEffect.VomitingChance;
                }
            }
            return skipTurnChance;
        }

        public int GetEnemyRevealRange()
        {
            // Rounds only once, after adding the global radius, both effect sums and the perk sum.
            return Mathf.RoundToInt(Data.Global.NotifyHiddenEnemiesRadius +
                                    EffectsController.SumEffectsValue<NeuralSonar>(e => e.Value) + 
                                    EffectsController.SumEffectsValue<WoundEffectSpottedRadius>(w => w.Value) + 
                                    PerkSystem.GetPerkParameterSumInt(this, "IRevealRange"));
        }
        
        public float GetSatietyPenalty()
        {
            float res = 0;
            foreach (BaseEffect effect in EffectsController.Effects)
            {
                if (effect is WoundEffectSatiety satietyEffect)
                {
                    res += satietyEffect.SatietyPenalty;
                }
            }
            // The summed penalty is floored at -1.
            return Mathf.Max(res, -1f);
        }

        public float GetTotalPerkMeleeDamageBonus()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FMeleeDamage") + PerkSystem.GetPerkParameterSumFloat(this, "FDamage");
        }

        public int GetAddedPhysicalWoundDamageBonus()
        {
            return PerkSystem.GetPerkParameterSumInt(this, "IPhysicalWoundAddedDamage");
        }

        public int GetAddedBleedDamageBonus(BasePickupItem item)
        {
            int bonusFromFirearm = 0;
            
            return bonusFromFirearm;
        }

        public float GetQmorphEffectMult()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FAffectedQuasimorph");
        }

        public float GetStatusEffectOnHitMultBonus(string statusId)
        {
            float baseBonus = PerkSystem.GetPerkParameterSumFloat(this, "FDamageStatusMult");
            // Only four status ids have their own perk keys. Any other id gets just the shared
            // FDamageStatusMult.
            float specBonus = statusId switch
            {
                "shockEffect" => PerkSystem.GetPerkParameterSumFloat(this, "FShockMult"),
                "coldEffect" => PerkSystem.GetPerkParameterSumFloat(this, "FColdMult"),
                "beamEffect" => PerkSystem.GetPerkParameterSumFloat(this, "FBeamMult"),
                "poisonEffect" => PerkSystem.GetPerkParameterSumFloat(this, "FPoisonMult"),
                _ => 0
            };
            return baseBonus + specBonus;
        }

        public float GetTotalPerkRangeDamageBonus()
        {
            return PerkSystem.GetPerkParameterSumFloat(this, "FRangeDamage") + PerkSystem.GetPerkParameterSumFloat(this, "FDamage");
        }

        public int GetFirearmRangeBonus(WeaponRecord weaponRecord)
        {
            var result = this.WeaponDistanceBonus;
            var currentWeapon = Inventory.CurrentWeapon;
            var currentWeaponComponent = currentWeapon?.Comp<WeaponComponent>();
            var distBonus1 = Mathf.RoundToInt(EffectsController.SumEffectsValue<WoundEffectFirearmRange>(w => w.Value));
            result += distBonus1;
            // IOpticalRange is added only when the current weapon has an IEffRangeStarts trait,
            // whose value is ignored. The pistol range query instead uses the weaponRecord
            // argument, which must be non-null.
            if (currentWeapon != null 
                && currentWeaponComponent != null 
                && ItemTraitSystem.TryGetValue(currentWeaponComponent.Traits, "IEffRangeStarts", out int _))
            {
                result += PerkSystem.GetPerkParameterSumInt(this, "IOpticalRange");
            }
            result += PerkSystem.GetPerkParameterSumInt(this, "IAddedPistolRange", weaponRecord.WeaponClass, weaponRecord.WeaponSubClass);
            return result;
        }

        /// <summary>   Query if this object has immune. </summary>
        ///
        /// <param name="damageType">   Type of the damage. </param>
        ///
        /// <returns>   True if immune, false if not. </returns>
        public bool HasDamageTypeImmune(string damageType)
        {
            // Checks the static list first, then any WoundEffectImmune whose damage type matches
            // and whose HasImmune flag is set.
            if (Immunity.Contains(damageType))
            {
                return true;
            }
            foreach (BaseEffect effect in EffectsController)
            {
                if (effect is WoundEffectImmune immune)
                {
                    if (immune.DamageType == damageType && immune.HasImmune)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsAlly(CreatureData other)
        {
            // True when every alliance flag of other is also set here. The relation is not
            // symmetric: A|B treats A as an ally, but A does not treat A|B as one. A null other is
            // never an ally.
            return other != null && (CreatureAlliance & other.CreatureAlliance) == other.CreatureAlliance;
        }

        public int GetImplantsCountForWoundSlot(string woundSlotId)
        {
            // Unknown wound slot ids count as zero implants.
            if (!WoundSlotMap.TryGetValue(woundSlotId, out var val))
            {
                return 0;
            }

            return val.InstalledImplants.Count;
        }

        public float GetCritDamageBonus()
        {
            return 0f + PerkSystem.GetPerkParameterSumFloat(this, "FCritDamage") +
                EffectsController.SumEffectsValue<WoundEffectCritDamage>(w => w.Value);
        }
        
        public float GetAddictionChanceBonus()
        {
            return EffectsController.SumEffectsValue<WoundEffectAddictionChance>(w => w.Value);
        }

        public int GetMeleeThrowRangeBonus()
        {
            // The effect sum is rounded before the integer perk sum is added.
            var baseBonus = Mathf.RoundToInt(EffectsController.SumEffectsValue<WoundEffectMeleeThrowRange>(w => w.Value));
            var perkBonus = PerkSystem.GetPerkParameterSumInt(this, "IThrowRangeBonus");

            return baseBonus + perkBonus;
        }

        public int GetMeleeAddedFlatDamage()
        {
            int damage = 0;
            // Flat bonus = current pain level × summed coefficient, rounded. For example, pain 40
            // with a coefficient of 0.25 adds 10.
            float coef = this.EffectsController.SumEffectsValue<WoundEffectPainToMeleeDamage>(w => w.Value);
            damage += Mathf.RoundToInt(this.PainThreshold.CurrentLevel * coef);
            return damage;
        }
    }
}
