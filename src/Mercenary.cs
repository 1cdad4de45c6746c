/*
 * Holds one saved mercenary: name, profile, creature data, class id and a state with start and end
 * times. OnAfterLoad restores creature data that isn't saved, and SetMercClass swaps the perk set
 * and brings health, item durability and starvation back up. TriggerPerkLevelUp raises
 * OnPerkLevelUp for subscribers.
 */
using System;
using System.Collections.Generic;

namespace MELLAFEN
{
    public class Mercenary : IAfterLoad
    {
        [Save] public string AgentName = string.Empty;
        [Save] public string ProfileId = string.Empty;
        [Save] public CreatureData CreatureData;
        [Save] public string MercClassId = string.Empty;
        [Save] public MercenaryState State;
        /// <summary>
        /// DateTime.Now is local time at construction; a load replaces it with the saved value.
        /// </summary>
        [Save] public DateTime StateStartTime = DateTime.Now;
        [Save] public DateTime StateEndTime = DateTime.Now;
        [Save] public bool EnabledProgression = true;
        [Save] public bool IsDirty = true;

        /// <summary>
        /// Starts as an empty handler, so TriggerPerkLevelUp never invokes null. ClearDependencies
        /// resets it to one and so drops all subscribers.
        /// </summary>
        public event Action<PerkRecord> OnPerkLevelUp = (a) => { };

        /// <summary>
        /// Requires CreatureData to be non-null. The arm stump slot is filled only when it is
        /// empty, so a loaded item in it is kept.
        /// </summary>
        public void OnAfterLoad()
        {
            CreatureData.RefreshResists();
            CreatureSystem.SetBareHandSlot(CreatureData);
            if (CreatureData.Inventory.ArmStumpSlot.Empty)
            {
               CreatureSystem.SetArmStumpSlot(CreatureData);
            }
        }

        public void ClearDependencies()
        {
            CreatureData.ClearDependencies();
            OnPerkLevelUp = (a) => { };
        }

        /// <summary>
        /// Replaces all perks with the given list and counts those that are neither Ultimate nor
        /// Rank as UpgradePerksCount. For example, five perks with one Ultimate and one Rank give
        /// 3. Passives are then refreshed from the new perks before health, durability and
        /// starvation are restored.
        /// </summary>
        public void SetMercClass(string mercClassId, List<Perk> perks)
        {
            MercClassId = mercClassId;
            CreatureData.Perks.Clear();
            CreatureData.Perks.AddRange(perks);
            CreatureData.UpgradePerksCount = 0;
            foreach (var perk in CreatureData.Perks)
            {
                if(perk.PerkType != PerkType.Ultimate && perk.PerkType != PerkType.Rank)
                {
                    CreatureData.UpgradePerksCount++;
                }
            }
            PerkSystem.RefreshPerkPassives(CreatureData);
            
            CreatureData.Health.Restore(10000, false);
            foreach (var slot in CreatureData.Inventory.Slots)
            {
                ItemInteractionSystem.FixItemDurability(slot);
            }

            var starvation = CreatureData.Starvation;
            // Reinitializes starvation at its own MaxLevel.
            starvation.Reinitialize(starvation.MaxLevel);
        }

        public void TriggerPerkLevelUp(PerkRecord perkRecord)
        {
            OnPerkLevelUp(perkRecord);
        }
    }
}
