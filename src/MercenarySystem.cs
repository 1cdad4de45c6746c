/*
 * Manages player mercenaries between missions: it builds a mercenary's creature data from a
 * profile record, clones and re-clones them, trains and ranks their perks, restores them after a
 * mission and moves their gear into ship cargo. CloneMercenary is the central path. It picks the
 * profile or a custom project record, builds a perk list with the talent at index 0 and the rank
 * at index 1, and restores earlier perks according to difficulty. It then generates a fresh
 * mercenary and puts it in the old one's place in Mercenaries.Values. Update advances the timed
 * states on each space tick. The class keeps no state of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MELLAFEN
{
    public static class MercenarySystem
    {
        /// <summary>
        /// Alphabet for GenerateNewName: 26 lowercase letters and 10 digits, 36 characters in all.
        /// </summary>
        private static readonly string NAME_CHARACTERS = "abcdefghijklmnopqrstuvwxyz1234567890";

        /// <summary>
        /// Builds a mercenary whose stats come from the profile and whose perk list is the one
        /// passed in. The class id is stored as given, and CloneMercenary passes an empty string
        /// and sets the class afterwards.
        /// </summary>
        public static Mercenary GenerateMercenary(MercenaryProfileRecord profile, string mercClassId, List<Perk> perks)
        {
            var generated = new Mercenary
            {
                CreatureData = new CreatureData(),
                AgentName = GenerateNewName(),
                MercClassId = mercClassId,
                ProfileId = profile.Id
            };

            // The actor record is used here only to supply the gender.
            ActorRecord actor = Data.Actors.GetRecord(profile.ActorId);
            generated.CreatureData.ActorId = profile.ActorId;
            generated.CreatureData.BodyTypeId = string.Empty;
            generated.CreatureData.VoiceBank = profile.VoiceBank;
            generated.CreatureData.SkinIndex = profile.SkinIndex;
            // Null hair fields become empty strings, so later code never sees null here.
            generated.CreatureData.HairType = string.IsNullOrEmpty(profile.HairType) ? string.Empty : profile.HairType;
            generated.CreatureData.HairColorHex = string.IsNullOrEmpty(profile.HairColorHex) ? string.Empty : profile.HairColorHex;
            generated.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            generated.CreatureData.Gender = actor.Gender;
            generated.CreatureData.CreatureClass = profile.CreatureClass;
            // The health and resist objects are built from the profile's values. Immunity and
            // perks go into new lists, so later edits to this mercenary's lists do not change the
            // profile's or the caller's list.
            generated.CreatureData.Health = new HealthInfo(profile.Health);
            generated.CreatureData.Inventory = new Inventory(6, 1, 1, Inventory.BackpackMode.Normal, true);
            generated.CreatureData.EffectsController = new EffectsController();
            generated.CreatureData.ResistSheet = new ResistSheet(profile.ResistSheet);
            generated.CreatureData.Immunity = new List<string>(profile.Immunity);
            generated.CreatureData.Perks = new List<Perk>(perks);
            generated.CreatureData.WoundSlotMap = CreatureSystem.InitWoundSlots(profile.WoundSlots);
            generated.CreatureData.MeleeDamage = profile.MeleeDamage;
            generated.CreatureData.BaseHealth = profile.Health;
            generated.CreatureData.BaseLosLevel = profile.Los;
            generated.CreatureData.BaseDodge = profile.Dodge;
            generated.CreatureData.StarvationLimit = profile.StarvationLimit;
            generated.CreatureData.PainThresholdLimit = profile.PainThresholdLimit;
            // The pain threshold base starts equal to the profile's limit.
            generated.CreatureData.PainThresholdBase = profile.PainThresholdLimit;
            generated.CreatureData.PainThresholdRegen = profile.PainThresholdRegen;
            generated.CreatureData.BaseMeleeAccuracy = profile.MeleeAccuracy;
            generated.CreatureData.BaseRangeAccuracy = profile.RangeAccuracy;
            generated.CreatureData.ReceiveAmputationChance = profile.ReceiveAmputationChance;
            generated.CreatureData.ReceiveWoundChanceMult = profile.ReceiveWoundChanceMult;
            generated.CreatureData.AttackWoundChanceMult = profile.AttackWoundChanceMult;

            // These two effects are added after the fields above because they read the starvation
            // and pain values just copied. RestoreStateAfterMission re-adds the same pair after
            // clearing effects.
            generated.CreatureData.EffectsController.Add(new StarvationEffect(generated.CreatureData.StarvationLimit));
            generated.CreatureData.EffectsController.Add(new PainThreshold(generated.CreatureData.PainThresholdLimit, generated.CreatureData.PainThresholdRegen));

            // Counts every perk passed, including the talent and rank entries placed at the front
            // by the callers.
            generated.CreatureData.UpgradePerksCount = perks.Count;

            // Runs last because both calls read the finished creature data, including the perk
            // list.
            AugmentationSystem.ConfigureImplicitEffects(generated.CreatureData);
            PerkSystem.RefreshPerkPassives(generated.CreatureData);

            return generated;
        }

        /// <summary>
        /// Registered in the Space loop group to run after SpaceTimeSystem.Update, so
        /// spaceTime.Time has already advanced when the end times are checked.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(MagnumProgression magnumSpaceship, Mercenaries mercenaries, SpaceTime spaceTime, PerkFactory perkFactory)
        {
            foreach (Mercenary mercenary in mercenaries.Values)
            {
                switch (mercenary.State)
                {
                    // Cloning and Healing need nothing extra when they finish: a notification is
                    // posted and the mercenary goes back to None.
                    case MercenaryState.Cloning:
                    case MercenaryState.Healing:
                        if (mercenary.StateEndTime <= spaceTime.Time)
                        {
                            UI.Staff.NotificationPanel.AddMercFinishedActivityNotify(mercenary.ProfileId, mercenary.State);
                            mercenary.State = MercenaryState.None;
                        }
                        break;
                    case MercenaryState.Training:
                        if (mercenary.StateEndTime <= spaceTime.Time)
                        {
                            // The perk is chosen again at finish time rather than stored when
                            // training started, so it reflects the current training-center limit
                            // and perk grades.
                            Perk lastPerk = GetPerkForTraining(magnumSpaceship, mercenary);
                            if (lastPerk != null)
                            {
                                // The notification reads the next perk record before LevelUpPerk
                                // swaps the perk, because afterwards lastPerk is no longer in the
                                // list.
                                UI.Staff.NotificationPanel.AddMercenaryTrainedPerk(mercenary.ProfileId, Data.Perks.GetRecord(lastPerk.NextPerkId));
                                LevelUpPerk(mercenary, lastPerk, perkFactory);
                            }

                            // Training chains: if another perk is still below the limit, a new
                            // period starts at once from the current time. Otherwise the mercenary
                            // goes idle.
                            if (CanTrainMercenary(magnumSpaceship, mercenary))
                            {
                                TrainMercenary(spaceTime, mercenary);
                            }
                            else
                            {
                                mercenary.State = MercenaryState.None;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Seeds a new game with unlocked mercenaries and classes. The mercenaries are cloned
        /// instantly, so they start in state None.
        /// </summary>
        public static void FillStartMercsAndClasses(SpaceTime spaceTime, MagnumProjects magnumProjects, Difficulty difficulty, Mercenaries mercenaries, PerkFactory perkFactory)
        {
            var mercIds = new List<string>(Data.Global.StartMercenaries);
            // The count is rounded and clamped to between 1 and the fixed start list's size, even
            // when the random pool is used. For example, 2.6 with five start mercenaries gives 3.
            int mercCount = Mathf.Clamp(Mathf.RoundToInt(difficulty.Preset.StartingMercCount), 1, Data.Global.StartMercenaries.Count);

            if (difficulty.Preset.RndMercsAtStart)
            {
                // The random pool replaces the fixed list and leaves out profile ids ending in
                // _boss or _custom.
                mercIds = Data.MercenaryProfiles.Ids.Where(id => !id.EndsWith("_boss") && !id.EndsWith("_custom")).ToList();
                mercIds.Shuffle();
            }

            for (var i = 0; i < mercCount; i++)
            {
                var id = mercIds[i];
                // The id is unlocked before cloning, and cloneInstant is true, so no cloning wait
                // applies.
                mercenaries.UnlockedMercenaries.Add(id);
                CloneMercenary(spaceTime, magnumProjects, mercenaries, id, true, difficulty, perkFactory);
            }

            var mercClassIds = new List<string>(Data.Global.StartClasses);
            // Classes follow the same rule, clamped by the fixed StartClasses count. Classes are
            // only unlocked here and are not applied to anyone.
            int classCount = Mathf.Clamp(Mathf.RoundToInt(difficulty.Preset.StartingClassesCount), 1, Data.Global.StartClasses.Count);

            if (difficulty.Preset.RndClassesAtStart)
            {
                mercClassIds = Data.MercenaryClasses.Ids.Where(id => !id.EndsWith("_custom")).ToList();
                mercClassIds.Shuffle();
            }

            for (var i = 0; i < classCount; i++)
            {
                string mercClassId = mercClassIds[i];
                mercenaries.UnlockedClasses.Add(mercClassId);
            }
        }

        public static bool IsBossExist(Mercenaries mercenaries)
        {
            foreach (Mercenary mercenary in mercenaries.Values)
            {
                // A mercenary counts as the boss purely by a profile id ending in _boss.
                if (mercenary.ProfileId.EndsWith("_boss")) return true;
            }

            return false;
        }

        public static void DeleteBoss(Mercenaries mercenaries, MagnumCargo cargo, SpaceTime spaceTime)
        {
            // Takes the first profile id in the data table that ends in _boss, then looks up that
            // mercenary.
            string bossProfileId = Data.MercenaryProfiles.Ids.FirstOrDefault(id => id.EndsWith("_boss"));

            Mercenary boss = mercenaries.Get(bossProfileId);
            var bossIndex = mercenaries.Values.IndexOf(boss);

            // Gear goes to cargo before the entry is removed from the roster.
            DropAllEquipToCargo(boss, cargo, spaceTime);
            mercenaries.Values.RemoveAt(bossIndex);
        }

        /// <summary>
        /// Moves every equipped item except the bare-hands slot's, plus every item in the inventory
        /// storages, into the first ship cargo hold.
        /// </summary>
        public static void DropAllEquipToCargo(Mercenary merc, MagnumCargo cargo, SpaceTime spaceTime)
        {
            var equip = new List<BasePickupItem>();

            // drop all equip to floor from slots
            // add all equip to items to drop list
            merc.CreatureData.Inventory.InitializeItemsOnFloor();
            // Items are gathered first and moved afterwards, so no storage is changed while it is
            // being iterated.
            foreach (ItemStorage storage in merc.CreatureData.Inventory.Slots)
            {
                if (ReferenceEquals(storage, merc.CreatureData.Inventory.BareHandsSlot)) continue;

                BasePickupItem item = storage.First;
                if (item != null)
                {
                    equip.Add(item);
                }
            }

            // add all equip to items to drop list
            foreach (ItemStorage storage in merc.CreatureData.Inventory.Storages)
            {
                equip.AddRange(storage.Items);
            }

            // and at the end move all to cargo
            foreach (BasePickupItem item in equip)
            {
                // Each item is detached from its storage and marked unexamined before cargo
                // receives it.
                item.Storage.Remove(item);
                item.Storage = null;
                item.ExaminedItem = false;
                MagnumCargoSystem.AddCargo(cargo, spaceTime, item, cargo.ShipCargo[0]);
            }
        }

        public static bool CanBeReCloned(Mercenaries mercenaries, string profileId)
        {
            // Tries the plain profile id, then the _custom variant, so either form of a cloned
            // mercenary is found.
            Mercenary mercenary = mercenaries.Get(profileId) ?? mercenaries.Get(profileId + "_custom");
            // Re-cloning needs a flag from FlagToReClone and is refused while a clone is already
            // in progress.
            return mercenary != null && mercenary.State != MercenaryState.Cloning && mercenary.IsDirty;
        }

        public static void FlagToReClone(Mercenaries mercenaries, string profileId)
        {
            Mercenary mercenary = mercenaries.Get(profileId) ?? mercenaries.Get(profileId + "_custom");
            if (mercenary == null) return;

            // Only marks the mercenary. CanBeReCloned reads this flag, and CloneMercenary clears
            // it on the new copy.
            mercenary.IsDirty = true;
        }

        /// <summary>
        /// Removes the roster entry and the unlock. For a _custom id, the unlock removed is the
        /// base id with _custom stripped.
        /// </summary>
        public static void DeleteMercenary(Mercenaries mercenaries, string profileId)
        {
            Mercenary prevMerc = mercenaries.Get(profileId);
            var unlockedName = profileId;
            var mercToDeleteIndex = mercenaries.Values.IndexOf(prevMerc);
            if (profileId.Contains("_custom"))
            {
                unlockedName = profileId.Replace("_custom", string.Empty);
            }

            mercenaries.Values.RemoveAt(mercToDeleteIndex);
            mercenaries.UnlockedMercenaries.Remove(unlockedName);
        }

        /// <summary>
        /// Creates or replaces the mercenary for a profile. When a previous copy exists, rank,
        /// perks, class and ultimate perk are carried over according to difficulty and reClone.
        /// </summary>
        public static void CloneMercenary(SpaceTime time, MagnumProjects magnumProjects, Mercenaries mercenaries, string profileId, bool cloneInstant, Difficulty difficulty, PerkFactory perkFactory, bool reClone = false)
        {
            MercenaryProfileRecord profile = Data.MercenaryProfiles.GetRecord(profileId);
            var unlockedId = profileId;
            MagnumProject project = magnumProjects.Get(profileId);
            if (profileId.Contains("_custom"))
            {
                // unlockedId is the id without _custom. It serves as the fallback key for the
                // previous mercenary and for the ultimate skull map.
                unlockedId = profileId.Replace("_custom", string.Empty);
            }

            // A magnum project registered under this profile id replaces both the profile record
            // and the id with its custom record.
            if (project != null)
            {
                profile = project.CustomRecord as MercenaryProfileRecord;
                profileId = profile.Id;
            }

            // Index 0 holds the talent and index 1 holds the rank. TryRestoreRank overwrites index
            // 1, and RestoreSpecificPerks expects class perks to start at index 2.
            var perks = new List<Perk>
                {
                    perkFactory.CreatePerk(Data.Perks.GetRecord(profile.TalentPerkId)),
                    perkFactory.CreatePerk(Data.Perks.GetRecord("rank_0"))
                };

            // Looks the previous mercenary up by the resolved id first, then by the id without
            // _custom.
            Mercenary prevMerc = mercenaries.Get(profileId) ?? mercenaries.Get(unlockedId);
            if (prevMerc != null)
            {
                // The rank is restored before the other perks are appended, so the fixed front
                // positions stay in place.
                TryRestoreRank(prevMerc, perks, difficulty, reClone);
                TryRestorePerks(prevMerc, perks, magnumProjects, difficulty, perkFactory, reClone);
            }

            Mercenary generated = GenerateMercenary(profile, string.Empty, perks);
            // The id is set explicitly because GenerateMercenary took profile.Id, which can differ
            // from the resolved id after the project override.
            generated.ProfileId = profileId;
            generated.IsDirty = false;

            // The previous class is kept under the same condition TryRestorePerks uses: perks are
            // not lost on death, or this is a re-clone.
            if ((!difficulty.Preset.LosePerks || reClone) && prevMerc != null)
            {
                generated.SetMercClass(prevMerc.MercClassId, perks);
            }

            // The ultimate skull is found under the resolved id first, then under the base id.
            // When found, its perk is added to the new mercenary.
            if (!mercenaries.MercToUltimateSkulls.TryGetValue(profileId, out string skullId))
            {
                mercenaries.MercToUltimateSkulls.TryGetValue(unlockedId, out skullId);
            }

            if (!string.IsNullOrEmpty(skullId))
            {
                SkullRecord skull = Data.Items.GetSimpleRecord<SkullRecord>(skullId);
                PerkSystem.AddUltimatePerk(skull.PerkId, skull.Id, generated, perkFactory);
            }

            // Replacement happens before the state is set, so the roster already holds the new
            // object when its timers are written.
            ReplacePreviousMercenary(mercenaries, prevMerc, generated);
            SetMercenaryState(generated, time, cloneInstant);
        }

        /// <summary>
        /// Rebuilds the perk list for a class and hands it to SetMercClass. The order is talent,
        /// rank, the ultimate perk if one exists, then fresh copies of every perk the class lists.
        /// </summary>
        public static void ApplyClassForMercenary(MagnumProjects magnumProjects, Mercenary mercenary, string classId, PerkFactory perkFactory)
        {
            var perks = new List<Perk>();
            MercenaryClassRecord classRecord = Data.MercenaryClasses.GetRecord(classId);
            MercenaryProfileRecord profileRecord = Data.MercenaryProfiles.GetRecord(mercenary.ProfileId);
            // A project registered under the class id replaces the class record with its custom
            // record.
            MagnumProject project = magnumProjects.Get(classId);
            if (project != null)
            {
                classRecord = project.CustomRecord as MercenaryClassRecord;
            }

            // With no perks yet, a new talent and rank_0 are created. Otherwise the first two
            // entries are reused, which assumes they are the talent and the rank.
            if (mercenary.CreatureData.Perks.Count == 0)
            {
                perks.Add(perkFactory.CreatePerk(Data.Perks.GetRecord(profileRecord.TalentPerkId)));
                perks.Add(perkFactory.CreatePerk(Data.Perks.GetRecord("rank_0")));
            }
            else
            {
                perks.Add(mercenary.CreatureData.Perks[0]);
                perks.Add(mercenary.CreatureData.Perks[1]);
            }

            if (mercenary.CreatureData.HasUltimate)
            {
                perks.Add(mercenary.CreatureData.UltimatePerk);
            }

            // Class perks are always created fresh from their ids, so grades gained under the old
            // class are not carried over here.
            foreach (string perkId in classRecord.PerkIds)
            {
                Perk perk = perkFactory.CreatePerk(Data.Perks.GetRecord(perkId));
                perks.Add(perk);
            }

            mercenary.SetMercClass(classId, perks);
        }

        /// <summary>
        /// Re-clones every mercenary still marked InRaid, with the cloning wait, and applies the
        /// normal difficulty rules for lost rank and perks.
        /// </summary>
        public static void CloneMercenariesInRaid(SpaceTime spaceTime, MagnumProjects magnumProjects, Mercenaries mercenaries, Difficulty difficulty, PerkFactory perkFactory)
        {
            var mercenariesInRaid = new List<Mercenary>();
            // The list is collected first because CloneMercenary removes and inserts entries in
            // mercenaries.Values.
            foreach (Mercenary mercenary in mercenaries.Values)
            {
                if (mercenary.State == MercenaryState.InRaid)
                {
                    mercenariesInRaid.Add(mercenary);
                }
            }

            foreach (Mercenary merc in mercenariesInRaid)
            {
                CloneMercenary(spaceTime, magnumProjects, mercenaries, merc.ProfileId, false, difficulty, perkFactory);
            }
        }

        /// <summary>
        /// Training is possible exactly when GetPerkForTraining finds a perk.
        /// </summary>
        public static bool CanTrainMercenary(MagnumProgression magnumSpaceship, Mercenary mercenary)
        {
            return GetPerkForTraining(magnumSpaceship, mercenary) != null;
        }

        public static void TrainMercenary(SpaceTime spaceTime, Mercenary mercenary)
        {
            mercenary.State = MercenaryState.Training;
            mercenary.StateStartTime = spaceTime.Time;
            // The end time is the start time plus the global training hours. Update checks it
            // against spaceTime.Time.
            mercenary.StateEndTime = spaceTime.Time.AddHours(Data.Global.TrainingPerkInHours);
        }

        /// <summary>
        /// Has an effect only during training. The perk being trained is not advanced.
        /// </summary>
        public static void CancelTraining(Mercenary mercenary)
        {
            if (mercenary.State == MercenaryState.Training)
            {
                mercenary.State = MercenaryState.None;
            }
        }

        /// <summary>
        /// Scales a restore amount by one plus the satiety penalty and rounds it. For example,
        /// value 10 with penalty 0.2 gives 12.
        /// </summary>
        public static int GetStarvationRestoreValue(Mercenary mercenary, int value)
        {
            float penalty = mercenary.CreatureData.GetSatietyPenalty();
            return Mathf.RoundToInt(value * (1f + penalty));
        }

        /// <summary>
        /// Brings a mercenary back from a mission: it tries a rank-up, resets item and slot flags
        /// and effects, restores health, and sets a healing period based on injuries.
        /// </summary>
        public static void RestoreStateAfterMission(SpaceTime spaceTime, MagnumProgression magnumSpaceship, Mercenary mercenary, Difficulty difficulty, PerkFactory perkFactory, MagnumCargo magnumCargo)
        {
            LevelUpRank(magnumSpaceship, mercenary, perkFactory);

            // The item factory's durability multipliers are set from this mercenary before any
            // repair runs.
            ItemFactory.Instance.SetWeaponDurabilityMult(mercenary.CreatureData.WeaponDurabilityMult);
            ItemFactory.Instance.SetArmorDurabilityMult(mercenary.CreatureData.ArmorDurabilityMult);

            if (difficulty.Preset.EquipRepairAfterMission)
            {
                ItemInteractionSystem.RepairAllItems(mercenary);
            }

            UnlockAllItems(mercenary);
            UnblockAllSlots(mercenary);
            SetDefaultFireMode(mercenary);

            // Wounds and amputations are counted before the effects are cleared below, because the
            // healing time depends on them.
            var woundsCount = 0;
            var amputationsCount = 0;
            foreach (BaseEffect effect in mercenary.CreatureData.EffectsController)
            {
                if (effect is BodyPartWound wound)
                {
                    if (wound.IsAmputation) amputationsCount++;
                    else woundsCount++;
                }
            }

            RestoreDefaultWoundSlotsIfAmputated(mercenary, magnumCargo);
            mercenary.CreatureData.EffectsController.Clear();
            mercenary.CreatureData.EffectsController.Add(new StarvationEffect(mercenary.CreatureData.StarvationLimit));
            mercenary.CreatureData.EffectsController.Add(new PainThreshold(mercenary.CreatureData.PainThresholdLimit, mercenary.CreatureData.PainThresholdRegen));

            // isFull is read before the max-health reset and refill, because after the refill
            // health is always full.
            var isFull = mercenary.CreatureData.Health.IsFull;
            var record = Data.MercenaryProfiles.GetRecord(mercenary.ProfileId);
            // Passes the gap between the target max, which is profile health plus the perk bonus,
            // and the current max. For example, 100 + 10 - 80 = 30.
            mercenary.CreatureData.Health.IncreaseMaxHealth(record.Health + mercenary.CreatureData.PerksMaxHealth - mercenary.CreatureData.Health.MaxValue, false); // restore max health value
            mercenary.CreatureData.Health.Reinitialize(mercenary.CreatureData.Health.MaxValue);

            PerkSystem.RefreshPerkPassives(mercenary.CreatureData);
            AugmentationSystem.ConfigureImplicitEffects(mercenary.CreatureData);

            mercenary.CreatureData.MovementState = CreatureMovementState.Normal;
            mercenary.CreatureData.LookDirection = Direction.Down;

            // With W hours per wound and A hours per amputation, two wounds and one amputation
            // give 2W + A. A further block of hours is added if health was not full.
            var healingHours = Data.Global.RestoreMercWoundInHours * woundsCount + Data.Global.RestoreMercAmpInHours * amputationsCount;

            if (!isFull)
            {
                healingHours += Data.Global.RestoreMercHealthHours;
            }

            // With no injuries and full health the mercenary is ready at once. Otherwise it enters
            // Healing, and Update returns it to None.
            if (healingHours > 0)
            {
                mercenary.State = MercenaryState.Healing;
                mercenary.StateStartTime = spaceTime.Time;
                mercenary.StateEndTime = spaceTime.Time.AddHours(healingHours);
            }
            else
            {
                mercenary.State = MercenaryState.None;
            }

            // The Qmorph resist bonus is reset before resists are refreshed.
            mercenary.CreatureData.QmorphResistBonus = 0;
            mercenary.CreatureData.RefreshResists();
            CreatureSystem.SetBareHandSlot(mercenary.CreatureData);
            CreatureSystem.SetArmStumpSlot(mercenary.CreatureData);
        }

        /// <summary>
        /// For each amputated slot that is not one of the profile's own wound slots, it looks for a
        /// profile slot of the same slot type. Slots with no match are left alone.
        /// </summary>
        private static void RestoreDefaultWoundSlotsIfAmputated(Mercenary mercenary, MagnumCargo magnumCargo)
        {
            MercenaryProfileRecord profile = Data.MercenaryProfiles.GetRecord(mercenary.ProfileId);
            List<string> amputatedSlots = AmputationSystem.GetAmputatedSlots(mercenary.CreatureData.EffectsController);
            var augmentationIdsToRemove = new HashSet<string>();
            foreach (string slotId in amputatedSlots)
            {
                if (profile.WoundSlots.Contains(slotId)) continue;
                WoundSlotRecord record = Data.WoundSlots.GetRecord(slotId);
                var profileWoundSlotId = profile.WoundSlots.Find(defaultWoundId => Data.WoundSlots.GetRecord(defaultWoundId).SlotType == record.SlotType);
                if (string.IsNullOrEmpty(profileWoundSlotId)) continue;

                // If an augmentation sits on the slot, all wound slots of that augmentation are
                // queued for removal. Otherwise the slot id itself is queued.
                if (mercenary.CreatureData.AugmentationMap.TryGetValue(slotId, out string augmentationId))
                {
                    AugmentationRecord augmentationRecord = Data.Items.GetSimpleRecord<AugmentationRecord>(augmentationId);
                    foreach (var id in augmentationRecord.WoundSlotIds)
                        augmentationIdsToRemove.Add(id);
                }
                else
                {
                    augmentationIdsToRemove.Add(slotId);
                }
            }

            // The set removes duplicates when several amputated slots share one augmentation.
            // Removed parts go to the first ship cargo hold before the defaults are restored.
            foreach (var id in augmentationIdsToRemove)
            {
                AugmentationSystem.RemoveAugmentation(mercenary, id, magnumCargo.ShipCargo[0]);
            }

            AugmentationSystem.RestoreDefaultWoundSlots(mercenary);
        }

        /// <summary>
        /// Without the battle-experience department, experience is reset and no rank is gained. A
        /// mercenary that is still cloning is skipped.
        /// </summary>
        public static void LevelUpRank(MagnumProgression magnumSpaceship, Mercenary mercenary, PerkFactory perkFactory)
        {
            if (!magnumSpaceship.HasBattleExpCondDepartment)
            {
                mercenary.CreatureData.RankPerk.ResetExp();
                return;
            }

            if (mercenary.State == MercenaryState.Cloning) return;

            var rankLimit = (int)magnumSpaceship.BattleExpCondRankLimit;
            var perkIncreaser = (int)magnumSpaceship.BattleExpCondKillCountToUpgrade;
            // The requirement is the rank perk's MaxExp plus the ship's kill-count modifier, and
            // never less than 1. For example, MaxExp 10 with a modifier of -3 needs 7.
            var currentRankRequirement = Mathf.Max(mercenary.CreatureData.RankPerk.MaxExp + perkIncreaser, 1);

            // There is no rank-up while experience is below the requirement or when the rank perk
            // has no next grade.
            if (mercenary.CreatureData.RankPerk.CurrentExp < currentRankRequirement || string.IsNullOrEmpty(mercenary.CreatureData.RankPerk.NextPerkId))
            {
                return;
            }

            ParseHelper.GetGradeByPerkId(mercenary.CreatureData.RankPerk.PerkId, out int grade, out string name, out string postfix);
            // When the parsed grade equals the rank limit plus one, the rank stays where it is.
            if (grade == rankLimit + 1)
            {
                return;
            }

            LevelUpPerk(mercenary, mercenary.CreatureData.RankPerk, perkFactory);
        }

        /// <summary>
        /// Equips a phantom with new copies of the mercenary's equipped items, then gives each
        /// slotted weapon that needs ammo its default ammo.
        /// </summary>
        public static void CloneInventoryForPhantom(Mercenary mercenary, Monster phantom)
        {
            var itemIds = new List<string>();

            foreach (ItemStorage storage in mercenary.CreatureData.Inventory.Slots)
            {
                // Only the first item of each slot is copied, and the bare-hands and arm-stump
                // slots are skipped.
                if (storage.First != null && !ReferenceEquals(storage, mercenary.CreatureData.Inventory.BareHandsSlot) && !ReferenceEquals(storage, mercenary.CreatureData.Inventory.ArmStumpSlot))
                {
                    itemIds.Add(storage.First.Id);
                }
            }

            foreach (string itemId in itemIds)
            {
                BasePickupItem item = ItemFactory.Instance.CreateForInventory(itemId);
                phantom.AddItem(item);
            }

            foreach (ItemStorage storage in phantom.CreatureData.Inventory.Slots)
            {
                if (storage.Source == ItemStorageSource.WeaponSlot && !storage.Empty)
                {
                    BasePickupItem item = storage.First;
                    // The ammo record is taken from the weapon's default ammo composite item, and
                    // the stack size limit comes from it.
                    if (item.Comp<WeaponComponent>().RequireAmmo)
                    {
                        var weapon = item.Record<WeaponRecord>();
                        var ammoItemId = weapon.DefaultAmmoId;
                        var composite = Data.Items.GetRecord(ammoItemId) as CompositeItemRecord;
                        AmmoRecord ammo = composite.GetRecord<AmmoRecord>();

                        short maxSize = ItemFactory.Instance.GetMaxStackSize(ammo);
                        // The loop starts at exactly one maximum stack. For example, with a
                        // maximum of 30 the first pass sets a full stack and brings the count to
                        // 0, so each weapon gets one full stack.
                        short stackCount = maxSize;
                        while (stackCount > 0)
                        {
                            BasePickupItem ammoItem = ItemFactory.Instance.CreateForInventory(ammoItemId);
                            if (stackCount >= maxSize)
                            {
                                ammoItem.StackCount = ammoItem.MaxStack;
                                stackCount -= maxSize;
                            }
                            else
                            {
                                ammoItem.StackCount = stackCount;
                                stackCount = 0;
                            }

                            phantom.AddItem(ammoItem);
                        }
                    }
                }
            }

            // The special hand slots are rebuilt and the view refreshed after all items are in
            // place.
            CreatureSystem.SetBareHandSlot(phantom.CreatureData);
            CreatureSystem.SetArmStumpSlot(phantom.CreatureData);
            phantom.Creature3dView.RefreshItemsRender();
        }

        /// <summary>
        /// Replaces the perk with its next grade at the same index in Perks, so the perk must be in
        /// that list. Nothing happens when there is no next grade.
        /// </summary>
        public static void LevelUpPerk(Mercenary mercenary, Perk perk, PerkFactory perkFactory)
        {
            if (string.IsNullOrEmpty(perk.NextPerkId))
            {
                return;
            }

            var perkIndex = mercenary.CreatureData.Perks.IndexOf(perk);
            PerkRecord record = Data.Perks.GetRecord(perk.NextPerkId);
            mercenary.CreatureData.Perks[perkIndex] = perkFactory.CreatePerk(record);

            bool isFull = mercenary.CreatureData.Health.IsFull;
            PerkSystem.RefreshPerkPassives(mercenary.CreatureData);

            // If health was full before the passives were refreshed but the new grade raised the
            // maximum, health is refilled to the new maximum.
            if (isFull && !mercenary.CreatureData.Health.IsFull)
            {
                mercenary.CreatureData.Health.Reinitialize(mercenary.CreatureData.Health.MaxValue);
            }
        }

        /// <summary>
        /// Picks the non-talent, non-rank, non-ultimate perk with the lowest grade that is still
        /// below the training limit, which is capped at 4.
        /// </summary>
        public static Perk GetPerkForTraining(MagnumProgression magnumSpaceship, Mercenary mercenary)
        {
            float trainingLimitLevel = Mathf.Min(magnumSpaceship.TrainingCenterPerkLevelLimit, 4f);
            Perk perkToTrain = null;
            int minLevel = int.MaxValue;

            foreach (Perk perk in mercenary.CreatureData.Perks)
            {
                if (perk.PerkType == PerkType.Talent || perk.PerkType == PerkType.Rank || perk.PerkType == PerkType.Ultimate) continue;

                ParseHelper.GetGradeByPerkId(perk.PerkId, out int grade, out string name, out string postfix);
                // With a limit of 3, only grades 0 to 2 can be trained.
                if (grade >= trainingLimitLevel) continue;

                // Because the test is less than or equal, ties go to the later perk. For grades 1,
                // 2, 1 the third perk is chosen.
                if (grade <= minLevel)
                {
                    minLevel = grade;
                    perkToTrain = perk;
                }
            }

            return perkToTrain;
        }

        /// <summary>
        /// With FullDrop the method returns before doing anything, so this method moves no items.
        /// In the other modes, augmentations and implants go to cargo first, then items are
        /// unlocked and gathered.
        /// </summary>
        public static void DropOnDeathPenalty(Mercenary merc, MagnumCargo cargo, Difficulty difficulty, SpaceTime spaceTime)
        {
            if (difficulty.Preset.DropPenalty == DropPenalty.FullDrop) return;
            AugmentationSystem.RemoveAllAugmentationsAndImplants(merc, cargo.ShipCargo[0]);

            var equip = new List<BasePickupItem>();
            UnlockAllItems(merc);
            merc.CreatureData.Inventory.InitializeItemsOnFloor();
            switch (difficulty.Preset.DropPenalty)
            {
                // None collects equipped slot items and all storage contents, just as
                // DropAllEquipToCargo does.
                case DropPenalty.None:
                    // drop all equip to floor from slots
                    // add all equip to items to drop list
                    foreach (ItemStorage storage in merc.CreatureData.Inventory.Slots)
                    {
                        if (ReferenceEquals(storage, merc.CreatureData.Inventory.BareHandsSlot)) continue;

                        BasePickupItem item = storage.First;
                        if (item != null)
                        {
                            equip.Add(item);
                        }
                    }

                    // add all equip to items to drop list
                    foreach (ItemStorage storage in merc.CreatureData.Inventory.Storages)
                    {
                        equip.AddRange(storage.Items);
                    }

                    break;
                // Bag collects only the equipped slot items, excluding bare hands, and leaves the
                // storages alone.
                case DropPenalty.Bag:
                    // drop all backpack to floor
                    // add all equip to items to drop list
                    foreach (ItemStorage storage in merc.CreatureData.Inventory.Slots)
                    {
                        if (ReferenceEquals(storage, merc.CreatureData.Inventory.BareHandsSlot)) continue;

                        BasePickupItem item = storage.First;
                        if (item != null)
                        {
                            equip.Add(item);
                        }
                    }

                    break;
            }

            // and at the end move all to cargo
            foreach (BasePickupItem item in equip)
            {
                // Quest items are skipped, so they stay in their storage.
                if (item.Record<BasePickupItemRecord>() is TrashRecord trash && trash.SubType == TrashSubtype.QuestItem) continue; // do not drop quest items, just forget about them

                item.Storage.Remove(item);
                item.Storage = null;
                item.ExaminedItem = false;
                MagnumCargoSystem.AddCargo(cargo, spaceTime, item, cargo.ShipCargo[0]);
            }
        }

        /// <summary>
        /// Clears the lock counter on every stored item and on the first item of each non-empty
        /// slot.
        /// </summary>
        private static void UnlockAllItems(Mercenary mercenary)
        {
            foreach (ItemStorage storage in mercenary.CreatureData.Inventory.Storages)
            {
                foreach (BasePickupItem item in storage.Items)
                {
                    item.LockCounter = 0;
                }
            }

            foreach (ItemStorage storage in mercenary.CreatureData.Inventory.Slots)
            {
                if (!storage.Empty)
                {
                    storage.First.LockCounter = 0;
                }
            }
        }

        /// <summary>
        /// Resets every weapon, in storages and in slots, to the first fire mode in its record.
        /// </summary>
        public static void SetDefaultFireMode(Mercenary mercenary)
        {
            // set default firemodes
            foreach (ItemStorage storage in mercenary.CreatureData.Inventory.Storages)
            {
                foreach (BasePickupItem item in storage.Items)
                {
                    if (item.Is<WeaponRecord>())
                    {
                        WeaponRecord record = item.Record<WeaponRecord>();
                        item.Comp<WeaponComponent>().CurrentFireMode = Data.Firemodes.GetRecord(record.Firemodes[0]);
                    }
                }
            }

            foreach (ItemStorage storage in mercenary.CreatureData.Inventory.Slots)
            {
                foreach (BasePickupItem item in storage.Items)
                {
                    if (item.Is<WeaponRecord>())
                    {
                        WeaponRecord record = item.Record<WeaponRecord>();
                        item.Comp<WeaponComponent>().CurrentFireMode = Data.Firemodes.GetRecord(record.Firemodes[0]);
                    }
                }
            }
        }

        private static void UnblockAllSlots(Mercenary mercenary)
        {
            foreach (ItemStorage storage in mercenary.CreatureData.Inventory.Slots)
            {
                storage.IsBlocked = false;
            }
        }

        /// <summary>
        /// The previous rank perk object is carried over unless rank is lost on death and this is
        /// not a re-clone.
        /// </summary>
        private static void TryRestoreRank(Mercenary prevMerc, List<Perk> perks, Difficulty difficulty, bool reClone)
        {
            if (difficulty.Preset.LoseRank && !reClone) return;

            Perk prevRankPerk = prevMerc.CreatureData.Perks.FirstOrDefault(p => p.PerkType == PerkType.Rank);
            if (prevRankPerk != null)
            {
                // It takes index 1, replacing the rank_0 placeholder.
                perks[1] = prevRankPerk;
            }
        }

        private static void TryRestorePerks(Mercenary prevMerc, List<Perk> perks, MagnumProjects magnumProjects, Difficulty difficulty, PerkFactory perkFactory, bool reClone)
        {
            // Perks are kept under the same condition as the class: not lost on death, or a
            // re-clone.
            if (difficulty.Preset.LosePerks && !reClone) return;

            foreach (Perk prevPerk in prevMerc.CreatureData.Perks)
            {
                // Talent, rank and ultimate perks are skipped because they are rebuilt or restored
                // separately. All others are appended in their previous order, after index 1.
                switch (prevPerk.PerkType)
                {
                    case PerkType.Talent:
                    case PerkType.Rank:
                    case PerkType.Ultimate:
                        break;
                    default:
                        perks.Add(prevPerk);
                        break;
                }
            }

            RestoreSpecificPerks(prevMerc, perks, magnumProjects, perkFactory);
        }

        /// <summary>
        /// Realigns the restored perks with a custom class record, if the previous class came from
        /// a project.
        /// </summary>
        private static void RestoreSpecificPerks(Mercenary prevMerc, List<Perk> perks, MagnumProjects magnumProjects, PerkFactory perkFactory)
        {
            MagnumProject project = magnumProjects.Get(prevMerc.MercClassId);
            if (project == null) return;

            var record = project.CustomRecord as MercenaryClassRecord;

            // all custom classes perks should be added at indexes > 1 at this point
            for (var i = 0; i < record.PerkIds.Count; i++)
            {
                // Perk i of the class is compared with perks[i + 2], ignoring grades. On a match
                // the restored perk and its grade are kept; otherwise a fresh perk from the class
                // record takes its place.
                if (FormatHelper.ClearPerkGrades(record.PerkIds[i]) == FormatHelper.ClearPerkGrades(perks[i + 2].PerkId))
                {
                    continue;
                }

                perks.RemoveAt(i + 2);
                perks.Insert(i + 2, perkFactory.CreatePerk(Data.Perks.GetRecord(record.PerkIds[i])));
            }
        }

        /// <summary>
        /// A new mercenary is appended. A replacement goes in at the old index, so the roster order
        /// stays the same.
        /// </summary>
        private static void ReplacePreviousMercenary(Mercenaries mercenaries, Mercenary prevMerc, Mercenary generated)
        {
            if (prevMerc == null)
            {
                mercenaries.Values.Add(generated);
                return;
            }

            int prevMercIndex = mercenaries.Values.IndexOf(prevMerc);
            mercenaries.Values.RemoveAt(prevMercIndex);
            mercenaries.Values.Insert(prevMercIndex, generated);
        }

        private static void SetMercenaryState(Mercenary generated, SpaceTime time, bool cloneInstant)
        {
            // The end time is set even for instant clones, but Update only reads it in the Cloning
            // state.
            generated.State = cloneInstant ? MercenaryState.None : MercenaryState.Cloning;
            generated.StateEndTime = time.Time.AddHours(Data.Global.CloneMercDurationInHours);
            generated.StateStartTime = time.Time;
        }

        /// <summary>
        /// Builds a random name of the form letter or digit, digit, dash, letter or digit,
        /// three-digit number, such as k4-z512. The upper bounds of Random.Range are exclusive, so
        /// the first digit is 0 to 9 and the number is 100 to 999.
        /// </summary>
        public static string GenerateNewName()
        {
            char letter = NAME_CHARACTERS[Random.Range(0, NAME_CHARACTERS.Length)];
            int number = Random.Range(0, 10);
            char secondLetter = NAME_CHARACTERS[Random.Range(0, NAME_CHARACTERS.Length)];
            int secondNumber = Random.Range(100, 1000);
            return $"{letter}{number}-{secondLetter}{secondNumber}";
        }
    }
}
