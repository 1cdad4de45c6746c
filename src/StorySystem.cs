/*
 * Holds the story logic for a space campaign. Progress is kept as named flags in a StoryTriggers
 * store, and mission outcomes reshape factions, stations, missions and cargo. MissionFinished
 * picks one branch by the mission's StoryId. A success applies that mission's world changes, while
 * a failure usually calls MissionStoryFallback to clear that mission's flags so it can be retried.
 * A gift chain runs through the constants: NeedSpawnKsiomara passes SPAWN_GIFT at venus,
 * MissionFinished turns it into a skull item and GIFT_RECEIVED, and ApplySkull passes
 * ACTIVATE_GIFT. That opens a SinkholeOasis gate in CanVisitStation and
 * ShowBriefingMessageOnPeaceStation, which stays open until SpawnPeaceVisitMission passes
 * SINKHOLE1_CREATED.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Pool;

namespace MELLAFEN
{
    /// <summary>
    /// Системный класс сюжетных событий.
    /// </summary>
    public static class StorySystem
    {
        /// <summary>
        /// Trigger names shared by several methods below. A flag that one method passes is tested
        /// or removed by another, so renaming a value changes how every one of those methods reads
        /// the store.
        /// </summary>
        public const string STORY_ORBIT1 = "ksiomara_orbit_1";
        /// <summary>
        /// Passed by NeedSpawnKsiomara and removed again at the end of every MissionFinished call,
        /// so it only lives for the span of one mission.
        /// </summary>
        public const string SPAWN_GIFT = "ksiomara_spawn_gift";
        public const string ACTIVATE_GIFT = "ksiomara_gift_activated";
        /// <summary>
        /// Passed by SpawnPeaceVisitMission and removed when the SinkholePeaceVisit mission fails.
        /// While it is absent, SinkholeOasis is gated once the gift is activated.
        /// </summary>
        public const string SINKHOLE1_CREATED = "sinkhole1_created";
        public const string GIFT_RECEIVED = "ksiomara_gift_received";

        /// <summary>
        /// Вызывается в процедуре создания хранилища StoryTriggers для начальной настройки.
        /// </summary>
        public static StoryTriggers Create()
        {
            // Returns a fresh StoryTriggers instance on each call. Nothing is passed here.
            return new StoryTriggers();
        }

        /// <summary>
        /// Откат сюжетной миссии на случай необходимости повторить попытку.
        /// </summary>
        /// <param name="mission"></param>
        /// <param name="storyTriggers"></param>
        /// <param name="raidMetadata"></param>
        public static void MissionStoryFallback(Mission mission, StoryTriggers storyTriggers, RaidMetadata raidMetadata)
        {
            // Story ids with no case fall through and remove nothing. These include SacredFlame,
            // FromSparkToFlame, WhatIsMine, EmeraldTemple, Eradication and StandStones, so their
            // failure paths in MissionFinished roll back no flags.
            switch (mission.StoryId)
            {
                case "UseYourHead":
                    storyTriggers.Remove("eipschwitz_dislocator");
                    break;
                case "CommunityAndAnarchy":
                    storyTriggers.Remove("CaA_elevator_destroyed");
                    storyTriggers.Remove("CaA_stage1_dialog1");
                    storyTriggers.Remove("CaA_stage1_dialog2");
                    storyTriggers.Remove("CaA_air_drop_received");
                    break;
                case "CovertOps":
                    storyTriggers.Remove("CovertOps_qmorph_protection");
                    // CovertOps also clears the global jam, the same field its success branch in
                    // MissionFinished clears.
                    raidMetadata.IsGlobalJammed = false;
                    break;
                case "GhoulShip":
                    storyTriggers.Remove("GhoulShip_fuel");
                    storyTriggers.Remove("GhoulShip_arsenal");
                    storyTriggers.Remove("GhoulShip_control");
                    break;
                case "Manifesto":
                    storyTriggers.Remove("Manifesto_stage1_complete");
                    break;
                case "IronBroom":
                    storyTriggers.Remove("IronBroom_computer_destroyed");
                    break;
                case "Beacon":
                    storyTriggers.Remove("Beacon_issahar_killed");
                    break;
                case "IcePick":
                    storyTriggers.Remove("IcePick_leah_killed");
                    storyTriggers.Remove("IcePick_zebulun_killed");
                    storyTriggers.Remove("IcePick_rouvim_killed");
                    storyTriggers.Remove("IcePick_simeon_killed");
                    break;
                case "FlowerWar":
                    // Runs for i = 1 to 5 and removes whatever trigger
                    // FlowerWarHelper.PassedStoryTrigger returns for "stage1" through "stage5".
                    for (int i = 1; i <= 5; ++i)
                        storyTriggers.Remove(FlowerWarHelper.PassedStoryTrigger($"stage{i}"));
                    break;
                case "InterplanLove":
                    storyTriggers.Remove("InterplanLove_stage1_portal_opened");
                    storyTriggers.Remove("InterplanLove_stage2_fokerma_dead");
                    break;
            }
        }

        /// <summary>
        /// Нужно ли создать Ксиомару (триггер включается при прибытии в систему).
        /// </summary>
        public static bool NeedSpawnKsiomara(StoryTriggers storyTriggers, TravelMetadata travelMetadata)
        {
            // All five tests must hold: the player is at venus, orbit 1 is passed, and none of the
            // spawn, activate or received gift flags is set. For example, at venus with only
            // STORY_ORBIT1 passed, this is true; a second call then returns false because
            // SPAWN_GIFT is now set.
            var result = travelMetadata.CurrentSpaceObject.Equals("venus") &&
                storyTriggers.IsPassed(STORY_ORBIT1) &&
                !storyTriggers.IsPassed(SPAWN_GIFT) &&
                !storyTriggers.IsPassed(ACTIVATE_GIFT) &&
                !storyTriggers.IsPassed(GIFT_RECEIVED);
            if (result)
            {
                // Passing SPAWN_GIFT is a side effect of the check. It makes the method return
                // true at most once until MissionFinished removes SPAWN_GIFT again.
                storyTriggers.Pass(SPAWN_GIFT);
            }
            return result;
        }

        /// <summary>
        /// Вызывается при окончании миссии.
        /// </summary>
        public static void MissionFinished(Missions missions, StoryTriggers storyTriggers, MagnumCargo magnumCargo, Stations stations, Factions factions,
            SpaceTime spaceTime, TravelMetadata travelMetadata, RaidMetadata raidMetadata, Mercenaries mercenaries, FactionCachedData factionCachedData,
            SpaceObjects spaceObjects, News news, Mission mission, bool success, bool evacuate = false)
        {
            // Each test guards mission != null, so a null mission matches no branch and only the
            // gift step at the end runs. Because the tests form an else-if chain, at most one
            // StoryId branch runs per call.
            if (mission != null && mission.StoryId.Equals("SinkholePeaceVisit"))
            {
                // Если не выполнили, удаляем миссию со станции.
                if (!success)
                {
                    // On failure the mission is removed from its station. RealWare's reputation is
                    // then set outright to -50 (not reduced by 50) and only raised to
                    // MinReputation if that minimum is higher.
                    MissionSystem.RemoveMission(missions, mission.StationId);
                    var realware = factions.Get("RealWare", true);
                    realware.PlayerReputation = -50f;
                    if (realware.PlayerReputation < Data.Global.MinReputation)
                        realware.PlayerReputation = Data.Global.MinReputation;
                    UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(Data.JanePortrait, $"ui.triggerdialog.jane", Localization.Get("ui.dialog.sinkhole_mission_failed"), null, true)).Show(false);
                    // Removing SINKHOLE1_CREATED reopens the SinkholeOasis gate in
                    // CanVisitStation, so the peace visit can be spawned again.
                    storyTriggers.Remove(SINKHOLE1_CREATED);
                }
                else
                {
                    // Если выполнили, удаляем квестовые данные из инвентаря наемника
                    mercenaries.MercenaryInRaid.CreatureData.Inventory.RemoveSpecificItem("quest_secret_data", 4);
                }
            }
            // Миссия с решением Юджина Эйпшца.
            else
            if (mission != null && mission.StoryId.Equals("UseYourHead"))
            {
                if (success)
                {
                    // The Contains check keeps the unlock list free of duplicate "phase_bomb"
                    // entries if this mission succeeds again.
                    if (!magnumCargo.UnlockedProductionItems.Contains("phase_bomb"))
                        magnumCargo.UnlockedProductionItems.Add("phase_bomb");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                    UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(Data.JanePortrait, $"ui.triggerdialog.jane", Localization.Get("ui.dialog.jane_phase_bomb_reminder"), null, true)).Show(false);
                }
            }
            // Миссия еретиков
            else
            if (mission != null && mission.StoryId.Equals("RuinsOfAncientBramfaturas"))
            {
                if (success)
                {
                    // Both stations and already generated missions are moved from Mars_Sleeping to
                    // Mars_Awakened, so the two collections agree on the bramfatura.
                    foreach (var station in stations.Values)
                    {
                        if (station.BramfaturaId == "Mars_Sleeping")
                        {
                            station.BramfaturaId = "Mars_Awakened";
                        }
                    }
                    foreach (var m in missions.Values)
                    {
                        if (m.BramfaturaId == "Mars_Sleeping")
                        {
                            m.BramfaturaId = "Mars_Awakened";
                        }
                    }

                    // SheduThousand is revealed with SinkholeOasis as the station id argument.
                    FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "SheduThousand", "SinkholeOasis");
                }
                else
                {
                    // The failure path only shows the reminder dialog. No triggers are removed for
                    // this story id.
                    UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(Data.JanePortrait, $"ui.triggerdialog.jane", Localization.Get("ui.dialog.jane_phase_bomb_reminder"), null, true)).Show(false);
                }
            }
            // Миссия AnCom
            else
            if (mission != null && mission.StoryId.Equals("CommunityAndAnarchy"))
            {
                if (success)
                {
                    // Any open mission on Oddibjord is removed before the station changes hands.
                    // The station is then captured for RealWare.
                    var station = stations.Get("Oddibjord", true);
                    var m = missions.Get(station.Id);
                    if (m != null)
                        MissionSystem.RemoveMission(missions, m.StationId);
                    var an = factions.Get("AnCom", true);
                    // Subtracts 70 and clamps to MinReputation. For example, 20 becomes -50, and a
                    // value that would drop below the minimum is set to the minimum.
                    an.PlayerReputation -= 70;
                    if (an.PlayerReputation < Data.Global.MinReputation)
                        an.PlayerReputation = Data.Global.MinReputation;
                    StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, station.Id, "RealWare");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссия Манифесты Убежания
            else
            if (mission != null && mission.StoryId.Equals("Manifesto"))
            {
                if (success)
                {
                    // Success passes manifesto_completed. Failure removes
                    // Manifesto_stage1_complete through the fallback.
                    storyTriggers.Pass("manifesto_completed");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссия Операций прикрытия
            else
            if (mission != null && mission.StoryId.Equals("CovertOps"))
            {
                if (success)
                {
                    var an = factions.Get("AnCom", true);
                    // AnCom's TechExp is zeroed, and its reputation drops by 100 with the same
                    // clamp to MinReputation.
                    an.TechExp = 0;
                    an.PlayerReputation -= 100;
                    if (an.PlayerReputation < Data.Global.MinReputation)
                        an.PlayerReputation = Data.Global.MinReputation;
                    raidMetadata.IsGlobalJammed = false;
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                    // On failure a new quest_emiBurner item is created, marked IsUseRestricted,
                    // and added to cargo after the CovertOps flags are cleared.
                    var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("quest_emiBurner");
                    item.IsUseRestricted = true;
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, item);
                }
            }
            // Миссия корабля гулей
            else
            if (mission != null && mission.StoryId.Equals("GhoulShip"))
            {
                if (success)
                {
                    var station = stations.Get(mission.StationId, true);
                    // The mission's station is moved to interamnia and the Scrivnus bramfatura.
                    // UncapturableByDefault is cleared before CaptureStation hands it to
                    // UnchainedBelt.
                    station.SpaceObjectId = "interamnia";
                    station.BramfaturaId = "Scrivnus";
                    station.UncapturableByDefault = false;
                    StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, station.Id, "UnchainedBelt");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссия И от искры до пламени
            else
            if (mission != null && mission.StoryId.Equals("FromSparkToFlame"))
                if (success)
                {
                    // This branch has no braces: the if/else on success is its whole body. The
                    // else after it therefore still binds to the FromSparkToFlame test and the
                    // chain continues, so any statement added here needs braces. On success, any
                    // mission at HISUnveiled is removed and then the station is deleted.
                    var station = stations.Get("HISUnveiled", true);
                    var m = missions.Get(station.Id);
                    if (m != null)
                        MissionSystem.RemoveMission(missions, m.StationId);
                    StationSystem.DeleteStation(stations, missions, factionCachedData, travelMetadata, stations.Get("HISUnveiled"));
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                    // The fallback has no case for this id. The failure path's only lasting effect
                    // is a fresh quest_redChip in cargo.
                    var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("quest_redChip");
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, item);
                }
            // Миссия Боевой метлы
            else
            if (mission != null && mission.StoryId.Equals("IronBroom"))
            {
                if (success)
                {
                    // CResistance is locked, CivilUnity is revealed at Hargeysa, and Jamame goes
                    // to CivilUnity only if CResistance still owns it.
                    FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, "CResistance");
                    FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "CivilUnity", "Hargeysa");
                    if (stations.Get("Jamame").OwnerFactionId == "CResistance")
                        StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, "Jamame", "CivilUnity");

                    // Collects every station still owned by CResistance except RedThrone.
                    // RedThrone is handled on its own below.
                    var list = new List<Station>();
                    foreach (var station in stations.Values)
                    {
                        if (station.Id == "RedThrone")
                            continue;
                        if (station.OwnerFactionId == "CResistance")
                            list.Add(station);
                    }
                    var red = stations.Get("RedThrone");
                    var start = 0;
                    // GodBuilders are revealed at RedThrone when CResistance holds it. Otherwise
                    // they are revealed at the first collected station, and start = 1 skips that
                    // station in the capture loop below.
                    if (red.OwnerFactionId == "CResistance")
                    {
                        FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "GodBuilders", red.Id);
                    }
                    else
                    {
                        FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "GodBuilders", list[0].Id);
                        start = 1;
                    }
                    // Меняем владельцев, но не на захваченное сопротивление
                    for (var i = start; i < list.Count; ++i)
                    {
                        // Uses integer division: the first half of the list goes to GodBuilders
                        // and the rest to CivilUnity. For example, with 5 stations, Count / 2 = 2,
                        // so indexes 0 and 1 go to GodBuilders and 2 to 4 go to CivilUnity. When
                        // start is 1, only index 1 goes to GodBuilders.
                        var newOwner = i < list.Count / 2 ? "GodBuilders" : "CivilUnity";
                        StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, list[i].Id, newOwner);
                    }
                    spaceObjects.Values["hekate"].Available = true;
                    // HumankindsHope is captured for UnchainedBelt before the loop below, so it
                    // also loses attack immunity and becomes capturable.
                    StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, "HumankindsHope", "UnchainedBelt");
                    foreach (var station in stations.Values)
                    {
                        if (station.OwnerFactionId == "UnchainedBelt")
                        {
                            station.ImmuneToAttack = false;
                            station.UncapturableByDefault = false;
                        }
                    }
                    storyTriggers.Pass("IronBroom_shuttle_stolen");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссия Маяка
            else
            if (mission != null && mission.StoryId.Equals("Beacon"))
            {
                if (success)
                {
                    // CivilUnity is locked. Its stations are gathered in one pass and then
                    // captured for GodBuilders in a second pass over the gathered list.
                    FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, "CivilUnity");
                    var list = new List<Station>();
                    foreach (var station in stations.Values)
                    {
                        if (station.OwnerFactionId == "CivilUnity")
                            list.Add(station);
                    }

                    for (var i = 0; i < list.Count; ++i)
                        StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, list[i].Id, "GodBuilders");
                    // GodBuilders get an overridden portrait id after taking over CivilUnity's
                    // stations.
                    factions.Get("GodBuilders").OverridenPortraitId = "faction_GodBuilders_Promesefs";
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Рандомная миссия святого пламени
            else
            if (mission != null && mission.StoryId.Equals("SacredFlame"))
            {
                if (success)
                {
                    // Максимальная репутация у Богостроителей, минимальная у остальных
                    foreach (var faction in factions.Values)
                    {
                        // Only factions not in LockedFactions are touched: GodBuilders get
                        // MaxReputation and every other unlocked faction gets MinReputation.
                        if (!factions.LockedFactions.Contains(faction.Id))
                        {
                            if (faction.Id == "GodBuilders")
                                faction.PlayerReputation = Data.Global.MaxReputation;
                            else
                                faction.PlayerReputation = Data.Global.MinReputation;
                        }
                    }

                    // Every station's population is halved, whoever owns it.
                    foreach (var station in stations.Values)
                        station.Population /= 2;
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссия поимки Зебулуна
            else
            if (mission != null && mission.StoryId.Equals("IcePick"))
            {
                if (success)
                {
                    // GodBuilders and CivilUnity are passed to LockFaction. The remaining stations
                    // are then grouped by owner into one list per faction, with CivilUnity's own
                    // stations left out.
                    FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, "GodBuilders", "CivilUnity");
                    var factionStations = new Dictionary<string, List<Station>>();
                    foreach (var station in stations.Values)
                    {
                        var owner = station.OwnerFactionId;
                        if (station.OwnerFactionId == "CivilUnity")
                            continue;
                        if (!factionStations.ContainsKey(station.OwnerFactionId))
                        {
                            factionStations[owner] = new List<Station>();
                        }
                        factionStations[owner].Add(station);
                    }

                    // The 10 is only an initial capacity, not a limit. The list is reused as
                    // shuffle scratch space for each faction.
                    var tmpStations = new List<Station>(10);
                    var toCapture = new List<Station>();
                    // Перемешиваем станции в фракциях, незахватываемые ставим в начало списка.
                    foreach (var ft in factionStations.Keys)
                    {
                        // Each faction's list is shuffled and rebuilt with uncapturable stations
                        // first and capturable ones after. Only list contents change inside this
                        // loop, not the dictionary, so enumerating Keys stays valid.
                        var stationsList = factionStations[ft];
                        tmpStations.Clear();
                        tmpStations.AddRange(stationsList);
                        tmpStations.Shuffle();
                        stationsList.Clear();
                        foreach (var station in tmpStations)
                        {
                            if (station.UncapturableByDefault)
                                stationsList.Add(station);
                        }
                        foreach (var station in tmpStations)
                        {
                            if (!station.UncapturableByDefault)
                                stationsList.Add(station);
                        }
                    }

                    // Выбираем 80% станций из каждой фракции к захвату Гражданским единством.
                    foreach (var factionItem in factionStations)
                    {
                        var (fo, stationsList) = factionItem;
                        // Захват 80% станций в фракции!
                        var captureCount = (int)(stationsList.Count * 0.8f);
                        // Takes stations from the end of the list. Because uncapturable stations
                        // were placed at the front, they are taken last. For example, with 7
                        // stations and 2 uncapturable at indexes 0 and 1, indexes 6 down to 2 are
                        // captured.
                        for (var i = stationsList.Count - 1; i >= 0 && captureCount > 0; --i)
                        {
                            toCapture.Add(stationsList[i]);
                            stationsList.RemoveAt(i);
                            --captureCount;
                            if (captureCount == 0)
                                break;
                        }
                    }
                    // Captures run only after all factions have been sampled, so ownership changes
                    // cannot affect the grouping above.
                    foreach (var station in toCapture)
                    {
                        StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, station.Id, "CivilUnity");
                    }
                    // CivilUnity's reputation is set straight to the minimum after it takes the
                    // captured stations.
                    factions.Get("CivilUnity").PlayerReputation = Data.Global.MinReputation;
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссия Война Цветов
            else
            if (mission != null && mission.StoryId.Equals("FlowerWar"))
            {
                if (success)
                {
                    var his = stations.Get("HISUnveiled", true);
                    // HISUnveiled is captured for Tezctlan first, and then its population is set
                    // to zero.
                    StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, his.Id, "Tezctlan");
                    his.Population = 0;
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссии Межпланетной любви
            else
            if (mission != null && mission.StoryId.Equals("InterplanLove"))
            {
                if (success)
                {
                    // This is the reverse direction of the Mars change: Moon becomes Moon_Sleeping
                    // in both stations and missions, keeping the two collections consistent.
                    foreach (var station in stations.Values)
                    {
                        if (station.BramfaturaId == "Moon")
                        {
                            station.BramfaturaId = "Moon_Sleeping";
                        }
                    }
                    foreach (var m in missions.Values)
                    {
                        if (m.BramfaturaId == "Moon")
                        {
                            m.BramfaturaId = "Moon_Sleeping";
                        }
                    }
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссии Что мое
            else
            if (mission != null && mission.StoryId.Equals("WhatIsMine"))
            {
                if (success)
                {
                    var masks = factions.Get("XiomaraMasks", true);
                    // XiomaraMasks is locked into Tezctlan only when the faction is enabled. The
                    // loop below still hands any station that XiomaraMasks owns to Tezctlan.
                    if (factions.IsEnabledFaction(masks))
                        FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, masks.Id, "Tezctlan");
                    foreach (var station in stations.Values)
                    {
                        if (station.OwnerFactionId == "XiomaraMasks")
                            StationSystem.CaptureStation(stations, spaceTime, travelMetadata, factions, station.Id, "Tezctlan");
                    }
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }
            // Миссии Изумрудный храм
            else
            if (mission != null && mission.StoryId.Equals("EmeraldTemple"))
            {
                if (success)
                {
                    // Гресс
                    var gress = factions.Get("ChurchRevelation", true);
                    // Stays empty if ChurchRevelation owns no uncapturable station. Otherwise it
                    // holds the first such station found in enumeration order.
                    string uncap = string.Empty;
                    foreach (var station in stations.Values)
                    {
                        if (station.OwnerFactionId == gress.Id && station.UncapturableByDefault)
                        {
                            uncap = station.Id;
                            break;
                        }
                    }

                    // ChurchGannix is revealed at that station with half of MaxReputation. For
                    // example, 100 would give 50. ChurchRevelation is locked into it only after
                    // the reveal.
                    FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "ChurchGannix", uncap, Data.Global.MaxReputation / 2);
                    FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, gress.Id, "ChurchGannix");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                    // The fallback has no case for this id, so the failure path's effect is a
                    // quest_goldenSkull added to cargo.
                    BasePickupItem quest_item_1 = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("quest_goldenSkull");
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, quest_item_1, null, false, true);
                }
            }
            // Миссии Истребление
            else
            if (mission != null && mission.StoryId.Equals("Eradication"))
            {
                if (success)
                {
                    foreach (var faction in factions.Values)
                    {
                        // Only unlocked factions are considered. ChurchRevelation and Sunlight are
                        // each split off the same way as in EmeraldTemple and StandStones.
                        if (!factions.LockedFactions.Contains(faction.Id))
                        {
                            if (faction.Id == "ChurchRevelation")
                            {
                                // Гресс
                                string uncap = string.Empty;
                                foreach (var station in stations.Values)
                                {
                                    if (station.OwnerFactionId == faction.Id && station.UncapturableByDefault)
                                    {
                                        uncap = station.Id;
                                        break;
                                    }
                                }

                                FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "ChurchGannix", uncap, Data.Global.MaxReputation / 2);
                                FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, faction.Id, "ChurchGannix");
                            }
                            else if (faction.Id == "Sunlight")
                            {
                                // Солнечный свет
                                string uncap = null;
                                foreach (var station in stations.Values)
                                {
                                    if (station.OwnerFactionId == faction.Id && station.UncapturableByDefault)
                                    {
                                        uncap = station.Id;
                                        break;
                                    }
                                }

                                FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "Emeraldlight", uncap, Data.Global.MaxReputation / 2);
                                FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, faction.Id, "Emeraldlight");
                            }
                        }
                    }
                    // A pooled list holds the three faction ids that survive this mission.
                    var locked = UnityEngine.Pool.CollectionPool<List<string>, string>.Get();
                    locked.AddRange(new string[]{ "Tezctlan",
                        "ChurchGannix", "Emeraldlight",});
                    // Every faction whose id is not one of those three, whether already locked or
                    // not, is passed to LockFaction with Tezctlan.
                    foreach (var faction in factions.Values)
                    {
                        if (!locked.Contains(faction.Id))
                        {
                            FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, faction.Id, "Tezctlan");
                        }
                    }

                    // Уменьшаем реакцию на светлых и церковь
                    factions.Get("ChurchGannix").PlayerReputation = -100;
                    factions.Get("Emeraldlight").PlayerReputation = -100;
                    factions.Get("Tezctlan").PlayerReputation = -100;
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                    // On failure a venus_spear_hmg_1 item is added to cargo. The fallback removes
                    // no triggers for this id.
                    BasePickupItem quest_item_1 = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("venus_spear_hmg_1");
                    MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, quest_item_1, null, false, true);
                }
            }
            // Миссии Каменные стоячие
            else
            if (mission != null && mission.StoryId.Equals("StandStones"))
            {
                if (success)
                {
                    // Солнечный свет
                    var sunlight = factions.Get("Sunlight", true);
                    string uncap = null;
                    foreach (var station in stations.Values)
                    {
                        // Finds the first uncapturable station owned by Sunlight. uncap stays null
                        // if there is none.
                        if (station.OwnerFactionId == sunlight.Id && station.UncapturableByDefault)
                        {
                            uncap = station.Id;
                            break;
                        }
                    }

                    // Emeraldlight is revealed with half of MaxReputation. Sunlight is locked into
                    // it after the reveal, as in the Eradication branch.
                    FactionSystem.RevealFaction(factions, missions, stations, travelMetadata, spaceTime, "Emeraldlight", uncap, Data.Global.MaxReputation / 2);
                    FactionSystem.LockFaction(factions, missions, stations, spaceTime, travelMetadata, news, sunlight.Id, "Emeraldlight");
                }
                else
                {
                    MissionStoryFallback(mission, storyTriggers, raidMetadata);
                }
            }

            // This step runs after any branch, for unknown story ids and for a null mission too.
            // The skull is given only when the mission succeeded or the squad evacuated, the gift
            // was spawned, and it has not been received yet.
            if ((success || evacuate) && storyTriggers.IsPassed(SPAWN_GIFT) && !storyTriggers.IsPassed(GIFT_RECEIVED))
            {
                BasePickupItem item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory("skull_feathered_serpent");
                // ExaminedItem is cleared so the skull is added as unexamined.
                item.ExaminedItem = false;
                MagnumCargoSystem.AddCargo(magnumCargo, spaceTime, item);
                // Both the briefing flag and GIFT_RECEIVED are passed. GIFT_RECEIVED blocks
                // NeedSpawnKsiomara from spawning the gift again.
                storyTriggers.Pass("ksiomara_gift_briefing");
                storyTriggers.Pass(GIFT_RECEIVED);
            }
            // SPAWN_GIFT is removed on every call. After a failed mission without evacuation, no
            // skull is given, and NeedSpawnKsiomara can return true again on the next arrival at
            // venus.
            storyTriggers.Remove(SPAWN_GIFT);
        }

        /// <summary>
        /// Действия для активации скелета Кецалькоатля (Ксиомары) и её появления.
        /// </summary>
        public static void ApplySkull(StoryTriggers storyTriggers, Stations stations, Missions missions, Factions factions,
            SpaceTime spaceTime, TravelMetadata travelMetadata, BasePickupItem item)
        {
            // Нашли скелет
            if (storyTriggers.IsPassed(ACTIVATE_GIFT) || !item.Id.Equals("skull_feathered_serpent"))
                return;

            // The trigger is passed before the scenario runs and even when no SpaceGameMode
            // instance exists. A later call with the skull then returns early.
            storyTriggers.Pass(ACTIVATE_GIFT);
            if (SingletonMonoBehaviour<SpaceGameMode>.Instance != null)
                SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId("Xiomara_GiftActivated");
        }

        /// <summary>
        /// Вызывается при попытке посетить станцию. Можно запретить доступ.
        /// </summary>
        /// <param name="storyTriggers"></param>
        /// <param name="factions"></param>
        /// <param name="station"></param>
        /// <param name="ignoreFastTrade"> Позволяет убрать запрет на быструю торговлю со станции.</param>
        /// <returns> true, если посетить можно.</returns>
        public static bool CanVisitStation(StoryTriggers storyTriggers, Factions factions, Station station, out bool ignoreFastTrade)
        {
            // The out value is set first so every return path has it. It becomes true only when
            // the player may enter the gated SinkholeOasis.
            ignoreFastTrade = false;
            // The gate applies only to SinkholeOasis, after the gift is activated and before the
            // peace visit mission is created.
            if (station.Id == "SinkholeOasis" && storyTriggers.IsPassed(ACTIVATE_GIFT) &&
                !storyTriggers.IsPassed(SINKHOLE1_CREATED))
            // Не дали попасть на предложенную проверку
            {
                var f = factions.Get("RealWare", true);
                // Entry requires a RealWare reputation of at least 75. For example, 74.9 is denied
                // and 75 is allowed.
                if (f.PlayerReputation < 75)
                {
                    // The denial dialogs run as a coroutine, so this method returns false at once
                    // without waiting for them.
                    SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ProcessRealwireSinkholeDeniedDialog(f));
                    return false;
                }
                ignoreFastTrade = true;
            }
            return true;
        }

        /// <summary>
        /// Posibility to send brifing message for any station. For now minimum example is realised.
        /// </summary>
        /// <param name="storyTriggers"></param>
        /// <param name="station"></param>
        /// <param name="message"> Опциональный брифинг </param>
        /// <returns> true, если у станции есть опциональные сообщения.</returns>
        public static bool ShowBriefingMessageOnPeaceStation(StoryTriggers storyTriggers, Station station, out string message)
        {
            // Uses the same condition as the CanVisitStation gate but ignores reputation, so the
            // briefing text is offered whenever the gate is active.
            if (station.Id == "SinkholeOasis" && storyTriggers.IsPassed(ACTIVATE_GIFT) &&
                !storyTriggers.IsPassed(SINKHOLE1_CREATED))
            // Не дали попасть на предложенную проверку
            {
                message = Localization.Get("ui.dialog.jane_sinkhole_visited");
                return true;
            }
            // Outside the gate the message is an empty string, never null.
            message = string.Empty;
            return false;
        }

        /// <summary>
        /// Создаем необходимую миссию.
        /// </summary>
        public static void SpawnPeaceVisitMission(MissionFactory missionFactory, Missions missions, StoryTriggers storyTriggers, TravelMetadata travelMetadata,
            RaidMetadata raidMetadata, Mercenaries mercenaries, Stations stations, ref InputMapData inputMapData)
        {
            // Builds the SinkholePeaceVisit mission from its story record, then copies its
            // bramfatura, win condition and world into the raid metadata.
            var mission = MissionSystem.CreateMission(missionFactory, missions, travelMetadata,
                Data.StoryMissions.GetRecord("SinkholePeaceVisit"), stations);
            raidMetadata.BramfaturaId = mission.BramfaturaId;
            raidMetadata.WinCondition = mission.WinCondition;
            // The reset is called on the win condition now held by raidMetadata, before the raid
            // starts.
            raidMetadata.WinCondition.ResetProcMissionParameters();
            raidMetadata.RaidType = RaidType.StoryMission;
            raidMetadata.World = mission.WorldStructure;
            mercenaries.MercenaryInRaid.EnabledProgression = true;
            // Because inputMapData is passed by ref, the caller's variable receives these writes:
            // it is set to the world's start location with no transition and spawn index 0.
            inputMapData.locationId = raidMetadata.World.StartLocation.UniqueInternalID;
            inputMapData.transitionType = TransitionType.None;
            inputMapData.spawnIndex = 0;
            // Passing SINKHOLE1_CREATED closes the gate in CanVisitStation and
            // ShowBriefingMessageOnPeaceStation. A failed visit removes it again in
            // MissionFinished.
            storyTriggers.Pass(SINKHOLE1_CREATED);
        }

        /// <summary>
        /// Shows RealWare's refusal first and waits while a NarrativeTextScreen is showing,
        /// yielding null so it checks again on each step of the coroutine. Jane's reply is shown
        /// only after that, so the second dialog does not replace the first while it is still open.
        /// </summary>
        private static IEnumerator ProcessRealwireSinkholeDeniedDialog(Faction realwareFaction)
        {
            UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(realwareFaction.Portrait, $"faction.{realwareFaction.Id}.name", Localization.Get("ui.dialog.realware_denied"), null, true)).Show(false);
            while (UI.IsShowing<NarrativeTextScreen>())
                yield return null;
            UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(Data.JanePortrait, $"ui.triggerdialog.jane", Localization.Get("ui.dialog.jane_denied"), null, true)).Show(false);
        }
    }
}
