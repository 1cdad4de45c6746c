/*
 * Console command complete_mission: builds a mission from the story mission record with the given
 * id and runs the story system's finished-mission handling on it. It then records the id as a
 * finished story mission and reinitialises the space game mode scenario.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("complete_mission")]
    public class CompleteMissionCommand
    {
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly MissionFactory _missionFactory;
        [Inject] private readonly Missions _missions;
        [Inject] private readonly TravelMetadata _travelMetadata;
        [Inject] private readonly Stations _stations;
        [Inject] private readonly MagnumCargo _magnumCargo;
        [Inject] private readonly Factions _factions;
        [Inject] private readonly SpaceTime _spaceTime;
        [Inject] private readonly RaidMetadata _raidMetadata;
        [Inject] private readonly Mercenaries _mercenaries;
        [Inject] private readonly SpaceObjects _spaceObjects;
        [Inject] private readonly FactionCachedData _factionCache;
        [Inject] private readonly SpaceGameMode _spaceGameMode;
        [Inject] private readonly News _news;

        public static string Help(string command, bool verbose)
        {
            return "Completes mission in spacemode. Syntax: complete_mission <mission_id>";
        }

        public string Execute(string[] tokens)
        {
            // The record is looked up by tokens[0], and MissionSystem builds the mission with the
            // factory, the missions, the travel metadata and the stations.
            var mission = MissionSystem.CreateMission(_missionFactory, _missions,_travelMetadata,
                Data.StoryMissions.GetRecord(tokens[0]),_stations);
            // MissionFinished receives all the injected state it needs, the new mission and a
            // final true.
            StorySystem.MissionFinished(_missions, _storyTriggers, _magnumCargo, _stations, _factions, _spaceTime,
                _travelMetadata, _raidMetadata, _mercenaries, _factionCache,
                _spaceObjects, _news, mission, true);
           // The id is added only after MissionFinished returns, and InitScenario runs last, after
           // both the mission handling and the finished entry.
           _storyTriggers.FinishedStoryMissions.Add(tokens[0]);
           _spaceGameMode.InitScenario(); 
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
    }
}
