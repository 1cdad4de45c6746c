/*
 * Runs the ship's upgrade projects for items, mercenary profiles and mercenary classes, from the
 * start of a development run to its completion and the game data it patches. StartDevelopment
 * prices the requested steps with GetPrices and pulls those items from cargo into the project's
 * CachedItems. It then sets FinishTime from GetDevelopmentTime. Update runs after the space
 * clock's update and calls ProjectFinished once that time has passed; CancelProject instead hands
 * the cached items back. A project's modified stats live in a cloned record stored under its
 * DevelopId plus "_custom", which the Inject methods build and CleanCustomRecords removes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public static class MagnumDevelopmentSystem
    {
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(MagnumProjects magnumProjects, SpaceTime time, Mercenaries mercenaries)
        {
            var projects = magnumProjects.Values;
            // Walks the list from the end so that RemoveAt on a finished project does not shift an
            // unvisited entry into the current index. A project whose FinishTime has passed is
            // completed, and it is dropped from the list if it still has zero completed
            // modifications afterwards.
            for (var i = projects.Count - 1; i >= 0; i--)
            {
                var project = projects[i];
                if (project.IsInDevelopment && project.FinishTime <= time.Time)
                {
                    ProjectFinished(project, mercenaries);
                    if (project.ModificationsCount == 0)
                    {
                        projects.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a development run where baseMods is the step the run counts from and endMods the
        /// step it reaches. Example: ModificationsCount 5, negativeSteps -2 and positiveSteps 3
        /// give baseMods 3 and endMods 6, so GetPrices charges for steps 4, 5 and 6. The project is
        /// added to projects only if it is not already there.
        /// </summary>
        public static void StartDevelopment(MagnumProgression magnumSpaceship, MagnumCargo magnumCargo, Mercenaries mercenaries, MagnumProjects projects, SpaceTime spaceTime,
            MagnumProject project, Dictionary<string, string> modifications, int positiveSteps, int negativeSteps)
        {
            project.IsInDevelopment = true;
            project.StartTime = spaceTime.Time;
            // CachedItems is reset before extraction so that it holds exactly the items taken for
            // this run, which CancelProject later returns to cargo.
            project.CachedItems.Clear();
            var baseMods = project.ModificationsCount + negativeSteps;
            var endMods = baseMods + positiveSteps;
            var itemsForUse = GetPrices(magnumSpaceship, project, baseMods, endMods);

            // Extract items
            project.UpcomingModifications.Clear();
            // The passed modifications replace the whole upcoming set; ProjectFinished later
            // copies this set into AppliedModifications.
            foreach (var mod in modifications)
            {
                project.UpcomingModifications.Add(mod.Key, mod.Value);
            }

            foreach (var item in itemsForUse)
            {
                // Each priced entry is taken from cargo and mercenaries through
                // ExtractItemsForUse, with its amount cast to short, and the extracted items are
                // collected in CachedItems.
                ItemInteractionSystem.ExtractItemsForUse(magnumCargo, mercenaries, item.Key, (short) item.Value, project.CachedItems);
            }

            // Update FinishTime
            var duration = 0;
            // Because baseMods minus negativeSteps equals ModificationsCount, this adds the time
            // for steps baseMods+1 up to the current count; in the example above that is steps 4
            // and 5.
            if (negativeSteps < 0)
            {
                duration += GetDevelopmentTime(magnumSpaceship, project, baseMods, baseMods - negativeSteps);
            }

            if (positiveSteps > 0)
            {
                duration += GetDevelopmentTime(magnumSpaceship, project, baseMods, baseMods + positiveSteps);
            }

            // The duration is a whole number of hours. If neither branch ran, FinishTime equals
            // StartTime and the next Update finishes the project.
            project.FinishTime = project.StartTime.AddHours(duration);

            if (!projects.Values.Contains(project))
            {
                projects.Values.Add(project);
            }
        }

        /// <summary>
        /// Rebuilds the _custom records. Each existing project is injected with its own
        /// modifications, and each produce-receipt output item or mercenary profile that has no
        /// project gets a fresh project injected. Profile ids ending in _boss or _custom are left
        /// out, which also keeps clones from being cloned again.
        /// </summary>
        public static void InjectProjectRecords(MagnumProjects projects)
        {
            var emptyResI = new List<string>(Data.ProduceReceipts.Count);
            var emptyResM = new List<string>(Data.MercenaryProfiles.Count);
            foreach (var receipt in Data.ProduceReceipts)
            {
                emptyResI.Add(receipt.OutputItem);
            }

            foreach (var record in Data.MercenaryProfiles.Records)
            {
                if (!record.Id.EndsWith("_boss") && !record.Id.EndsWith("_custom"))
                {
                    emptyResM.Add(record.Id);
                }
            }

            foreach (var project in projects.Values)
            {
                // An id is struck from both lists whatever the project's type; List.Remove drops
                // only the first match, so an item output by two receipts keeps one entry.
                emptyResI.Remove(project.DevelopId);
                emptyResM.Remove(project.DevelopId);
                InjectProjectRecord(project);
            }

            foreach (var listValue in emptyResI)
            {
                var projectType = GetItemProjectType(listValue);
                // Output items that are not a weapon or a wearable armor piece resolve to None and
                // get no custom record.
                if (projectType == MagnumProjectType.None)
                {
                    continue;
                }

                InjectItemRecord(new MagnumProject(projectType, listValue));
            }

            foreach (var listValue in emptyResM)
            {
                InjectMercenaryProfileRecord(new MagnumProject(MagnumProjectType.Mercenary, listValue));
            }
        }

        /// <summary>
        /// Dispatches on project type to the matching injector; any type outside the listed cases,
        /// such as None, injects nothing.
        /// </summary>
        public static void InjectProjectRecord(MagnumProject project)
        {
            switch (project.ProjectType)
            {
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Boots:
                case MagnumProjectType.Leggings:
                    InjectItemRecord(project);
                    break;
                case MagnumProjectType.Mercenary:
                    InjectMercenaryProfileRecord(project);
                    break;
                case MagnumProjectType.MercenaryClass:
                    InjectMercenaryClassRecord(project);
                    break;
            }
        }

        /// <summary>
        /// Classifies an item by the first sub-record of its composite record, in stored order,
        /// that is a weapon or an armor piece; weapons are split by IsMelee. Returns None when no
        /// sub-record matches.
        /// </summary>
        public static MagnumProjectType GetItemProjectType(string itemId)
        {
            var compositeRecord = Data.Items.GetRecord(itemId, true) as CompositeItemRecord;
            foreach (var itemRecord in compositeRecord.Records)
            {
                if (itemRecord is WeaponRecord weaponRecord)
                {
                    return weaponRecord.IsMelee ? MagnumProjectType.MeleeWeapon : MagnumProjectType.RangeWeapon;
                }

                if (itemRecord is ArmorRecord)
                {
                    return MagnumProjectType.Armor;
                }

                if (itemRecord is HelmetRecord)
                {
                    return MagnumProjectType.Helmet;
                }

                if (itemRecord is LeggingsRecord)
                {
                    return MagnumProjectType.Leggings;
                }

                if (itemRecord is BootsRecord)
                {
                    return MagnumProjectType.Boots;
                }
            }

            return MagnumProjectType.None;
        }

        /// <summary>
        /// Builds the item bill for steps startStep+1 through modsCount and returns an empty
        /// dictionary when that range is empty. Only weapon and armor-type projects get a cost
        /// reduction; mercenary types keep 0.
        /// </summary>
        public static Dictionary<string, int> GetPrices(MagnumProgression magnumSpaceship, MagnumProject project, int startStep, int modsCount)
        {
            //Total money required
            var itemsForUse = new Dictionary<string, int>();

            var reducingCost = 0;
            switch (project.ProjectType)
            {
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                    reducingCost = (int) magnumSpaceship.WeaponStationCostReduce;
                    break;
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Boots:
                case MagnumProjectType.Leggings:
                    reducingCost = (int) magnumSpaceship.ArmorStationUpgradeCostReduce;
                    break;
            }

            var itemsGradesReversed = new List<KeyValuePair<string, int>>(project.ItemsGrades);
            // Sorting ItemsGrades by value, highest first, lets the split below pay each step with
            // as many of the most valuable items as fit before it moves on to cheaper ones.
            itemsGradesReversed.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            for (var i = startStep + 1; i <= modsCount; i++)
            {
                //Continue recursive up to step
                var moneyForStep = project.ModifyStartPrice;
                // A step's price is ModifyStartPrice plus floor(1.05^k) for each k from 1 to i.
                // Example: ModifyStartPrice 10 and step 3 give 10 + 1 + 1 + 1 = 13, because 1.05^k
                // stays below 2 until k reaches 15.
                for (var k = 1; k <= i; k++)
                {
                    // Overflow check, considering the exponential growth of price.
                    var oldMoney = moneyForStep;
                    try
                    {
                        moneyForStep = checked(moneyForStep + Mathf.FloorToInt(Mathf.Pow(1.05f, k)));
                    }
                    catch (OverflowException)
                    {
                        // On overflow the last valid sum is kept and the remaining terms are
                        // skipped.
                        moneyForStep = oldMoney;
                        break;
                    }
                }

                // The reduction is added, so a negative value lowers the price, and the result is
                // kept at 1 or more.
                moneyForStep = Mathf.Max(moneyForStep + reducingCost, 1);

                foreach (var pair in itemsGradesReversed)
                {
                    var itemId = pair.Key;
                    var cost = pair.Value;
                    // Greedy split. Continuing the example with 13 and grades {a: 5, b: 1}, a gets
                    // 2 and b gets 3, and any remainder smaller than the last grade is dropped.
                    // Grades with a cost of 0 or less are skipped.
                    if (cost > 0)
                    {
                        var count = moneyForStep / cost;
                        itemsForUse.TryAdd(itemId, 0);
                        var val = itemsForUse[itemId];
                        var old = val;
                        try
                        {
                            // Counts accumulate across steps; if the sum would overflow, the item
                            // keeps its previous count for this step.
                            itemsForUse[itemId] = checked(val + count);
                        }
                        catch (OverflowException)
                        {
                            itemsForUse[itemId] = old;
                        }

                        moneyForStep -= count * cost;
                    }
                }
            }

            return itemsForUse;
        }

        /// <summary>
        /// Returns hours for steps startStep+1 through modsCount, using the same per-step shape as
        /// GetPrices but with ModifyStep as the base of the power and float arithmetic. Example:
        /// ModifyStartPrice 10, ModifyStep 2, reducingTime 0 and steps 1 to 2 give 12 for step 1,
        /// 10+2+4 = 16 for step 2, and 28 in total.
        /// </summary>
        public static int GetDevelopmentTime(MagnumProgression magnumSpaceship, MagnumProject project, int startStep, int modsCount)
        {
            var limiter = 0f;
            var reducingTime = 0;
            switch (project.ProjectType)
            {
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Boots:
                case MagnumProjectType.Leggings:
                    reducingTime = (int) magnumSpaceship.ArmorStationUpgradeSpeed;
                    break;
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                    reducingTime = (int) magnumSpaceship.WeaponStationUpgradeSpeed;
                    break;
                case MagnumProjectType.Mercenary:
                    reducingTime = (int) magnumSpaceship.GenomeEditorUpgradeSpeed;
                    break;
                case MagnumProjectType.MercenaryClass:
                    reducingTime = (int) magnumSpaceship.MemoryDefragUpgradeSpeed;
                    break;
            }

            for (var i = startStep + 1; i <= modsCount; i++)
            {
                float hoursForOneStep = project.ModifyStartPrice;
                for (var k = 1; k <= i; k++)
                {
                    hoursForOneStep += Mathf.FloorToInt(Mathf.Pow(project.ModifyStep, k));
                }

                // Each step is kept at one hour or more after the reduction is added. The rounded
                // total is also kept at 1 or more, so an empty range still returns 1.
                limiter += Mathf.Max(hoursForOneStep + reducingTime, 1f);
            }

            return Mathf.Max(Mathf.RoundToInt(limiter), 1);
        }

        /// <summary>
        /// Ends the current run without applying anything. Upcoming changes are dropped, and a
        /// project with no completed modifications leaves the list. Every item in CachedItems goes
        /// back through AddCargo before the cache is cleared, so a repeated cancel returns nothing.
        /// </summary>
        public static void CancelProject(SpaceTime spaceTime, MagnumProjects projects, MagnumCargo magnumCargo, MagnumProject project)
        {
            project.IsInDevelopment = false;
            project.UpcomingModificationsCount = 0;
            project.UpcomingModifications.Clear();
            if (project.ModificationsCount == 0) projects.Values.Remove(project);
            foreach (var item in project.CachedItems)
            {
                MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, item);
            }

            project.CachedItems.Clear();
        }

        /// <summary>
        /// Commits a finished run. The upcoming count is added to ModificationsCount, upcoming
        /// modifications overwrite any applied entry with the same key, and the merged set is
        /// applied to CustomRecord. The notification uses the item, spec or class name key of
        /// DevelopId, and mercenary projects also pass DevelopId to MercenarySystem.FlagToReClone.
        /// </summary>
        public static void ProjectFinished(MagnumProject project, Mercenaries mercenaries)
        {
            project.IsInDevelopment = false;
            project.ModificationsCount += project.UpcomingModificationsCount;
            project.UpcomingModificationsCount = 0;
            foreach (var modification in project.UpcomingModifications)
            {
                project.AppliedModifications[modification.Key] = modification.Value;
            }

            project.ApplyModifications(project.CustomRecord);
            project.UpcomingModifications.Clear();
            switch (project.ProjectType)
            {
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Boots:
                case MagnumProjectType.Leggings:
                    UI.Staff.NotificationPanel.AddProjectFinishedNotify("item." + project.DevelopId + ".name");
                    break;
                case MagnumProjectType.Mercenary:
                    MercenarySystem.FlagToReClone(mercenaries, project.DevelopId);
                    UI.Staff.NotificationPanel.AddProjectFinishedNotify("spec." + project.DevelopId + ".name");
                    break;
                case MagnumProjectType.MercenaryClass:
                    UI.Staff.NotificationPanel.AddProjectFinishedNotify("class." + project.DevelopId + ".name");
                    break;
            }
        }

        /// <summary>
        /// Removes the _custom record of each project; a null projects argument is ignored.
        /// </summary>
        public static void CleanCustomRecords(MagnumProjects projects)
        {
            if (projects == null) return;
            foreach (var project in projects.Values)
            {
                RemoveCustomRecord(project);
            }
        }

        private static void RemoveCustomRecord(MagnumProject project)
        {
            // Builds the same id that the injectors store their clones under.
            var id = project.DevelopId + "_custom";
            switch (project.ProjectType)
            {
                case MagnumProjectType.RangeWeapon:
                case MagnumProjectType.MeleeWeapon:
                case MagnumProjectType.Armor:
                case MagnumProjectType.Helmet:
                case MagnumProjectType.Boots:
                case MagnumProjectType.Leggings:
                    Data.Items.RemoveRecord(id);
                    //Not Mod dependent, so may not exist
                    Data.ItemTransformation.RemoveRecord(id);
                    break;
                case MagnumProjectType.Mercenary:
                    Data.MercenaryProfiles.RemoveRecord(id);
                    break;
                case MagnumProjectType.MercenaryClass:
                    Data.MercenaryClasses.RemoveRecord(id);
                    break;
            }
        }

        /// <summary>
        /// Creates the item's custom clone. The name and short description keys are copied to the
        /// new id, and any earlier clone and transformation under that id are removed first so the
        /// injection can be repeated. The base transformation record is cloned across when it
        /// exists, and each weapon or armor sub-record is cloned under the custom id and gets the
        /// project's modifications applied.
        /// </summary>
        public static void InjectItemRecord(MagnumProject project)
        {
            var destId = project.DevelopId + "_custom";

            // Name and description
            Localization.DuplicateKey("item." + project.DevelopId + ".name", "item." + destId + ".name");
            Localization.DuplicateKey("item." + project.DevelopId + ".shortdesc", "item." + destId + ".shortdesc");

            var compositeRecord = Data.Items.GetRecord(project.DevelopId, true) as CompositeItemRecord;

            Data.Items.RemoveRecord(destId);
            // may not exist, so very ok if returned value is null.
            Data.ItemTransformation.RemoveRecord(destId);
            var transformationRecord = Data.ItemTransformation.GetRecord(project.DevelopId, true);
            if(transformationRecord != null)
            {
                Data.ItemTransformation.AddRecord(destId, transformationRecord.Clone(destId));
            }
            foreach (var itemRecord in compositeRecord.Records)
            {
                switch (itemRecord)
                {
                    case WeaponRecord weaponRecord:
                    {
                        var record = weaponRecord.Clone(destId);
                        Data.Items.AddRecord(destId, record);
                        project.ApplyModifications(record);
                        break;
                    }

                    case ArmorRecord armorRecord:
                    {
                        var record = armorRecord.Clone(destId);
                        Data.Items.AddRecord(destId, record);
                        project.ApplyModifications(record);
                        break;
                    }

                    case HelmetRecord helmetRecord:
                    {
                        var record = helmetRecord.Clone(destId);
                        Data.Items.AddRecord(destId, record);
                        project.ApplyModifications(record);
                        break;
                    }

                    case LeggingsRecord leggingsRecord:
                    {
                        var record = leggingsRecord.Clone(destId);
                        Data.Items.AddRecord(destId, record);
                        project.ApplyModifications(record);
                        break;
                    }

                    case BootsRecord bootsRecord:
                    {
                        var record = bootsRecord.Clone(destId);
                        Data.Items.AddRecord(destId, record);
                        project.ApplyModifications(record);
                        break;
                        
                    }
                    //do not clone augmentation items, if they were not caused by weapon or armour

                    case AugmentationRecord augmentationRecord:
                        break;

                    // Any sub-record type not handled above stops the injection with
                    // NotImplementedException.
                    default:
                        throw new NotImplementedException($"Failed create project {project.DevelopId}. No clone method for additional records: {itemRecord.GetType()}.");
                }
            }
        }

        /// <summary>
        /// Clones a mercenary profile under the custom id and copies its spec and monster name
        /// keys. Any earlier clone is replaced, and the project's modifications are applied to the
        /// new clone.
        /// </summary>
        private static void InjectMercenaryProfileRecord(MagnumProject project)
        {
            var destId = project.DevelopId + "_custom";

            // Name and description
            Localization.DuplicateKey("spec." + project.DevelopId + ".name", "spec." + destId + ".name");
            Localization.DuplicateKey("monster." + project.DevelopId + ".name", "monster." + destId + ".name");

            var record = Data.MercenaryProfiles.GetRecord(project.DevelopId, true);
            var clone = record.Clone(destId);
            Data.MercenaryProfiles.RemoveRecord(destId);
            Data.MercenaryProfiles.AddRecord(destId, clone);
            project.ApplyModifications(clone);
        }

        /// <summary>
        /// Works like the profile injector but for mercenary classes, and copies no localization
        /// keys.
        /// </summary>
        private static void InjectMercenaryClassRecord(MagnumProject project)
        {
            var destId = project.DevelopId + "_custom";
            var record = Data.MercenaryClasses.GetRecord(project.DevelopId, true);
            var clone = record.Clone(destId);
            Data.MercenaryClasses.RemoveRecord(destId);
            Data.MercenaryClasses.AddRecord(destId, clone);
            project.ApplyModifications(clone);
        }
    }
}
