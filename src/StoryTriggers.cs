/*
 * Keeps saved story progress: which triggers have fired, which story missions are finished,
 * timestamps of timed events, and named float values. Pass, IsPassed and Remove manage the passed
 * triggers as a list that Pass keeps free of duplicates. Timed events record a start date once and
 * later report whether a number of days has passed. Faction power stamps are stored in FloatMap
 * under a key derived from the faction id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [RegisterInState]
    public class StoryTriggers : IWrapTypeOnSave
    {
        [Save]
        public Dictionary<string,DateTime> TimeEventMap = new Dictionary<string, DateTime>();
        
        [Save]
        public List<string> PassedTriggers = new List<string>();
        
        [Save]
        public List<string> FinishedStoryMissions = new List<string>();
        
        [Save]
        public Dictionary<string, float> FloatMap = new Dictionary<string, float>();

        /// <summary>
        /// Static and not marked for saving, so every instance shares this fixed map from a
        /// tutorial trigger id to its dialog tag.
        /// </summary>
        public static readonly Dictionary<string, string> TriggerIdToTag = new Dictionary<string, string>()
        {
            { "tutorial.pickup_dataidsk", "tutorial.pickup_dataidsk.dialog"},
            { "tutorial.receive_wound", "tutorial.receive_wound.dialog"},
            { "tutorial.receive_infection", "tutorial.receive_infection.dialog"},
            { "tutorial.zero_starvation", "tutorial.zero_starvation.dialog"},
            { "tutorial.no_ammo_in_weapon", "tutorial.no_ammo_in_weapon.dialog"},
            { "tutorial.broken_weapon", "tutorial.broken_weapon.dialog"},
            { "tutorial.broken_backpack", "tutorial.broken_backpack.dialog"},
            { "tutorial.mob_throw_grenade", "tutorial.mob_throw_grenade.dialog"},
            { "tutorial.eccolapse", "tutorial.ecolapse.dialog"},
            { "tutorial.peaceful_station", "tutorial.peaceful_station.dialog"},
            { "tutorial.item_production", "tutorial.item_production.dialog"},
            { "tutorial.first_death", "tutorial.first_death.dialog"},
            { "tutorial.toxic_paddle", "tutorial.toxic_paddle.dialog"},
            { "tutorial.jammer", "tutorial.jammer.dialog"},
            { "tutorial.magnumspaceship", "tutorial.magnumspaceship.dialog"},
            { "tutorial.weaponstation", "tutorial.weaponstation.dialog"},
            { "tutorial.armorstation", "tutorial.armorstation.dialog"},
            { "tutorial.memorydefrag", "tutorial.memorydefrag.dialog"},
            { "tutorial.starmap_with_tradeshuttle", "tutorial.starmap_with_tradeshuttle.dialog"},
            { "tutorial.genomeeditor", "tutorial.genomeeditor.dialog"},
            { "tutorial.trainingcenter", "tutorial.trainingcenter.dialog"},
            { "tutorial.all_mercs_down", "tutorial.all_mercs_down.dialog"},
            { "tutorial.bramfatura", "tutorial.bramfatura.dialog"},
        };

        /// <summary>
        /// Calling Pass again for the same id does nothing, so each id appears at most once when
        /// added this way.
        /// </summary>
        public void Pass(string triggerId)
        {
            if (IsPassed(triggerId))
                return;
            
            PassedTriggers.Add(triggerId);
        }

        public bool IsPassed(string triggerId)
        {
            return PassedTriggers.Contains(triggerId);
        }
        
        /// <summary>
        /// Matches on substrings, so "tutorial" is true once any id containing it has passed.
        /// IndexOf(string) compares using the current culture.
        /// </summary>
        public bool HasPassedTriggerContains(string str)
        {
            foreach(var trigger in PassedTriggers)
                if (trigger.IndexOf(str) != -1)
                    return true;
            return false;
        }

        /// <summary>
        /// Removes only the first match; a missing id is ignored.
        /// </summary>
        public void Remove(string triggerId)
        {
            PassedTriggers.Remove(triggerId);
        }
        
        public void TimeEventAdd(string timeEventId, DateTime dateTime)
        {
            // TryAdd keeps the first date, so adding again does not restart the timer; call
            // TimeEventRemove first to reset it.
            TimeEventMap.TryAdd(timeEventId, dateTime);
        }

        public void TimeEventRemove(string timeEventId)
        {
            TimeEventMap.Remove(timeEventId);
        }

        public bool HasTimeEventElapsed(string timeEventId, int days, DateTime dateTimeNow)
        {
            if (TimeEventMap.TryGetValue(timeEventId, out var eventStarted))
            {
                // Uses fractional days. Example: a start at noon on day 1 and now at noon on day 4
                // gives 3.0, which meets days=3. An id that was never added returns false.
                var daysElapsed = (dateTimeNow - eventStarted).TotalDays;
                return daysElapsed >= days;
            }

            return false;
        }

        public void AddFactionPowerStamp(string factionId, float power)
        {
            // Overwrites any earlier stamp for the faction; the key is the faction id followed by
            // "_power_stamp".
            FloatMap[factionId + "_power_stamp"] = power;
        }

        public float TakeFactionPowerStamp(string factionId)
        {
            // Returns 0 when no stamp exists, and reads without removing the entry.
            FloatMap.TryGetValue(factionId + "_power_stamp", out var power);
            return power;
        }
    }
}
