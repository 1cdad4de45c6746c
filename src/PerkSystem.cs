/*
 * Keeps a mercenary's perk list moving: it awards experience to perks and replaces a filled perk
 * with one built from the record its NextPerkId names. It also starts timed perk triggers that
 * cost starvation, and it folds perk parameters into creature stats. RaisePerkAction,
 * AddExpToMultiplePerks and LevelUpPerkById collect the perks to upgrade and pass them to
 * DoLevelUpPerks, which swaps them in place and then calls RefreshPerkPassives so the stats follow
 * the new list. The parameter queries count a trigger perk only while its PerkTrigger effect is in
 * its active phase. RaisePerkAction and AddExpToMultiplePerks share the static
 * _perksToLevelUpCache and clear it before and after use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
	public static class PerkSystem
	{
		/// <summary>
		/// Compares the grade-stripped id from ParseHelper.GetGradeByPerkId's second out value with
		/// the argument by exact string equality, returning true on the first match; the other out
		/// values are ignored.
		/// </summary>
		public static bool ContainsPerk(Mercenary mercenary, string perkIdWithoutGrades)
		{
			foreach (Perk perk in mercenary.CreatureData.Perks)
			{
				int num;
				string a;
				string a2;
				ParseHelper.GetGradeByPerkId(perk.PerkId, out num, out a, out a2);
				if (a == perkIdWithoutGrades)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Works in two passes over the perk list. The first pass runs only with progression
		/// enabled: it gives scaled exp to matching perks and upgrades those whose AddExp reports a
		/// level-up. The second pass runs regardless of progression and starts trigger perks of
		/// this action type that have no trigger effect present.
		/// </summary>
		public static void RaisePerkAction(PerkLevelUpActionType actionType, Mercenary mercenary, PerkFactory perkFactory, int exp = -1)
		{
			if (mercenary.EnabledProgression)
			{
				PerkSystem._perksToLevelUpCache.Clear();
				// Wound effect values are added to 1, so two effects of 0.1 and 0.15 give a factor
				// of 1.25, which is handed to AddExp for every perk in this call.
				float num = 1f + mercenary.CreatureData.EffectsController.SumEffectsValue<WoundEffectPerkExpModifier>((WoundEffectPerkExpModifier w) => w.Value);
				foreach (Perk perk in mercenary.CreatureData.Perks)
				{
					// AddExp sits last in the && chain, so short-circuiting means exp is added
					// only to perks that pass the weapon, action type, next-grade, trigger and
					// starvation checks.
					if (perk.IsMatchWeaponClass(mercenary.CreatureData.Inventory.CurrentWeaponClass) && perk.IsMatchWeaponSubclass(mercenary.CreatureData.Inventory.CurrentWeaponSubClass) && perk.LevelUpActionType == actionType && !string.IsNullOrEmpty(perk.NextPerkId) && (!perk.IsTrigger || PerkSystem.GetTrigger(mercenary.CreatureData, perk) == null) && PerkSystem.MeetsActivationConditions(mercenary.CreatureData, perk) && perk.AddExp(exp, num))
					{
						PerkSystem._perksToLevelUpCache.Add(perk);
					}
				}
				// Upgrades run after the foreach because DoLevelUpPerks removes and inserts into
				// the same Perks list, which would invalidate the enumerator mid-loop.
				PerkSystem.DoLevelUpPerks(PerkSystem._perksToLevelUpCache, mercenary, perkFactory);
				PerkSystem._perksToLevelUpCache.Clear();
			}
			// This pass runs after the upgrades, so it walks the updated list and sees the newly
			// created perks in place of the replaced ones.
			foreach (Perk perk2 in mercenary.CreatureData.Perks)
			{
				// The GetTrigger null check keeps a trigger perk from restarting while its
				// PerkTrigger effect is still held by the effects controller.
				if (perk2.LevelUpActionType == actionType && perk2.IsTrigger && PerkSystem.GetTrigger(mercenary.CreatureData, perk2) == null && PerkSystem.MeetsActivationConditions(mercenary.CreatureData, perk2) && perk2.IsMatchWeaponClass(mercenary.CreatureData.Inventory.CurrentWeaponClass) && perk2.IsMatchWeaponSubclass(mercenary.CreatureData.Inventory.CurrentWeaponSubClass))
				{
					PerkSystem.ApplyPerkTrigger(mercenary.CreatureData, perk2);
				}
			}
		}

		/// <summary>
		/// The exp is scaled and rounded once, and every listed id starts with the same amount. A
		/// repeated id in perkIds makes Dictionary.Add throw. Example: exp 100 with a factor of 1.2
		/// gives 120 to each id.
		/// </summary>
		public static void AddExpToMultiplePerks(List<string> perkIds, int exp, Mercenary mercenary, PerkFactory perkFactory)
		{
			if (!mercenary.EnabledProgression)
			{
				return;
			}
			Dictionary<string, int> dictionary = new Dictionary<string, int>();
			float num = 1f + mercenary.CreatureData.EffectsController.SumEffectsValue<WoundEffectPerkExpModifier>((WoundEffectPerkExpModifier w) => w.Value);
			// Because rounding and scaling happen here, AddExp below receives a factor of 1f, so
			// the wound modifier is not applied twice.
			int num2 = Mathf.RoundToInt((float)exp * num);
			foreach (string key in perkIds)
			{
				dictionary.Add(key, num2);
			}
			// Each pass levels up the perks holding exp, then queues any overflow under the next
			// grade's id, so one large award can climb several grades. The loop ends when no
			// queued id is left or a pass levels up no perk.
			while (dictionary.Count > 0)
			{
				PerkSystem._perksToLevelUpCache.Clear();
				foreach (Perk perk in mercenary.CreatureData.Perks)
				{
					if (dictionary.ContainsKey(perk.PerkId))
					{
						int num3 = dictionary[perk.PerkId];
						// Overflow is computed before AddExp changes CurrentExp. Example:
						// CurrentExp 80, MaxExp 100, award 50 gives 30, which carries to the next
						// grade if the perk levels up.
						int num4 = perk.CurrentExp + num3 - perk.MaxExp;
						// Removing the entry first means a second perk with the same id gets
						// nothing this pass. Entries left afterwards are ids with no matching
						// perk, plus newly queued next grades.
						dictionary.Remove(perk.PerkId);
						if (perk.AddExp(num3, 1f) && !string.IsNullOrEmpty(perk.NextPerkId))
						{
							if (num4 > 0)
							{
								// The queued amount is read on the next pass, after DoLevelUpPerks
								// has inserted the perk created from this NextPerkId's record.
								dictionary.Add(perk.NextPerkId, num4);
							}
							PerkSystem._perksToLevelUpCache.Add(perk);
						}
					}
				}
				PerkSystem.DoLevelUpPerks(PerkSystem._perksToLevelUpCache, mercenary, perkFactory);
				// Without this exit, an entry whose id matches no perk would never be removed and
				// the while loop would not end.
				if (PerkSystem._perksToLevelUpCache.Count == 0)
				{
					break;
				}
			}
			PerkSystem._perksToLevelUpCache.Clear();
		}

		/// <summary>
		/// Builds the perk from its record, marks the creature as holding an ultimate with the
		/// given skull item id, and inserts it at index 2. List.Insert throws if the list holds
		/// fewer than two perks.
		/// </summary>
		public static void AddUltimatePerk(string ultimatePerkId, string skullItemId, Mercenary mercenary, PerkFactory perkFactory)
		{
			Perk item = perkFactory.CreatePerk(Data.Perks.GetRecord(ultimatePerkId, true));
			mercenary.CreatureData.HasUltimate = true;
			mercenary.CreatureData.UltimateSkullItemId = skullItemId;
			mercenary.CreatureData.Perks.Insert(2, item);
		}

		/// <summary>
		/// Upgrades every perk whose id equals perkId exactly and that has a next grade, without
		/// touching exp. It uses its own list, so the shared cache is left alone.
		/// </summary>
		public static void LevelUpPerkById(string perkId, Mercenary mercenary, PerkFactory perkFactory)
		{
			List<Perk> list = new List<Perk>();
			for (int i = 0; i < mercenary.CreatureData.Perks.Count; i++)
			{
				Perk perk = mercenary.CreatureData.Perks[i];
				if (perk.PerkId.Equals(perkId) && !string.IsNullOrEmpty(perk.NextPerkId))
				{
					list.Add(perk);
				}
			}
			PerkSystem.DoLevelUpPerks(list, mercenary, perkFactory);
		}

		/// <summary>
		/// Example: ExpToLevelUp 200 with an ExpMult of 1.5 gives 300.
		/// </summary>
		public static int GetMaxExpToLevel(PerkRecord record, Difficulty difficulty)
		{
			return Mathf.RoundToInt((float)record.ExpToLevelUp * difficulty.Preset.ExpMult);
		}

		/// <summary>
		/// The starvation cost follows the same formula as MeetsActivationConditions, so the amount
		/// checked equals the amount charged. IActivation 4 with a starvation multiplier of 1.5
		/// costs 6, and IActivation 0 still costs 1. The cost is taken by restoring a negative
		/// amount.
		/// </summary>
		public static void ApplyPerkTrigger(CreatureData creatureData, Perk perk)
		{
			creatureData.Starvation.Restore(-Mathf.RoundToInt(Mathf.Max(1f, (float)perk.Get("IActivation").IntVal * creatureData.GetStarvMult())));
			int duration = perk.Get("IDuration").IntVal;
			int cooldown = PerkSystem.GetPerkModifiedCooldown(creatureData, perk.Get("ICooldown").IntVal);
			bool actionPointLimitedDuration = perk.Get("BActionPointDuration").BoolVal;
			// The trigger is stored under the grade-stripped id, which GetTrigger finds by
			// substring within any grade's perk id.
			creatureData.EffectsController.Add(new PerkTrigger(FormatHelper.ClearPerkGrades(perk.PerkId), duration, cooldown, actionPointLimitedDuration), false);
		}

		/// <summary>
		/// Example: base 4 with wound cooldown values summing to 0.5 gives 6. A sum of -1 would
		/// give 0, which the Max clamps to 1.
		/// </summary>
		public static int GetPerkModifiedCooldown(CreatureData creatureData, int baseValue)
		{
			float x = 1f + creatureData.EffectsController.SumEffectsValue<WoundEffectPerkCooldown>((WoundEffectPerkCooldown w) => w.Value);
			int num = Mathf.RoundToInt((float)baseValue * x);
			return Mathf.Max(1, num);
		}

		/// <summary>
		/// ReceiveStarvationDamage perks pass regardless of the current starvation level.
		/// </summary>
		public static bool MeetsActivationConditions(CreatureData creatureData, Perk perk)
		{
			PerkParameter perkParameter = perk.Get("IActivation");
			int num = Mathf.RoundToInt(Mathf.Max(1f, (float)perkParameter.IntVal * creatureData.GetStarvMult()));
			return creatureData.Starvation.CurrentLevel >= num || perk.LevelUpActionType == PerkLevelUpActionType.ReceiveStarvationDamage;
		}

		/// <summary>
		/// Matches by substring: the first perk whose id contains id is returned, or null when none
		/// does.
		/// </summary>
		public static Perk GetPerkByNameWithoutGrade(CreatureData creatureData, string id)
		{
			foreach (Perk perk in creatureData.Perks)
			{
				if (perk.PerkId.IndexOf(id) != -1)
				{
					return perk;
				}
			}
			return null;
		}

		/// <summary>
		/// Recomputes passives from the current perks. Health, pain, starvation and augmentation
		/// resist keep the previous totals on the creature, so only the change is applied.
		/// </summary>
		public static void RefreshPerkPassives(CreatureData creatureData)
		{
			// This method enables the extra slot when the flag is set and does nothing to it when
			// the flag is clear.
			if (PerkSystem.GetPerkParameterBool(creatureData, "BThirdWeaponSlot"))
			{
				creatureData.Inventory.EnableAdditionalSlot();
			}
			creatureData.HasSecondChance = PerkSystem.GetPerkParameterBool(creatureData, "BSecondChance");
			creatureData.IgnoreInfection = PerkSystem.GetPerkParameterBool(creatureData, "BIgnoreInfection");
			creatureData.Inventory.RefreshPerkVestBonus(PerkSystem.GetPerkParameterSumInt(creatureData, "IVestSlots", WeaponClass.None, WeaponSubClass.None));
			creatureData.WeaponDistanceBonus = PerkSystem.GetPerkParameterSumInt(creatureData, "IWeaponDistance", WeaponClass.None, WeaponSubClass.None);
			creatureData.GrenadeDamageMult = 1f + PerkSystem.GetPerkParameterSumFloat(creatureData, "FGrenadeDamage", WeaponClass.None, WeaponSubClass.None);
			creatureData.CoverBlockChanceBonus = PerkSystem.GetPerkParameterSumInt(creatureData, "ICoverBlockBonus", WeaponClass.None, WeaponSubClass.None);
			creatureData.CoverHitChanceBonus = PerkSystem.GetPerkParameterSumInt(creatureData, "ICoverHitBonus", WeaponClass.None, WeaponSubClass.None);
			float num = 1f + PerkSystem.GetPerkParameterSumFloat(creatureData, "FAugResistBonusMult", WeaponClass.None, WeaponSubClass.None);
			float num2 = 1f + PerkSystem.GetPerkParameterSumFloat(creatureData, "FAugResistDebuffMult", WeaponClass.None, WeaponSubClass.None);
			// The differences from the stored multipliers decide whether augmentation effects are
			// reconfigured, so that work runs only when a perk change moved them.
			float num3 = num - creatureData.AugResistBonusMult;
			float num4 = num2 - creatureData.AugResistDebuffMult;
			creatureData.AugResistBonusMult = num;
			creatureData.AugResistDebuffMult = num2;
			if (Mathf.Abs(num3) > Mathf.Epsilon || Mathf.Abs(num4) > Mathf.Epsilon)
			{
				AugmentationSystem.ConfigureImplicitEffects(creatureData);
			}
			int perksMaxHealth = creatureData.PerksMaxHealth;
			creatureData.PerksMaxHealth = PerkSystem.GetPerkParameterSumInt(creatureData, "IMaxHealth", WeaponClass.None, WeaponSubClass.None);
			// Example: a stored total of 10 and a new sum of 15 raise max health by 5. Losing a
			// perk gives a negative delta.
			int num5 = creatureData.PerksMaxHealth - perksMaxHealth;
			if (num5 != 0)
			{
				creatureData.Health.IncreaseMaxHealth(num5, false);
			}
			float perksMaxPain = creatureData.PerksMaxPain;
			creatureData.PerksMaxPain = PerkSystem.GetPerkParameterSumInt(creatureData, "IMaxPain", WeaponClass.None, WeaponSubClass.None);
			float num6 = creatureData.PerksMaxPain - perksMaxPain;
			float perksPainMult = creatureData.PerksPainMult;
			creatureData.PerksPainMult = PerkSystem.GetPerkParameterSumFloat(creatureData, "FMaxPainThreshold", WeaponClass.None, WeaponSubClass.None);
			float num7 = creatureData.PerksPainMult - perksPainMult;
			if (Mathf.Abs(num6) > Mathf.Epsilon || Mathf.Abs(num7) > Mathf.Epsilon)
			{
				// Example: base 20, perk pain 10 and a multiplier of 0.5 give (20 + 10) × 1.5 =
				// 45. The limit then copies the new max level.
				float num8 = (creatureData.PainThresholdBase + creatureData.PerksMaxPain) * (1f + creatureData.PerksPainMult);
				creatureData.PainThreshold.RefreshMaxLevel(Mathf.RoundToInt(num8));
				creatureData.PainThresholdLimit = creatureData.PainThreshold.MaxLevel;
			}
			float perksMaxStarvation = creatureData.PerksMaxStarvation;
			creatureData.PerksMaxStarvation = PerkSystem.GetPerkParameterSumInt(creatureData, "IMaxStarvation", WeaponClass.None, WeaponSubClass.None);
			float num9 = creatureData.PerksMaxStarvation - perksMaxStarvation;
			if (Mathf.Abs(num9) > Mathf.Epsilon)
			{
				// The same rounded delta moves both the max level and StarvationLimit, so the two
				// stay in step.
				creatureData.Starvation.IncreaseMaxLevel(Mathf.RoundToInt(num9));
				creatureData.StarvationLimit += Mathf.RoundToInt(num9);
			}
			creatureData.ReceiveWoundChanceMult = 1f + PerkSystem.GetPerkParameterSumFloat(creatureData, "FWoundChance", WeaponClass.None, WeaponSubClass.None);
			// Hands the creature's ArmorDurabilityMult to the shared ItemFactory instance.
			SingletonMonoBehaviour<ItemFactory>.Instance.SetArmorDurabilityMult(creatureData.ArmorDurabilityMult);
		}

		/// <summary>
		/// Returns int.MinValue when no perk has a matching Int parameter, so callers must read
		/// that value as no match. A None class or subclass means no filter on that axis.
		/// </summary>
		public static int GetPerkParameterMaxInt(CreatureData creatureData, string parameterName, WeaponClass matchClass = WeaponClass.None, WeaponSubClass subClass = WeaponSubClass.None)
		{
			int num = int.MinValue;
			foreach (Perk perk in creatureData.Perks)
			{
				if ((matchClass == WeaponClass.None || perk.IsMatchWeaponClass(matchClass)) && (subClass == WeaponSubClass.None || perk.IsMatchWeaponSubclass(subClass)) && (!perk.IsTrigger || PerkSystem.IsTriggerActive(creatureData, perk)))
				{
					for (int i = 0; i < perk.Parameters.Count; i++)
					{
						if (perk.Parameters[i].ValType == PerkParameter.ValueType.Int && perk.Parameters[i].Name.Equals(parameterName))
						{
							num = Mathf.Max(new int[]
							{
								num,
								perk.Parameters[i].IntVal
							});
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Returns the first PerkTrigger whose grade-stripped id is a substring of the perk's id,
		/// or null.
		/// </summary>
		public static PerkTrigger GetTrigger(CreatureData creatureData, Perk perk)
		{
			foreach (BaseEffect baseEffect in creatureData.EffectsController)
			{
				PerkTrigger perkTrigger = baseEffect as PerkTrigger;
				if (perkTrigger != null && perk.PerkId.IndexOf(perkTrigger.PerkIdWithoutGrades) != -1)
				{
					return perkTrigger;
				}
			}
			return null;
		}

		public static bool IsTriggerActive(CreatureData creatureData, Perk perk)
		{
			if (!perk.IsTrigger)
			{
				return false;
			}
			PerkTrigger trigger = PerkSystem.GetTrigger(creatureData, perk);
			return trigger != null && trigger.IsInActivePhase;
		}

		/// <summary>
		/// Unlike GetTrigger, this matches the id exactly. It also requires the trigger to be in
		/// its active phase and not yet activated in that phase.
		/// </summary>
		public static bool TryGetActivePerkTrigger(EffectsController ec, string id, out PerkTrigger trigger)
		{
            foreach (BaseEffect baseEffect in ec)
            {
                PerkTrigger perkTrigger = baseEffect as PerkTrigger;
                if (perkTrigger != null && perkTrigger.PerkIdWithoutGrades == id && perkTrigger.IsInActivePhase && !perkTrigger.HasBeenActivatedThisPhase)
                {
					trigger = perkTrigger;
					return true;
				}
			}
			trigger = null;
			return false;
		}

		/// <summary>
		/// Groups perks by grade-stripped id and keeps, per group, the highest running IAddedAP
		/// total reached by one perk, then adds up the groups. Example: two grades of one perk
		/// giving 1 and 2, plus another perk giving 1, total 3. The pooled dictionary is released
		/// in finally even if a step throws.
		/// </summary>
		public static int GetMaxPossibleActionPointsBonus(CreatureData creatureData)
		{
			Dictionary<string, int> dictionary = CollectionPool<Dictionary<string, int>, KeyValuePair<string, int>>.Get();
			int result;
			try
			{
				foreach (Perk perk in creatureData.Perks)
				{
					string key = FormatHelper.ClearPerkGrades(perk.PerkId);
					int num = 0;
					for (int i = 0; i < perk.Parameters.Count; i++)
					{
						PerkParameter perkParameter = perk.Parameters[i];
						if (perkParameter.ValType == PerkParameter.ValueType.Int && perkParameter.Name.Equals("IAddedAP"))
						{
							num += perkParameter.IntVal;
						}
						if (num != 0)
						{
							int num2;
							if (dictionary.TryGetValue(key, out num2))
							{
								if (num > num2)
								{
									dictionary[key] = num;
								}
							}
							else
							{
								dictionary[key] = num;
							}
						}
					}
				}
				int num3 = 0;
				foreach (KeyValuePair<string, int> keyValuePair in dictionary)
				{
					num3 += keyValuePair.Value;
				}
				result = num3;
			}
			finally
			{
				CollectionPool<Dictionary<string, int>, KeyValuePair<string, int>>.Release(dictionary);
			}
			return result;
		}

		/// <summary>
		/// Adds up Int parameters with this name; parameters of another value type are not counted.
		/// A None filter matches every perk, and trigger perks count only while active.
		/// </summary>
		public static int GetPerkParameterSumInt(CreatureData creatureData, string parameterName, WeaponClass matchClass = WeaponClass.None, WeaponSubClass subClass = WeaponSubClass.None)
		{
			int num = 0;
			foreach (Perk perk in creatureData.Perks)
			{
				if ((matchClass == WeaponClass.None || perk.IsMatchWeaponClass(matchClass)) && (subClass == WeaponSubClass.None || perk.IsMatchWeaponSubclass(subClass)) && (!perk.IsTrigger || PerkSystem.IsTriggerActive(creatureData, perk)))
				{
					for (int i = 0; i < perk.Parameters.Count; i++)
					{
						if (perk.Parameters[i].ValType == PerkParameter.ValueType.Int && perk.Parameters[i].Name.Equals(parameterName))
						{
							num += perk.Parameters[i].IntVal;
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// The Float counterpart of GetPerkParameterSumInt, with the same filters; Int parameters
		/// with the same name are not counted.
		/// </summary>
		public static float GetPerkParameterSumFloat(CreatureData creatureData, string parameterName, WeaponClass matchClass = WeaponClass.None, WeaponSubClass subClass = WeaponSubClass.None)
		{
			float num = 0f;
			foreach (Perk perk in creatureData.Perks)
			{
				if ((matchClass == WeaponClass.None || perk.IsMatchWeaponClass(matchClass)) && (subClass == WeaponSubClass.None || perk.IsMatchWeaponSubclass(subClass)) && (!perk.IsTrigger || PerkSystem.IsTriggerActive(creatureData, perk)))
				{
					for (int i = 0; i < perk.Parameters.Count; i++)
					{
						if (perk.Parameters[i].ValType == PerkParameter.ValueType.Float && perk.Parameters[i].Name.Equals(parameterName))
						{
							num += perk.Parameters[i].FloatVal;
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// ORs matching Boolean parameters across perks, so one true wins; the result is false when
		/// none match.
		/// </summary>
		public static bool GetPerkParameterBool(CreatureData creatureData, string parameterName)
		{
			bool flag = false;
			foreach (Perk perk in creatureData.Perks)
			{
				if (!perk.IsTrigger || PerkSystem.IsTriggerActive(creatureData, perk))
				{
					for (int i = 0; i < perk.Parameters.Count; i++)
					{
						if (perk.Parameters[i].ValType == PerkParameter.ValueType.Boolean && perk.Parameters[i].Name.Equals(parameterName))
						{
							flag |= perk.Parameters[i].BoolVal;
						}
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// The last matching String parameter in list order wins; the result is string.Empty when
		/// none match.
		/// </summary>
		public static string GetPerkParameterString(CreatureData creatureData, string parameterName)
		{
			string result = string.Empty;
			using (List<Perk>.Enumerator enumerator = creatureData.Perks.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Perk perk = enumerator.Current;
					if (!perk.IsTrigger || PerkSystem.IsTriggerActive(creatureData, perk))
					{
						for (int i = 0; i < perk.Parameters.Count; i++)
						{
							if (perk.Parameters[i].ValType == PerkParameter.ValueType.String && perk.Parameters[i].Name.Equals(parameterName))
							{
								result = perk.Parameters[i].StrVal;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Applies the same wound-modifier scaling and rounding that AddExpToMultiplePerks uses.
		/// </summary>
		public static int GetModifiedExpGained(Mercenary mercenary, int exp)
		{
			return Mathf.RoundToInt((float)exp * (1f + mercenary.CreatureData.EffectsController.SumEffectsValue<WoundEffectPerkExpModifier>((WoundEffectPerkExpModifier w) => w.Value)));
		}

		/// <summary>
		/// Replaces each non-Rank perk at its same index with one created from its NextPerkId's
		/// record, then fires TriggerPerkLevelUp and increments UpgradePerksCount. Rank perks in
		/// the list are skipped. Keeping the index preserves list order, such as the ultimate's
		/// slot. Passives are refreshed once, after all swaps.
		/// </summary>
		private static void DoLevelUpPerks(List<Perk> perksToLevelUp, Mercenary mercenary, PerkFactory perkFactory)
		{
			using (List<Perk>.Enumerator enumerator = perksToLevelUp.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Perk perk = enumerator.Current;
					if (perk.PerkType != PerkType.Rank)
					{
						int index = mercenary.CreatureData.Perks.IndexOf(perk);
						mercenary.CreatureData.Perks.Remove(perk);
						PerkRecord record = Data.Perks.GetRecord(perk.NextPerkId, true);
						mercenary.CreatureData.Perks.Insert(index, perkFactory.CreatePerk(record));
						mercenary.TriggerPerkLevelUp(record);
						if (perk.PerkType != PerkType.Rank)
						{
							mercenary.CreatureData.UpgradePerksCount += 1;
						}
					}
				}
			}
			PerkSystem.RefreshPerkPassives(mercenary.CreatureData);
		}

		/// <summary>
		/// Shared by RaisePerkAction and AddExpToMultiplePerks, each of which clears it before
		/// filling it and again when done.
		/// </summary>
		private static readonly List<Perk> _perksToLevelUpCache = new List<Perk>();
	}
}
