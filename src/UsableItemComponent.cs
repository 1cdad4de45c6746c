/*
 * Tracks charge in usage units: one full stack holds MaxUsageValue units, and each Use spends
 * UsageCost. CurrentMaxUsageValue is the capacity of the stacks now present, which is the current
 * value rounded up to whole stacks. SetCurrentMax recomputes it, and every method that changes
 * CurrentUsageValue for merging, splitting, restacking or refilling calls it afterwards, so
 * callers that set CurrentUsageValue directly must call it too.
 */
using System;
using MELLAFEN;
using UnityEngine;

namespace MELLAFEN
{
	public class UsableItemComponent : PickupItemComponent
	{
		[Save]
		public int MaxUsageValue { get; private set; }

		[Save]
		public int UsageCost { get; private set; }

		[Save]
		public int CurrentUsageValue { get; set; }

		[Save]
		public int CurrentMaxUsageValue { get; set; }

		[Save]
		public bool IsUsable { get; private set; }

		public float CurrentPercent => (float)CurrentUsageValue / CurrentMaxUsageValue;
		public int CurrentUsages => GetUsages();
		public int MaxUsages => GetUsages(true);
		public bool IsMax => CurrentUsageValue == CurrentMaxUsageValue;

		public UsableItemComponent() { }

		public UsableItemComponent(int maxUsage, int usageCost, bool isUsable)
		{
			MaxUsageValue = maxUsage;
			UsageCost = usageCost;
			IsUsable = isUsable;
			CurrentUsageValue = MaxUsageValue;
			CurrentMaxUsageValue = MaxUsageValue;
		}

		public void Use()
		{
 			// The value is floored at 0, so the last use can cost less than UsageCost.
 			CurrentUsageValue -= UsageCost;

			if (CurrentUsageValue < 0)
			{
				CurrentUsageValue = 0;
			}
		}
		
		public void MergeUsages(UsableItemComponent otherComp, int maxStack)
		{
			int newCurrentValue = CurrentUsageValue + otherComp.CurrentUsageValue;
			// Example: MaxUsageValue 10 and maxStack 3 give a cap of 30. Merging 18 and 15 gives
			// 33, so this component keeps 30 and otherComp is left with 3 and a capacity of 10.
			int actualMaxValue  = maxStack * MaxUsageValue;
			
			if (newCurrentValue <= actualMaxValue)
			{
				CurrentUsageValue = newCurrentValue;
				SetCurrentMax();

				otherComp.CurrentUsageValue = 0;
			}
			else
			{
				CurrentUsageValue = actualMaxValue;
				CurrentMaxUsageValue = actualMaxValue;

				otherComp.CurrentUsageValue = newCurrentValue - actualMaxValue;
				otherComp.SetCurrentMax();
			}
		}

		public void SplitItem(UsableItemComponent otherComp, int splitedStacks)
		{
			// This scales otherComp's existing value by splitedStacks and takes that amount from
			// this component. Example: other 10 and 2 stacks make other 20, and this component
			// loses 20.
			otherComp.CurrentUsageValue *= splitedStacks;
			CurrentUsageValue -= otherComp.CurrentUsageValue;
			SetCurrentMax();
			otherComp.SetCurrentMax();
		}
		
		/// <param name="delta">0, 1, -1. -1 - makeLighterStack, 1 - spawnAdditionalFullStack, 0 - reStack with same count of GO</param>
		public void FixValuesAfterReStack(int delta)
		{
			// A delta of 1 removes one full stack of units, and -1 adds one back.
			CurrentUsageValue -= delta * MaxUsageValue;
			SetCurrentMax();
		}

		public int GetStackCount()
		{
			// This rounds up to whole stacks: 25 units with MaxUsageValue 10 gives 3 stacks, and 0
			// gives 0.
			return Mathf.CeilToInt((float)CurrentUsageValue / MaxUsageValue);
		}

		public void SetCurrentMax()
		{
			// Example: 25 units with a stack size of 10 gives a capacity of 30.
			CurrentMaxUsageValue = Mathf.CeilToInt((float)CurrentUsageValue / MaxUsageValue) * MaxUsageValue;
		}

		public void FillAllCapacity(int stacks)
		{
			CurrentUsageValue = stacks * MaxUsageValue;
			SetCurrentMax();
		}

		public void ChangeStacksCapacity(int stacks)
		{
			CurrentUsageValue -= MaxUsageValue * stacks;
			SetCurrentMax();
		}
		
		public void RandomizeCapacity(int minCapacity = 1, int maxCapacity = 100)
		{
			// The int overload of Random.Range excludes maxCapacity, and CurrentMaxUsageValue is
			// recomputed to match.
			CurrentUsageValue = UnityEngine.Random.Range(minCapacity, maxCapacity);
			SetCurrentMax();
		}

		private int GetUsages(bool maxUsages = false) => CalculateUsages( maxUsages ? CurrentMaxUsageValue : CurrentUsageValue, UsageCost );

		private int CalculateUsages(int value, int cost)
		{
			// Ceiling division, so a partial remainder still counts as a use: 7 units at cost 3
			// gives 2 with remainder 1, so 3 usages.
			var usages = value / cost;
			var restUsages = value % cost;
			return usages + (restUsages > 0 ? 1 : 0);
		}
	}
}
