/*
 * Console command shiporbit passes the first argument, a space object id, to
 * TravelSystem.MoveSpaceshipOnOrbit, which does all the work. The injected station, faction, story
 * trigger, spaceship, space object and travel services go along with it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN;

[ConsoleCommand("shiporbit")]
public class SpaceshipOrbitCommand
{
    [Inject]
    private readonly Stations _stations;

    [Inject]
    private readonly Factions _factions;

    [Inject]
    private readonly StoryTriggers _storyTriggers;

    [Inject]
    private readonly TravelMetadata _travelMetadata;

    [Inject]
    private readonly Spaceship _spaceship;

    [Inject]
    private readonly SpaceObjects _spaceObjects;

    public static string Help(string command, bool verbose)
    {
        return "Set orbit for spaceship. Syntax: shiporbit <spaceobject_id>";
    }

    public string Execute(string[] tokens)
    {
        // The id is passed through as typed, and MoveSpaceshipOnOrbit decides what an unknown id
        // does.
        TravelSystem.MoveSpaceshipOnOrbit(_stations, _factions, _storyTriggers, _spaceship, _spaceObjects,
            _travelMetadata, tokens[0]);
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
