/*
 * Manages the faction lifecycle. It builds the faction set from data, locks a faction by clearing
 * its missions, trade and stations, and reveals a faction with an averaged starting power. Its
 * game-loop methods assign and advance questline strategies, roll weekly income deltas and tech
 * experience, recompute power with one-time milestone news, lock factions left with no stations,
 * and spawn procedural missions against neighbouring stations. The update attributes order these
 * methods around FactionsTick and StationSystem.Update. The weekly methods and FactionsTick gate
 * on timestamps in SpaceTickTimers. Static scratch collections are reused and cleared inside
 * single calls rather than allocated each tick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Pool;

namespace MELLAFEN
{
    public static class FactionSystem
    {
        /// <summary>
        /// With initContent false the collection comes back empty. Otherwise one faction is built
        /// per data id, in data order, and factions whose record is disabled are kept in Values but
        /// start out in LockedFactions.
        /// </summary>
        public static Factions Create(bool initContent)
        {
            var factions = new Factions();

            if (!initContent)
            {
                return factions;
            }

            var ids = Data.Factions.Ids;

            foreach (var id in ids)
            {
                var faction = Faction.Create(id);
                factions.Values.Add(faction);

                if (!faction.Record.Enabled)
                {
                    factions.LockedFactions.Add(faction.Id);
                }
            }

            return factions;
        }

        /// <summary>
        /// Resets the player's trade points with the faction to zero and empties the stash of every
        /// station the faction currently owns, including stations it keeps after being locked.
        /// </summary>
        public static void WipeTradeRelations(Stations stations, Faction faction)
        {
            faction.PlayerTradePoints = 0;
            foreach (var station in stations.Values)
            {
                if (station.OwnerFactionId.Equals(faction.Id))
                {
                    station.Stash.RemoveAllItems();
                }
            }
        }

        /// <summary>
        /// Marks the faction locked and unsubscribed, refreshes the questline HUD, removes its
        /// missions, wipes trade and, only when newStationOwnerId is given, hands each of its
        /// stations to that owner. The call ends with a FactionDestroyed news event. Without a new
        /// owner the stations keep their current owner id.
        /// </summary>
        public static void LockFaction(Factions factions, Missions missions, Stations stations,
            SpaceTime spaceTime,
            TravelMetadata travelMetadata, News news, string factionId, string newStationOwnerId = null)
        {
            var faction = factions.Get(factionId);

            factions.LockedFactions.Add(factionId);
            factions.SubscribedFactions.Remove(factionId);

            UI.Get<SpaceHudScreen>().Questlines.Refresh();

            // Walks the list from the end, so removing the mission at the current index leaves the
            // lower, not-yet-visited indexes unchanged.
            for (var i = missions.Values.Count - 1; i >= 0; i--)
            {
                var mission = missions.Values[i];

                // story missions
                if (mission.IsStoryMission && mission.BeneficiaryFactionId == factionId)
                {
                    // Story missions are dropped only when the locked faction benefits from them.
                    // Procedural ones are dropped when it is either side. Removal goes by the
                    // mission's station id.
                    MissionSystem.RemoveMission(missions, mission.StationId);
                }

                // procedure
                if (!mission.IsStoryMission)
                {
                    if (mission.BeneficiaryFactionId == factionId || mission.VictimFactionId == factionId)
                    {
                        MissionSystem.RemoveMission(missions, mission.StationId);
                    }
                }
            }

            WipeTradeRelations(stations, faction);

            if (newStationOwnerId != null)
            {
                foreach (var station in stations.Values)
                {
                    if (station.OwnerFactionId == factionId)
                    {
                        StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, station.Id,
                            newStationOwnerId);
                    }
                }
            }

            var ev = new NewsEvent();
            ev.NewsType = NewsType.FactionDestroyed;
            ev.Factions.Add(factionId);
            NewsSystem.AddNews(news, spaceTime, travelMetadata, ev);
        }

        /// <summary>
        /// The startReputation is applied as the player's reputation. The faction is unlocked,
        /// given an averaged base power and handed the start station, which is made uncapturable
        /// and immune.
        /// </summary>
        public static void RevealFaction(
            Factions factions, Missions missions, Stations stations,
            TravelMetadata travelMetadata, SpaceTime spaceTime,
            string factionId, string startStationId, float startReputation = 0f)
        {
            var faction = factions.Get(factionId);
            faction.PlayerReputation = startReputation;
            factions.LockedFactions.Remove(faction.Id);

            var power = 0;
            var factionsCount = 0;

            // Averages over the other unlocked factions. The revealed faction was already removed
            // from LockedFactions, so it has to be excluded explicitly. Power is the value left by
            // the last RefreshParameters.
            foreach (var fac in factions.Values)
            {
                if (!factions.LockedFactions.Contains(fac.Id) && fac != faction)
                {
                    factionsCount++;
                    power += fac.Power;
                }
            }

            // With no other unlocked faction, power is 0 and the divisor becomes 1, so BasePower
            // is 0 instead of a division by zero.
            if (factionsCount == 0)
            {
                factionsCount = 1;
            }

            // Both operands are int, so the division truncates before RoundToInt sees it: powers
            // 100 and 51 give 151 / 2 = 75.
            faction.BasePower = UnityEngine.Mathf.RoundToInt(power / factionsCount);

            var startStation = stations.Get(startStationId);
            StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, startStation.Id, faction.Id);
            // These flags are set after the capture. RefreshFactionStatus later recomputes
            // ImmuneToAttack for every uncapturable station.
            startStation.UncapturableByDefault = true;
            startStation.ImmuneToAttack = true;

            // The lookup may return null when the station has no mission. A story mission already
            // on the start station is kept, and only a procedural one is cleared.
            var mission = missions.Get(startStation.Id, false);
            if (mission != null && !mission.IsStoryMission)
            {
                MissionSystem.RemoveMission(missions, mission.StationId);
            }
        }

        /// <summary>
        /// Runs after RefreshParameters, so the condition checks see this tick's power values. The
        /// HUD questline panel is refreshed at most once per call.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "FactionSystem.RefreshParameters")]
        public static void StrategyUpdate(
            News news, Factions factions, Stations stations, StoryTriggers storyTriggers,
            SpaceTime spaceTime, TravelMetadata travelMetadata, Missions missions,
            MissionFactory missionFactory,
            MagnumProgression magnumProgression, MagnumCargo magnumCargo, Mercenaries mercenaries)
        {
            var needRefreshQuestlines = false;

            foreach (var faction in factions.Values)
            {
                if (!factions.IsEnabledFaction(faction))
                {
                    continue;
                }

                // A questline is assigned lazily, using the first data record whose FactionId
                // matches. If none matches, QuestlineId stays empty and the search repeats on the
                // next call.
                if (string.IsNullOrEmpty(faction.QuestlineId))
                {
                    foreach (var questlineRecord in Data.FactionQuestlines.Records)
                    {
                        if (questlineRecord.FactionId != faction.Id)
                        {
                            continue;
                        }

                        faction.QuestlineId = questlineRecord.Id;
                        // The opening strategy is a weighted random draw from the questline
                        // record. The questline's time event is registered at the current game
                        // time.
                        faction.CurrentStrategy =
                            DropManager.GenerateDrop<string>(questlineRecord.Strategies);
                        storyTriggers.TimeEventAdd(faction.QuestlineId, spaceTime.Time);
                        QuestlineSystem.PrepareProgressData(faction, spaceTime);
                        break;
                    }
                }

                // The record and prevStrategy are captured before any advance. Both the fail check
                // and the win check therefore use the strategy that was current at the start of
                // this iteration.
                var record = Data.FactionStrategies.GetRecord(faction.CurrentStrategy);
                var prevStrategy = faction.CurrentStrategy;

                // Fail conditions are evaluated only when the record lists some. Passing them
                // advances the questline with false, while passing the win conditions advances it
                // with true.
                if (record.FailConditions.Count > 0)
                {
                    if (QuestlineSystem.IsConditionsPassed(factions, stations, spaceTime, storyTriggers, faction,
                            mercenaries, magnumCargo, magnumProgression, record.FailConditions))
                    {
                        QuestlineSystem.AdvanceQuestline(spaceTime, faction, factions, storyTriggers, stations,
                            magnumProgression, magnumCargo, mercenaries, false);
                    }
                }

                if (QuestlineSystem.IsConditionsPassed(factions, stations, spaceTime, storyTriggers, faction,
                        mercenaries,
                        magnumCargo, magnumProgression, record.WinConditions))
                {
                    QuestlineSystem.AdvanceQuestline(spaceTime, faction, factions, storyTriggers, stations,
                        magnumProgression, magnumCargo,
                        mercenaries, true);
                }

                // A strategy change is detected only by comparing ids. The news event carries the
                // new strategy id, and the story progression step runs for it.
                if (prevStrategy != faction.CurrentStrategy)
                {
                    var ev = new NewsEvent();
                    ev.Factions.Add(faction.Id);
                    ev.NewsType = NewsType.FactionStatusChange;
                    ev.Parameters.Add(faction.CurrentStrategy);
                    NewsSystem.AddNews(news, spaceTime, travelMetadata, ev);
                    QuestlineSystem.StoryProgressionStep(faction.CurrentStrategy, missions, stations,
                        spaceTime,
                        factions, missionFactory, travelMetadata);

                    needRefreshQuestlines = true;
                }
            }

            if (needRefreshQuestlines)
            {
                UI.Get<SpaceHudScreen>().Questlines.Refresh();
            }
        }

        /// <summary>
        /// Rolls the weekly power and tech-experience deltas of every faction and station. On the
        /// configured weekday after the configured hour it fires if more than 2 days passed since
        /// the last roll, which stops a second roll on the same day. On any other weekday it fires
        /// once more than 7 whole days have passed.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.Before, "FactionSystem.FactionsTick")]
        public static void ResetIncomeDelta(SpaceTime spaceTime, Factions factions, Stations stations,
            SpaceTickTimers spaceTickTimers)
        {
            var dif = spaceTime.Time - spaceTickTimers.LastIncomeDeltaResetTime;
            // dif.Days counts whole days only, so 7 days 23 hours gives 7 and does not trigger.
            // The catch-up branch needs 8 full days, for example when the reset weekday was
            // skipped by a time jump.
            var reset = (spaceTime.Time.DayOfWeek == Data.Global.ResetIncomeDeltaDay &&
                         spaceTime.Time.TimeOfDay.TotalHours >= Data.Global.ResetIncomeDeltaHours &&
                         dif.TotalDays > 2) ||
                        (spaceTime.Time.DayOfWeek != Data.Global.ResetIncomeDeltaDay && dif.Days > 7);
            if (!reset)
            {
                return;
            }

            // Stores the actual current time rather than the scheduled hour, so the next 2-day and
            // 7-day comparisons count from the moment this roll fired.
            spaceTickTimers.LastIncomeDeltaResetTime = spaceTime.Time;

            foreach (var faction in factions.Values)
            {
                faction.PowerDelta.NextWeek();
                faction.TechExpDelta.NextWeek();
            }

            foreach (var station in stations.Values)
            {
                station.PowerIncomeDelta.NextWeek();
                station.TechExpIncomeDelta.NextWeek();
            }
        }
        

        /// <summary>
        /// Uses the same weekly schedule as ResetIncomeDelta, with its own day, hour and
        /// LastTechTickTime. Each enabled faction below max tech level absorbs a share of its
        /// stations' gained tech level as experience, which is extracted from the stations, and
        /// then levels up as far as the experience allows.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.Before, "FactionSystem.FactionsTick")]
        public static void TechLevelTick(SpaceTime spaceTime, Factions factions, Stations stations,
            SpaceTickTimers spaceTickTimers, FactionCachedData cache)
        {
            var dif = spaceTime.Time - spaceTickTimers.LastTechTickTime;
            var reset = (spaceTime.Time.DayOfWeek == Data.Global.GrabTechLevelDay &&
                         spaceTime.Time.TimeOfDay.TotalHours >= Data.Global.GrabTechLevelHours &&
                         dif.TotalDays > 2) ||
                        (spaceTime.Time.DayOfWeek != Data.Global.GrabTechLevelDay && dif.Days > 7);
            if (!reset)
            {
                return;
            }

            spaceTickTimers.LastTechTickTime = spaceTime.Time;

            // Rebuilds the owner-to-stations map that the loop below reads. Factions owning no
            // station have no entry and are skipped.
            CacheSystem.CacheStationOwners(cache, stations);

            var absorb = Data.Global.FactionAbsorbTechLevelMult;
            foreach (var faction in factions.Values)
            {
                if (!factions.IsEnabledFaction(faction))
                {
                    continue;
                }

                if (faction.CurrentTechLevel == Data.Global.MaxTechLevel)
                {
                    continue;
                }

                if (!cache.factionsOwnedStations.TryGetValue(faction.Id, out var ownStations))
                {
                    continue;
                }

                foreach (var station in ownStations)
                {
                    // Each station contributes GainedTechLevel times the global absorb multiplier.
                    // The same amount is passed to ExtractTechExp for that station.
                    var exp = station.GainedTechLevel * absorb;
                    faction.TechExp += exp;
                    StationSystem.ExtractTechExp(factions, station, exp);
                }

                // Several levels can be gained in one tick, and leftover experience carries over.
                // If level 2 needs 100, level 3 needs 150 and TechExp is 270, the result is level
                // 3 with 170 and then level 4 with 20. The loop stops when no record exists for
                // the level, experience is short, or max level is reached. The earlier max-level
                // check guarantees the first pass starts below max.
                do
                {
                    if (!Data.TechLevels.TryGetValue(faction.CurrentTechLevel, out var techLevelRecord))
                    {
                        break;
                    }

                    if (!(faction.TechExp >= techLevelRecord.ExperienceToLevelUp))
                    {
                        break;
                    }

                    faction.CurrentTechLevel++;
                    faction.TechExp -= techLevelRecord.ExperienceToLevelUp;
                } while (faction.CurrentTechLevel < Data.Global.MaxTechLevel);
            }
        }

        /// <summary>
        /// Recomputes Power from scratch on every call: BasePower, plus record power and gained
        /// power of each owned station, plus the tech-level bonus. Power and tech milestones each
        /// produce news once.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.Before, "FactionSystem.FactionsTick")]
        public static void RefreshParameters(
            News news, Factions factions, Stations stations, SpaceTime spaceTime,
            TravelMetadata travelMetadata)
        {
            foreach (var faction in factions.Values)
            {
                if (!factions.IsEnabledFaction(faction))
                {
                    continue;
                }

                var powerFromStations = 0;
                foreach (var station in stations.Values)
                {
                    if (station.OwnerFactionId.Equals(faction.Id))
                    {
                        powerFromStations += station.Record.Power + station.GainedPower;
                    }
                }

                faction.Power = faction.BasePower + powerFromStations;

                // The tech level is floored and clamped into the bonus table. With a table of
                // length 5, level 7 uses index 4.
                var techLvlInd = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.FloorToInt(faction.CurrentTechLevel), 0,
                    Data.Global.TechLevelToPower.Length - 1);
                faction.Power += Data.Global.TechLevelToPower[techLvlInd];


                // Keeps the last threshold the power reaches. For ascending thresholds [100, 500,
                // 1000] and power 600 that is index 1.
                var newPowerLvlInd = -1;
                for (var index = 0; index < Data.Global.FactionPowerGainNews.Length; index++)
                {
                    var l = Data.Global.FactionPowerGainNews[index];

                    if (faction.Power >= l)
                    {
                        newPowerLvlInd = index;
                    }
                }

                // The stored index only grows here, so each milestone is announced once, and
                // falling below a threshold later does not re-arm it.
                if (newPowerLvlInd != -1 && newPowerLvlInd > faction.PowerGainNewsIndex)
                {
                    faction.PowerGainNewsIndex = newPowerLvlInd;

                    var ev = new NewsEvent();
                    ev.NewsType = NewsType.StatisticsPower;
                    ev.Factions.Add(faction.Id);
                    ev.Parameters.Add(faction.Power.ToString());
                    NewsSystem.AddNews(news, spaceTime, travelMetadata, ev);
                }

                // Uses the same milestone scheme as power, but against the tech-level thresholds
                // and TechLevelGainNewsIndex.
                var newTechLvlInd = -1;
                for (var index = 0; index < Data.Global.FactionTechLevelGainNews.Length; index++)
                {
                    var techLvl = Data.Global.FactionTechLevelGainNews[index];
                    if (faction.CurrentTechLevel >= techLvl)
                    {
                        newTechLvlInd = index;
                    }
                }

                if (newTechLvlInd != -1 && newTechLvlInd > faction.TechLevelGainNewsIndex)
                {
                    faction.TechLevelGainNewsIndex = newTechLvlInd;

                    var ev = new NewsEvent();
                    ev.NewsType = NewsType.StatisticsTech;
                    ev.Factions.Add(faction.Id);
                    ev.Parameters.Add(faction.CurrentTechLevel.ToString());
                    NewsSystem.AddNews(news, spaceTime, travelMetadata, ev);
                }
            }
        }

        /// <summary>
        /// Derives station immunity and faction survival from current ownership. Factions that own
        /// no station at all and are not yet locked are locked with no new owner, since they have
        /// nothing to hand over.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.Before, "FactionSystem.FactionsTick")]
        public static void RefreshFactionStatus(Stations stations, Factions factions,
            News news, SpaceTime spaceTime, TravelMetadata travelMetadata, Missions missions, Difficulty difficulty)
        {
            // Reuses the two static sets, which no other method touches. They are cleared first,
            // so their contents are valid only during this call.
            var realOwnedIds = _hashSetCache1;
            var ownedIds = _hashSetCache2;

            realOwnedIds.Clear();
            ownedIds.Clear();

            // realOwnedIds holds owners of at least one capturable station, and ownedIds holds
            // owners of any station.
            foreach (var station in stations.Values)
            {
                if (!station.UncapturableByDefault)
                {
                    realOwnedIds.Add(station.OwnerFactionId);
                }

                ownedIds.Add(station.OwnerFactionId);
            }

            // Поселения, которые нельзя захватить, получают иммунитет к нападениям, пока у фракции-владельца есть захватываемые поселения
            // или уничтожение фракций запрещено в сложности.
            foreach (var station in stations.Values)
            {
                if (station.UncapturableByDefault)
                {
                    // An uncapturable station with no capturable sibling under the same owner
                    // loses immunity, unless the difficulty preset forbids killing factions.
                    station.ImmuneToAttack = difficulty.Preset.ForbidKillFaction ||
                                             realOwnedIds.Contains(station.OwnerFactionId);
                }
            }

            foreach (var faction in factions.Values)
            {
                if (ownedIds.Contains(faction.Id) || factions.LockedFactions.Contains(faction.Id))
                {
                    continue;
                }

                LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, faction.Id);
            }
        }

        /// <summary>
        /// Runs fixed-interval catch-up after StationSystem.Update. For every full interval elapsed
        /// since LastFactionsTick, one pass lets each qualifying faction try to spawn one mission.
        /// </summary>
        [GameLoopUpdate(GameLoopGroup.Space, GameLoopExecuteOrder.After, "StationSystem.Update")]
        public static void FactionsTick(MissionFactory missionFactory, Missions missions, Stations stations,
            News news,
            Factions factions, SpaceTime spaceTime, SpaceTickTimers spaceTickTimers, TravelMetadata travelMetadata,
            FactionCachedData cache)
        {
            var timeDif = spaceTime.Time - spaceTickTimers.LastFactionsTick;
            var accumulated = timeDif.TotalHours;
            var iterationHours = Data.Global.FactionTickIntervalHours;

            if (accumulated < iterationHours)
            {
                return;
            }

            // Owners are cached once for all passes of this call. TryCreateMission reads this same
            // cache.
            CacheSystem.CacheStationOwners(cache, stations);

            while (accumulated >= iterationHours)
            {
                // Advances the timestamp by the interval rather than setting it to now, so the
                // remainder carries over. With a 6-hour interval and 14 hours elapsed, two passes
                // run, the stamp moves 12 hours and 2 hours remain.
                spaceTickTimers.LastFactionsTick = spaceTickTimers.LastFactionsTick.AddHours(iterationHours);
                accumulated -= iterationHours;

                foreach (var beneficiary in factions.Values)
                {
                    if (!factions.IsEnabledFaction(beneficiary))
                    {
                        continue;
                    }

                    // The checks run from cheapest to most costly: enabled state, a random roll,
                    // the per-tech-level mission cap, then owning at least one station.
                    if (!IsMissionChanceApproved(beneficiary))
                    {
                        continue;
                    }

                    if (IsMissionsCountReachTechLevelLimit(beneficiary, missions))
                    {
                        continue;
                    }

                    if (!cache.factionsOwnedStations.TryGetValue(beneficiary.Id, out var baseStations))
                    {
                        continue;
                    }

                    if (baseStations.Count == 0)
                    {
                        continue;
                    }

                    TryCreateMission(beneficiary, missionFactory, missions, stations, news, factions, spaceTime,
                        travelMetadata, cache);
                }
            }
        }

        /// <summary>
        /// Gathers neighbours of the beneficiary's stations that are not its own, carry no mission,
        /// are not immune, are not owned by a friend, and match the war victim or space object
        /// limit when set. It then tries candidates in random order and creates the first mission
        /// whose power cost can be paid. It returns false when nothing was created. The owner and
        /// neighbour lookups use indexers, so entries must exist; FactionsTick checks the owner
        /// entry first.
        /// </summary>
        public static bool TryCreateMission(Faction beneficiary, MissionFactory missionFactory, Missions missions,
            Stations stations, News news, Factions factions, SpaceTime spaceTime, TravelMetadata travelMetadata,
            FactionCachedData cache, string limitSpaceObjectId = null)
        {
            // The station-to-mission cache is rebuilt on every call, so a station that received a
            // mission earlier in the same FactionsTick pass is filtered out here.
            CacheSystem.CacheStationMissions(cache, missions);
            _stationsCache.Clear();

            var baseStations = cache.factionsOwnedStations[beneficiary.Id];

            foreach (var baseStation in baseStations)
            {
                var neighbourStations = cache.stationNeighbours[baseStation.Id];

                foreach (var neighbour in neighbourStations)
                {
                    // When limitSpaceObjectId is set, only neighbours inside that space object
                    // qualify.
                    if (
                        // filer other sol system
                        !string.IsNullOrEmpty(limitSpaceObjectId) && neighbour.SpaceObjectId != limitSpaceObjectId)
                    {
                        continue;
                    }


                    if (
                        // filter own stations
                        neighbour.OwnerFactionId.Equals(beneficiary.Id)
                        // filter stations with mission
                        || cache.stationMissions.ContainsKey(neighbour.Id)
                        // filter owned by immune to attack
                        || neighbour.HasImmuneToAttack(spaceTime.Time))
                    {
                        continue;
                    }

                    // we can exchange mission only against specific faction
                    if (!string.IsNullOrEmpty(beneficiary.StratProgData.FactionWarVictimId)
                        && beneficiary.StratProgData.FactionWarVictimId != neighbour.OwnerFactionId)
                    {
                        // While the beneficiary has a war victim set, only that faction's stations
                        // can be targeted.
                        continue;
                    }

                    if (cache.IsFriends(beneficiary.Id, neighbour.OwnerFactionId))
                    {
                        continue;
                    }

                    // A station bordering several base stations would otherwise be listed once per
                    // base. IndexOf is a linear scan over the candidates gathered so far.
                    if (_stationsCache.IndexOf(neighbour) == -1)
                    {
                        _stationsCache.Add(neighbour);
                    }
                }
            }

            if (_stationsCache.Count == 0)
            {
                return false;
            }

            // The shuffle makes the target random. Each candidate then gets its own mission type
            // draw, and candidates whose type is null or whose power cost fails are passed over.
            _stationsCache.Shuffle();

            foreach (var candidateStation in _stationsCache)
            {
                var victim = factions.Get(candidateStation.OwnerFactionId);
                var procMissionType = GenerateMissionType(beneficiary, victim);

                if (procMissionType != null)
                {
                    // проверить хватает ли силы фракции, что бы создать вылет
                    if (MissionSystem.TryExtractPower(stations, factions, beneficiary, procMissionType.PowerCost,
                            _stationsCache2))
                    {
                        // The mission is created against the candidate station, with the station's
                        // owner as the victim.
                        MissionSystem.CreateMission(missionFactory, missions, news, spaceTime, travelMetadata,
                            procMissionType.ProcMissionType, candidateStation, beneficiary, victim);
                        // The static list is cleared on every exit, so it holds no stations
                        // between calls.
                        _stationsCache.Clear();
                        return true;
                    }
                }
            }

            _stationsCache.Clear();

            return false;
        }

        /// <summary>
        /// Counts Corp factions with strictly negative reputation; zero does not count. Locked
        /// factions are included. With required 0 or less the result is true.
        /// </summary>
        public static bool CorpBadReputationCheck(Factions factions, int required)
        {
            var meet = 0;

            foreach (var faction in factions.Values)
            {
                if (faction.FactionType != FactionType.Corp)
                {
                    continue;
                }

                if (faction.PlayerReputation >= 0)
                {
                    continue;
                }

                meet++;
            }

            return meet >= required;
        }

        /// <summary>
        /// Filters the strategy's weighted procedural types down to those valid for this
        /// beneficiary and victim faction-type pair, then draws one by weight. It returns null when
        /// no type survives the filter.
        /// </summary>
        private static ProcMissionRecord GenerateMissionType(Faction beneficiary, Faction victim)
        {
            var candidates = CollectionPool<List<Tuple<float, ProceduralMissionType>>, Tuple<float, ProceduralMissionType>>.Get();

            var strategyRecords = Data.FactionStrategies.GetRecord(beneficiary.CurrentStrategy);
            foreach (var procMissionWeight in strategyRecords.ProcMissionWeights)
            {
                // The objectives lookup depends only on the two faction types, so a missing record
                // logs one error per strategy weight and leaves no candidates.
                var objectivesRecord = Data.ProcMissionObjectives.Get(beneficiary.FactionType, victim.FactionType);
                if (objectivesRecord == null)
                {
                    UnityEngine.Debug.LogError("Couldn't find mission objectives! beneficiary: " + beneficiary.Id +
                                               " victim: " + victim.Id);
                    continue;
                }

                if (!objectivesRecord.ValidProcMissionTypes.Contains(procMissionWeight.Item2))
                {
                    continue;
                }

                candidates.Add(procMissionWeight);
            }

            // Emptiness is captured before Release, because Unity's CollectionPool clears the list
            // when it is released. The draw itself runs even with no candidates, but its result is
            // used only when at least one existed.
            var noCandidates = candidates.Count == 0;

            var procMissionType =
                DropManager.GenerateDrop<ProceduralMissionType>(candidates);
            CollectionPool<List<Tuple<float, ProceduralMissionType>>, Tuple<float, ProceduralMissionType>>.Release(candidates);

            if (noCandidates)
            {
                return null;
            }

            return Data.ProcMissions.Get(procMissionType);
        }

        /// <summary>
        /// Unity's float Random.Range includes both ends, so the roll lies in [0.01, 1]. A chance
        /// of 0 never passes and a chance of 1 always does. A chance of 0.25 passes about (0.25 -
        /// 0.01) / 0.99, roughly 24 percent of the time.
        /// </summary>
        private static bool IsMissionChanceApproved(Faction faction)
        {
            var random = UnityEngine.Random.Range(0.01f, 1f);
            var spawnChance = faction.Record.SpawnMissionChance;
            return random <= spawnChance;
        }

        /// <summary>
        /// Counts every mission, story or procedural, with this faction as beneficiary. The cap
        /// comes from the record of the current tech level, so that level must exist in the
        /// TechLevels table.
        /// </summary>
        private static bool IsMissionsCountReachTechLevelLimit(Faction faction, Missions missions)
        {
            var count = 0;
            foreach (var mission in missions.Values)
            {
                if (!mission.BeneficiaryFactionId.Equals(faction.Id))
                {
                    continue;
                }

                count++;
            }

            return count >= Data.TechLevels[faction.CurrentTechLevel].MaxMissionsСount;
        }

        // cache
        private static readonly List<Station> _stationsCache = new List<Station>();
        /// <summary>
        /// _stationsCache holds candidate targets within one TryCreateMission call. _stationsCache2
        /// is handed to TryExtractPower as a reusable list.
        /// </summary>
        private static readonly List<Station> _stationsCache2 = new List<Station>();

        /// <summary>
        /// These sets are used only by RefreshFactionStatus, as scratch space for owner ids.
        /// </summary>
        private static readonly HashSet<string> _hashSetCache1 = new HashSet<string>();
        private static readonly HashSet<string> _hashSetCache2 = new HashSet<string>();
    }
}
