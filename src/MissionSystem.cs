/*
 * Runs the mission lifecycle for the space layer. It creates story and procedural missions and
 * resolves expired procedural ones with a random roll weighted by the two factions' power. It also
 * settles the outcome of a finished raid, applying reputation, rewards, station capture and power
 * or tech shifts between factions. Missions sit in missions.Values, and procedural ones also get a
 * counterpart in missions.Reversed; RemoveMission matches both by station id, not by reference.
 * The power and tech helpers share one static station list, which each helper clears before it
 * fills the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MELLAFEN
{
    public static class MissionSystem
    {
        /// <summary>
        /// Does nothing unless the story record exists and names a non-empty locked scenario; only
        /// then does it start that scenario through the SpaceGameMode singleton. A mission whose
        /// StoryId has no story record falls through silently.
        /// </summary>
        public static void HandleBlockedMission(Mission mission)
        {
            StoryMissionRecord record = Data.StoryMissions.GetRecord(mission.StoryId);
            if (record != null && !string.IsNullOrEmpty(record.LockedSpaceScenarioId))
            {
                SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId(record.LockedSpaceScenarioId);
            }
        }

        /// <summary>
        /// Builds a story mission from its record and appends it to missions.Values. It posts no
        /// news and adds no reversed entry, unlike the procedural overload. The station is resolved
        /// from the record only to compare its space object with the player's position.
        /// </summary>
        public static Mission CreateMission(MissionFactory missionFactory, Missions missions,
            TravelMetadata travelMetadata, StoryMissionRecord missionRecord, Stations stations)
        {
            Station station = stations.Get(missionRecord.StationId);
            Mission mission = missionFactory.CreateStoryMission(missionRecord);
            missions.Values.Add(mission);
            // The HUD is refreshed only when all three conditions hold: the player is parked at
            // this station's space object, is not travelling, and the space HUD is currently
            // showing. A new mission at another station, or mid-travel, leaves the HUD alone.
            if (travelMetadata.CurrentSpaceObject.Equals(station.SpaceObjectId)
                && !travelMetadata.IsInTravel
                && UI.IsShowing<SpaceHudScreen>())
            {
                UI.Get<SpaceHudScreen>().RefreshUIOnArrival(travelMetadata.CurrentSpaceObject);
            }

            return mission;
        }

        /// <summary>
        /// Creates a procedural mission and announces its start. The news event carries beneficiary
        /// then victim faction ids and the station id, with the start news type taken from the
        /// mission type's record. The mission goes into Values and its reverse counterpart into
        /// Reversed.
        /// </summary>
        public static void CreateMission(MissionFactory missionFactory, Missions missions, News news,
            SpaceTime spaceTime, TravelMetadata travelMetadata, ProceduralMissionType missionType, Station station,
            Faction beneficiary, Faction victim)
        {
            Mission mission = missionFactory.CreateProceduralMission(missionType, station, beneficiary, victim);
            ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
            NewsEvent newsEvent = new NewsEvent();
            newsEvent.Factions.Add(beneficiary.Id);
            newsEvent.Factions.Add(victim.Id);
            newsEvent.Parameters.Add(station.Id);
            newsEvent.NewsType = procMissionRecord.NewsTypeStart;
            NewsSystem.AddNews(news, spaceTime, travelMetadata, newsEvent);
            missions.Values.Add(mission);
            // The reverse mission is found later by station id, so RemoveMission removes it
            // together with the main mission from the same station.
            missions.Reversed.Add(missionFactory.CreateProceduralReverseMission(mission));
            // Unlike the story overload, this refresh does not check whether the space HUD is
            // showing.
            if (travelMetadata.CurrentSpaceObject.Equals(station.SpaceObjectId) && !travelMetadata.IsInTravel)
            {
                UI.Get<SpaceHudScreen>().RefreshUIOnArrival(travelMetadata.CurrentSpaceObject);
            }
        }

        /// <summary>
        /// Follows the same path as the procedural overload with the type fixed to CEOElimination,
        /// but it adds no entry to missions.Reversed and it returns the mission to the caller.
        /// </summary>
        public static Mission CreateCEOEliminationMission(MissionFactory missionFactory, Missions missions, News news,
            SpaceTime spaceTime, TravelMetadata travelMetadata, Station station, Faction beneficiary, Faction victim)
        {
            Mission mission = missionFactory.CreateProceduralMission(ProceduralMissionType.CEOElimination, station,
                beneficiary, victim);
            ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
            NewsEvent newsEvent = new NewsEvent();
            newsEvent.Factions.Add(beneficiary.Id);
            newsEvent.Factions.Add(victim.Id);
            newsEvent.Parameters.Add(station.Id);
            newsEvent.NewsType = procMissionRecord.NewsTypeStart;
            NewsSystem.AddNews(news, spaceTime, travelMetadata, newsEvent);
            missions.Values.Add(mission);
            if (travelMetadata.CurrentSpaceObject.Equals(station.SpaceObjectId) && !travelMetadata.IsInTravel)
            {
                UI.Get<SpaceHudScreen>().RefreshUIOnArrival(travelMetadata.CurrentSpaceObject);
            }

            return mission;
        }

        /// <summary>
        /// The attribute schedules this after SpaceTimeSystem.Update in the space loop, so expiry
        /// is checked against the clock as already advanced this frame.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "SpaceTimeSystem.Update")]
        public static void Update(Missions missions, Stations stations, News news, SpaceTime spaceTime,
            PopulationDebugData populationDebugData, TravelMetadata travelMetadata, Factions factions,
            ItemsPrices itemsPrices, MagnumProgression magnumProgression, Difficulty difficulty)
        {
            // Walks backwards because RemoveMission shrinks the list during the loop. Entries
            // above the current index have already been visited, so removals do not cause an
            // unvisited mission to be skipped. The Count check stops the loop once the list is
            // empty.
            for (int index = missions.Values.Count - 1; index >= 0; --index)
            {
                if (missions.Values.Count == 0)
                {
                    break;
                }

                Mission mission = missions.Values[index];
                // A mission expires when ExpireTime is at or before the current time. Equality
                // counts as expired, and every later mission is skipped until its time comes.
                if (!(mission.ExpireTime <= spaceTime.Time))
                {
                    continue;
                }

                // Expired story missions are removed quietly, with no roll, news or faction
                // effects.
                if (mission.IsStoryMission)
                {
                    RemoveMission(missions, mission.StationId);
                    continue;
                }

                Station station = stations.Get(mission.StationId);
                Faction beneficiary = factions.Get(mission.BeneficiaryFactionId);
                Faction victim = factions.Get(mission.VictimFactionId);
                // power is the beneficiary's share of the combined power, for example 30 against
                // 10 gives 0.75. When both are zero the share falls back to 0.5 instead of
                // dividing by zero.
                float powers = beneficiary.Power + victim.Power;
                float power = powers > 0 ? beneficiary.Power / powers : 0.5f;
                // The share is shaped by 0.5p + p², clamped to [0,1], and then mapped into [0.05,
                // 0.95] of the station's CaptureChance. For p = 0.75: 0.375 + 0.5625 = 0.9375,
                // then 0.05 + 0.9 × 0.9375 = 0.89375, and with CaptureChance 0.8 the chance is
                // about 0.715. For p = 0.5 the factor is exactly 0.5. The clamp starts to bite at
                // p ≈ 0.78.
                float chance = station.Record.CaptureChance *
                               (0.05f + 0.9f *
                                   Mathf.Clamp(0.5f * power + Mathf.Pow(power, 2f), 0f, 1f));
                // A roll strictly below chance wins, so a chance of 0 never wins.
                bool won = UnityEngine.Random.Range(0f, 1f) < chance;
                NewsEvent newsEvent = new NewsEvent();
                newsEvent.Factions.Add(beneficiary.Id);
                newsEvent.Factions.Add(victim.Id);
                newsEvent.Parameters.Add(station.Id);
                // A win applies the success effects and the good ending news. A loss applies the
                // failure effects, which may hand the station to the victim, and then refreshes
                // the HUD if the player is parked at that station.
                if (won)
                {
                    ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
                    newsEvent.NewsType = procMissionRecord.NewsTypeEndGood;
                    ProcessMissionSuccessActions(stations, spaceTime, populationDebugData, travelMetadata, factions,
                        itemsPrices, magnumProgression, difficulty, mission);
                }
                else
                {
                    ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
                    newsEvent.NewsType = procMissionRecord.NewsTypeEndFail;
                    ProcessMissionFailureActions(stations, spaceTime, travelMetadata, factions, mission);
                    if (travelMetadata.CurrentSpaceObject.Equals(station.SpaceObjectId) && !travelMetadata.IsInTravel)
                    {
                        UI.Get<SpaceHudScreen>().RefreshUIOnArrival(travelMetadata.CurrentSpaceObject);
                    }
                }

                // News is posted after the effects are applied, whichever way the roll went.
                NewsSystem.AddNews(news, spaceTime, travelMetadata, newsEvent);

                // Removal is by station id, so the first entry in each list with this mission's
                // StationId is removed.
                RemoveMission(missions, mission.StationId);
            }
        }

        /// <summary>
        /// Removes at most one entry from Values and at most one from Reversed: in each list, the
        /// first whose StationId matches. If a list has no match it is left unchanged. The early
        /// return only ends the second loop.
        /// </summary>
        public static void RemoveMission(Missions missions, string stationId)
        {
            for (int i = 0; i < missions.Values.Count; i++)
            {
                if (missions.Values[i].StationId == stationId)
                {
                    missions.Values.RemoveAt(i);
                    break;
                }
            }

            for (int i = 0; i < missions.Reversed.Count; i++)
            {
                if (missions.Reversed[i].StationId == stationId)
                {
                    missions.Reversed.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// An item counts as a quest item in two cases. Its simple record may be a trash record of
        /// the QuestItem subtype. Otherwise, the current raid's win condition may be
        /// ItemInInventoryById with the item as the first parameter. That second case reads
        /// parameter 0, so the condition must carry at least one parameter.
        /// </summary>
        public static bool IsQuestItem(RaidMetadata raidMetadata, string itemId)
        {
            TrashRecord simpleRecord = Data.Items.GetSimpleRecord<TrashRecord>(itemId);
            if (simpleRecord != null && simpleRecord.SubType == TrashSubtype.QuestItem)
            {
                return true;
            }

            return raidMetadata.WinCondition.WinCondition == WinCondition.ItemInInventoryById &&
                   raidMetadata.WinCondition.WinConditionParameters[0].Equals(itemId);
        }

        /// <summary>
        /// A KillMonster target matches by mob class id against the first parameter, and event
        /// creatures never count. For KillMonsterGroups and EscortVIP, the creature's own quest
        /// flag decides. Every other win condition yields false.
        /// </summary>
        public static bool IsQuestMonster(RaidMetadata raidMetadata, Monster monster)
        {
            switch (raidMetadata.WinCondition.WinCondition)
            {
                case WinCondition.KillMonster:
                    return !monster.CreatureData.IsEventCreature && raidMetadata.WinCondition.WinConditionParameters[0].Equals(monster.CreatureData.MobClassId);
                case WinCondition.KillMonsterGroups:
                case WinCondition.EscortVIP:
                    return monster.CreatureData.IsQuestCreature;
            }

            return false;
        }

        /// <summary>
        /// Settles a raid once the dungeon ends, branching on the finish reason. LeaveStation only
        /// restores the mercenary and adds station-visit time. MissionFinished handles success or
        /// evacuation and shows the briefing. Any other reason is handled as a death. The win
        /// condition is always replaced with an empty one at the end. The local functions below
        /// capture this method's parameters.
        /// </summary>
        public static void ProcessFinishedDungeonData(
            Missions missions,
            Stations stations,
            Mercenaries mercenaries,
            MagnumCargo magnumCargo,
            MagnumProgression magnumSpaceship,
            MagnumProjects magnumProjects,
            StoryTriggers storyTriggers,
            SpaceTime spaceTime,
            PopulationDebugData populationDebugData,
            TravelMetadata travelMetadata,
            RaidMetadata raidMetadata,
            Statistics statistics,
            Factions factions,
            ItemsPrices itemsPrices,
            News news,
            FactionCachedData factionCachedData,
            DungeonFinishedData finishedData,
            Difficulty difficulty,
            PerkFactory perkFactory,
            SpaceObjects spaceObjects,
            OrbitRing[] rings,
            Spaceship spaceship
            )
        {
            Mercenary merc = mercenaries.MercenaryInRaid;
            Mission finishedMission = null;
            FactionStatsSnapshot beneficiarySnapshot = default;
            FactionStatsSnapshot victimSnapshot = default;
            mercenaries.MutatedQuasimorph = null;
            // True only when the mission finished, its win conditions passed, and the condition
            // was item delivery. Its negation goes to ReturnShuttleItems, so every other outcome
            // passes true there.
            bool wonMission = finishedData.Reason == GameFinishedReason.MissionFinished &&
                              raidMetadata.WinCondition.WinConditionsPassed &&
                              raidMetadata.WinCondition.WinCondition == WinCondition.ItemInInventoryById;
            // Shuttle items are returned before branching, so this runs for every finish reason.
            MagnumCargoSystem.ReturnShuttleItems(magnumSpaceship, magnumCargo, raidMetadata, spaceTime, difficulty,
                !wonMission);
            if (finishedData.Reason == GameFinishedReason.LeaveStation)
            {
                MercenarySystem.RestoreStateAfterMission(spaceTime, magnumSpaceship, merc, difficulty, perkFactory, magnumCargo);
                UI.Chain<AfterRaidScreen>().Invoke(v => v.Configure(merc)).HideAll().Show();
                AddMissionTime(spaceTime, rings, Data.Global.StationVisitAddTimeHours);
            }
            else if (finishedData.Reason == GameFinishedReason.MissionFinished)
            {
                // Time is added before the mission lookup. Inside Bramfatura, AddMissionTime does
                // nothing.
                AddMissionTime(spaceTime, rings, Data.Global.MissionAddTimeHours);
                // finishedMission is assigned only in this branch. The evacuation path below and
                // the Bramfatura check at the end both rely on that.
                finishedMission = missions.Get(raidMetadata);
                if (raidMetadata.WinCondition.WinConditionsPassed)
                {
                    // The stat deltas shown on the briefing are computed as after-minus-before
                    // around three steps, in this order: player completion, story handling and the
                    // faction parameter refresh. For example, a reputation of 10 before and 25
                    // after gives a delta of 15. For other raid types the snapshots stay at their
                    // default values.
                    if (raidMetadata.RaidType == RaidType.ProcMission ||
                        raidMetadata.RaidType == RaidType.StoryMission)
                    {
                        beneficiarySnapshot = SnapshotFactionStats(factions.Get(finishedMission.BeneficiaryFactionId));
                        victimSnapshot = SnapshotFactionStats(factions.Get(finishedMission.VictimFactionId));
                        MissionFinishedByPlayer(missions, stations, magnumCargo, magnumSpaceship, spaceTime,
                            populationDebugData, travelMetadata, factions, itemsPrices, difficulty, finishedMission);
                        StorySystem.MissionFinished(missions, storyTriggers, magnumCargo, stations, factions,
                            spaceTime, travelMetadata, raidMetadata, mercenaries, factionCachedData, spaceObjects,
                            news, finishedMission, true);
                        FactionSystem.RefreshParameters(news, factions, stations, spaceTime, travelMetadata);
                        beneficiarySnapshot =
                            SnapshotFactionStats(factions.Get(finishedMission.BeneficiaryFactionId)) -
                            beneficiarySnapshot;
                        victimSnapshot = SnapshotFactionStats(factions.Get(finishedMission.VictimFactionId)) -
                                         victimSnapshot;
                        if (finishedMission.IsStoryMission)
                        {
                            storyTriggers.FinishedStoryMissions.Add(finishedMission.StoryId);
                        }
                    }

                    // The completed-missions statistic rises for any passed win condition,
                    // including raid types outside the two handled above.
                    statistics.IncreaseStatistic(StatisticType.TotalMissionsComplete);
                    // For item delivery, the delivered quantity is parameter 1 (parsed, then
                    // narrowed to short) of the item in parameter 0. It is taken from cargo and
                    // from the raiding mercenary's containers.
                    if (raidMetadata.WinCondition.WinCondition == WinCondition.ItemInInventoryById)
                    {
                        string itemId = raidMetadata.WinCondition.WinConditionParameters[0];
                        int quantity = ParseHelper.ParseInt(raidMetadata.WinCondition.WinConditionParameters[1]);
                        // Delivering this particular item also passes a story trigger, before the
                        // item is removed.
                        if (itemId == "quest_hackedPcpu")
                        {
                            storyTriggers.Pass("CovertOps_espionage");
                        }

                        ItemInteractionSystem.RemoveSpecificItem(magnumCargo, mercenaries, itemId, (short) quantity,
                            mercenaries.MercenaryInRaid.CreatureData.Inventory.AllContainers);
                    }
                }
                else
                {
                    // Reset dynamic item win condition progress
                    finishedMission.WinCondition.ResetProcMissionParameters();
                    // The evacuation path reports the mission to the story system with the flags
                    // false, true. The procedural mission is failed only when the difficulty
                    // preset loses missions on evacuation.
                    StorySystem.MissionFinished(missions, storyTriggers, magnumCargo, stations, factions, spaceTime,
                        travelMetadata, raidMetadata, mercenaries, factionCachedData, spaceObjects, news,
                        finishedMission, false, true);
                    if (raidMetadata.RaidType == RaidType.ProcMission && difficulty.Preset.LoseMissionOnEvacuation)
                    {
                        MissionFailed();
                    }
                }

                // The inventory is shown unless the death was a victory death. A mercenary who is
                // actually dead always hides it.
                bool shouldShowInventory = finishedData.DeathReason != HealthInfo.DeathReason.VictoryDeath;
                // A dead mercenary is cloned or deleted and may receive the death gift. A survivor
                // has its state restored instead.
                if (merc.CreatureData.Health.Dead)
                {
                    CloneMercenaryOnDeath();
                    GiveDeathGift();
                    shouldShowInventory = false;
                }
                else
                {
                    MercenarySystem.RestoreStateAfterMission(spaceTime, magnumSpaceship, merc, difficulty, perkFactory, magnumCargo);
                }

                // The snapshots are still at their default values here unless the passed proc or
                // story path computed them.
                UI
                    .Chain<AfterRaidBriefingScreen>()
                    .Invoke(v => v.Configure(merc, finishedMission, beneficiarySnapshot,
                        victimSnapshot, spaceship, shouldShowInventory))
                    .SetBackgroundColor(Colors.Transparent)
                    .HideAll()
                    .Show();
            }
            else
            {
                // Every remaining reason is handled as a death: time is added, the mercenary is
                // cloned, and the story system is told the mission was lost. Because
                // finishedMission stays null here, the Bramfatura counter is not reduced on this
                // path.
                AddMissionTime(spaceTime, rings, Data.Global.MissionAddTimeHours);
                CloneMercenaryOnDeath();
                StorySystem.MissionFinished(missions, storyTriggers, magnumCargo, stations, factions, spaceTime,
                    travelMetadata, raidMetadata, mercenaries, factionCachedData, spaceObjects, news,
                    missions.Get(raidMetadata), false);
                if (raidMetadata.RaidType == RaidType.ProcMission && difficulty.Preset.LoseMissionOnDeath)
                {
                    MissionFailed();
                }

                GiveDeathGift();
            }

            // The counter drops by a random amount from the global range whenever a Bramfatura
            // invasion raid reaches MissionFinished, whether its conditions passed or not.
            if (finishedMission != null &&
                finishedMission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                int counterCost = Data.Global.BramfaturaInvasionCostRange.RandomValue;
                travelMetadata.BramfaturaCounter -= counterCost;
            }

            // A fresh, empty win condition keeps the next raid's quest checks from seeing this
            // raid's parameters.
            raidMetadata.WinCondition = new MissionWinCondition();
            raidMetadata.WinCondition.InitEmpty();

            // Skipped entirely while in Bramfatura. Otherwise the clock and the orbit rings
            // advance together, the rings in seconds: 6 hours moves them by 21600.
            void AddMissionTime(SpaceTime time, OrbitRing[] orbitRings, float timeInHours)
            {
                if (travelMetadata.IsInBramfatura)
                {
                    return;
                }

                time.Time = time.Time.AddHours(timeInHours);
                OrbitRingsSystem.UpdateRings(timeInHours * 3600f, orbitRings);
            }

            // Re-fetches the lost procedural mission and runs the same loss sequence as a failed
            // roll in Update: failure effects, end-fail news and removal by station id. Unlike
            // Update, it does not refresh the HUD.
            void MissionFailed()
            {
                Mission finishedLostProceduralMission = missions.Get(raidMetadata);
                ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(finishedLostProceduralMission.ProcMissionType);
                NewsEvent newsEvent = new NewsEvent();
                newsEvent.Factions.Add(finishedLostProceduralMission.BeneficiaryFactionId);
                newsEvent.Factions.Add(finishedLostProceduralMission.VictimFactionId);
                newsEvent.Parameters.Add(finishedLostProceduralMission.StationId);
                newsEvent.NewsType = procMissionRecord.NewsTypeEndFail;
                ProcessMissionFailureActions(stations, spaceTime, travelMetadata, factions, finishedLostProceduralMission);
                NewsSystem.AddNews(news, spaceTime, travelMetadata, newsEvent);
                MissionSystem.RemoveMission(missions, finishedLostProceduralMission.StationId);
            }

            // With the DeathGift preset, the gift item goes to cargo only when CanRewardWithItem
            // allows it and the factory returns an item. The tutorial message is shown whenever
            // the preset is on, even if no item was given.
            void GiveDeathGift()
            {
                if (difficulty.Preset.DeathGift && CanRewardWithItem(magnumCargo, mercenaries,
                        Data.Global.DeathGiftId))
                {
                    BasePickupItem deathGiftBasePickupItem =
                        SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(Data.Global.DeathGiftId, false);
                    if (deathGiftBasePickupItem != null)
                    {
                        deathGiftBasePickupItem.ExaminedItem = false;
                        MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, deathGiftBasePickupItem, null, false, false);
                    }
                }

                if (difficulty.Preset.DeathGift)
                {
                    TutorialSystem.ShowTutorialMessage(missions, raidMetadata, storyTriggers, "tutorial.first_death",
                        null, "ui.triggerdialog.jane");
                }
            }

            // Fire mode is reset and the death penalty drop applied first, because both act on
            // MercenaryInRaid before it may be deleted. Under permanent death, the profile is
            // deleted, and if no mercenaries remain the first profile id ending in "_boss" is
            // cloned. Otherwise the same profile is cloned, with the flag true only under
            // NoPenalty.
            void CloneMercenaryOnDeath()
            {
                MercenarySystem.SetDefaultFireMode(mercenaries.MercenaryInRaid);
                MercenarySystem.DropOnDeathPenalty(mercenaries.MercenaryInRaid, magnumCargo, difficulty, spaceTime);
                if (difficulty.Preset.RevivePenalty == RevivePenalty.PermanentDeath)
                {
                    MercenarySystem.DeleteMercenary(mercenaries, mercenaries.MercenaryInRaid.ProfileId);
                    if (mercenaries.Values.Count == 0)
                    {
                        string profileId =
                            Data.MercenaryProfiles.Ids.FirstOrDefault(id => id.EndsWith("_boss"));
                        MercenarySystem.CloneMercenary(spaceTime, magnumProjects, mercenaries, profileId, true,
                            difficulty, perkFactory, false);
                    }
                }
                else
                {
                    MercenarySystem.CloneMercenary(spaceTime, magnumProjects, mercenaries,
                        mercenaries.MercenaryInRaid.ProfileId,
                        difficulty.Preset.RevivePenalty == RevivePenalty.NoPenalty, difficulty, perkFactory, false);
                }
            }
        }

        /// <summary>
        /// Applies a player-completed mission. Procedural missions get the world effects; both
        /// kinds are removed by station. Then come reputation changes with clamping, CEO capture, a
        /// trade wipe when crossing below the threshold, expiry refresh on rewards, and cargo
        /// rewards. Procedural missions also earn trade points and optional purge-brigade loot.
        /// </summary>
        public static void MissionFinishedByPlayer(Missions missions, Stations stations, MagnumCargo magnumCargo,
            MagnumProgression magnumSpaceship, SpaceTime spaceTime, PopulationDebugData populationDebugData,
            TravelMetadata travelMetadata, Factions factions, ItemsPrices itemsPrices, Difficulty difficulty,
            Mission mission)
        {
            if (!mission.IsStoryMission)
            {
                ProcessMissionSuccessActions(stations, spaceTime, populationDebugData, travelMetadata, factions,
                    itemsPrices, magnumSpaceship, difficulty, mission);
            }

            RemoveMission(missions, mission.StationId);
            Faction beneficiary = factions.Get(mission.BeneficiaryFactionId);
            Faction victim = factions.Get(mission.VictimFactionId);
            // The victim's reputation is captured before any change, so the wipe below fires only
            // on a downward crossing.
            float prevVictimReputation = victim.PlayerReputation;
            ProxyCorpDepartment proxyCorpDepartment = magnumSpaceship.GetDepartment<ProxyCorpDepartment>();
            beneficiary.PlayerReputation += mission.BeneficiaryReputationDelta;
            // The victim's reputation is left unchanged when the victim is the proxy faction,
            // while the beneficiary always gets its delta.
            if (victim.Id != proxyCorpDepartment.ProxyFactionId)
            {
                victim.PlayerReputation += mission.VictimReputationDelta;
            }

            // Both values are clamped after the deltas. For example, with a maximum of 100, a
            // value of 95 plus 10 ends at 100.
            beneficiary.PlayerReputation =
                Mathf.Clamp(beneficiary.PlayerReputation, Data.Global.MinReputation, Data.Global.MaxReputation);
            victim.PlayerReputation =
                Mathf.Clamp(victim.PlayerReputation, Data.Global.MinReputation, Data.Global.MaxReputation);
            if (mission.ProcMissionType == ProceduralMissionType.CEOElimination &&
                magnumSpaceship.HasProxyCompanyDepartment)
            {
                proxyCorpDepartment.CaptureFaction(mission.VictimFactionId);
            }

            int wipeRelationsReputationThreshold = Data.Global.WipeRelationsReputationThreshold;
            // The trade wipe needs the victim's reputation to cross the threshold in this call.
            // With a threshold of 0, going from 5 to -10 wipes, but going from -3 to -10 does not.
            if (victim.PlayerReputation < wipeRelationsReputationThreshold &&
                prevVictimReputation >= wipeRelationsReputationThreshold)
            {
                FactionSystem.WipeTradeRelations(stations, victim);
            }

            // The expiry timers of the real rewards and of their display copies are both refreshed
            // to the current time.
            foreach (BasePickupItem rewardItem in mission.RewardItems)
            {
                ItemExpireSystem.RefreshExpireTimer(spaceTime, rewardItem);
            }

            foreach (BasePickupItem rewardItemsExample in mission.RewardItemsExample)
            {
                ItemExpireSystem.RefreshExpireTimer(spaceTime, rewardItemsExample);
            }

            // Both branches move every RewardItem into cargo. Only procedural missions also add
            // the remaining reward points to the beneficiary's trade points.
            if (mission.IsStoryMission)
            {
                foreach (BasePickupItem rewardItem in mission.RewardItems)
                {
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, rewardItem);
                }
            }
            else
            {
                beneficiary.PlayerTradePoints += mission.RemainsRewardPoints;
                foreach (BasePickupItem rewardItem in mission.RewardItems)
                {
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, rewardItem);
                }

                // The purge-brigade bonus needs the department and must not be inside Bramfatura.
                // Candidate categories come from the home station's type and from the victim
                // faction, all weighted 1. Items are drawn at the victim's current tech level.
                if (magnumSpaceship.HasPurgeBrigadeDepartment && !travelMetadata.IsInBramfatura)
                {
                    Station homeStation = stations.Get(mission.StationId);
                    Dictionary<string, float> rewardItemDropCategories = new Dictionary<string, float>();
                    // Dictionary.Add throws if the station type lists the same category twice. The
                    // victim loop uses the indexer, so overlaps there cannot throw.
                    foreach (string item2 in Data.StationTypes
                                 .GetRecord(homeStation.Record.StationType).ItemDropCategories)
                    {
                        // A category shared by the station type and the victim faction is kept
                        // once, with the same weight.
                        rewardItemDropCategories.Add(item2, 1f);
                    }
                    foreach (string item3 in victim.Record.ItemDropCategories)
                    {
                        rewardItemDropCategories[item3] = 1f;
                    }

                    List<string> rewardItemIds = new List<string>();
                    // The float bonus is truncated, so 2.7 gives two draws and anything below 1
                    // gives none.
                    for (int i = 0; i < (int) magnumSpaceship.PurgeBrigadeResourcesBonus; i++)
                    {
                        // The first lambda limits the draw to trash records; the next returns 1
                        // for every record, and the last returns an empty string. An empty result
                        // is logged and skipped, so the bonus may deliver fewer items than its
                        // count.
                        string rewardItemId = ItemDropSystem.Randomize(record =>
                            record.GetRecord<TrashRecord>() != null, _ => 1f,
                            () => "", rewardItemDropCategories, victim.CurrentTechLevel, victim.Id);
                        if (!string.IsNullOrEmpty(rewardItemId))
                        {
                            rewardItemIds.Add(rewardItemId);
                        }
                        else
                        {
                            Debug.LogError("Failed generate purge brigade trash bonus item.");
                        }
                    }

                    for (int i = 0; i < (int)magnumSpaceship.PurgeBrigadeArmorWeaponBonus; i++)
                    {
                        // This draw accepts weapons and the four armour slots: helmet, body
                        // armour, leggings and boots.
                        string rewardItemId = ItemDropSystem.Randomize(record =>
                            record.GetRecord<WeaponRecord>() != null ||
                            record.GetRecord<HelmetRecord>() != null ||
                            record.GetRecord<ArmorRecord>() != null ||
                            record.GetRecord<LeggingsRecord>() != null ||
                            record.GetRecord<BootsRecord>() != null, _ => 1f,
                            () => "", rewardItemDropCategories, victim.CurrentTechLevel, victim.Id);
                        if (!string.IsNullOrEmpty(rewardItemId))
                        {
                            rewardItemIds.Add(rewardItemId);
                        }
                        else
                        {
                            Debug.LogError("Failed generate purge brigade armor weapon bonus item.");
                        }
                    }
                    for (int i = 0; i < (int)magnumSpaceship.PurgeBrigadeFoodMedsBonus; i++)
                    {
                        // This draw accepts consumables and fixation medicine.
                        string rewardItemId = ItemDropSystem.Randomize(record =>
                            record.GetRecord<ConsumableRecord>() != null ||
                            record.GetRecord<FixationMedicineRecord>() != null, _ => 1f,
                            () => "", rewardItemDropCategories, victim.CurrentTechLevel, victim.Id);
                        if (!string.IsNullOrEmpty(rewardItemId))
                        {
                            rewardItemIds.Add(rewardItemId);
                        }
                        else
                        {
                            Debug.LogError("Failed generate purge brigade food med bonus item.");
                        }
                    }
                    for (int i = 0; i < (int)magnumSpaceship.PurgeBrigadeAmmoGrenadesBonus; i++)
                    {
                        // This draw accepts ammunition and grenades.
                        string rewardItemId = ItemDropSystem.Randomize(record =>
                            record.GetRecord<AmmoRecord>() != null ||
                            record.GetRecord<GrenadeRecord>() != null, _ => 1f,
                            () => "", rewardItemDropCategories, victim.CurrentTechLevel, victim.Id);
                        if (!string.IsNullOrEmpty(rewardItemId))
                        {
                            rewardItemIds.Add(rewardItemId);
                        }
                        else
                        {
                            Debug.LogError("Failed generate purge brigade ammo grenades bonus item.");
                        }
                    }

                    // AddReward appends each item to mission.RewardItems and to its example list
                    // after the earlier reward loop has finished. These items therefore enter
                    // cargo only once, here.
                    foreach (string rewardItemId in rewardItemIds)
                    {
                        BasePickupItem pickupItem = AddReward(SingletonMonoBehaviour<ItemFactory>.Instance, mission,
                            rewardItemId);
                        if (pickupItem != null)
                        {
                            MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, pickupItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a procedural win, either rolled in Update or earned by the player. It records
        /// the victory and may capture the station. It then cuts the home station's own gains and
        /// grows the beneficiary by flat amounts. Finally it drains the victim in proportion to its
        /// totals, each amount rounded to an integer.
        /// </summary>
        public static void ProcessMissionSuccessActions(
            Stations stations,
            SpaceTime spaceTime,
            PopulationDebugData populationDebugData,
            TravelMetadata travelMetadata,
            Factions factions,
            ItemsPrices itemsPrices,
            MagnumProgression magnumProgression,
            Difficulty difficulty,
            Mission mission
        )
        {
            Faction beneficiary = factions.Get(mission.BeneficiaryFactionId);
            Faction victim = factions.Get(mission.VictimFactionId);
            Station homeStation = stations.Get(mission.StationId);
            ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
            float factionGrowthMult = difficulty.Preset.FactionGrowthSpeed;
            ProxyCorpDepartment proxyCorpDepartment = magnumProgression.GetDepartment<ProxyCorpDepartment>();
            beneficiary.StratProgData.AddMissionVictory(mission, victim.Id);
            // The multiplier stays 1 unless the beneficiary is the player's proxy faction, in
            // which case the progression's post-mission bonus applies to every amount below.
            float postMissionBonusMult = 1f;
            if (proxyCorpDepartment.ProxyFactionId == mission.BeneficiaryFactionId)
            {
                postMissionBonusMult = magnumProgression.ProxyCompanyPostMissionBonusMult;
            }

            if (procMissionRecord.CapturesStationOnWin)
            {
                StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, mission.StationId,
                    mission.BeneficiaryFactionId);
            }

            if (procMissionRecord.StationPowerDebuff > 0f)
            {
                // The cut is a fraction of the station's own gained power. For example, 200 × 0.25
                // × 1 rounds to 50.
                StationSystem.ExtractPower(factions, homeStation,
                    Mathf.RoundToInt(homeStation.GainedPower * procMissionRecord.StationPowerDebuff * postMissionBonusMult));
            }

            // A zero range disables the population loss. With integer bounds, Random.Range
            // excludes its upper bound, so the +1 lets Y itself be drawn: (3,6) gives 3 to 6
            // before the multiplier and rounding.
            if (!procMissionRecord.StationPopulationDebuffRange.Equals(CellPosition.Zero))
            {
                int stationPopulationChange =
                    Mathf.RoundToInt(UnityEngine.Random.Range(procMissionRecord.StationPopulationDebuffRange.X,
                        procMissionRecord.StationPopulationDebuffRange.Y + 1) * postMissionBonusMult);
                // Only a positive result is applied, and it is negated, so the station loses
                // population.
                if (stationPopulationChange > 0)
                {
                    StationSystem.AddPopulation(populationDebugData, factions, spaceTime, itemsPrices, magnumProgression,
                        homeStation, -stationPopulationChange, PopulationChangeReason.MissionFinished);
                }
            }

            if (procMissionRecord.StationTechLevelDebuff > 0f)
            {
                StationSystem.ExtractTechExp(factions, homeStation,
                    Mathf.RoundToInt(homeStation.GainedTechLevel * procMissionRecord.StationTechLevelDebuff *
                                     postMissionBonusMult));
            }

            if (procMissionRecord.PowerBuff > 0f)
            {
                // Buffs are flat values scaled by the faction growth speed. For example, 10 × 1.5
                // × 1 gives 15, added to the beneficiary's weakest station.
                TryAddPower(stations, factions, beneficiary, Mathf.RoundToInt(procMissionRecord.PowerBuff * factionGrowthMult * postMissionBonusMult));
            }

            if (procMissionRecord.TechLevelBuff > 0f)
            {
                TryAddTechLevel(factions, stations, beneficiary,
                    Mathf.RoundToInt(procMissionRecord.TechLevelBuff * factionGrowthMult * postMissionBonusMult));
            }

            if (procMissionRecord.PowerDebuff > 0f)
            {
                // Debuffs scale with the victim's whole power or tech. For example, 400 power ×
                // 0.1 × 1 gives 40. If the victim's stations together hold less than that, nothing
                // is taken.
                TryExtractPower(stations, factions, victim,
                    Mathf.RoundToInt(victim.Power * procMissionRecord.PowerDebuff * factionGrowthMult * postMissionBonusMult), _stationsCache);
            }

            if (procMissionRecord.TechLevelDebuff > 0f)
            {
                TryExtractTechLevel(factions, stations, victim,
                    Mathf.RoundToInt(victim.TechExp * procMissionRecord.TechLevelDebuff * factionGrowthMult * postMissionBonusMult));
            }
        }

        /// <summary>
        /// A failure changes the world only when the record says the station is lost, and then it
        /// goes to the victim faction.
        /// </summary>
        public static void ProcessMissionFailureActions(Stations stations, SpaceTime spaceTime,
            TravelMetadata travelMetadata, Factions factions, Mission mission)
        {
            ProcMissionRecord procMissionRecord = Data.ProcMissions.Get(mission.ProcMissionType);
            if (procMissionRecord.LosesStationOnLose)
            {
                StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, mission.StationId,
                    mission.VictimFactionId);
            }
        }

        /// <summary>
        /// Picks the faction's station with the lowest gained power and gives it the whole amount.
        /// Because the comparison is &lt;=, the last of several tied stations in iteration order
        /// wins. Returns false and changes nothing when the faction owns no station.
        /// </summary>
        public static bool TryAddPower(Stations stations, Factions factions, Faction faction, int value)
        {
            _stationsCache.Clear();

            Station lowPowerStation = null;
            int lowestPower = int.MaxValue;
            foreach (Station station in stations.Values)
            {
                if (station.OwnerFactionId.Equals(faction.Id))
                {
                    _stationsCache.Add(station);
                    if (station.GainedPower <= lowestPower)
                    {
                        lowPowerStation = station;
                        lowestPower = lowPowerStation.GainedPower;
                    }
                }
            }

            if (lowPowerStation == null)
            {
                return false;
            }

            StationSystem.GainPower(factions, lowPowerStation, value);
            return true;
        }

        /// <summary>
        /// All or nothing: if the faction owns no station, or its stations hold less gained power
        /// in total than value, it returns false without extracting anything. Otherwise it drains
        /// stations from the highest gained power down until value is covered.
        /// </summary>
        public static bool TryExtractPower(Stations stations, Factions factions, Faction faction, int value,
            List<Station> stationsCache)
        {
            stationsCache.Clear();

            int totalOwnerPower = 0;
            foreach (Station station in stations.Values)
            {
                if (station.OwnerFactionId.Equals(faction.Id))
                {
                    totalOwnerPower += station.GainedPower;
                    stationsCache.Add(station);
                }
            }

            if (stationsCache.Count == 0 || totalOwnerPower < value)
            {
                return false;
            }

            // sort stations to extract more power from higher power station
            stationsCache.Sort((x, y) =>
            {
                // Returning -1 when x is larger sorts in descending order, so the strongest
                // station is drained first.
                if (x.GainedPower == y.GainedPower)
                {
                    return 0;
                }

                return x.GainedPower < y.GainedPower ? 1 : -1;
            });

            // Stations of 50, 30 and 20 with value 70: the first gives all 50, leaving 20; the
            // second covers 20 and keeps 10; the third is untouched.
            for (int i = 0; i < stationsCache.Count; i++)
            {
                if (value <= stationsCache[i].GainedPower)
                {
                    StationSystem.ExtractPower(factions, stationsCache[i], value);
                    break;
                }

                // value is reduced before the extraction, because ExtractPower may lower
                // GainedPower, and reading it afterwards would subtract the wrong amount.
                value -= stationsCache[i].GainedPower;
                StationSystem.ExtractPower(factions, stationsCache[i], stationsCache[i].GainedPower);
            }

            // Emptied on the success path; on the false path the collected stations stay in the
            // list until the next call clears it.
            stationsCache.Clear();

            return true;
        }

        /// <summary>
        /// The tech counterpart of TryAddPower: it gives the whole amount to the lowest-tech owned
        /// station, with the last tie winning, and returns false if the faction owns none.
        /// </summary>
        public static bool TryAddTechLevel(Factions factions, Stations stations, Faction faction, float value)
        {
            _stationsCache.Clear();

            Station lowTechStation = null;
            float lowestTech = float.MaxValue;
            foreach (Station station in stations.Values)
            {
                if (station.OwnerFactionId.Equals(faction.Id))
                {
                    _stationsCache.Add(station);
                    if (station.GainedTechLevel <= lowestTech)
                    {
                        lowTechStation = station;
                        lowestTech = lowTechStation.GainedTechLevel;
                    }
                }
            }

            if (lowTechStation == null)
            {
                return false;
            }

            StationSystem.GainTechExp(factions, lowTechStation, value);
            return true;
        }

        /// <summary>
        /// The tech counterpart of TryExtractPower. It is all or nothing against the summed gained
        /// tech, drains the highest-tech stations first, and treats levels within Mathf.Epsilon as
        /// equal when sorting.
        /// </summary>
        public static bool TryExtractTechLevel(Factions factions, Stations stations, Faction faction, float value)
        {
            _stationsCache.Clear();

            float totalOwnerTech = 0f;
            foreach (Station station in stations.Values)
            {
                if (station.OwnerFactionId.Equals(faction.Id))
                {
                    totalOwnerTech += station.GainedTechLevel;
                    _stationsCache.Add(station);
                }
            }

            if (_stationsCache.Count == 0 || totalOwnerTech < value)
            {
                return false;
            }

            // sort stations to extract more tech from higher tech station
            _stationsCache.Sort((x, y) =>
            {
                if (Math.Abs(x.GainedTechLevel - y.GainedTechLevel) < Mathf.Epsilon)
                {
                    return 0;
                }

                return x.GainedTechLevel < y.GainedTechLevel ? 1 : -1;
            });

            for (int i = 0; i < _stationsCache.Count; i++)
            {
                if (value <= _stationsCache[i].GainedTechLevel)
                {
                    StationSystem.ExtractTechExp(factions, _stationsCache[i], value);
                    break;
                }

                // The same subtract-then-extract order as the power version, so the amount is read
                // before ExtractTechExp changes it.
                value -= _stationsCache[i].GainedTechLevel;
                StationSystem.ExtractTechExp(factions, _stationsCache[i], _stationsCache[i].GainedTechLevel);
            }

            _stationsCache.Clear();

            return true;
        }

        /// <summary>
        /// Story missions use their own localized name key. Procedural names come from a
        /// semicolon-separated list keyed by the beneficiary's faction type and indexed by
        /// ProcMissionNameIndex. For "A;B;C", index 2 yields "C", and index 3 yields an empty
        /// string.
        /// </summary>
        public static string GetMissionName(Factions factions, Mission mission)
        {
            if (mission.IsStoryMission)
            {
                return Localization.Get("mission." + mission.StoryId + ".name");
            }

            Faction faction = factions.Get(mission.BeneficiaryFactionId);
            string[] missionNames = Localization.Get(string.Format("mission.{0}.names", faction.FactionType)).Split(';');
            if (mission.ProcMissionNameIndex < missionNames.Length)
            {
                return missionNames[mission.ProcMissionNameIndex];
            }

            return string.Empty;
        }

        /// <summary>
        /// A null mission yields a null id and -1. Otherwise equipment comes from the victim, at
        /// the higher of the mission's minimum and the victim's current tech: a minimum of 3 with a
        /// victim at 2 gives 3. A story mission can map the current location's custom id to another
        /// faction, which then replaces both values.
        /// </summary>
        public static void GetFactionEquipmentId(Factions factions, LocationMetadata locationMetadata, Mission mission,
            out string factionEquipmentId, out int baseTechLevel)
        {
            if (mission == null)
            {
                factionEquipmentId = null;
                baseTechLevel = -1;
                return;
            }

            Faction victim = factions.Get(mission.VictimFactionId);
            factionEquipmentId = mission.VictimFactionId;
            baseTechLevel = Mathf.Max(mission.MinTechLevel, victim.CurrentTechLevel);
            if (mission.IsStoryMission &&
                Data.StoryMissions.GetRecord(mission.StoryId)
                    .FactionIdsByStages.TryGetValue(locationMetadata.LocationCustomId, out string factionId))
            {
                factionEquipmentId = factionId;
                baseTechLevel = Mathf.Max(mission.MinTechLevel, factions.Get(factionId).CurrentTechLevel);
            }
        }

        /// <summary>
        /// Only locations whose CustomID contains "stage" count, matched as a case-sensitive
        /// substring. Each adds spawn points derived from its plan's limit, the completed-missions
        /// statistic and the difficulty.
        /// </summary>
        public static int GetTotalMonstersPoints(Statistics statistics, Difficulty difficulty, Mission mission)
        {
            var totalMonstersPoints = 0;
            foreach (var plan in mission.LocationPlans)
            {
                if (mission.WorldStructure.GetLocation(plan.Key).CustomID.Contains("stage"))
                {
                    totalMonstersPoints += Data.ProgressionDifficulty.GetMonsterSpawnPoints(
                        statistics.GetStatistic(StatisticType.TotalMissionsComplete), plan.Value.MonstersPointsLimit, difficulty);
                }
            }

            return totalMonstersPoints;
        }

        /// <summary>
        /// Uses the same "stage" filter as GetTotalMonstersPoints, so the floor count and the
        /// points sum cover the same locations.
        /// </summary>
        public static int GetFloorsCount(Mission mission)
        {
            int floorsCount = 0;
            foreach (var plan in mission.LocationPlans)
            {
                if (mission.WorldStructure.GetLocation(plan.Key).CustomID.Contains("stage"))
                {
                    floorsCount += 1;
                }
            }
            
            return floorsCount;
        }
        
        /// <summary>
        /// Returns 0 when no objective record exists for this faction pair or when the type is not
        /// listed. Monster, item and obstacle types count their variant lists, and the remaining
        /// listed types have exactly one variant.
        /// </summary>
        public static int GetObjectiveVariantsCount(FactionType beneficiary, FactionType victim,
            ProceduralMissionType missionType)
        {
            ProcMissionObjectiveRecord objectives = Data.ProcMissionObjectives.Get(beneficiary, victim);
            if (objectives == null)
            {
                return 0;
            }

            switch (missionType)
            {
                case ProceduralMissionType.Elimination:
                case ProceduralMissionType.Escort:
                    return objectives.MonsterVariants.Count;
                case ProceduralMissionType.Espionage:
                    return objectives.ItemVariants.Count;
                case ProceduralMissionType.Sabotage:
                case ProceduralMissionType.Control:
                    return objectives.ObstacleVariants.Count;
                case ProceduralMissionType.CEOElimination:
                case ProceduralMissionType.RaiderCapture:
                case ProceduralMissionType.Defense:
                case ProceduralMissionType.Ritual:
                case ProceduralMissionType.Robbery:
                case ProceduralMissionType.Infiltration:
                case ProceduralMissionType.Counterattack:
                case ProceduralMissionType.Security:
                    return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns null and records nothing if the factory cannot create the item. Otherwise the
        /// item is added to RewardItems and marked unexamined before its copy goes to
        /// RewardItemsExample. A failed copy is logged, but the real item is still returned.
        /// </summary>
        public static BasePickupItem AddReward(ItemFactory itemFactory, Mission mission, string itemId)
        {
            BasePickupItem basePickupItem = itemFactory.CreateForInventory(itemId, false);
            if (basePickupItem == null)
            {
                return null;
            }

            mission.RewardItems.Add(basePickupItem);
            basePickupItem.ExaminedItem = false;
            BasePickupItem basePickupItem2 = itemFactory.CopyItem(basePickupItem);
            if (basePickupItem2 == null)
            {
                Debug.LogError("Failed to create reward item example!");
            }
            else
            {
                mission.RewardItemsExample.Add(basePickupItem2);
            }

            return basePickupItem;
        }

        /// <summary>
        /// The gift is refused if the player already holds the item. An item with no transformation
        /// record is allowed. Otherwise it is allowed only if at least one output item is not yet
        /// owned, so an empty output list refuses it.
        /// </summary>
        private static bool CanRewardWithItem(MagnumCargo magnumCargo, Mercenaries mercenaries, string itemId)
        {
            if (MagnumCargoSystem.IsPlayerHasItem(magnumCargo, mercenaries, itemId))
            {
                return false;
            }

            ItemTransformationRecord record = Data.ItemTransformation.GetRecord(itemId);
            if (record == null)
            {
                return true;
            }

            foreach (ItemQuantity outputItem in record.OutputItems)
            {
                if (!MagnumCargoSystem.IsPlayerHasItem(magnumCargo, mercenaries, outputItem.ItemId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Records only reputation, power and current tech level, the three values subtracted for
        /// the briefing deltas.
        /// </summary>
        private static FactionStatsSnapshot SnapshotFactionStats(Faction faction)
        {
            return new FactionStatsSnapshot()
            {
                Reputation = faction.PlayerReputation,
                Power = faction.Power,
                TechLevel = faction.CurrentTechLevel
            };
        }

        /// <summary>
        /// Shared by the four Try helpers instead of a new list per call; each helper clears it
        /// before collecting stations. TryExtractPower receives it as a parameter from the success
        /// path.
        /// </summary>
        private static readonly List<Station> _stationsCache = new List<Station>();
    }
}
