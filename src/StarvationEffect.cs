/*
 * Tracks a creature's satiety as an integer level from 0 to MaxLevel that drains on every
 * processed action point. The fill percentage is turned into a per-turn health change through the
 * global StarvationRegenWeights and StarvationRegenValues tables, which is applied at turn start.
 * Restore, IncreaseMaxLevel and Reinitialize move the level from outside, and every change goes
 * through CurrentLevel so OnValueChanged fires. The view shows the drain as a positive red number
 * only while Regen is negative.
 */
using System;
using UnityEngine;

namespace MELLAFEN
{
    public class StarvationEffect : BaseEffect, IEffectWithView
    {
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;
        
        [Save]
        private int _currentLevel;

        [Save] 
        public int MaxLevel { get; private set; }
        [Save]
        public int Delta { get; set; }

        [Save]
        public int Regen { get; private set; }

        /// <summary>
        /// Receives old level minus new level, so a drop gives a positive number; starts as a no-op
        /// lambda so it can be invoked without a null check.
        /// </summary>
        public event Action<int> OnValueChanged = a => { };

        public float ViewValue => -Regen;

        public EffectViewShowValueMode ShowValueMode => EffectViewShowValueMode.ShowMax;
        public EffectViewShowValueFormat ShowValueFormat => EffectViewShowValueFormat.Raw;
        public bool Show => Regen < 0;
        public bool IsRedView => true;
        public bool BlinkOnChange => true;

        public int CurrentLevel
        {
            get => _currentLevel;
            // Raises OnValueChanged on every assignment, even when the value is unchanged.
            private set
            {
                var delta = _currentLevel - value;
                _currentLevel = value;
                OnValueChanged(delta);
            }
        }

        [Save] 
        public float Mult { get; set; } = 1f;


        public StarvationEffect()
        {
        }

        public StarvationEffect(int maxLevel)
        {
            MaxLevel = maxLevel;
            CurrentLevel = maxLevel;
            Delta = -1;
            Endless = true;
        }

        public override void ClearDependencies()
        {
            OnValueChanged = a => { };
        }

        public void Reinitialize(int maxLevel)
        {
            MaxLevel = maxLevel;
            CurrentLevel = maxLevel;
        }

        public void SetLevelForDebugPurposes(int val)
        {
            CurrentLevel = val;
        }

        public void Restore(int val)
        {
            // Clamped to 0..MaxLevel; e.g. 90 of 100 plus 25 gives 100.
            CurrentLevel = Mathf.Clamp(CurrentLevel + val, 0, MaxLevel);
        }

        public void IncreaseMaxLevel(int val)
        {
            MaxLevel += val;
            // The current level moves by the same amount as the cap, so a full bar stays full;
            // e.g. 100/100 with val 20 gives 120/120.
            CurrentLevel = Mathf.Clamp(CurrentLevel + val, 0, MaxLevel);
        }
        
        /// <summary>
        /// Computes what ProcessActionPoint would store as Regen, without storing or applying it.
        /// </summary>
        public int CalcRegen()
        {
            var currentLevelPercent = (float)CurrentLevel / MaxLevel * 100f;

            var regen = 0;
            // Each entry whose weight is at or below the fill percentage overwrites the result, so
            // the last qualifying entry wins; e.g. weights {0, 50} at 60% pick index 1. Positive
            // entries also get the food regen bonus.
            for (var i = 0; i < Data.Global.StarvationRegenValues.Length; i++)
            {
                var weight = Data.Global.StarvationRegenWeights[i];
                if (currentLevelPercent >= weight)
                {
                    regen = Data.Global.StarvationRegenValues[i];
                    if (regen > 0)
                    {
                        regen += _creature.CreatureData.GetFoodRegenBonus();
                    }
                }
            }

            return regen;
        }

        public override void ProcessActionPoint()
        {
            base.ProcessActionPoint();
            
            // Station visits and creatures ignoring starvation skip both drain and recomputation,
            // so Regen keeps its previous value.
            if (_raidMetadata.StationVisit || _creature.CreatureData.IgnoreStarvation)
            {
                return;
            }

            var weightSatietyDrain = 0f;
            var starvFlatBonus = 0f;
            if (_creature is Player player)
            {
                weightSatietyDrain = player.CreatureData.GetItemsWeightSatietyDrain();
                starvFlatBonus = player.CreatureData.GetStarvFlatBonus();
                // Only players refresh Mult here; other creatures keep the saved Mult.
                Mult = player.CreatureData.GetStarvMult();
            }

            // The drain is at least 1 per action point even if bonuses would make it positive.
            // Example: Delta -1, weight drain 0.5 and flat bonus 2 give -2.5; with Mult 1,
            // FloorToInt turns that into -3.
            var levelDown = Mathf.Min(-1f, Delta + weightSatietyDrain - starvFlatBonus);
            CurrentLevel += Mathf.FloorToInt(levelDown * Mult);
            if (CurrentLevel < 0)
            {
                CurrentLevel = 0;
            }

            var currentLevelPercent = (float)CurrentLevel / MaxLevel * 100f;

            Regen = 0;
            for (var i = 0; i < Data.Global.StarvationRegenValues.Length; i++)
            {
                var weight = Data.Global.StarvationRegenWeights[i];
                if (currentLevelPercent >= weight)
                {
                    Regen = Data.Global.StarvationRegenValues[i];
                    if (Regen > 0)
                    {
                        Regen += _creature.CreatureData.GetFoodRegenBonus();
                    }
                }
            }
            
            // No healing is handed out while health is already full.
            if (Regen > 0 && _creature.CreatureData.Health.IsFull)
            {
                Regen = 0;
            }
            // Drain happens on every action point, but health changes only at turn start.
            if (Regen != 0 && IsTurnStart)
            {
                if (Regen < 0 && _creature is Player starvingPlayer)
                {
                    starvingPlayer.RaisePerkAction(PerkLevelUpActionType.ReceiveStarvationDamage, -1);
                }
                // Set before Restore so a lethal negative regen is attributed to starvation.
                _creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Starvation;
                _creature.CreatureData.Health.Restore(Regen);
            }
        }
    }
}
