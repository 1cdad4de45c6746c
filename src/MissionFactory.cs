/*
 * Builds Mission objects for the game, either from a fixed story record or by rolling a procedural
 * mission for a station and a pair of factions. Story missions load a prebuilt world structure and
 * copy per-stage point limits from the record. Procedural missions roll difficulty, lifetime and
 * an objective variant, then run a fixed chain: win condition, generated stage layout with one
 * dungeon plan per location, drop point limits, rewards and reputation. Later steps read what
 * earlier ones wrote, such as the win condition parameters and the location plan map, so the order
 * of that chain matters. All services come from the injected State container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
    /// <summary>
    /// Creates missions; it keeps no state besides the injected State, and each public call returns
    /// a new Mission.
    /// </summary>
    [RegisterInState]
    public class MissionFactory
    {
        /// <summary>
        /// Inclusive bounds for the rolled difficulty. Callers add 1 to the maximum because integer
        /// Random.Range excludes its upper bound, so values 1 through 5 can all occur.
        /// </summary>
        private const int MIN_MISSION_DIFFICULTY = 1;
        private const int MAX_MISSION_DIFFICULTY = 5;

        /// <summary>
        /// Supplies SpaceTime, Factions, Stations, Difficulty, MagnumProgression and ItemsPrices;
        /// every public method reads from it, so it must be injected before any call.
        /// </summary>
        [InjectState]
        private readonly State _state;

        /// <summary>
        /// Turns a story record into a mission. It copies ids and tech level, then loads the world
        /// structure from the record's content asset. It then builds one dungeon plan per location,
        /// adds the listed prize items and sets the reputation change against the victim faction.
        /// </summary>
        public Mission CreateStoryMission(StoryMissionRecord missionRecord)
        {
            var spaceTime = _state.Get<SpaceTime>();
            var factions = _state.Get<Factions>();
            var stations = _state.Get<Stations>();
            // Kept for its station type when biome drop lists are enabled; the initializer below
            // looks the station up again for its bramfatura id.
            var station = stations.Get(missionRecord.StationId);

            // Expiry is set a hundred years out, far beyond the hours-long lifetime rolled for
            // procedural missions.
            var mission = new Mission
            {
                IsStoryMission = true,
                StationId = missionRecord.StationId,
                StoryId = missionRecord.Id,
                BeneficiaryFactionId = missionRecord.BeneficiaryFactionId,
                VictimFactionId = missionRecord.VictimFactionId,
                CreationTime = spaceTime.Time,
                ExpireTime = spaceTime.Time.AddYears(100),
                BramfaturaId = stations.Get(missionRecord.StationId).BramfaturaId,
                StagesNameId = missionRecord.Id,
                MinTechLevel = missionRecord.MinTechLevel
            };

            // A non-empty override replaces the station's bramfatura; null or empty keeps the
            // station's own.
            if (!string.IsNullOrEmpty(missionRecord.OverrideBramfaturaId))
            {
                mission.BramfaturaId = missionRecord.OverrideBramfaturaId;
            }

            // The win condition comes straight from the record here; procedural missions build
            // theirs in InitProceduralMissionWinCondition instead.
            mission.WinCondition.Init(missionRecord);
            mission.WorldStructure = GameWorldStructure.LoadWorldStructure(string.Empty, missionRecord.ContentDescriptor as TextAsset);

            foreach (var location in mission.WorldStructure.Locations)
            {
                // Each location loads a stored plan keyed by its internal id. The point limits are
                // then zeroed, so a location with no entry in the per-stage tables gets no item or
                // monster budget rather than whatever the stored plan carried.
                DungeonGenerationPlanLoader.LoadPlan(out var dungeonPlan, location.UniqueInternalID);
                dungeonPlan.ItemsPointsLimit = 0;
                dungeonPlan.MonstersPointsLimit = 0;

                if (missionRecord.UseBiomeDropLists)
                {
                    // Adds the station type as an extra monster table id, the same value
                    // procedural missions pass as their monster drop table.
                    dungeonPlan.MonstersTableIds.Add(station.Record.StationType);
                }

                // The per-stage tables are keyed by the location's CustomID (for example
                // "stage2"), not by the internal id used as the LocationPlans key.
                if (missionRecord.ItemsPointsByStages.TryGetValue(location.CustomID, out var itemPoints))
                {
                    dungeonPlan.ItemsPointsLimit = itemPoints;
                }

                if (missionRecord.MonsterPointsByStages.TryGetValue(location.CustomID, out var monsterPoints))
                {
                    dungeonPlan.MonstersPointsLimit = monsterPoints;
                }

                mission.LocationPlans.Add(location.UniqueInternalID, dungeonPlan);
            }

            foreach (var itemId in missionRecord.PrizeItems)
            {
                // Each prize id becomes a reward item through the shared ItemFactory instance;
                // story missions get no point-based rolled reward.
                MissionSystem.AddReward(SingletonMonoBehaviour<ItemFactory>.Instance, mission, itemId);
            }

            // Reputation is derived from the victim faction's power, so the record needs a victim
            // faction id that Factions can resolve.
            var victim = factions.Get(mission.VictimFactionId);
            InitReputation(mission, victim);

            return mission;
        }

        /// <summary>
        /// Rolls a new procedural mission of the given type at a station, with the beneficiary
        /// gaining and the victim losing reputation. Variant, lifetime and difficulty are random.
        /// The remaining steps run in a fixed order because each reads what the previous one wrote.
        /// </summary>
        public Mission CreateProceduralMission(ProceduralMissionType missionType, Station station, Faction beneficiary, Faction victim)
        {
            var spaceTime = _state.Get<SpaceTime>();

            // Invasion missions always have a single variant. Other types ask MissionSystem how
            // many objective variants exist for this faction pair and mission type.
            var variantsCount = missionType == ProceduralMissionType.BramfaturaInvasion
                ? 1
                : MissionSystem.GetObjectiveVariantsCount(beneficiary.FactionType, victim.FactionType, missionType);
            // The variant is 1-based: with 3 variants, Range(1, 4) gives 1, 2 or 3, and later code
            // subtracts 1 to index the objective variant lists.
            var variant = UnityEngine.Random.Range(1, variantsCount + 1);

            // Lifetime in hours, inclusive of both configured bounds: for bounds 24 and 48,
            // Range(24, 49) yields 24 to 48.
            var lifeTime = UnityEngine.Random.Range(Data.Global.MissionMinLifeTimeHours, Data.Global.MissionMaxLifeTimeHours + 1);
            // StoryId is composed from the mission type, both faction types and the variant, so it
            // names this exact sub-type. The world structure starts empty and is filled by
            // GenerateProceduralStructure.
            var mission = new Mission
            {
                StationId = station.Id,
                BeneficiaryFactionId = beneficiary.Id,
                VictimFactionId = victim.Id,
                CreationTime = spaceTime.Time,
                ExpireTime = spaceTime.Time.AddHours(lifeTime),
                BramfaturaId = station.BramfaturaId,
                MissionDifficulty = UnityEngine.Random.Range(MIN_MISSION_DIFFICULTY, MAX_MISSION_DIFFICULTY + 1),
                ProcMissionType = missionType,
                ProcSubTypeVariant = variant,
                StoryId = FormatHelper.ToMissionSubTypeId(
                    missionType,
                    beneficiary.FactionType,
                    victim.FactionType,
                    variant
                ),
                StagesNameId = station.Record.MissionNameTemplateId,
                WorldStructure = new GameWorldStructure()
            };

            // The station's template decides grid size, tilesets, presets, doors and lights for
            // every generated stage.
            var missionTemplateRecord = Data.ProcMissionTemplates.GetRecord(station.Record.MissionTemplateId);
            // Zero variants is only logged here, and creation continues.
            if (variantsCount == 0)
            {
                UnityEngine.Debug.LogError($"Error! Failed create mission, {beneficiary.FactionType}x{victim.FactionType}, of type {mission.ProcMissionType}, no variants!");
            }

            // Order matters here. The win condition must exist before GenerateProceduralStructure,
            // which reads its type and parameters. Drop points must come after the structure,
            // because they iterate the location plans the structure creates.
            InitProceduralMissionWinCondition(mission, beneficiary, victim);
            GenerateProceduralStructure(mission, missionTemplateRecord, beneficiary, victim.Id, station.Record.StationType);
            InitDropPoints(mission, victim);
            InitReward(mission, beneficiary);
            InitReputation(mission, victim);
            return mission;
        }

        /// <summary>
        /// Builds the counter-mission to an existing procedural mission. The type is the
        /// data-defined reverse of the original, the two factions swap roles, and the same station
        /// is reused. Everything else follows CreateProceduralMission, including a fresh random
        /// lifetime, difficulty and variant.
        /// </summary>
        public Mission CreateProceduralReverseMission(Mission originalMission)
        {
            var spaceTime = _state.Get<SpaceTime>();
            var factions = _state.Get<Factions>();
            var stations = _state.Get<Stations>();

            // The original must be procedural, since its ProcMissionType is used to look up the
            // reverse type.
            var newMissionType = Data.ProcMissions.Get(originalMission.ProcMissionType).ReverseMissionType;
            // Beneficiary and victim are swapped relative to the original mission.
            var beneficiary = factions.Get(originalMission.VictimFactionId);
            var victim = factions.Get(originalMission.BeneficiaryFactionId);
            // Unlike CreateProceduralMission, there is no invasion special case, so the variant
            // count always comes from MissionSystem.
            var variantsCount = MissionSystem.GetObjectiveVariantsCount(beneficiary.FactionType, victim.FactionType, newMissionType);
            var variant = UnityEngine.Random.Range(1, variantsCount + 1);

            var lifeTime = UnityEngine.Random.Range(Data.Global.MissionMinLifeTimeHours, Data.Global.MissionMaxLifeTimeHours + 1);
            var station = stations.Get(originalMission.StationId);
            var mission = new Mission
            {
                StationId = station.Id,
                BeneficiaryFactionId = originalMission.VictimFactionId,
                VictimFactionId = originalMission.BeneficiaryFactionId,
                CreationTime = spaceTime.Time,
                ExpireTime = spaceTime.Time.AddHours(lifeTime),
                BramfaturaId = station.BramfaturaId,
                MissionDifficulty = UnityEngine.Random.Range(MIN_MISSION_DIFFICULTY, MAX_MISSION_DIFFICULTY + 1),
                ProcMissionType = newMissionType,
                ProcSubTypeVariant = variant,
                StoryId = FormatHelper.ToMissionSubTypeId(
                    newMissionType,
                    beneficiary.FactionType,
                    victim.FactionType,
                    variant
                ),
                StagesNameId = station.Record.MissionNameTemplateId,
                WorldStructure = new GameWorldStructure()
            };

            var missionTemplateRecord = Data.ProcMissionTemplates.GetRecord(station.Record.MissionTemplateId);
            if (variantsCount == 0)
            {
                UnityEngine.Debug.LogError($"Error! Failed create mission, {beneficiary.FactionType}x{victim.FactionType}, of type {mission.ProcMissionType}, no variants!");
            }

            InitProceduralMissionWinCondition(mission, beneficiary, victim);
            GenerateProceduralStructure(mission, missionTemplateRecord, beneficiary, victim.Id, station.Record.StationType);
            InitDropPoints(mission, victim);
            InitReward(mission, beneficiary);
            InitReputation(mission, victim);
            return mission;
        }

        /// <summary>
        /// Sets the win condition type and its string parameters for a procedural mission. Later
        /// code relies on parameter positions. Where a target exists, position 0 holds its id and
        /// position 1 the count. For Infiltration, position 0 holds the group count; for Defense
        /// and Security, it holds the duration.
        /// </summary>
        private void InitProceduralMissionWinCondition(Mission mission, Faction beneficiary, Faction victim)
        {
            var missionSubtype = Data.ProcMissions.Get(mission.ProcMissionType);
            // The objective count is rolled per mission type, inclusive of both bounds: for
            // example 2 to 4 from Range(2, 5). Types that take no count ignore it.
            var objectivesCount = UnityEngine.Random.Range(
                missionSubtype.MinObjectivesCount,
                missionSubtype.MaxObjectivesCount + 1
            );
            var beneficiaryType = beneficiary.FactionType;
            var victimType = victim.FactionType;

            switch (mission.ProcMissionType)
            {
                case ProceduralMissionType.RaiderCapture:
                    // The single parameter is the fraction of enemies that must be killed, written
                    // as a string.
                    mission.WinCondition.WinCondition = WinCondition.KillAllPercent;
                    mission.WinCondition.WinConditionParameters.Add("0.5");
                    break;
                case ProceduralMissionType.Elimination:
                    mission.WinCondition.WinCondition = WinCondition.KillMonster;
                    // ProcSubTypeVariant is 1-based, hence the -1. The monster variant list must
                    // have at least as many entries as the variant count.
                    var eliminationTarget = Data.ProcMissionObjectives.Get(beneficiaryType, victimType)
                        .MonsterVariants[mission.ProcSubTypeVariant - 1];
                    mission.WinCondition.WinConditionParameters.Add(eliminationTarget);
                    mission.WinCondition.WinConditionParameters.Add(objectivesCount.ToString());
                    break;
                case ProceduralMissionType.CEOElimination:
                    mission.WinCondition.WinCondition = WinCondition.KillMonster;
                    // The CEO target comes from the victim faction record and is always a single
                    // kill.
                    mission.WinCondition.WinConditionParameters.Add(victim.Record.CeoMobClassId);
                    mission.WinCondition.WinConditionParameters.Add(1.ToString());
                    break;
                case ProceduralMissionType.BramfaturaInvasion:
                    mission.WinCondition.WinCondition = WinCondition.Custom;
                    break;
                case ProceduralMissionType.Escort:
                    mission.WinCondition.WinCondition = WinCondition.EscortVIP;
                    // Escort looks up its objectives with the faction types in victim-first order,
                    // the reverse of Elimination, Sabotage and Espionage.
                    var escortTarget = Data.ProcMissionObjectives.Get(victimType, beneficiaryType)
                        .MonsterVariants[mission.ProcSubTypeVariant - 1];
                    mission.WinCondition.WinConditionParameters.Add(escortTarget);
                    break;
                case ProceduralMissionType.Sabotage:
                    mission.WinCondition.WinCondition = WinCondition.KillObstacle;
                    var sabotageObstacle = Data.ProcMissionObjectives.Get(beneficiaryType, victimType)
                        .ObstacleVariants[mission.ProcSubTypeVariant - 1];
                    mission.WinCondition.WinConditionParameters.Add(sabotageObstacle);
                    mission.WinCondition.WinConditionParameters.Add(objectivesCount.ToString());
                    break;
                case ProceduralMissionType.Espionage:
                    mission.WinCondition.WinCondition = WinCondition.ItemInInventoryById;
                    var espionageItem = Data.ProcMissionObjectives.Get(beneficiaryType, victimType)
                        .ItemVariants[mission.ProcSubTypeVariant - 1];
                    mission.WinCondition.WinConditionParameters.Add(espionageItem);
                    mission.WinCondition.WinConditionParameters.Add(objectivesCount.ToString());
                    break;
                case ProceduralMissionType.Robbery:
                    // Collects the ids of barter-resource trash items that are not also usable
                    // items. The target is one of these, picked at random, independent of the
                    // factions.
                    List<string> itemsPool = new List<string>();
                    foreach (TrashRecord trashRecord in from CompositeItemRecord r in Data.Items.Records
                                                        let trashRecord = r.GetRecord<TrashRecord>()
                                                        let isUsableItem = r.GetRecord<UsableItemRecord>() != null
                                                        where trashRecord != null && !isUsableItem &&
                                                              trashRecord.SubType == TrashSubtype.BartherResource
                                                        select trashRecord)
                    {
                        itemsPool.Add(trashRecord.Id);
                    }

                    // An empty pool throws, which aborts mission creation.
                    if (itemsPool.Count == 0)
                    {
                        throw new NotImplementedException("No barter resource trash items");
                    }

                    mission.WinCondition.WinCondition = WinCondition.ItemInInventoryById;
                    mission.WinCondition.WinConditionParameters.Add(itemsPool.RandomElement());
                    mission.WinCondition.WinConditionParameters.Add(objectivesCount.ToString());
                    break;
                case ProceduralMissionType.Infiltration:
                    mission.WinCondition.WinCondition = WinCondition.KillMonsterGroups;
                    mission.WinCondition.WinConditionParameters.Add(objectivesCount.ToString());
                    break;
                case ProceduralMissionType.Defense:
                case ProceduralMissionType.Security:
                    mission.WinCondition.WinCondition = WinCondition.Defense;
                    // The only parameter is the defense length in turns, taken from global data.
                    mission.WinCondition.WinConditionParameters.Add(Data.Global.DefenseMissionDurationTurns.ToString());
                    break;
                case ProceduralMissionType.Control:
                    mission.WinCondition.WinCondition = WinCondition.DefenseObstacles;
                    // Like Escort, Control uses the victim-first faction lookup for its obstacle
                    // variant.
                    var defObstacle = Data.ProcMissionObjectives.Get(victimType, beneficiaryType)
                        .ObstacleVariants[mission.ProcSubTypeVariant - 1];
                    mission.WinCondition.WinConditionParameters.Add(defObstacle);
                    mission.WinCondition.WinConditionParameters.Add(objectivesCount.ToString());
                    break;
                case ProceduralMissionType.Ritual:
                    mission.WinCondition.WinCondition = WinCondition.DefenseRitual;
                    break;
                case ProceduralMissionType.Counterattack:
                    mission.WinCondition.WinCondition = WinCondition.Custom;
                    break;
            }
        }

        /// <summary>
        /// Creates the stage locations, a dungeon plan for each, the objective content on the last
        /// stage, the start location and the lift links between stages. The win condition must
        /// already be set. itemsDropTableId and monstersDropTableId are added to every stage plan;
        /// callers pass the victim faction id and the station type.
        /// </summary>
        private void GenerateProceduralStructure(
            Mission mission, 
            ProcMissionTemplate template,
            Faction beneficiary,
            string itemsDropTableId,
            string monstersDropTableId)
        {
            var structure = mission.WorldStructure;
            // Fetched before any location is added; the lift links between stages are added to
            // this map near the end.
            var mainConnections = structure.GetConnectionsMap(TransitionType.Lifts);

            var presets = Data.PresetsMap.GetPresets(template.PresetFolders[0]);
            var difficultyRecord = Data.MissionDifficulty.Get(mission.MissionDifficulty);
            var difficultySettings = _state.Get<Difficulty>();

            // The stage count is a roll within the difficulty record plus the difficulty preset
            // modifier, floored at 2. Example: MinStages 3 and MaxStages 5 roll 3 to 5. With a
            // modifier of -1.6, which rounds to -2, a roll of 3 gives 1, and Max raises that to 2.
            var desiredStagesCount = Mathf.Max(2, 
                UnityEngine.Random.Range(difficultyRecord.MinStages, difficultyRecord.MaxStages + 1) +
                Mathf.RoundToInt(difficultySettings.Preset.MissionStageCountMod));
            var locations = new List<GameLocation>(desiredStagesCount);
            var magnum = _state.Get<MagnumProgression>();
            // Defense, Control and Security are played on a single stage, set below.
            var isStaticLocation = mission.ProcMissionType == ProceduralMissionType.Defense
                                   || mission.ProcMissionType == ProceduralMissionType.Control
                                   || mission.ProcMissionType == ProceduralMissionType.Security;

            // True only for Defense and Security. This flag, not isStaticLocation, is what
            // GenerateProceduralPlan receives, so a Control mission gets a single stage with the
            // regular lift, room and corridor rules.
            var spawnPointsAtStart = (mission.ProcMissionType == ProceduralMissionType.Defense
                                     || mission.ProcMissionType == ProceduralMissionType.Security);

            // Picks an index into the beneficiary's semicolon-separated localized name list:
            // "A;B;C" has two separators, so the index is 0, 1 or 2.
            var namesLine = Localization.Get($"mission.{beneficiary.FactionType}.names");
            var namesCount = namesLine.Count(x => x == ';');
            mission.ProcMissionNameIndex = UnityEngine.Random.Range(0, namesCount + 1);

            if (isStaticLocation)
            {
                desiredStagesCount = 1;
            }

            // Stages are numbered from 1 as "stage1", "stage2" and so on. Later code finds the
            // first stage and renumbers stages by these ids.
            for (int i = 1; i <= desiredStagesCount; i++)
            {
                var stage = new GameLocation(Vector2.zero, LocationType.Randomized, 1, 1);
                stage.CustomID = $"stage{i}";
                locations.Add(stage);
                structure.AddLocation(stage);
            }

            foreach (var nextLocation in locations)
            {
                var fillType = template.FillType;
                var surfaceTilesets = template.SurfaceTilsets;
                var cornerwallTilesets = template.CornerWallTilesets;
                var firstStage = false;
                // The first stage uses the primary preset folder with the base tilesets and fill.
                // Later stages use the alternate set when the template lists a second folder, and
                // otherwise the same primary values.
                if (nextLocation.CustomID == "stage1")
                {
                    firstStage = true;
                    presets = Data.PresetsMap.GetPresets(template.PresetFolders[0]);
                }
                else
                {
                    presets = Data.PresetsMap.GetPresets(template.PresetFolders.Count > 1 ? template.PresetFolders[1] : template.PresetFolders[0]);
                    fillType = template.PresetFolders.Count > 1 ? template.FillTypeAlt : template.FillType;
                    surfaceTilesets = template.PresetFolders.Count > 1 ? template.SurfaceTilsetsAlt : template.SurfaceTilsets;
                    cornerwallTilesets = template.PresetFolders.Count > 1 ? template.CornerWallTilesetsAlt : template.CornerWallTilesets;
                }

                var dungeonPlan = GenerateProceduralPlan(mission, template, presets, spawnPointsAtStart, surfaceTilesets, cornerwallTilesets, fillType, firstStage);
                // Drop tables are added per stage here; the arrival location created later gets
                // none.
                dungeonPlan.MonstersTableIds.Add(monstersDropTableId);
                dungeonPlan.ItemsTableIds.Add(itemsDropTableId);

                mission.LocationPlans.Add(nextLocation.UniqueInternalID, dungeonPlan);
            }

            // After the loop, presets holds the last stage's presets. So the objective rooms below
            // come from the alternate folder whenever there are two folders and more than one
            // stage.
            var endStage = locations.Last();
            var endPlan = mission.LocationPlans[endStage.UniqueInternalID];
            switch (mission.WinCondition.WinCondition)
            {
                case WinCondition.KillMonster:
                    // The CEO target is placed by a dedicated room below, not by extra drops.
                    // Other kill targets are added to the last stage once per required kill: a
                    // count of "2" adds the id twice.
                    if (mission.ProcMissionType != ProceduralMissionType.CEOElimination)
                    {
                        var monsterCount = mission.WinCondition.WinConditionParameters[1].ParseInt();
                        for (var i = 0; i < monsterCount; i++)
                        {
                            endPlan.AdditionalMonsterIdsDrop.Add(mission.WinCondition.WinConditionParameters[0]);
                        }
                    }

                    break;
                case WinCondition.ItemInInventoryById:
                    {
                        var itemId = mission.WinCondition.WinConditionParameters[0];
                        var itemCount = mission.WinCondition.WinConditionParameters[1].ParseInt();
                        // Spreads the required quest items over the stages, starting from the last
                        // one.
                        InitQuestItems(mission, itemCount, itemId);
                        break;
                    }
                case WinCondition.KillObstacle:
                    foreach (var stage in locations)
                    {
                        // Adds one counter per stage, each starting at -1.
                        mission.WinCondition.StageCounters.Add(stage.CustomID, -1);
                    }

                    break;
                case WinCondition.DefenseObstacles:
                    {
                        // Reads the room count from position 1 and the objective room definition
                        // from position 0, as written for Control.
                        var suplyRoomsCount = mission.WinCondition.WinConditionParameters[1].ParseInt();
                        var suplyRoomsDef = mission.WinCondition.WinConditionParameters[0];
                        var suplyRoom = endPlan.AddRule();
                        suplyRoom.RuleType = PresetRuleType.ObjectiveRooms;
                        suplyRoom.Count = suplyRoomsCount;
                        suplyRoom.PresetBinaryIds.Add(presets.GetRandomObjectiveBinaryId(suplyRoomsDef));
                        break;
                    }
                case WinCondition.KillMonsterGroups:
                    foreach (var stage in locations)
                    {
                        mission.WinCondition.StageCounters.Add(stage.CustomID, -1);
                    }

                    // For Infiltration, position 0 holds the group count; the groups are spread
                    // over the stages with a tech level bonus from global data.
                    var monstersPerObstacle = mission.WinCondition.WinConditionParameters[0].ParseInt();
                    InitQuestMonsterGroups(mission, monstersPerObstacle, Data.Global.InfiltrationMonsterGroupTechLevelBonus);
                    break;
                case WinCondition.DefenseRitual:
                    var ritualRoom = endPlan.AddRule();
                    ritualRoom.RuleType = PresetRuleType.ObjectiveRooms;
                    ritualRoom.Count = 1;
                    ritualRoom.PresetBinaryIds.Add(presets.GetRandomObjectiveBinaryId("RitualPlace"));
                    break;
                case WinCondition.EscortVIP:
                case WinCondition.EscortToBunker:
                    var bunkerRoom = endPlan.AddRule();
                    bunkerRoom.RuleType = PresetRuleType.ObjectiveRooms;
                    bunkerRoom.Count = 1;
                    bunkerRoom.PresetBinaryIds.Add(presets.GetRandomObjectiveBinaryId("EscortBunker"));
                    break;
            }

            // Counterattack's win condition is Custom, so its ritual room is added here, outside
            // the switch.
            if (mission.ProcMissionType == ProceduralMissionType.Counterattack)
            {
                var ritualRoom = endPlan.AddRule();
                ritualRoom.RuleType = PresetRuleType.ObjectiveRooms;
                ritualRoom.Count = 1;
                ritualRoom.PresetBinaryIds.Add(presets.GetRandomObjectiveBinaryId("RitualPlace"));
            }

            if (mission.ProcMissionType == ProceduralMissionType.CEOElimination)
            {
                // CEO missions replace the composed sub-type id with a fixed story id.
                mission.StoryId = "CEO_Eilimination";

                var ritualRoom = endPlan.AddRule();
                ritualRoom.RuleType = PresetRuleType.ObjectiveRooms;
                ritualRoom.Count = 1;
                ritualRoom.PresetBinaryIds.Add(presets.CEORooms.RandomElement());
            }

            // With a spaceship start, a separate static arrival location becomes the start, built
            // from the primary folder's shuttle arrival presets. It is linked by spaceship to
            // socket 1 of the first stage, which gets a Spaceships rule listing every shuttle
            // preset. Otherwise the first stage is the start and gets a spawn room rule.
            if (template.StartFromSpaceship)
            {
                presets = Data.PresetsMap.GetPresets(template.PresetFolders[0]);
                var arrivalLocation = new GameLocation(Vector2.zero, LocationType.Static, 1, 1);
                arrivalLocation.CustomID = "arrival";
                var arrivalRule = new DungeonGenerationPlan();
                var arrivalRoom = arrivalRule.AddRule();
                // Needs at least one shuttle arrival preset in the primary folder; the pick is
                // uniform over that list.
                var randIndex = UnityEngine.Random.Range(0, presets.ShuttlesArrival.Count);
                arrivalRoom.RuleType = PresetRuleType.StaticLocation;
                arrivalRoom.PresetBinaryIds.Add(presets.ShuttlesArrival[randIndex]);

                structure.AddLocation(arrivalLocation);
                structure.StartLocation = arrivalLocation;
                mission.LocationPlans.Add(arrivalLocation.UniqueInternalID, arrivalRule);


                var spaceshipsConnections = structure.GetConnectionsMap(TransitionType.Spaceships);

                var shuttlesRule = mission.LocationPlans[locations[0].UniqueInternalID].AddRule();
                shuttlesRule.RuleType = PresetRuleType.Spaceships;
                shuttlesRule.Count = 1;
                shuttlesRule.PresetBinaryIds.AddRange(presets.Shuttles);

                spaceshipsConnections.AddConnection(arrivalLocation, 1, locations[0], 1);
            }
            else
            {
                var spawnPointsRule = mission.LocationPlans[locations[0].UniqueInternalID].AddRule();
                structure.StartLocation = locations[0];
                spawnPointsRule.RuleType = PresetRuleType.RoomsGroup;
                spawnPointsRule.Count = 1;
                spawnPointsRule.PresetBinaryIds.AddRange(presets.SpawnPointRooms);
            }

            // Links consecutive stages by lifts, joining stage i+1 to stage i on socket i+1. With
            // three stages, stage2 joins stage1 on socket 1 and stage3 joins stage2 on socket 2. A
            // single static stage gets no links.
            if (!isStaticLocation)
            {
                for (var i = 0; i < desiredStagesCount - 1; i++)
                {
                    var socketNumber = i + 1;
                    mainConnections.AddConnection(locations[i + 1], socketNumber, locations[i], socketNumber);
                }
            }

            // Invasion stages are renumbered last, so the "stage1" lookups above still match. With
            // BramEngStartStage 3 the offset is 2, so stage1 becomes stage3 and stage2 becomes
            // stage4; "arrival" is left unchanged.
            if (mission.ProcMissionType == ProceduralMissionType.BramfaturaInvasion)
            {
                var stageOffset = magnum.BramEngStartStage - 1;
                foreach (var location in structure.Locations)
                {
                    if (location.CustomID.Contains("stage"))
                    {
                        var stageNumber = location.CustomID.Replace("stage", string.Empty).ParseInt();
                        location.CustomID = $"stage{stageNumber + stageOffset}";
                    }
                }
            }
        }

        /// <summary>
        /// Builds one stage's dungeon plan from the template: grid size, door obstacles, light and
        /// tilesets. It then adds either the lift, room and corridor rules with optional door and
        /// pass rules, or a single static defense preset, and finally any border fill rule.
        /// Alternate template values, at index 1, apply to every stage except the first.
        /// </summary>
        private DungeonGenerationPlan GenerateProceduralPlan(
            Mission mission, 
            ProcMissionTemplate template,
            BinaryPresetsMap.Presets presets, 
            bool isStaticLocation,
            List<string> surfaceTilesets,
            List<string> cornerwallTilesets,
            PresetRuleType fillType,
            bool isFirstStage)
        {
            var plan = new DungeonGenerationPlan();
            var difficultyRecord = Data.MissionDifficulty.Get(mission.MissionDifficulty);
            
            plan.MapGridWidth = template.GridWidth;
            plan.MapGridHeight = template.GridHeight;
            
            // Door names resolve to obstacle ids; an empty id leaves the plan's existing door
            // entries unchanged.
            var vertDoorId = SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstacleId(template.VerticalDoorObstacleName);
            var horDoorId = SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstacleId(template.HorizontalDoorObstacleName);
            if (!isFirstStage && template.PresetFolders.Count > 1)
            {
                vertDoorId = SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstacleId(template.VerticalDoorObstacleNameAlt);
                horDoorId = SingletonMonoBehaviour<MapObstacleFactory>.Instance.GetObstacleId(template.HorizontalDoorObstacleNameAlt);
            }

            for (var i = 0; i < plan.VertDoorIds.Count; i++)
            {
                if (!string.IsNullOrEmpty(vertDoorId))
                {
                    plan.VertDoorIds[i] = vertDoorId;
                }
            }

            for (var i = 0; i < plan.HorDoorIds.Count; i++)
            {
                if (!string.IsNullOrEmpty(horDoorId))
                {
                    plan.HorDoorIds[i] = horDoorId;
                }
            }

            int pick1, pick2;
            // Uses index 0 for the first stage or when a list has one value, and index 1
            // otherwise. Each list needs at least one entry, and a second entry when it has more
            // than one.
            pick1 = (isFirstStage || template.GlobalLights.Count == 1) ? 0 : 1;
            pick2 = (isFirstStage || template.GlobalLightIntensities.Count == 1) ? 0 : 1;
            plan.GlobalLightColor = template.GlobalLights[pick1];
            plan.GlobalLightIntensity = template.GlobalLightIntensities[pick2];

            // Each surface slot the plan already has is filled from the tileset name at the same
            // index, so the name list needs at least as many entries as there are slots; the tile
            // index is always 0.
            for (int i = 0; i < plan.SurfaceTileIds.Count; i++)
            {
                var tileset = Data.Tilesets.GetByName(surfaceTilesets[i]);
                plan.SurfaceTileIds[i] = new TileId
                {
                    tilesetId = tileset.Id,
                    index = 0
                };
            }

            for (int i = 0; i < plan.CornerWallTileIds.Count; i++)
            {
                var tileset = Data.Tilesets.GetByName(cornerwallTilesets[i]);
                plan.CornerWallTileIds[i] = new TileId
                {
                    tilesetId = tileset.Id,
                    index = 0
                };
            }
            
            if (!isStaticLocation)
            {
                var elevatorsRule = plan.AddRule();
                elevatorsRule.RuleType = PresetRuleType.Lifts;
                elevatorsRule.PresetBinaryIds.AddRange(presets.Elevators);
            
                var roomsRule = plan.AddRule();
                roomsRule.RuleType = PresetRuleType.RoomsGroup;
                // Room and corridor counts are rolled inclusively within the difficulty record's
                // bounds.
                roomsRule.Count = UnityEngine.Random.Range(difficultyRecord.MinRooms, difficultyRecord.MaxRooms + 1);
                roomsRule.PresetBinaryIds.AddRange(presets.Common);
            
                var corrRule = plan.AddRule();
                corrRule.RuleType = PresetRuleType.PresetCorridors;
                corrRule.Count = UnityEngine.Random.Range(difficultyRecord.MinCorridors, difficultyRecord.MaxCorridors + 1);
                corrRule.PresetBinaryIds.AddRange(presets.Corridors);

                // Apply per-location preset rules (NoDoors, Passes)
                int sharedRuleIndex = (isFirstStage || template.NoDoors.Count == 1) ? 0 : 1;
                // Same index rule as for the lights: the first stage or a single-entry list uses
                // 0, otherwise 1.
                if (template.NoDoors[sharedRuleIndex])
                {
                    var noDoorsRule = plan.AddRule();
                    noDoorsRule.RuleType = PresetRuleType.NoDoors;
                }

                sharedRuleIndex = (isFirstStage || template.ShortPassesChances.Count == 1) ? 0 : 1;
                if (template.ShortPassesChances[sharedRuleIndex] > 0f)
                {
                    var passesRule = plan.AddRule();
                    passesRule.RuleType = PresetRuleType.ShortPasses;
                    // The chance is stored as a percentage count: 0.25 gives 25, and 0.004 rounds
                    // to 0. A chance of 0 or less adds no rule at all.
                    passesRule.Count = Mathf.RoundToInt(template.ShortPassesChances[sharedRuleIndex] * 100);
                }

                sharedRuleIndex = (isFirstStage || template.LongPassesChances.Count == 1) ? 0 : 1;
                if (template.LongPassesChances[sharedRuleIndex] > 0f)
                {
                    var passesRule = plan.AddRule();
                    passesRule.RuleType = PresetRuleType.LongPasses;
                    passesRule.Count = Mathf.RoundToInt(template.LongPassesChances[sharedRuleIndex] * 100);
                }
            }
            else
            {
                // Static stages get one randomly chosen defense preset in place of generated
                // rooms; the Defense list must not be empty.
                var specialRule = plan.AddRule();
                specialRule.RuleType = PresetRuleType.StaticLocation;
                specialRule.Count = 1;
                specialRule.PresetBinaryIds.Add(presets.Defense[UnityEngine.Random.Range(0, presets.Defense.Count)]);
            }

            // Only the four border fill types add a fill rule; any other fill type adds nothing.
            if (fillType == PresetRuleType.FillBordersSolid
                || fillType == PresetRuleType.FillBordersSpace
                || fillType == PresetRuleType.FillBordersAsteroid
                || fillType == PresetRuleType.FillBordersStation)
            {
                var fillRule = plan.AddRule();
                fillRule.RuleType = fillType;
            }
            return plan;
        }

        /// <summary>
        /// Gives every location plan the same item and monster point budgets, including an arrival
        /// location if one exists. Example: 50 monster points per stage plus power 10 times a
        /// multiplier of 2 makes 70, and a preset multiplier of 1.2 gives 84.
        /// </summary>
        private void InitDropPoints(Mission mission, Faction victim)
        {
            var difficulty = _state.Get<Difficulty>();
            var difficultyRecord = Data.MissionDifficulty.Get(mission.MissionDifficulty);
            var prizeSettings = Data.PrizesByRatings.Get(mission.ProcMissionType, mission.MissionDifficulty);

            // The item budget ignores faction power; only the monster budget grows with the
            // victim's power.
            var itemPoints = Mathf.RoundToInt(difficultyRecord.ItemPointsPerStage * difficulty.Preset.ItemPoints);
            var monsterPoints = Mathf.RoundToInt((difficultyRecord.MonsterPointsPerStage + victim.Power * prizeSettings.PowerToMonsterPointsMult) * difficulty.Preset.MonsterPoints);

            foreach (var item in mission.LocationPlans)
            {
                item.Value.ItemsPointsLimit = itemPoints;
                item.Value.MonstersPointsLimit = monsterPoints;
            }
        }

        /// <summary>
        /// Rolls a reward budget and spends it on item rewards in a fixed order: equipment, station
        /// production, chips, then up to the configured number of consumables. Faction-specific
        /// lists come first, with general lists as a fallback only when the faction record allows
        /// them. The unspent remainder is stored as RemainsRewardPoints.
        /// </summary>
        private void InitReward(Mission mission, Faction beneficiary)
        {
            var difficulty = _state.Get<Difficulty>();
            var magnum = _state.Get<MagnumProgression>();

            var prizeSettings = Data.PrizesByRatings.Get(mission.ProcMissionType, mission.MissionDifficulty);
            // Example: a roll of 120, plus power 20 times a multiplier of 2 (40), gives 160. A
            // preset multiplier of 1.0 keeps 160, and a news bonus of 10 makes 170, which is
            // stored as OriginalRewardPoints before any spending.
            var rewardPoints = (UnityEngine.Random.Range(prizeSettings.MinPrizePoints, prizeSettings.MaxPrizePoints + 1)
                                + Mathf.RoundToInt(beneficiary.Power * prizeSettings.PowerToPrizePointsMult))
                                * difficulty.Preset.MissionRewardPoints;
            rewardPoints += magnum.NewsAnalyticsDepartmentRewardPoints;

            mission.OriginalRewardPoints = Mathf.RoundToInt(rewardPoints);

            // The budget is passed by ref, so each category works with whatever the earlier ones
            // left.
            if (!GenerateReward(mission, beneficiary, ref rewardPoints,
                                FactionDropCollection.TradeItemsFor.Equipment) && beneficiary.Record.UseGeneralRewards)
            {
                GenerateReward(mission, beneficiary, ref rewardPoints, FactionDropCollection.TradeItemsFor.GeneralEquipment);
            }

            GenerateRewardFromStationProduction(mission, beneficiary, ref rewardPoints);
            GenerateReward(mission, beneficiary, ref rewardPoints, FactionDropCollection.TradeItemsFor.Chips);
            
            // Each pass tries one consumable; a failed pass falls back to general consumables when
            // the faction allows it.
            for (var i = 0; i < Data.Global.MissionRewardMaxConsumables; i++)
            {
                if (!GenerateReward(mission, beneficiary, ref rewardPoints, FactionDropCollection.TradeItemsFor.Consumables) && beneficiary.Record.UseGeneralRewards)
                {
                    GenerateReward(mission, beneficiary, ref rewardPoints, FactionDropCollection.TradeItemsFor.GeneralConsumables);
                }
            }

            mission.RemainsRewardPoints = Mathf.RoundToInt(rewardPoints);
        }
        
        /// <summary>
        /// Draws up to count drop records for the category within the point budget via DropManager,
        /// and adds every content id of each record as a reward. Returns false when the faction has
        /// no items for the category or nothing was drawn; callers use that to try the general
        /// list.
        /// </summary>
        private bool GenerateReward(Mission mission, Faction faction, ref float victoryPoints, FactionDropCollection.TradeItemsFor category, int count = 1)
        {
            List<ContentDropRecord> rewards = Data.FactionDrop.GetTradeItems(faction, category, true);
            if (rewards == null || rewards.Count <= 0)
            {
                return false;
            }
            
            List<ContentDropRecord> items = DropManager.DropWithLimit(rewards, new List<ContentDropRecord>(), ref victoryPoints, 
                                                                      count);
            if (items.Count <= 0)
            {
                return false;
            }
            
            foreach (ContentDropRecord item in items)
            {
                foreach (string itemId in item.ContentIds)
                {
                    BasePickupItem createdItem = MissionSystem.AddReward(SingletonMonoBehaviour<ItemFactory>.Instance, mission, itemId);

                    // A failed item creation is only logged; the method still returns true.
                    if (createdItem == null)
                    {
                        UnityEngine.Debug.LogError($"Failed create item, additional info: factionId {faction.Id}, " +
                                                   $"techLevel {faction.CurrentTechLevel}, reputation {faction.PlayerReputation}");
                    }
                }
            }

            return true;
        }
        
        /// <summary>
        /// Gathers the output items of barter receipts currently run by stations the beneficiary
        /// owns. It keeps those priced below the remaining budget and adds one of them at random.
        /// An item produced by several stations appears several times, which raises its chance of
        /// being picked.
        /// </summary>
        private void GenerateRewardFromStationProduction(Mission mission, Faction beneficiary, ref float victoryPoints)
        {
            ItemsPrices itemsPrices = _state.Get<ItemsPrices>();
            Stations stations = _state.Get<Stations>();
            List<string> stationItems = new List<string>();
            List<float> pricesList = new List<float>();
            
            foreach (Station station in stations.Values)
            {
                if (station.OwnerFactionId != beneficiary.Id)
                {
                    continue;
                }

                foreach (string itemId in station.CurrentReceipts)
                {
                    BarterReceipt itemRecord = Data.BarterReceipts.GetRecord(itemId);

                    foreach (ItemQuantity item in itemRecord.OutputItems)
                    {
                        float price = itemsPrices.GetPrice(item.ItemId);
                        // Items priced at or above the budget are skipped: with 100 points left, a
                        // 100-point item is excluded.
                        if (price >= victoryPoints)
                        {
                            continue;                            
                        }
                                
                        stationItems.Add(item.ItemId);
                        pricesList.Add(price);
                    }
                }
            }

            if (stationItems.Count <= 0)
            {
                return;
            }
            
            int itemIndex = UnityEngine.Random.Range(0, stationItems.Count);
            BasePickupItem createdItem = MissionSystem.AddReward(SingletonMonoBehaviour<ItemFactory>.Instance, mission, stationItems[itemIndex]);

            // The price is subtracted only when an item was actually created.
            if (createdItem != null)
            {
                victoryPoints -= pricesList[itemIndex];
            }
        }
        
        /// <summary>
        /// Sets equal and opposite reputation changes for beneficiary and victim, scaled by the
        /// difficulty preset. Example: power 10 times a multiplier of 2, plus a bonus of 5, makes
        /// 25. That is capped at a limit of 20, and a modifier of 1.5 then gives +30 and -30.
        /// </summary>
        private void InitReputation(Mission mission, Faction victim)
        {
            float reputationModifier = _state.Get<Difficulty>().Preset.FactionReputation;
            float reputationBonus = _state.Get<MagnumProgression>().NewsAnalyticsDepartmentReputationBonus;

            // Reputation is complicated function. At high rep, you need more of it
            // to handle even one mission, low reputation can be quickly increased.
            // We make bonus purely linear and bloat if it's too easy or difficult by cap.
            var repLimit = Data.Global.ReputationRewardLimit;
            var repGain = Mathf.Min(victim.Power * Data.Global.PowerToRepMult + reputationBonus, repLimit);
            
            mission.BeneficiaryReputationDelta = repGain * reputationModifier;
            mission.VictimReputationDelta = -repGain * reputationModifier;
        }
        
        /// <summary>
        /// Spreads groupsCount quest monster groups over the stage locations. First one group goes
        /// to each stage, in descending id order, then any remainder goes to random stages.
        /// Example: three stages and five groups give stage3, stage2 and stage1 one each, then two
        /// more at random. Every group sets the same tech level bonus on its plan.
        /// </summary>
        private void InitQuestMonsterGroups(Mission mission, int groupsCount, int techLevelBonus)
        {
            var stageUniqueIds = new List<string>();

            foreach (var location in mission.WorldStructure.Locations)
            {
                // Only locations whose CustomID contains "stage" count, so an arrival location is
                // skipped.
                if (location.CustomID.Contains("stage"))
                {
                    stageUniqueIds.Add(location.CustomID);
                }
            }
            
            foreach (var id in from t in stageUniqueIds
                               orderby t descending
                               select t)
            {
                if (groupsCount == 0)
                {
                    break;
                }

                var location = mission.WorldStructure.GetLocationByCustomID(id);
                AddGroupToPlan(mission.LocationPlans[location.UniqueInternalID]);
                groupsCount--;
            }

            // Runs only when there are more groups than stages.
            while (groupsCount > 0)
            {
                var locationId = stageUniqueIds.RandomElement();
                var location = mission.WorldStructure.GetLocationByCustomID(locationId);
                AddGroupToPlan(mission.LocationPlans[location.UniqueInternalID]);
                groupsCount--;
            }

            void AddGroupToPlan(DungeonGenerationPlan plan)
            {
                plan.QuestGroupsCount++;
                plan.QuestGroupTechLevelBonus = techLevelBonus;
            }
        }
        
        /// <summary>
        /// Uses the same distribution as InitQuestMonsterGroups, but each slot adds the quest item
        /// id to the plan's extra item drops, so one stage can hold several copies.
        /// </summary>
        private void InitQuestItems(Mission mission, int questItemsCount, string questItemId)
        {
            var stageUniqueIds = new List<string>();

            foreach (var location in mission.WorldStructure.Locations)
            {
                if (location.CustomID.Contains("stage"))
                {
                    stageUniqueIds.Add(location.CustomID);
                }
            }
            
            foreach (var id in from t in stageUniqueIds
                               orderby t descending
                               select t)
            {
                if (questItemsCount == 0)
                {
                    break;
                }

                var location = mission.WorldStructure.GetLocationByCustomID(id);
                AddGroupToPlan(mission.LocationPlans[location.UniqueInternalID]);
                questItemsCount--;
            }

            while (questItemsCount > 0)
            {
                var locationId = stageUniqueIds.RandomElement();
                var location = mission.WorldStructure.GetLocationByCustomID(locationId);
                AddGroupToPlan(mission.LocationPlans[location.UniqueInternalID]);
                questItemsCount--;
            }

            void AddGroupToPlan(DungeonGenerationPlan plan)
            {
                plan.AdditionalItemIdsDrop.Add(questItemId);
            }
        }
    }
}
