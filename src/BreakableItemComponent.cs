/*
 * Tracks item wear as a fraction, not as raw points: CurrentPercent runs from 0 to 1, and
 * MaxPenaltyPercent lowers the ceiling that Restore and MultiplyCondition can reach. Point amounts
 * passed to Break and Restore are divided by MaxDurability to become fractions, and Durability
 * multiplies back to points. The record constructor copies the limits from a BreakableItemRecord,
 * and the saved properties carry the state across loads.
 */
using System;
using MELLAFEN;
using UnityEngine;

namespace MELLAFEN
{
	public class BreakableItemComponent : PickupItemComponent
	{
		public BreakableItemComponent(BreakableItemRecord record)
		{
			MaxDurability               = record.MaxDurability;
			MinDurabilityAfterRepair    = record.MinDurabilityAfterRepair;
			Unbreakable                 = record.Unbreakable;
		}

		public void Break(int val = 1)
		{
			if (Unbreakable) return;

			// Example: val 5 with MaxDurability 50 removes 0.1. Clamp01 floors the result at 0,
			// and the penalty ceiling is not consulted here.
			float lossInPercent = (float)val / MaxDurability;
			CurrentPercent = Mathf.Clamp01(CurrentPercent - lossInPercent);
		}
		
		/// <param name="restoreDurability">ставит состояние брони на 100% и сбрасывает максимальный порог выносливости</param>
		public void SetMaxDurability(int val, bool restoreDurability)
		{
			// Without restoreDurability, CurrentPercent is kept, so Durability in points scales
			// with the new maximum.
			MaxDurability = val;
			if (restoreDurability)
			{
				CurrentPercent = 1f;
				MaxPenaltyPercent = 0f;
			}
		}

		/// <param name="restoreValue">величина, на которую восстановить/сломать броню. Из расчета MaxDurability</param>
		/// <param name="maxCapacityAdjustment">величина, увеличения(может быть отрицательной) или уменьшения максимального порога выносливости</param>
		public void Restore(int restoreValue, int maxCapacityAdjustment)
		{
			// A negative adjustment raises the penalty and so lowers the repair ceiling; a
			// positive one lowers it. The clamp keeps the ceiling at or above
			// MinDurabilityAfterRepair. Example: max 100, min 40, penalty 0.5, adjustment -20
			// gives 0.7, which is clamped to 0.6.
			if (maxCapacityAdjustment != 0)
			{
				float maxCapacityAdjustmentInPercent = (float)Mathf.Abs(maxCapacityAdjustment) / MaxDurability;
				var minDurabilityInPercent = (float)MinDurabilityAfterRepair / MaxDurability;
				MaxPenaltyPercent = Mathf.Clamp(MaxPenaltyPercent + (maxCapacityAdjustment < 0 ? maxCapacityAdjustmentInPercent : -maxCapacityAdjustmentInPercent), 0, 1 - minDurabilityInPercent);
			}

			// This runs after the penalty update, so the new ceiling caps the result; a negative
			// restoreValue wears the item, with a floor of 0.
			float valInPercent = (float)restoreValue / MaxDurability;
			CurrentPercent = Mathf.Clamp(CurrentPercent + valInPercent, 0f, 1f - MaxPenaltyPercent);
		}

		public void RepairFull()
		{
			CurrentPercent = 1f;
			MaxPenaltyPercent = 0f;
		}

		public void RandomizeCondition(int minCondition = 0, int maxCondition = 100)
		{
			// The int Random.Range excludes its upper bound, hence the +1: the defaults give
			// 0..100, or 0.00..1.00. The penalty ceiling is not applied here.
			CurrentPercent = UnityEngine.Random.Range(minCondition, maxCondition+1) / 100f;
		}

		public void MultiplyCondition(float mult)
		{
			CurrentPercent = Mathf.Clamp(CurrentPercent * mult, 0f, 1f - MaxPenaltyPercent);
		}
		
		[Save]
		public float MaxPenaltyPercent { get; set; }
		[Save]
		public int MaxDurability { get; private set; }
		[Save]
		public int MinDurabilityAfterRepair { get; private set; }
		[Save]
		public bool Unbreakable { get; private set; }

		/// <summary>
		/// Example: 0.333 of 50 rounds to 17 points.
		/// </summary>
		public int Durability => Mathf.RoundToInt(CurrentPercent * MaxDurability);
		public int MaxDurabilityWithPenalty => Mathf.RoundToInt(MaxDurability * (1f - MaxPenaltyPercent));
		/// <summary>
		/// An unbreakable item never reports broken, even at zero condition.
		/// </summary>
		public bool IsBroken => CurrentPercent == 0 && Unbreakable == false;

		[Save]
		public float CurrentPercent { get; set; } = 1f;

		public BreakableItemComponent() { }
	}
}
