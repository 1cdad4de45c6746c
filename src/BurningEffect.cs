/*
 * Burns a creature each turn start. It restores full duration while fire is under the creature and
 * may spread fire to a neighbouring cell. It rolls fire damage reduced by the creature's minimal
 * fire resist and subtracts it from health. On removal one more damage roll is offered as a wound
 * attempt instead of health damage.
 */
using UnityEngine;

namespace MELLAFEN
{
    public class BurningEffect : Buff, IEffectWithView, IEffectWithVisualState
    {
        /// <summary>
        /// These are injected and may be null; the fire controller is reached only through
        /// null-safe calls.
        /// </summary>
        [Inject(false, AllowNull = true)] private FireController _fireController;
        [Inject(false, AllowNull = true)] private RaidMetadata _raidMetadata;
        [Inject(false, AllowNull = true)] private CombatLog _combatLog;
        [Save] private int _burnDmgPerTurn;

        public float ViewValue => Duration;
        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowSum;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => true;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;
        public CreatureVisualState CreatureVisualState => CreatureVisualState.Burning;

        public BurningEffect() { }
        public BurningEffect(int duration)
        {
            Duration = duration;
            OriginalDuration = duration;
        }

        public override void ClearDependencies()
        {
            // Only the fire controller is dropped; the metadata and combat log references stay.
            _fireController = null;
        }

        public override void ProcessActionPoint()
        {
            if (_fireController != null && _creature != null && _fireController.HasFire(_creature.CreatureData.Position))
            {
                // This runs on every call, even when it is not a turn start, so fire under the
                // creature keeps the burn at full length.
                Duration = OriginalDuration;
            }

            if (_creature == null || !IsTurnStart) return; //IsTurnStart should be checked after duration check
            base.ProcessActionPoint();

            // Propagates when the roll is below the chance value, so a higher value means
            // more spreads.
            if (Random.Range(0f, 1f) < Data.Global.BurningCreatureSpawnFireChance)
            {
                _fireController?.PropagateNeighbourCell(_creature.CreatureData.Position, null);
            }

            var minimalResist = DamageSystem.CalculateMinimalResist(_creature, Data.DamageTypes.GetRecord("fire", true));
            // Random.Range on ints excludes the upper bound, so the +1 makes the max inclusive:
            // min 2 and max 4 give 2, 3 or 4.
            var dirtyDamage = Random.Range(Data.Global.BurningDamagePerTurnMin, Data.Global.BurningDamagePerTurnMax + 1);
            var cleanDamage = DamageSystem.CalculateDamage(dirtyDamage, minimalResist, 1f, 1f, 0f); 
            
            // Any positive resist fires the absorb triggers, even when some damage still gets
            // through.
            if (minimalResist > 0)
            {
                _creature.ActivateDmgAbsorbedTrigger();
                _creature.ActivateElementalDmgAbsorbedTrigger();
            }
            
            if (cleanDamage > 0)
            {
                // The hit is logged only if the creature is alive before this damage lands.
                if (_creature.CreatureData.Health.Alive)
                {
                    CombatLogSystem.AddHazardDmgReceivedEntry(_raidMetadata, _combatLog, _creature, cleanDamage, "fire");
                }
                _creature.Creature3dView.PlayDamageFade();
                // The death reason is set before health drops so a lethal burn records Burned.
                _creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Burned;

                _creature.CreatureData.Health.Value -= cleanDamage;
                if(_creature.IsSeenByPlayer)
                    _creature.PlayInjureSound(_creature.CreatureData.Health.Dead);
            }
        }

        public override void OnRemoved()
        {
            // The expiry roll uses the same resist and damage range as a turn tick.
            var minimalResist = DamageSystem.CalculateMinimalResist(_creature, Data.DamageTypes.GetRecord("fire", true));
            var dirtyDamage = Random.Range(Data.Global.BurningDamagePerTurnMin, Data.Global.BurningDamagePerTurnMax + 1);
            var cleanDamage = DamageSystem.CalculateDamage(dirtyDamage, minimalResist, 1f, 1f, 0f);

            if (cleanDamage > 0)
            {
                DamageHitInfo damageHitInfo = new DamageHitInfo()
                {
                    finalDmg = cleanDamage,
                    dirtyDmg = dirtyDamage,
                    woundChanceMult = Data.Global.BurningEffectWoundChance,
                    info = new DmgInfo
                    {
                        damage = "fire"
                    }
                };
                // The damage goes to a wound roll scaled by BurningEffectWoundChance; health is
                // not reduced here.
                _creature.TryAddWound(damageHitInfo, null);
            }
        }
    }
}
