/*
 * Console command show_missioninfo prints the current raid and location metadata into the
 * developer console, one value per line. For procedural missions it also prints the mission's
 * type, then closes the block with a separator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("show_missioninfo")]
public class ShowMissionInfoCommand
{
    [Inject]
    private readonly RaidMetadata _raidMetadata;

    [Inject]
    private readonly LocationMetadata _locationMetadata;

    [Inject]
    private readonly Missions _missions;

    public static string Help(string command, bool verbose)
    {
        return "Show mission meta info.";
    }

    public string Execute(string[] tokens)
    {
        // This local helper writes one line to the DevConsole UI panel. The string returned by
        // Execute is separate from these lines.
        void Print(string line)
        {
            UI.Get<DevConsole>().PrintText(line);
        }

        Print("Raid metadata:");
        Print($"RaidType {_raidMetadata.RaidType}");
        Print("StationId " + _raidMetadata.StationId);
        Print("BramfaturaId " + _raidMetadata.BramfaturaId);
        Print($"IsReversedMission {_raidMetadata.IsReversedMission}");
        // Only procedural missions are looked up in Missions, using the raid metadata as the key.
        // Other raid types go straight to the location section.
        if (_raidMetadata.RaidType == RaidType.ProcMission)
        {
            Mission mission = _missions.Get(_raidMetadata);
            Print($"Proc mission type: {mission.ProcMissionType}");
        }

        Print("Location metadata:");
        Print($"Seed {_locationMetadata.Seed}");
        Print("LocationCustomId " + _locationMetadata.LocationCustomId);
        Print("LocationUniqueId " + _locationMetadata.LocationUniqueId);
        Print("EventId " + _locationMetadata.EventId);
        Print("=========================================");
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
