/*
 * Installs, removes and swaps a creature's augmentations and implants, and keeps the effects those
 * parts grant in step with what is installed. Each augmentation takes the place of one or more
 * wound slots in `WoundSlotMap`, and `AugmentationMap` records which augmentation item now fills
 * each slot. Implants sit in a slot's sockets. After the maps change, the public entry points
 * strip the implicit effects, call `RestoreDefaultWoundSlots` so every default slot type is
 * present again, and then call `ConfigureImplicitEffects` to rebuild the effects and max health.
 * The static scratch lists are shared by all callers, and each level of nested calls uses its own
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

#nullable enable
namespace MELLAFEN
{
  public static class AugmentationSystem
  {
    /// <summary>
    /// Each cache belongs to one level of nesting: `Augment` loops over this list while
    /// `RemoveAugmentation` fills `_woundSlotsToRemove` and `RemoveAllImplants` fills
    /// `_implantIdsCache`, so an inner call never clears a list an outer loop is still reading.
    /// </summary>
    private static readonly List<string> _woundSlotIdsCache = new List<string>();
    private static readonly List<string> _woundSlotsToRemove = new List<string>();
    private static readonly List<string> _implantIdsCache = new List<string>();
    private static readonly List<ImplicitAugEffect> _implicitEffectsCache = new List<ImplicitAugEffect>();

    public static void Implant(
      Mercenary mercenary,
      BasePickupItem item,
      ItemStorage activeCargo,
      PerkFactory perkFactory)
    {
      ImplantRecord implantRecord = item.Record<ImplantRecord>();
      CreatureData creatureData = mercenary.CreatureData;
      // Finds the creature's current slot whose type matches the implant's slot type. Any failure
      // below only plays the empty-attack UI sound and leaves the item in place.
      string woundSlotBySlotType = WoundSystem.GetWoundSlotBySlotType(creatureData.WoundSlotMap, implantRecord.SlotType);
      ImplantSocketData socketData;
      if (string.IsNullOrEmpty(woundSlotBySlotType) || !creatureData.WoundSlotMap.TryGetValue(woundSlotBySlotType, out socketData))
      {
        SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
      }
      else
      {
        WoundSlotRecord record = Data.WoundSlots.GetRecord(woundSlotBySlotType);
        // The implant must accept the slot's nature type. A missing slot record is rejected in the
        // same way.
        if (record == null || !implantRecord.NatureTypes.Contains(record.NatureType))
        {
          SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
        }
        else
        {
          if (socketData.HasEmptySocket())
          {
            socketData.InstalledImplants.Add(implantRecord.Id);
            if (implantRecord.IsActive)
              AddActiveImplant(creatureData, implantRecord.Id, perkFactory);
            ItemInteractionSystem.ConsumeItem(item);
            // Rebuilds all implicit effects so the new implant's bonuses and penalties take
            // effect.
            ConfigureImplicitEffects(creatureData);
          }
          else if (socketData.InstalledImplants.Count > 0)
          {
            string implantId = socketData.InstalledImplants.First<string>();
            RemoveImplant(creatureData, socketData, implantId, activeCargo, true);
            socketData.InstalledImplants.Add(implantRecord.Id);
            if (implantRecord.IsActive)
              AddActiveImplant(creatureData, implantRecord.Id, perkFactory);
            ItemInteractionSystem.ConsumeItem(item);
            ConfigureImplicitEffects(creatureData);
          }
          else
            SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.EmptyAttack);
        }
      }
    }

    public static void RemoveImplant(
      CreatureData creatureData,
      ImplantSocketData socketData,
      string implantId,
      ItemStorage activeCargo,
      bool isItemSpawn = false)
    {
      socketData.InstalledImplants.Remove(implantId);
      creatureData.ImplantActivesMap.Remove(implantId);
      // With `isItemSpawn` false the implant is simply discarded. With it true, a fresh unexamined
      // item is created and placed in the active cargo.
      if (!isItemSpawn)
        return;
      BasePickupItem basePickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(implantId);
      if (basePickupItem == null)
        return;
      basePickupItem.ExaminedItem = false;
      activeCargo.AddItemAndReshuffleOptional(basePickupItem);
    }

    public static bool HasProgressToInstall(MagnumProgression magnumProgression, BasePickupItem item)
    {
      // Returns false only when the item's augmentation or implant class is listed as quasi and
      // the progression does not yet allow quasi augmentations. Every other item passes.
      bool isQuasiAugmentation = false;
      AugmentationRecord augmentationRecord = item.Record<AugmentationRecord>();
      ImplantRecord implantRecord = item.Record<ImplantRecord>();
      if (augmentationRecord != null && Data.Global.QuasiAugmentationClasses.Contains(augmentationRecord.AugmentationClass))
        isQuasiAugmentation = true;
      if (implantRecord != null && Data.Global.QuasiAugmentationClasses.Contains(implantRecord.AugmentationClass))
        isQuasiAugmentation = true;
      bool quasiAugsAllowed = magnumProgression.AugStationQuasiAugsAllowed;
      return !isQuasiAugmentation || quasiAugsAllowed;
    }

    public static bool HasAnyInstalledImplants(CreatureData creatureData)
    {
      foreach (KeyValuePair<string, ImplantSocketData> keyValuePair in creatureData.WoundSlotMap)
      {
        if (keyValuePair.Value.InstalledImplants.Count > 0)
          return true;
      }
      return false;
    }

    public static void RemoveAllImplants(
      CreatureData creatureData,
      string woundSlotId,
      ItemStorage activeCargo,
      bool refreshEffects = false)
    {
      _implantIdsCache.Clear();
      ImplantSocketData socketData;
      // When the slot is absent, the cache stays empty and the loop below does nothing, so a null
      // `socketData` is never used. The ids are copied first because `RemoveImplant` removes them
      // from `InstalledImplants`.
      if (creatureData.WoundSlotMap.TryGetValue(woundSlotId, out socketData))
      {
        foreach (string installedImplant in socketData.InstalledImplants)
          _implantIdsCache.Add(installedImplant);
      }
      foreach (string implantId in _implantIdsCache)
        RemoveImplant(creatureData, socketData, implantId, activeCargo, true);
      // Effects are not rebuilt by default, because callers that remove many slots rebuild once at
      // the end.
      if (!refreshEffects)
        return;
      ConfigureImplicitEffects(creatureData);
    }

    public static void Augment(
      Mercenary mercenary,
      BasePickupItem item,
      ItemStorage activeCargo,
      SpaceTime spaceTime,
      MagnumCargo magnumCargo)
    {
      // Implicit effects are stripped from every slot before any slot changes, so no effect is
      // left pointing at a slot that is about to be replaced.
      _woundSlotIdsCache.Clear();
      foreach (string current in mercenary.CreatureData.WoundSlotMap.Keys)
        RemoveAllEffects(mercenary.CreatureData.EffectsController, current);
      AugmentationRecord augmentationRecord = item.Record<AugmentationRecord>();
      AugmentationComponent augmentationComponent = item.Comp<AugmentationComponent>();
      // Weapon-type augmentations are unloaded first. Their contents go through a temporary 2x1
      // storage and then into the ship's cargo.
      if (item.Is<WeaponRecord>())
      {
        ItemStorage cargo = new ItemStorage(ItemStorageSource.ShipCargo, 2, 1);
        ItemInteractionSystem.UnloadWeapon(item, mercenary.CreatureData.Inventory, cargo);
        while (!cargo.Empty)
          MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, cargo.First, activeCargo, false);
      }
      // Collects every current slot that shares a slot type with any slot the new augmentation
      // covers. For example, an augmentation covering one arm slot replaces whichever slot,
      // natural or augmented, now holds that arm type.
      foreach (string woundSlotId1 in augmentationRecord.WoundSlotIds)
      {
        string slotType = Data.WoundSlots.GetRecord(woundSlotId1).SlotType;
        foreach (string key in mercenary.CreatureData.WoundSlotMap.Keys)
        {
          if (Data.WoundSlots.GetRecord(key).SlotType == slotType)
            _woundSlotIdsCache.Add(key);
        }
      }
      foreach (string woundSlotId in _woundSlotIdsCache)
      {
        // Replaced augmentations are returned as items, together with their implants, before their
        // slots are dropped.
        RemoveAugmentation(mercenary, woundSlotId, activeCargo, true);
        mercenary.CreatureData.WoundSlotMap.Remove(woundSlotId);
      }
      foreach (string woundSlotId in augmentationRecord.WoundSlotIds)
      {
        // The new slots start empty, with the socket counts taken from the augmentation item's
        // component.
        mercenary.CreatureData.WoundSlotMap[woundSlotId] = new ImplantSocketData()
        {
          TotalSockets = augmentationComponent.GetImplantSocketsByWoundSlotId(woundSlotId)
        };
        mercenary.CreatureData.AugmentationMap[woundSlotId] = item.Id;
      }
      // Brings back default slots for any type that the removals left uncovered, such as the other
      // slots of a multi-slot augmentation that was replaced.
      RestoreDefaultWoundSlots(mercenary);
      ItemInteractionSystem.ConsumeItem(item);
      ConfigureImplicitEffects(mercenary.CreatureData);
      CreatureSystem.SetBareHandSlot(mercenary.CreatureData);
      // When the augmentation now supplies a bare-hands weapon, whatever sits in the primary slot
      // is moved to cargo.
      if (!mercenary.CreatureData.Inventory.BareHandsSlot.Empty && !mercenary.CreatureData.Inventory.PrimarySlot.Empty)
      {
        BasePickupItem first = mercenary.CreatureData.Inventory.PrimarySlot.First;
        activeCargo.AddItemAndReshuffleOptional(first);
      }
      mercenary.CreatureData.Inventory.RefreshEffectsVestBonus(mercenary.CreatureData.EffectsController);
    }

    public static void RemoveAugmentation(
      Mercenary mercenary,
      string woundSlotId,
      ItemStorage activeCargo,
      bool isItemSpawn = false)
    {
      _woundSlotsToRemove.Clear();
      string augId;
      if (mercenary.CreatureData.AugmentationMap.TryGetValue(woundSlotId, out augId))
      {
        // An augmentation can span several slots that share one item id, so every slot mapped to
        // that id is removed together, and only one item is spawned. For example, if id X maps to
        // slots A and B, removing A also clears B.
        foreach (KeyValuePair<string, string> keyValuePair in (IEnumerable<KeyValuePair<string, string>>) mercenary.CreatureData.AugmentationMap)
        {
          if (keyValuePair.Value == augId)
            _woundSlotsToRemove.Add(keyValuePair.Key);
        }
        if (isItemSpawn)
        {
          BasePickupItem basePickupItem = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(augId);
          if (basePickupItem != null)
          {
            // A returned weapon augmentation comes back with no ammo.
            if (basePickupItem.Is<WeaponRecord>() && basePickupItem.Comp<WeaponComponent>() != null)
              basePickupItem.Comp<WeaponComponent>().CurrentAmmo = 0;
            basePickupItem.ExaminedItem = false;
            activeCargo.AddItemAndReshuffleOptional(basePickupItem);
          }
        }
      }
      else
        _woundSlotsToRemove.Add(woundSlotId);
      foreach (string woundSlotId1 in _woundSlotsToRemove)
      {
        RemoveAllImplants(mercenary.CreatureData, woundSlotId1, activeCargo);
        mercenary.CreatureData.WoundSlotMap.Remove(woundSlotId1);
        mercenary.CreatureData.AugmentationMap.Remove(woundSlotId1);
      }
      CreatureSystem.SetBareHandSlot(mercenary.CreatureData);
    }

    public static void RemoveAllChainedAugmentations(
      Mercenary mercenary,
      string selectedWoundSlotId,
      ItemStorage activeCargo)
    {
      foreach (string current in mercenary.CreatureData.WoundSlotMap.Keys)
        RemoveAllEffects(mercenary.CreatureData.EffectsController, current);
      // Removes every slot that shares the selected slot's augmentation, then restores default
      // slots and rebuilds effects in the same order `Augment` uses.
      RemoveAugmentation(mercenary, selectedWoundSlotId, activeCargo, true);
      RestoreDefaultWoundSlots(mercenary);
      ConfigureImplicitEffects(mercenary.CreatureData);
      CreatureSystem.SetBareHandSlot(mercenary.CreatureData);
      mercenary.CreatureData.Inventory.RefreshEffectsVestBonus(mercenary.CreatureData.EffectsController);
    }

    public static void RemoveAllAugmentationsAndImplants(
      Mercenary mercenary,
      ItemStorage activeCargo)
    {
      CreatureData creatureData = mercenary.CreatureData;
      // The key lists are copied with `ToList` because `RemoveAugmentation` deletes entries from
      // both maps during the loop.
      foreach (string selectedWoundSlotId in creatureData.AugmentationMap.Keys.ToList<string>())
        RemoveAugmentation(mercenary, selectedWoundSlotId, activeCargo, true);
      // Only default slots remain after the first loop, and implants installed in them are
      // returned to cargo here.
      foreach (string woundSlotId in creatureData.WoundSlotMap.Keys.ToList<string>())
      {
        if (HasImplantsInstalled(creatureData, woundSlotId))
          RemoveAllImplants(creatureData, woundSlotId, activeCargo);
      }
      RestoreDefaultWoundSlots(mercenary);
      ConfigureImplicitEffects(creatureData);
      CreatureSystem.SetBareHandSlot(creatureData);
      creatureData.Inventory.RefreshEffectsVestBonus(creatureData.EffectsController);
    }

    public static void ConfigureImplicitEffects(CreatureData creatureData)
    {
      // Each slot's effects are rebuilt from scratch. Health and vest bonuses are left alone for a
      // dead creature.
      foreach (string woundSlotId in creatureData.WoundSlotMap.Keys)
        ApplyAllEffects(creatureData, woundSlotId);
      if (creatureData.Health.Dead)
        return;
      UpdateMaxHealth(creatureData);
      creatureData.Inventory.RefreshEffectsVestBonus(creatureData.EffectsController);
    }

    public static void ApplyAllEffects(CreatureData creatureData, string woundSlotId)
    {
      WoundSlotRecord record = Data.WoundSlots.GetRecord(woundSlotId, false);
      RemoveAllEffects(creatureData.EffectsController, woundSlotId);
      // One `ImplicitAugEffect` per slot acts as a container. Each sub-effect is added both to the
      // controller and to the container, so `RemoveAllEffects` can later undo the whole set
      // through that container.
      ImplicitAugEffect effect = new ImplicitAugEffect(woundSlotId, record.SlotType);
      creatureData.EffectsController.Add((BaseEffect) effect);
      // The slot's own bonuses and penalties are applied first, followed by those of each
      // installed implant whose record is found.
      ProcessImplicitEffects(record.ImplicitBonusEffects, effect, creatureData, true);
      ProcessImplicitEffects(record.ImplicitPenaltyEffects, effect, creatureData, false);
      ImplantSocketData implantSocketData;
      if (!creatureData.WoundSlotMap.TryGetValue(woundSlotId, out implantSocketData))
        return;
      foreach (string installedImplant in implantSocketData.InstalledImplants)
      {
        ImplantRecord simpleRecord = Data.Items.GetSimpleRecord<ImplantRecord>(installedImplant);
        if (simpleRecord != null)
        {
          ProcessImplicitEffects(simpleRecord.ImplicitBonusEffects, effect, creatureData, true);
          ProcessImplicitEffects(simpleRecord.ImplicitPenaltyEffects, effect, creatureData, false);
        }
      }
    }

    public static void RemoveAllAugmentations(Mercenary mercenary, ItemStorage activeCargo)
    {
      foreach (string selectedWoundSlotId in mercenary.CreatureData.AugmentationMap.Keys.ToList<string>())
        RemoveAugmentation(mercenary, selectedWoundSlotId, activeCargo, true);
      foreach (KeyValuePair<string, ImplantSocketData> keyValuePair in mercenary.CreatureData.WoundSlotMap)
        RemoveAllImplants(mercenary.CreatureData, keyValuePair.Key, activeCargo);
      RestoreDefaultWoundSlots(mercenary);
      ConfigureImplicitEffects(mercenary.CreatureData);
    }

    public static int GetInstalledImplantCount(CreatureData creatureData)
    {
      // Counts implants across all slots, so a creature with 2 implants in one slot and 1 in
      // another returns 3.
      return creatureData.WoundSlotMap.Sum<KeyValuePair<string, ImplantSocketData>>((Func<KeyValuePair<string, ImplantSocketData>, int>) (kvp => kvp.Value.InstalledImplants.Count));
    }

    public static int GetInstalledAugmentCount(CreatureData creatureData)
    {
      // Slots that carry an amputation wound are excluded. The count is taken per
      // `AugmentationMap` entry, so one augmentation covering two intact slots counts 2. The
      // pooled set is released before returning.
      HashSet<string> stringSet = CollectionPool<HashSet<string>, string>.Get();
      foreach (BaseEffect baseEffect in creatureData.EffectsController)
      {
        if (baseEffect is BodyPartWound bodyPartWound && bodyPartWound.IsAmputation)
          stringSet.Add(bodyPartWound.WoundSlotId);
      }
      int num = 0;
      foreach (KeyValuePair<string, string> augmentation in creatureData.AugmentationMap)
      {
        if (!stringSet.Contains(augmentation.Key) && !string.IsNullOrEmpty(augmentation.Value))
          ++num;
      }
      CollectionPool<HashSet<string>, string>.Release(stringSet);
      return num;
    }

    public static void RemoveAllEffects(EffectsController effectsController, string woundSlotId)
    {
      // Matches are collected first and removed after the loop, so the controller is not modified
      // while it is being enumerated.
      _implicitEffectsCache.Clear();
      foreach (BaseEffect effect in effectsController)
      {
        if (effect is ImplicitAugEffect implicitAugEffect && implicitAugEffect.WoundSlotId == woundSlotId)
        {
          implicitAugEffect.RemoveAllEffects(effectsController);
          _implicitEffectsCache.Add(implicitAugEffect);
        }
      }
      foreach (ImplicitAugEffect implicitEffects in _implicitEffectsCache)
        effectsController.Remove((BaseEffect) implicitEffects);
    }

    public static void RemoveBonusEffects(
      EffectsController effectsController,
      string woundSlotId)
    {
      // Only the bonus half of each matching container is dropped, and the penalties stay.
      // `ReapplyBonusEffects` restores the bonuses.
      foreach (BaseEffect effect in effectsController)
      {
        if (effect is ImplicitAugEffect implicitAugEffect && implicitAugEffect.WoundSlotId == woundSlotId)
          implicitAugEffect.RemoveBonusEffects();
      }
    }

    public static void ReapplyBonusEffects(CreatureData creatureData, string woundSlotId)
    {
      WoundSlotRecord record = Data.WoundSlots.GetRecord(woundSlotId, false);
      // Returns early when the slot has neither bonus effects of its own nor installed implants
      // that could supply some.
      if (record.ImplicitBonusEffects.Count == 0 && !HasImplantsInstalled(creatureData, woundSlotId))
        return;
      foreach (BaseEffect baseEffect in creatureData.EffectsController)
      {
        if (baseEffect is ImplicitAugEffect implicitAugEffect && implicitAugEffect.WoundSlotId == woundSlotId)
        {
          // A container that still holds bonuses is left alone, and the search stops there, so
          // bonuses are never added twice.
          if (implicitAugEffect.BonusEffects.Count > 0)
            break;
          ProcessImplicitEffects(record.ImplicitBonusEffects, implicitAugEffect, creatureData, true);
          ImplantSocketData implantSocketData;
          if (creatureData.WoundSlotMap.TryGetValue(woundSlotId, out implantSocketData))
          {
            foreach (string installedImplant in implantSocketData.InstalledImplants)
            {
              ImplantRecord simpleRecord = Data.Items.GetSimpleRecord<ImplantRecord>(installedImplant);
              if (simpleRecord != null)
                ProcessImplicitEffects(simpleRecord.ImplicitBonusEffects, implicitAugEffect, creatureData, true);
            }
          }
        }
      }
    }

    public static void RestoreDefaultWoundSlots(Mercenary mercenary)
    {
      MercenaryProfileRecord record = Data.MercenaryProfiles.GetRecord(mercenary.ProfileId);
      Dictionary<string, ImplantSocketData> woundSlotMap = mercenary.CreatureData.WoundSlotMap;
      // Adds a profile default slot, with its default socket count, only when no current slot
      // already has the same slot type. An augmented arm slot therefore keeps the natural arm slot
      // from returning.
      foreach (string woundSlot in record.WoundSlots)
      {
        WoundSlotRecord record1 = Data.WoundSlots.GetRecord(woundSlot);
        bool flag = false;
        foreach (KeyValuePair<string, ImplantSocketData> keyValuePair in woundSlotMap)
        {
          if (Data.WoundSlots.GetRecord(keyValuePair.Key).SlotType == record1.SlotType)
          {
            flag = true;
            break;
          }
        }
        if (!flag)
          mercenary.CreatureData.WoundSlotMap[woundSlot] = new ImplantSocketData()
          {
            TotalSockets = record1.ImplantSocketsDefault
          };
      }
    }

    public static void GetInstalledImplantsIds(
      CreatureData creatureData,
      string woundSlotId,
      List<string> installedImplantsIds)
    {
      // The caller's list is cleared first and left empty when the slot is missing.
      installedImplantsIds.Clear();
      ImplantSocketData implantSocketData;
      if (!creatureData.WoundSlotMap.TryGetValue(woundSlotId, out implantSocketData))
        return;
      installedImplantsIds.AddRange((IEnumerable<string>) implantSocketData.InstalledImplants);
    }

    public static int GetImplantSocketsCount(string woundSlotId, bool rnd)
    {
      WoundSlotRecord record = Data.WoundSlots.GetRecord(woundSlotId);
      // `Random.Range` with ints excludes its upper bound, so `+ 1` makes the maximum reachable. A
      // min of 1 and a max of 3 yields 1, 2 or 3.
      return !rnd ? record.ImplantSocketsDefault : UnityEngine.Random.Range(record.ImplantSocketsMin, record.ImplantSocketsMax + 1);
    }

    public static bool HasImplantsInstalled(CreatureData creatureData, string woundSlotId)
    {
      ImplantSocketData implantSocketData;
      return creatureData.WoundSlotMap.TryGetValue(woundSlotId, out implantSocketData) && implantSocketData.InstalledImplants.Count > 0;
    }

    public static bool HasConflictedSlots(CreatureData creatureData, AugmentationRecord record)
    {
      // True if any slot the augmentation would occupy is already augmented.
      return record.WoundSlotIds.Any<string>((Func<string, bool>) (slotId => creatureData.AugmentationMap.ContainsKey(slotId)));
    }

    public static bool ValidateHealthPenaltyThreshold(CreatureData creatureData)
    {
      // Adds up every `max_health` modifier from slot records and installed implants. For example,
      // with `BaseHealth` 100 and modifiers totalling -30, the fraction is 0.7, which must exceed
      // `MobAugSpawnMinHpPercent`.
      float maxHealthModifier = 0.0f;
      foreach (KeyValuePair<string, ImplantSocketData> woundSlot in creatureData.WoundSlotMap)
      {
        string key = woundSlot.Key;
        ImplantSocketData implantSocketData = woundSlot.Value;
        WoundSlotRecord record = Data.WoundSlots.GetRecord(key);
        if (record != null)
        {
          maxHealthModifier += WoundSystem.AccumulateEffectValues(record.ImplicitPenaltyEffects, "max_health");
          maxHealthModifier += WoundSystem.AccumulateEffectValues(record.ImplicitBonusEffects, "max_health");
        }
        foreach (string installedImplant in implantSocketData.InstalledImplants)
        {
          ImplantRecord simpleRecord = Data.Items.GetSimpleRecord<ImplantRecord>(installedImplant);
          if (simpleRecord != null)
          {
            maxHealthModifier += WoundSystem.AccumulateEffectValues(simpleRecord.ImplicitPenaltyEffects, "max_health");
            maxHealthModifier += WoundSystem.AccumulateEffectValues(simpleRecord.ImplicitBonusEffects, "max_health");
          }
        }
      }
      float healthFraction = (creatureData.BaseHealth + maxHealthModifier) / creatureData.BaseHealth;
      return healthFraction > Data.Global.MobAugSpawnMinHpPercent;
    }

    /// <summary>
    /// Applies an augmentation to a generated creature without spawning items. Replaced slots and
    /// any implants in them are dropped, and the socket counts are rolled within the record's
    /// inclusive range.
    /// </summary>
    public static bool TryApplyGeneratedAugmentation(CreatureData creatureData, string augId)
    {
      AugmentationRecord simpleRecord = Data.Items.GetSimpleRecord<AugmentationRecord>(augId);
      if (simpleRecord == null || HasConflictedSlots(creatureData, simpleRecord))
        return false;
      foreach (string woundSlotId in simpleRecord.WoundSlotIds)
      {
        WoundSlotRecord record = Data.WoundSlots.GetRecord(woundSlotId);
        foreach (string key in creatureData.WoundSlotMap.Keys.ToList<string>())
        {
          // Removes every existing slot of the same type, iterating over a copied key list so the
          // map can change safely during the loop.
          if (Data.WoundSlots.GetRecord(key).SlotType == record.SlotType)
            creatureData.WoundSlotMap.Remove(key);
        }
        creatureData.WoundSlotMap[woundSlotId] = new ImplantSocketData()
        {
          TotalSockets = UnityEngine.Random.Range(record.ImplantSocketsMin, record.ImplantSocketsMax + 1)
        };
        creatureData.AugmentationMap[woundSlotId] = augId;
      }
      return true;
    }

    /// <summary>
    /// The implant is placed only into a free socket of a matching slot with an accepted nature
    /// type. Unlike `Implant`, it never swaps out an existing implant and returns false when the
    /// slot is full.
    /// </summary>
    public static bool TryApplyGeneratedImplant(
      PerkFactory perkFactory,
      CreatureData creatureData,
      string implantId)
    {
      ImplantRecord simpleRecord = Data.Items.GetSimpleRecord<ImplantRecord>(implantId);
      if (simpleRecord == null)
        return false;
      string woundSlotBySlotType = WoundSystem.GetWoundSlotBySlotType(creatureData.WoundSlotMap, simpleRecord.SlotType);
      ImplantSocketData implantSocketData;
      if (string.IsNullOrEmpty(woundSlotBySlotType) || !creatureData.WoundSlotMap.TryGetValue(woundSlotBySlotType, out implantSocketData))
        return false;
      WoundSlotRecord record = Data.WoundSlots.GetRecord(woundSlotBySlotType);
      if (!simpleRecord.NatureTypes.Contains(record.NatureType) || !implantSocketData.HasEmptySocket())
        return false;
      implantSocketData.InstalledImplants.Add(implantId);
      if (simpleRecord.IsActive)
        AddActiveImplant(creatureData, simpleRecord.Id, perkFactory);
      return true;
    }

    private static void ProcessImplicitEffects(
      Dictionary<string, float> effects,
      ImplicitAugEffect implicitAugEffect,
      CreatureData creatureData,
      bool isBonus)
    {
      foreach (KeyValuePair<string, float> effect1 in effects)
      {
        string key = effect1.Key;
        float num = effect1.Value;
        if (key.StartsWith("resist_"))
          num = isBonus ? num * creatureData.AugResistBonusMult : Mathf.FloorToInt(num * creatureData.AugResistDebuffMult);
        WoundEffect woundEffect = Singleton<EffectFactory>.Instance.CreateWoundEffect(key, implicitAugEffect.WoundSlotId, implicitAugEffect.WoundSlotId, num);
        if (woundEffect != null)
        {
          // Effects that the factory cannot create for a key are skipped. Each created one is
          // registered in the controller and in the slot's container.
          woundEffect.FromAugment = true;
          creatureData.EffectsController.Add((BaseEffect) woundEffect);
          implicitAugEffect.AddSubEffect(woundEffect, isBonus);
        }
      }
    }

    private static void UpdateMaxHealth(CreatureData creatureData)
    {
      // The new max health is base health plus all max-health effect values plus the creature's
      // bonus, rounded. For example, 100 + (-15.4) + 5 = 89.6, which becomes 90.
      float num = creatureData.EffectsController.SumEffectsValue<WoundEffectMaxHealth>((Func<WoundEffectMaxHealth, float>) (w => w.MaxHealthPenalty));
      int maxHealthBonus = creatureData.GetMaxHealthBonus();
      creatureData.Health.Reinitialize(Mathf.RoundToInt(creatureData.BaseHealth + num + (float) maxHealthBonus));
    }

    private static void AddActiveImplant(CreatureData creatureData, string id, PerkFactory perkFactory)
    {
      // An active implant's perk record shares the implant's id. When no such perk exists, nothing
      // is added.
      PerkRecord record = Data.Perks.GetRecord(id);
      if (record == null)
        return;
      creatureData.ImplantActivesMap[id] = perkFactory.CreatePerk(record);
    }
  }
}
