/*
 * Derives a creature's action-point caps and its calorie cost per action from movement state,
 * wound effects, bonuses and starvation state. GetMaxPossibleActionPoints builds on
 * GetMaxActionPoints by taking the best of the three movement states and adding a perk bonus.
 */
using UnityEngine;

namespace MELLAFEN
{
    public static class MoveSystem
    {
        public static int GetMaxActionPoints(CreatureMovementState movementState, CreatureData creatureData)
        {
            float num;
            // Each state has a base of 1, 2 or 3 points. If any matching wound effect is present,
            // the sum of those effects' values replaces the base rather than adding to it. Any
            // other state returns 0 and gets no bonus.
            switch (movementState)
            {
                case CreatureMovementState.Slow:
                    num = (creatureData.EffectsController.HasAnyEffect<WoundEffectStealthAP>() ? creatureData.EffectsController.SumEffectsValue<WoundEffectStealthAP>((WoundEffectStealthAP w) => w.Value) : 1f);
                    break;
                case CreatureMovementState.Normal:
                    num = (creatureData.EffectsController.HasAnyEffect<WoundEffectWalkAP>() ? creatureData.EffectsController.SumEffectsValue<WoundEffectWalkAP>((WoundEffectWalkAP w) => w.Value) : 2f);
                    break;
                case CreatureMovementState.Run:
                    num = (creatureData.EffectsController.HasAnyEffect<WoundEffectRunAP>() ? creatureData.EffectsController.SumEffectsValue<WoundEffectRunAP>((WoundEffectRunAP w) => w.Value) : 3f);
                    break;
                default:
                    return 0;
            }

            int bonusActionPoints = creatureData.GetBonusActionPoints();
            // Bonus points are added before rounding, so a wound sum of 1.5 with a bonus of 1
            // gives RoundToInt(2.5), which Unity rounds to the even value, 2.
            return Mathf.RoundToInt(num + (float)bonusActionPoints);
        }

        public static int GetMaxPossibleActionPoints(CreatureData creatureData)
        {
            int maxActionPoints = GetMaxActionPoints(CreatureMovementState.Slow, creatureData);
            int maxActionPoints2 = GetMaxActionPoints(CreatureMovementState.Normal, creatureData);
            int maxActionPoints3 = GetMaxActionPoints(CreatureMovementState.Run, creatureData);
            int maxPossibleActionPointsBonus = PerkSystem.GetMaxPossibleActionPointsBonus(creatureData);
            return Mathf.Max(maxActionPoints, maxActionPoints2, maxActionPoints3) + maxPossibleActionPointsBonus;
        }

        public static int GetCaloriesPerAction(CreatureMovementState movementState, CreatureData creatureData)
        {
            float itemsWeightSatietyDrain = creatureData.GetItemsWeightSatietyDrain();
            float starvFlatBonus = creatureData.GetStarvFlatBonus();
            var starvationEffect = creatureData.EffectsController.First<StarvationEffect>();
            // Min keeps the drain at -1 or lower before the multiplier is applied. For example,
            // Delta 0, weight drain 0.5 and flat bonus 0 give Min(-1, 0.5) = -1; with Mult 1.5
            // that is -1.5, which floors to -2.
            return Mathf.FloorToInt(Mathf.Min(-1f, starvationEffect.Delta + itemsWeightSatietyDrain - starvFlatBonus) * starvationEffect.Mult);
        }
    }
}
