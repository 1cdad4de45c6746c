/*
 * Console command that walks every item record, picks composite records holding a datadisk whose
 * unlock type is MercenaryClass, and adds each id those datadisks unlock to the mercenaries'
 * unlocked class list. Ids already present are skipped, so a second run changes nothing.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand(new string[]
    {
        "unlockclasses"
    })]
    public class UnlockAllClassesCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Unlock all classes.";
        }

        public string Execute(string[] tokens)
        {
            foreach (BasePickupItemRecord basePickupItemRecord in Data.Items.Records)
            {
                // Records that are not CompositeItemRecord are skipped.
                CompositeItemRecord compositeItemRecord = basePickupItemRecord as CompositeItemRecord;
                if (compositeItemRecord != null)
                {
                    // Items for which this lookup yields null are skipped.
                    DatadiskRecord record = compositeItemRecord.GetRecord<DatadiskRecord>();
                    if (record != null)
                    {
                        DatadiskUnlockType unlockType = record.UnlockType;
                        // Other unlock types, which the unlockchips command handles, are ignored
                        // here.
                        if (unlockType == DatadiskUnlockType.MercenaryClass)
                        {
                            foreach (string item in record.UnlockIds)
                            {
                                // The IndexOf check keeps the class list free of duplicates even
                                // when several datadisks unlock the same class.
                                if (this._mercenaries.UnlockedClasses.IndexOf(item) == -1)
                                {
                                    this._mercenaries.UnlockedClasses.Add(item);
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
        private readonly SpaceTime _spaceTime;

        [Inject(false)]
        private readonly Mercenaries _mercenaries;

        [Inject(false)]
        private readonly MagnumCargo _magnumCargo;

        [Inject(false)]
        private readonly MagnumProjects _magnumProjects;
    }
}
