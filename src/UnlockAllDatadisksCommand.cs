/*
 * Console command that applies every datadisk found among the item records. Depending on the
 * unlock type it adds mercenaries (cloning each newly unlocked one), mercenary classes or
 * production items to the matching unlocked lists. Production unlocks also pull in a weapon's
 * default ammo or grenade, and every item of any armor set that contains the unlocked item. Each
 * addition checks for an existing entry first, so repeated runs add nothing new.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "unlockchips"
    })]
    public class UnlockAllDatadisksCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Unlock all datadisks.";
        }

        public string Execute(string[] tokens)
        {
            // Record types other than composite items, and composites whose datadisk lookup yields
            // null, are skipped.
            foreach (BasePickupItemRecord basePickupItemRecord in Data.Items.Records)
            {
                CompositeItemRecord compositeItemRecord = basePickupItemRecord as CompositeItemRecord;
                if (compositeItemRecord != null)
                {
                    DatadiskRecord record = compositeItemRecord.GetRecord<DatadiskRecord>();
                    if (record != null)
                    {
                        DatadiskUnlockType unlockType = record.UnlockType;
                        // The nested tests dispatch on unlock type: Mercenary goes to the last
                        // else, MercenaryClass to the inner else, ProductionItem to the innermost
                        // branch, and any other type is ignored.
                        if (unlockType != DatadiskUnlockType.Mercenary)
                        {
                            if (unlockType != DatadiskUnlockType.MercenaryClass)
                            {
                                if (unlockType == DatadiskUnlockType.ProductionItem)
                                {
                                    foreach (string unlockedProductionItem in record.UnlockIds)
                                    {
                                        // Only items not yet unlocked go through the follow-up
                                        // unlocks below, so an item already in the list does not
                                        // repeat its ammo or armor-set additions.
                                        if (this._magnumCargo.UnlockedProductionItems.IndexOf(unlockedProductionItem) == -1)
                                        {
                                            this._magnumCargo.UnlockedProductionItems.Add(unlockedProductionItem);
                                            // Each unlocked id is looked up as a weapon record;
                                            // when that lookup returns null, the ammo step is
                                            // skipped.
                                            WeaponRecord simpleRecord = Data.Items.GetSimpleRecord<WeaponRecord>(unlockedProductionItem, true);
                                            if (simpleRecord != null)
                                            {
                                                // Grenade launchers get their default grenade. Any
                                                // other weapon gets its default ammo only when it
                                                // names required ammo, so a weapon with empty
                                                // RequiredAmmo adds nothing.
                                                if (simpleRecord.WeaponClass == WeaponClass.GrenadeLauncher)
                                                {
                                                    if (this._magnumCargo.UnlockedProductionItems.IndexOf(simpleRecord.DefaultGrenadeId) == -1)
                                                    {
                                                        this._magnumCargo.UnlockedProductionItems.Add(simpleRecord.DefaultGrenadeId);
                                                    }
                                                }
                                                else if (!string.IsNullOrEmpty(simpleRecord.RequiredAmmo) && this._magnumCargo.UnlockedProductionItems.IndexOf(simpleRecord.DefaultAmmoId) == -1)
                                                {
                                                    this._magnumCargo.UnlockedProductionItems.Add(simpleRecord.DefaultAmmoId);
                                                }
                                            }
                                            // The id is also looked up as armor, helmet, leggings
                                            // and boots, and a non-null result for any one of them
                                            // starts the armor-set scan.
                                            ArmorRecord simpleRecord2 = Data.Items.GetSimpleRecord<ArmorRecord>(unlockedProductionItem, true);
                                            HelmetRecord simpleRecord3 = Data.Items.GetSimpleRecord<HelmetRecord>(unlockedProductionItem, true);
                                            LeggingsRecord simpleRecord4 = Data.Items.GetSimpleRecord<LeggingsRecord>(unlockedProductionItem, true);
                                            BootsRecord simpleRecord5 = Data.Items.GetSimpleRecord<BootsRecord>(unlockedProductionItem, true);
                                            if ((simpleRecord2 != null || simpleRecord3 != null || simpleRecord4 != null) || simpleRecord5 != null)
                                            {
                                                // Every armor set that lists this item has all its
                                                // items unlocked: for a set of helmet, armor and
                                                // boots, unlocking the helmet also unlocks the other
                                                // two.
                                                foreach (ArmorSetRecord armorSetRecord in Data.ArmorSets.Records)
                                                {
                                                    if (armorSetRecord.Items.Contains(unlockedProductionItem))
                                                    {
                                                        foreach (string item in armorSetRecord.Items)
                                                        {
                                                            // Set items may already be unlocked or may appear in
                                                            // more than one set, so each one is checked with
                                                            // Contains before it is added.
                                                            if (!this._magnumCargo.UnlockedProductionItems.Contains(item))
                                                            {
                                                                this._magnumCargo.UnlockedProductionItems.Add(item);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // MercenaryClass disks add their ids to the class list, the same
                                // work the unlockclasses command does.
                                foreach (string item2 in record.UnlockIds)
                                {
                                    if (this._mercenaries.UnlockedClasses.IndexOf(item2) == -1)
                                    {
                                        this._mercenaries.UnlockedClasses.Add(item2);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (string item3 in record.UnlockIds)
                            {
                                // CloneMercenary runs only for a mercenary id newly added here, so
                                // a mercenary that is already unlocked is not cloned again.
                                if (this._mercenaries.UnlockedMercenaries.IndexOf(item3) == -1)
                                {
                                    this._mercenaries.UnlockedMercenaries.Add(item3);
                                    // The injected space time, projects, mercenaries, difficulty
                                    // and perk factory are passed through to the clone call.
                                    MercenarySystem.CloneMercenary(this._spaceTime, this._magnumProjects, this._mercenaries, item3, false, this._difficulty, this._perkFactory, false);
                                }
                            }
                        }
                    }
                }
            }
            return "done!";
        }

        public static List<string> FetchAutocompleteOptions(string command, string[] tokens)
        {
            return null;
        }

        public static bool IsAvailable()
        {
            return true;
        }

        public static bool ShowInHelpAndAutocomplete()
        {
            return true;
        }

        [Inject(false)]
        private readonly PerkFactory _perkFactory;

        [Inject(false)]
        private readonly SpaceTime _spaceTime;

        [Inject(false)]
        private readonly Mercenaries _mercenaries;

        [Inject(false)]
        private readonly MagnumCargo _magnumCargo;

        [Inject(false)]
        private readonly MagnumProjects _magnumProjects;

        [Inject(false)]
        private readonly Difficulty _difficulty;
    }
}
