/*
 * Holds the saved list of offered missions and the per-raid tracker that decides when a mission's
 * win condition is met. Missions keeps normal and reversed missions apart and looks one up by
 * station id. MissionWinCondition is set up by Init or InitEmpty and then receives game events
 * such as kills, defence or escort completion, destroyed obstacles and item checks. Most handlers
 * return early unless WinCondition matches. On success they set WinConditionsPassed and raise
 * ConditionsPassed. RecheckItemConditions uses the CanEvacuate and IsAllowed helpers to decide
 * whether an evacuation already in progress may continue. Mission stores one generated mission,
 * and PrizeByRatingRecord is a table row of prize ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MELLAFEN
{
    /// <summary>
    /// Missions on offer, split into a normal list and a reversed list, so one station can have an
    /// entry in each.
    /// </summary>
    [RegisterInState]
    public class Missions : IWrapTypeOnSave
    {
        [Save] public List<Mission> Values = new List<Mission>();
        [Save] public List<Mission> Reversed = new List<Mission>();
        
        /// <summary>
        /// Picks the list from the raid's IsReversedMission flag and the entry from its StationId.
        /// </summary>
        public Mission Get(RaidMetadata raidMetadata)
        {
            return Get(raidMetadata.StationId, raidMetadata.IsReversedMission);
        }

        /// <summary>
        /// Scans the chosen list in order and returns the first mission whose StationId equals
        /// stationId, using case-sensitive ordinal comparison, or null when there is none.
        /// </summary>
        public Mission Get(string stationId, bool reversed = false)
        {
            List<Mission> missions = reversed ? Reversed : Values;
            foreach (Mission mission in missions)
            {
                if (mission.StationId.Equals(stationId))
                {
                    return mission;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Progress toward a single mission win condition, plus the evacuation flags that
    /// RecheckItemConditions adjusts during a raid.
    /// </summary>
    public class MissionWinCondition
    {
        [Save]
        public WinCondition WinCondition;
        
        /// <summary>
        /// For KillMonster and KillObstacle, index 0 is the target id and index 1 is the required
        /// count as text. ItemInInventoryById uses the same layout with an item id. EscortVIP reads
        /// only index 0, a creature class id.
        /// </summary>
        [Save]
        public System.Collections.Generic.List<string> WinConditionParameters = new System.Collections.Generic.List<string>();
        
        /// <summary>
        /// Matching kills or destroyed obstacles counted so far. For item conditions it holds the
        /// most recent item total.
        /// </summary>
        [Save]
        public int Counter;
        
        /// <summary>
        /// Kills still needed per stage id. Kill-all conditions pass only when every value is
        /// exactly 0, so an empty dictionary passes on the first check. A value of -1, as
        /// ResetProcMissionParameters leaves it, is never decremented and blocks passing while it
        /// stays.
        /// </summary>
        [Save]
        public System.Collections.Generic.Dictionary<string, int> StageCounters = new System.Collections.Generic.Dictionary<string, int>();
        
        [Save]
        public bool WinConditionsPassed;
        
        [Save]
        public bool EvacuationInProgress;
        
        [Save]
        public bool EvacuationBlocked;
        
        [Save]
        public bool EvacuationByItem;
        
        [Save]
        public bool EvacuationFlee;

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check. The EscortVIP
        /// handlers also invoke it when the condition has not passed, to report a state change.
        /// </summary>
        public event Action ConditionsPassed = () => { };
        /// <summary>
        /// Copies the condition and its parameters from the record and resets all progress and
        /// evacuation flags. StageCounters is left empty.
        /// </summary>
        public void Init(StoryMissionRecord record)
        {
            WinCondition = record.WinCondition;
            WinConditionParameters.Clear();
            WinConditionParameters.AddRange(record.WinConditionParameters);
            StageCounters.Clear();
            WinConditionsPassed = false;
            EvacuationInProgress = false;
            EvacuationByItem = false;
            EvacuationFlee = false;
            EvacuationBlocked = false;
            Counter = 0;
        }

        public override string ToString()
        {
            string s = string.Format("WinCondition: {0} Counter: {1} WinConditionsPassed {2}", WinCondition, Counter, WinConditionsPassed);
            s += string.Format(" EvacuationInProgress {0} EvacuationByItem {1} EvacuationFlee {2}", EvacuationInProgress, EvacuationByItem, EvacuationFlee);

            // Parameters are joined with single spaces, so a parameter that contains a space is
            // indistinguishable in this output.
            s += " Parameters: " + string.Join(' ', WinConditionParameters);

            if (StageCounters.Count > 0)
            {
                s += " StageCounters:";
                foreach (var keyValuePair in StageCounters)
                {
                    s += $" {keyValuePair.Key} kills: {keyValuePair.Value} |";
                }
            }

            return s;
        }

        /// <summary>
        /// Unlike Init, this keeps WinCondition, its parameters and the StageCounters keys. It only
        /// clears flags and the counter and sets every stage to -1.
        /// </summary>
        public void ResetProcMissionParameters()
        {
            EvacuationInProgress = false;
            EvacuationByItem = false;
            EvacuationFlee = false;
            WinConditionsPassed = false;
            EvacuationBlocked = false;
            Counter = 0;
            
            // The keys are copied to a list so the loop does not enumerate the dictionary it is
            // writing to.
            var keys = StageCounters.Keys.ToList();
            foreach (string key in keys)
            {
                StageCounters[key] = -1;
            }
        }
        
        /// <summary>
        /// Custom is acted on by none of the Process or Check methods here. Among these methods,
        /// only SetWinConditionPassed can pass it.
        /// </summary>
        public void InitEmpty()
        {
            WinCondition = WinCondition.Custom;
            WinConditionParameters.Clear();
            StageCounters.Clear();
            WinConditionsPassed = false;
            EvacuationInProgress = false;
            EvacuationByItem = false;
            EvacuationFlee = false;
            EvacuationBlocked = false;
            Counter = 0;
        }

        /// <summary>
        /// Re-evaluates the stage counters without a new kill. It passes when every value is 0,
        /// which happens at once if no stages are tracked.
        /// </summary>
        public void CheckKillAllPercentWinCondition()
        {
            if (WinCondition != WinCondition.KillAllPercent && WinCondition != WinCondition.KillMonsterGroups)
            {
                return;
            }

            if (WinConditionsPassed)
            {
                return;
            }

            bool allKilled = true;
            foreach (KeyValuePair<string, int> stageCounter in StageCounters)
            {
                if (stageCounter.Value != 0)
                {
                    allKilled = false;
                }
            }

            if (allKilled)
            {
                WinConditionsPassed = true;
                ConditionsPassed();
            }
        }
        /// <summary>
        /// Dispatches one kill to whichever of the four kill-related conditions is active. Once the
        /// condition has passed, further kills are ignored.
        /// </summary>
        public void ProcessMonsterKilled(Creature monster, string stageCustomId)
        {
            if (WinCondition != WinCondition.KillMonster &&
                WinCondition != WinCondition.KillAllPercent &&
                WinCondition != WinCondition.KillMonsterGroups &&
                WinCondition != WinCondition.EscortVIP)
            {
                return;
            }

            if (WinConditionsPassed)
            {
                return;
            }
            
            if (WinCondition == WinCondition.KillMonster)
            {
                // Counts only non-event creatures whose MobClassId equals parameter 0. With
                // parameters of the target id and "3", the third matching kill makes Counter 3 and
                // passes. Parameter 1 is parsed with Convert.ToInt32 on every counted kill, so it
                // must exist and be numeric.
                if (WinConditionParameters.Count > 0 && !monster.CreatureData.IsEventCreature &&
                    WinConditionParameters[0].Equals(monster.CreatureData.MobClassId))
                {
                    Counter++;
                    int count = Convert.ToInt32(WinConditionParameters[1]);
                    if (Counter >= count)
                    {
                        WinConditionsPassed = true;
                        ConditionsPassed();
                    }
                }

                return;
            }

            if (WinCondition == WinCondition.KillAllPercent)
            {
                // Event creatures never count toward KillAllPercent.
                if (monster.CreatureData.IsEventCreature)
                {
                    return;
                }
                
                // A stage is decremented only if it is tracked and above zero. Kills from unknown
                // or already cleared stages change nothing, but the full check below still runs.
                if (StageCounters.ContainsKey(stageCustomId) && StageCounters[stageCustomId] > 0)
                {
                    StageCounters[stageCustomId]--;
                }

                // For example, with stages {A:1, B:0}, a kill in A brings A to 0, every value is
                // then 0, and the condition passes.
                bool allKilled = true;
                foreach (KeyValuePair<string, int> stageCounter in StageCounters)
                {
                    if (stageCounter.Value != 0)
                    {
                        allKilled = false;
                    }
                }

                if (allKilled)
                {
                    WinConditionsPassed = true;
                    ConditionsPassed();
                }

                return;
            }
            
            if (WinCondition == WinCondition.KillMonsterGroups)
            {
                // KillMonsterGroups counts only quest creatures, and event creatures are excluded
                // even when they are quest creatures.
                if (!monster.CreatureData.IsQuestCreature)
                {
                    return;
                }
                
                if (monster.CreatureData.IsEventCreature)
                {
                    return;
                }

                if (StageCounters.ContainsKey(stageCustomId) && StageCounters[stageCustomId] > 0)
                {
                    StageCounters[stageCustomId]--;
                }

                bool allKilled = true;
                foreach (KeyValuePair<string, int> stageCounter in StageCounters)
                {
                    if (stageCounter.Value != 0)
                    {
                        allKilled = false;
                    }
                }

                if (allKilled)
                {
                    WinConditionsPassed = true;
                    ConditionsPassed();
                }

                return;
            }

            if (WinCondition == WinCondition.EscortVIP)
            {
                // When the killed creature's MobClassId matches parameter 0, evacuation is marked
                // in progress and the pass flag is forced false. Listeners are notified without
                // the condition passing.
                if (monster.CreatureData.MobClassId != WinConditionParameters[0])
                {
                    return;
                }
                
                WinConditionsPassed = false;
                EvacuationInProgress = true;

                ConditionsPassed();
            }
        }

        /// <summary>
        /// Any of the three defence variants passes on the first call, and later calls do nothing.
        /// </summary>
        public void ProcessDefenceComplete()
        {
            if (WinCondition != WinCondition.Defense &&
                WinCondition != WinCondition.DefenseObstacles &&
                WinCondition != WinCondition.DefenseRitual)
            {
                return;
            }

            if (WinConditionsPassed)
            {
                return;
            }

            WinConditionsPassed = true;
            ConditionsPassed();
        }

        /// <summary>
        /// Escort completion is the only way this class passes an EscortVIP condition by itself.
        /// </summary>
        public void ProcessEscortComplete()
        {
            if (WinCondition != WinCondition.EscortVIP)
            {
                return;
            }

            if (WinConditionsPassed)
            {
                return;
            }
            
            WinConditionsPassed = true;
            ConditionsPassed();
        }

        /// <summary>
        /// Undoes the EvacuationInProgress flag that ProcessMonsterKilled sets for EscortVIP and
        /// notifies listeners. It does not pass the condition.
        /// </summary>
        public void ProcessVipRessurected()
        {
            if (WinCondition != WinCondition.EscortVIP)
            {
                return;
            }
            
            if (WinConditionsPassed) 
            {
                return;
            }
            
            EvacuationInProgress = false;
            
            ConditionsPassed();
        }

        /// <summary>
        /// Counts exactly like KillMonster, but matches obstacleName against parameter 0. Parameter
        /// 1 must be a numeric count.
        /// </summary>
        public void ProcessObstacleDestroyed(string obstacleName)
        {
            if (WinCondition != WinCondition.KillObstacle)
            {
                return;
            }

            if (WinConditionsPassed)
            {
                return;
            }

            if (WinConditionParameters.Count > 0 && WinConditionParameters[0].Equals(obstacleName))
            {
                Counter++;
                int count = Convert.ToInt32(WinConditionParameters[1]);
                if (Counter >= count)
                {
                    WinConditionsPassed = true;
                    ConditionsPassed();
                }
            }
        }

        /// <summary>
        /// Passes the item condition at most once and never revokes it; RecheckItemConditions does
        /// that. Counter is refreshed on every call, even after passing, so it always shows the
        /// current total.
        /// </summary>
        public void CheckItemConditions(Inventory inventory, MagnumProgression magnumSpaceship)
        {
            if (WinCondition != WinCondition.ItemInInventoryById)
            {
                return;
            }

            bool checkPass =
                CanEvacuateByMissionItem(magnumSpaceship, inventory, out int count);
            
            if (checkPass)
            {
                if (!WinConditionsPassed)
                {
                    WinConditionsPassed = true;
                    ConditionsPassed();
                }
            }

            Counter = count;
        }

        /// <summary>
        /// For other condition types it returns false and reports Counter unchanged. Otherwise it
        /// sums parameter 0's items from the inventory (skipped when ignoreInventory is set), the
        /// capsule storage and the shuttle cargo. For example, counts of 1, 2 and 0 against a
        /// required "3" give 3 and return true.
        /// </summary>
        public bool CanEvacuateByMissionItem(MagnumProgression magnumSpaceship, Inventory inventory, out int countOfItems,
            bool ignoreInventory = false)
        {
            if (WinCondition != WinCondition.ItemInInventoryById)
            {
                countOfItems = Counter;
                return false;
            }

            string idItem = WinConditionParameters[0];

            int playerInventoryCount = ignoreInventory ? 0 : inventory.GetSpecificItemCount(idItem);
            countOfItems = playerInventoryCount;

            // With no ship, only the inventory is counted, or nothing at all when ignoreInventory
            // is set.
            if (magnumSpaceship != null)
            {
                AutonomousCapsuleDepartment autonomousCapsuleDepartment =
                    magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
                ShuttleCargoDepartment shuttleCargoDepartment = magnumSpaceship.GetDepartment<ShuttleCargoDepartment>();

                countOfItems += autonomousCapsuleDepartment.CapsuleStorage.CountItems(idItem);
                countOfItems += shuttleCargoDepartment.ShuttleCargo.CountItems(idItem);
            }


            int count = Convert.ToInt32(WinConditionParameters[1]);

            if (countOfItems >= count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// After the difficulty and raid-type check, it returns true on the first evacuation item
        /// found. It first looks for item ids from Data.Global.AllowEvacuationItems in the
        /// inventory, capsule or shuttle. It then looks for any datadisk or skull flagged
        /// AllowEvacuation in every inventory container, the capsule and the shuttle. Here
        /// magnumSpaceship must be non-null.
        /// </summary>
        public bool CanEvacuateByItemChip(MagnumProgression magnumSpaceship, Inventory playerInventory,
            RaidMetadata raidMetadata, Difficulty difficulty)
        {
            if (!IsAllowedItemChipEvacuation(raidMetadata, difficulty))
            {
                return false;
            }

            AutonomousCapsuleDepartment autonomousCapsuleDepartment =
                magnumSpaceship.GetDepartment<AutonomousCapsuleDepartment>();
            ShuttleCargoDepartment shuttleCargoDepartment = magnumSpaceship.GetDepartment<ShuttleCargoDepartment>();

            foreach (string itemId in Data.Global.AllowEvacuationItems)
            {
                if (playerInventory.GetSpecificItemCount(itemId) > 0 ||
                    autonomousCapsuleDepartment.CapsuleStorage.ContainsItem(itemId) ||
                    shuttleCargoDepartment.ShuttleCargo.ContainsItem(itemId))
                {
                    return true;
                }
            }

            foreach (ItemStorage itemStorage in playerInventory.AllContainers)
            {
                foreach (BasePickupItem basePickupItem in itemStorage.Items)
                {
                    if (IsItemAllowEvacuation(basePickupItem))
                    {
                        return true;
                    }
                }
            }

            foreach (BasePickupItem basePickupItem in autonomousCapsuleDepartment.CapsuleStorage.Items)
            {
                if (IsItemAllowEvacuation(basePickupItem))
                {
                    return true;
                }
            }

            foreach (BasePickupItem basePickupItem in shuttleCargoDepartment.ShuttleCargo.Items)
            {
                if (IsItemAllowEvacuation(basePickupItem))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads and writes raidMetadata.WinCondition rather than this instance's fields.
        /// </summary>
        public void RecheckItemConditions(RaidMetadata raidMetadata, MagnumProgression magnumSpaceship,
            Inventory playerInventory, Difficulty difficulty)
        {
            //Check has mission item on magnum
            bool isMissionItemCondition = raidMetadata.WinCondition.WinCondition == WinCondition.ItemInInventoryById;
            
            // This is true when the condition is not item-based or the mission item is still held.
            // When the item is gone, the stored count is updated and the pass is revoked.
            bool hasMissionItemCondition =
                raidMetadata.WinCondition.CanEvacuateByMissionItem(magnumSpaceship, playerInventory,
                    out int count) || !isMissionItemCondition;
            if (!hasMissionItemCondition)
            {
                raidMetadata.WinCondition.Counter = count;
                raidMetadata.WinCondition.WinConditionsPassed = false;
            }

            bool hasEvacuationChip =
                raidMetadata.WinCondition.CanEvacuateByItemChip(magnumSpaceship, playerInventory, raidMetadata,
                    difficulty);

            // If the evacuation relied on an item that is no longer present, the item flag is
            // cleared. An evacuation in progress without a passed condition is then cancelled
            // outright.
            if (raidMetadata.WinCondition.EvacuationByItem && !hasEvacuationChip)
            {
                raidMetadata.WinCondition.EvacuationByItem = false;
                if (!raidMetadata.WinCondition.WinConditionsPassed && raidMetadata.WinCondition.EvacuationInProgress)
                {
                    raidMetadata.WinCondition.EvacuationInProgress = false;
                    return;
                }
            }

            // The non-short-circuit | evaluates all three terms. Because of &=, this line can only
            // stop an evacuation, never start one. For example, an evacuation with no mission
            // item, no chip and no flee rule ends here.
            raidMetadata.WinCondition.EvacuationInProgress &= hasMissionItemCondition | hasEvacuationChip |
                                                              IsAllowedFleeEvacuation(raidMetadata, difficulty);
        }

        /// <summary>
        /// An item allows evacuation only if it is a datadisk or a skull and its component has
        /// AllowEvacuation set.
        /// </summary>
        private bool IsItemAllowEvacuation(BasePickupItem item)
        {
            if (item.Is<DatadiskRecord>() && item.Comp<DatadiskComponent>().AllowEvacuation)
            {
                return true;
            }

            if (item.Is<SkullRecord>() && item.Comp<SkullComponent>().AllowEvacuation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Story missions never allow chip evacuation. Other raids allow it when the difficulty
        /// preset's rule is ByChip or CanFlee.
        /// </summary>
        public bool IsAllowedItemChipEvacuation(RaidMetadata raidMetadata, Difficulty difficulty)
        {
            if (raidMetadata.RaidType == RaidType.StoryMission)
            {
                return false;
            }

            EvacRules rules = difficulty.Preset.EvacRules;
            // CanFlee also allows chip evacuation, so the flee rule includes the chip rule.
            return rules == EvacRules.ByChip || rules == EvacRules.CanFlee;
        }

        /// <summary>
        /// Fleeing needs the CanFlee rule and is never allowed in story missions.
        /// </summary>
        public bool IsAllowedFleeEvacuation(RaidMetadata raidMetadata, Difficulty difficulty)
        {
            EvacRules rules = difficulty.Preset.EvacRules;
            return rules == EvacRules.CanFlee && !(raidMetadata.RaidType == RaidType.StoryMission);
        }

        /// <summary>
        /// A repeated true is ignored, so ConditionsPassed fires once per change from not passed to
        /// passed. Setting false clears the pass without notifying anyone.
        /// </summary>
        public void SetWinConditionPassed(bool value)
        {
            if (WinConditionsPassed && value == true)
            {
                return;
            }
            
            WinConditionsPassed = value;
            if (value)
            {
                ConditionsPassed();
            }
        }
    }


    /// <summary>
    /// Saved description of one generated mission: station, story and factions, timing, rewards and
    /// reputation changes, difficulty, its own win condition and the plans for generating its
    /// locations.
    /// </summary>
    public class Mission
    {
        /// <summary>
        /// Id of Station Model
        /// </summary>
        [Save]
        public string StationId = string.Empty;

        /// <summary>
        /// Id of Story
        /// </summary>
        [Save] public string StoryId = string.Empty;

        [Save] public string StagesNameId = string.Empty;

        [Save] public bool IsStoryMission;

        [Save] public string BeneficiaryFactionId = string.Empty;

        [Save] public string VictimFactionId = string.Empty;

        [Save] public string BramfaturaId = string.Empty;

        [Save] public System.DateTime CreationTime;

        [Save] public System.DateTime ExpireTime;

        [Save] public ProceduralMissionType ProcMissionType;

        [Save] public int ProcSubTypeVariant;
        
        [Save] public int ProcMissionNameIndex;

        public override string ToString()
        {
            // The hour figure is the mission's total lifetime, from creation to expiry, not the
            // time left. For example, created at noon and expiring two days later gives 48.
            return $"{StationId} {StoryId}, VictoryPoints {OriginalRewardPoints}, Expires in {(ExpireTime - CreationTime).TotalHours} hours";
        }

        [Save]
        public System.Collections.Generic.List<BasePickupItem> RewardItems =
            new System.Collections.Generic.List<BasePickupItem>();

        [Save]
        public float BeneficiaryReputationDelta;

        [Save]
        public float VictimReputationDelta;

        [Save]
        public int OriginalRewardPoints;

        [Save]
        public int RemainsRewardPoints;

        [Save]
        public int MissionDifficulty;

        [Save]
        public int MinTechLevel;

        [Save]
        public System.Collections.Generic.List<BasePickupItem> RewardItemsExample =
            new System.Collections.Generic.List<BasePickupItem>();

        /// <summary>
        /// Each mission owns its own tracker instance.
        /// </summary>
        [Save]
        public MissionWinCondition WinCondition = new MissionWinCondition();

        [Save]
        public System.Collections.Generic.Dictionary<string, DungeonGenerationPlan> LocationPlans =
            new System.Collections.Generic.Dictionary<string, DungeonGenerationPlan>();

        [Save]
        public GameWorldStructure WorldStructure;

        [Save] public bool IsBlocked;
    }

    /// <summary>
    /// Table row giving the prize point range and power multipliers for one procedural mission type
    /// at one difficulty rating.
    /// </summary>
    public class PrizeByRatingRecord
    {
        public ProceduralMissionType ProcMissionType { get; set; }
        public int DifficultyRating { get; set; }
        public int MinPrizePoints { get; set; }
        public int MaxPrizePoints { get; set; }
        public float PowerToPrizePointsMult { get; set; }
        public float PowerToMonsterPointsMult { get; set; }
    }
}
