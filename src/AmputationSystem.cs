/*
 * Decides whether a hit removes a body part, and carries out that removal on living creatures and
 * on corpses. ShouldTriggerAmputation requires damage to reach a threshold scaled from max health,
 * plus either a chance roll or a passed test. Amputate and AmputateCorpse then follow the same
 * sequence: refuse if the slot already has an amputation wound, clear its wounds, drop the part on
 * a non-deep cell, strip installed implants with a chance to recover each, add the amputation
 * wound and recurse into linked slots. The living path also spills blood, records a vital loss as
 * the reason of death and resets the bare-hand slot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN;

public static class AmputationSystem
{
	/// <summary>
	/// Returns an empty list when no amputation wounds exist.
	/// </summary>
	public static List<string> GetAmputatedSlots(EffectsController effectsController)
	{
		List<string> result = new List<string>();
		foreach (BaseEffect effect in effectsController)
		{
			if (effect is BodyPartWound { IsAmputation: not false } bodyPartWound)
			{
				result.Add(bodyPartWound.WoundSlotId);
			}
		}
		return result;
	}

	/// <summary>
	/// Example: with MaxValue 100 and a multiplier of 0.5, the threshold rounds to 50, so 50 damage
	/// passes. When doAmpOnWound and passTest are both set, the threshold alone is enough.
	/// Otherwise a roll in [0, 1] must not exceed ReceiveAmputationChance plus the bonus, so a sum
	/// of 1 or more always passes.
	/// </summary>
	public static bool ShouldTriggerAmputation(Creature creature, int damage, float ampChanceBonus, bool doAmpOnWound, bool passTest)
	{
		float multiplier = (doAmpOnWound ? Data.Global.AmputationWeaponTraitDmgThresholdMult : Data.Global.AmputationDmgThresholdMult);
		bool passThreshold = (float)damage >= (float)Mathf.RoundToInt(creature.CreatureData.Health.MaxValue * multiplier);
		bool passChance = UnityEngine.Random.Range(0f, 1f) <= creature.CreatureData.ReceiveAmputationChance + ampChanceBonus;
		if (passTest && doAmpOnWound && passThreshold)
		{
			return true;
		}
		return passChance && passThreshold;
	}

	/// <summary>
	/// The station bonus is added to the base chance only when the augmentations department exists.
	/// </summary>
	public static float GetImplantGainChance(MagnumProgression magnumProgression)
	{
		float chance = Data.Global.ImplantGainChanceOnAmputation;
		if (magnumProgression.HasAugmentationsDepartment)
		{
			chance += magnumProgression.AugStationImplantGainChance;
		}
		return chance;
	}

	/// <summary>
	/// With AugStationDropAugsOnAmp, the first table entry whose id resolves to an augmentation
	/// record is returned outright, with no weighted roll; otherwise DropManager picks from the
	/// whole table.
	/// </summary>
	public static bool TryGenerateAmputatedDrop(MagnumProgression magnumProgression, WoundSlotRecord slotRecord, out string itemId)
	{
		if (slotRecord.AmputatedDrop == null || slotRecord.AmputatedDrop.Count == 0)
		{
			itemId = string.Empty;
			return false;
		}
		if (magnumProgression.AugStationDropAugsOnAmp)
		{
			foreach (Tuple<float, string> item in slotRecord.AmputatedDrop)
			{
				AugmentationRecord simpleRecord = Data.Items.GetSimpleRecord<AugmentationRecord>(item.Item2);
				if (simpleRecord != null)
				{
					itemId = simpleRecord.Id;
					return true;
				}
			}
		}
		itemId = DropManager.GenerateDrop(slotRecord.AmputatedDrop);
		return true;
	}

	public static bool AmputateCorpse(MagnumProgression magnumProgression, MapGrid mapGrid, ItemsOnFloor itemsOnFloor, CorpseStorage corpseStorage, string slotToAmputate, Inventory inventoryToPutItems, CellPosition floorPosition, string damageType, float additionalImplantDropChance)
	{
		EffectsController effectsController = corpseStorage.CreatureData.EffectsController;
		Inventory inventory = corpseStorage.CreatureData.Inventory;
		// A slot that is already amputated is left untouched and reported as false, and nothing is
		// dropped.
		foreach (BaseEffect item in effectsController)
		{
			if (item is BodyPartWound && ((BodyPartWound)item).IsAmputation && ((BodyPartWound)item).WoundSlotId == slotToAmputate)
			{
				return false;
			}
		}
		// Older wounds on the slot are removed so the amputation wound added below replaces them.
		ClearWoundSlot(slotToAmputate, effectsController);
		WoundSlotRecord record = Data.WoundSlots.GetRecord(slotToAmputate);
		MapCell cell = mapGrid.GetCell(floorPosition);
		// Deep cells get no dropped body part.
		if (cell != null && cell.Type != MapCellType.Deep && TryGenerateAmputatedDrop(magnumProgression, record, out var itemId))
		{
			BasePickupItem droppedItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(itemId);
			ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, droppedItem, floorPosition);
		}
		if (corpseStorage.CreatureData.WoundSlotMap.TryGetValue(slotToAmputate, out var socketData) && socketData.InstalledImplants.Count > 0)
		{
			foreach (string installedImplant in socketData.InstalledImplants)
			{
				// The implant's active is removed whether or not the implant is recovered.
				// Example: a base chance of 0.2 plus 0.1 extra means a roll below 0.3 recovers it.
				corpseStorage.CreatureData.ImplantActivesMap.Remove(installedImplant);
				if (UnityEngine.Random.Range(0f, 1f) < GetImplantGainChance(magnumProgression) + additionalImplantDropChance)
				{
					BasePickupItem itemToTake = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(installedImplant);
					// An implant the inventory cannot take or equip lands on the floor instead.
					if (!inventoryToPutItems.TakeOrEquip(itemToTake))
					{
						ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, itemToTake, floorPosition);
					}
				}
			}
			// Clearing happens after the loop because changing the list during foreach would
			// throw; the implicit effects are then rebuilt without the removed implants.
			socketData.InstalledImplants.Clear();
			AugmentationSystem.ConfigureImplicitEffects(corpseStorage.CreatureData);
		}
		string woundTypeIdByDmgType = WoundSystem.GetWoundTypeIdByDmgType(damageType);
		WoundSystem.AddCorpseWound(slotToAmputate, woundTypeIdByDmgType, effectsController, WoundCategory.Amputation);
		// A lost arm cannot hold the primary weapon, so the weapon is moved to the floor,
		// switching away from the primary slot first.
		if (record.AmputationCoreEffects.ContainsKey("arm_slot_unavailable"))
		{
			ItemOnFloor floorItem = itemsOnFloor.GetOrCreate(floorPosition);
			if (!inventory.PrimarySlot.Empty)
			{
				if (inventory.CurrentSlotType == WeaponSlotType.Primary)
				{
					inventory.SwapCurrentWeapon();
				}
				inventory.Unequip(inventory.PrimarySlot.First, floorItem.Storage);
			}
		}
		// The amputation wound is added before this recursion, so a linked slot that lists this
		// slot back hits the early false return and the recursion stops.
		foreach (string additionalSlotType in record.AdditionalAmputation)
		{
			string woundSlotBySlotType = WoundSystem.GetWoundSlotBySlotType(corpseStorage.CreatureData.WoundSlotMap, additionalSlotType);
			if (!string.IsNullOrEmpty(woundSlotBySlotType))
			{
				AmputateCorpse(magnumProgression, mapGrid, itemsOnFloor, corpseStorage, woundSlotBySlotType, inventoryToPutItems, floorPosition, damageType, additionalImplantDropChance);
			}
		}
		return true;
	}

	/// <summary>
	/// Unlike the corpse path, recovered implants always go to the floor at the creature's
	/// position, blood is spilled, and woundBonus is passed to the new wound.
	/// </summary>
	public static bool Amputate(MagnumProgression magnumProgression, MapRenderer mapRenderer, MapGrid mapGrid, ItemsOnFloor itemsOnFloor, Creature creature, string slotToAmputate, string damageType, float additionalImplantDropChance, WoundBonus woundBonus = default(WoundBonus))
	{
		EffectsController effectsController = creature.CreatureData.EffectsController;
		foreach (BaseEffect item in effectsController)
		{
			if (item is BodyPartWound && ((BodyPartWound)item).IsAmputation && ((BodyPartWound)item).WoundSlotId == slotToAmputate)
			{
				return false;
			}
		}
		ClearWoundSlot(slotToAmputate, effectsController);
		mapRenderer.PutCorpseBlood(creature.CreatureData.Position.X, creature.CreatureData.Position.Y, creature.Creature3dView.Descriptor.Blood);
		WoundSlotRecord record = Data.WoundSlots.GetRecord(slotToAmputate);
		MapCell cell = mapGrid.GetCell(creature.CreatureData.Position);
		if (cell != null && cell.Type != MapCellType.Deep && TryGenerateAmputatedDrop(magnumProgression, record, out var itemId))
		{
			BasePickupItem droppedItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(itemId);
			ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, droppedItem, creature.CreatureData.Position);
		}
		if (creature.CreatureData.WoundSlotMap.TryGetValue(slotToAmputate, out var socketData) && socketData.InstalledImplants.Count > 0)
		{
			foreach (string installedImplant in socketData.InstalledImplants)
			{
				creature.CreatureData.ImplantActivesMap.Remove(installedImplant);
				if (UnityEngine.Random.Range(0f, 1f) < GetImplantGainChance(magnumProgression) + additionalImplantDropChance)
				{
					BasePickupItem implantItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(installedImplant);
					ItemOnFloorSystem.SpawnItem(itemsOnFloor, mapGrid, implantItem, creature.CreatureData.Position);
				}
			}
			socketData.InstalledImplants.Clear();
			AugmentationSystem.ConfigureImplicitEffects(creature.CreatureData);
		}
		string woundTypeIdByDmgType = WoundSystem.GetWoundTypeIdByDmgType(damageType);
		WoundSystem.AddWound(slotToAmputate, woundTypeIdByDmgType, creature, WoundCategory.Amputation, woundBonus);
		if (record.IsVital)
		{
			// Only the reason of death is set here; health itself is not changed by this method.
			creature.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.AmputatedCriticalPart;
		}
		foreach (string additionalSlotType in record.AdditionalAmputation)
		{
			string woundSlotBySlotType = WoundSystem.GetWoundSlotBySlotType(creature.CreatureData.WoundSlotMap, additionalSlotType);
			if (!string.IsNullOrEmpty(woundSlotBySlotType))
			{
				Amputate(magnumProgression, mapRenderer, mapGrid, itemsOnFloor, creature, woundSlotBySlotType, damageType, additionalImplantDropChance, woundBonus);
				// After the linked slot is amputated, its amputation wound is switched to the
				// completely-gone state.
				HandleEffectsOnCompletelyGonePart(woundSlotBySlotType, effectsController);
			}
		}
		// Each recursive call also resets the bare-hand slot, so this runs once per amputated
		// slot.
		CreatureSystem.SetBareHandSlot(creature.CreatureData);
		return true;
	}

	private static void ClearWoundSlot(string woundSlotId, EffectsController effectsController)
	{
		// Matches are collected into a pooled list and removed in a second pass, so the controller
		// is not changed while it is being enumerated.
		List<BodyPartWound> list = CollectionPool<List<BodyPartWound>, BodyPartWound>.Get();
		foreach (BaseEffect item in effectsController)
		{
			if (item is BodyPartWound bodyPartWound && bodyPartWound.WoundSlotId == woundSlotId)
			{
				list.Add(bodyPartWound);
			}
		}
		foreach (BodyPartWound wound in list)
		{
			effectsController.Remove(wound);
		}
		// The list goes back to the pool and must not be used after this.
		CollectionPool<List<BodyPartWound>, BodyPartWound>.Release(list);
	}

	private static void HandleEffectsOnCompletelyGonePart(string woundSlotId, EffectsController effectsController)
	{
		// Every amputation wound on the given slot is switched, not just the first.
		foreach (BaseEffect item in effectsController)
		{
			if (item is BodyPartWound bodyPartWound && bodyPartWound.IsAmputation && bodyPartWound.WoundSlotId == woundSlotId)
			{
				bodyPartWound.HandleCompletelyGoneState();
			}
		}
	}
}
