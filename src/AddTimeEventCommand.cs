/*
 * Console command add_time_event: marks the given id as a finished story mission and registers a
 * time event for it at the current space time.
 */
using System.Collections.Generic;

namespace MELLAFEN
{
    [ConsoleCommand("add_time_event")]
    public class AddTimeEventCommand
    {
        [Inject] private readonly StoryTriggers _storyTriggers;
        [Inject] private readonly SpaceTime _spaceTime;

        public static string Help(string command, bool verbose)
        {
            return "adds time event in spacemode. Syntax: complete_mission <mission_id>";
        }

        public string Execute(string[] tokens)
        {
            // The id goes into FinishedStoryMissions first; TimeEventAdd then records the same id
            // stamped with _spaceTime.Time.
            _storyTriggers.FinishedStoryMissions.Add(tokens[0]);
            _storyTriggers.TimeEventAdd(tokens[0], _spaceTime.Time);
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
