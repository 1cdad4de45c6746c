/*
 * Registers developer console commands that act on the running game: the campaign layer (stations,
 * factions, story missions), creatures in a dungeon raid (health, death, invulnerability, alliance
 * and AI state), raid end states, and debug overlays. Every class has the same shape: a
 * ConsoleCommand attribute naming the command, dependencies filled through Inject fields, a static
 * Help string, and an instance Execute that takes the argument tokens and returns a status line.
 * In Execute, tokens[0] is read as the first argument named in the Help syntax. The remaining
 * static members return fixed values: null for autocomplete and true for availability and help
 * listing. Cursor-based commands share one lookup: the map cell under the cursor from MapRenderer,
 * then the creature or monster on that cell's X and Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

namespace MELLAFEN
{
    /// <summary>
    /// Console command that removes one station, found by id, from the campaign state.
    /// </summary>
    [ConsoleCommand(new string[] { "deletestation" })]
    public class DeleteStationCommand
    {
        [Inject(false)]
        private readonly Stations _stations;
        [Inject(false)]
        private readonly Missions _missions;
        [Inject(false)]
        private readonly TravelMetadata _travelMetadata;
        [Inject(false)]
        private readonly FactionCachedData _factionCachedData;
        // Both parameters are ignored; the same text is returned for short and verbose help.
        public static string Help(string command, bool verbose)
        {
            return "Deletes station from the game. Syntax: deletestation <station_id>";
        }

        // Needs at least one token, because tokens[0] is read without a length check; an empty
        // argument list throws before any lookup.
        public string Execute(string[] tokens)
        {
            // The id match is an exact, case-sensitive string comparison. An unknown id returns
            // early, so DeleteStation is only reached for a station that exists in _stations.
            if (!_stations.Values.Any(station => station.Id.Equals(tokens[0])))
            {
                return "No station with this id!";
            }

            // The removal is delegated to StationSystem, which receives every collection injected
            // here so it can update missions, faction data and travel data along with the station.
            StationSystem.DeleteStation(_stations, _missions, _factionCachedData, _travelMetadata, tokens[0]);
            return "done!";
        }
        // Returns null rather than a list, so this command supplies no suggestions of its own.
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

    /// <summary>
    /// Console command that removes a faction and gives each station it owned to one of the other
    /// factions, picked at random.
    /// </summary>
    [ConsoleCommand(new string[] { "deletefaction" })]
    public class DeleteFactionCommand
    {
        [Inject(false)]
        private readonly Stations _stations;
        [Inject(false)]
        private readonly Missions _missions;
        [Inject(false)]
        private readonly TravelMetadata _travelMetadata;
        [Inject(false)]
        private readonly FactionCachedData _factionCachedData;
        [Inject(false)]
        private readonly Factions _factions;
        [Inject(false)]
        private readonly SpaceTime _spaceTime;
        [Inject(false)]
        private readonly News news;
        
        public static string Help(string command, bool verbose)
        {
            return "Deletes faction from the game, all actives will be spread over rest of the active factions. Syntax: deletefaction <faction_id>";
        }

        // Runs in a fixed order: validate the id, lock the faction, snapshot its stations,
        // snapshot the other factions, then reassign each station.
        public string Execute(string[] tokens)
        {
            // Exact string match against every faction id; an unknown id returns before any state
            // is changed.
            if (!_factions.Values.Any(faction => faction.Id.Equals(tokens[0])))
            {
                return "No faction with this id!";
            }
            
            // The faction is locked before its stations are collected. The station scan below
            // still filters on the deleted id through OwnerFactionId.
            FactionSystem.LockFaction(_factions, _missions, _stations, _spaceTime, _travelMetadata, news, tokens[0], null);

            // A pooled list holds the stations to reassign. Capturing a station changes its owner,
            // so collecting them first keeps the loop below off the live _stations collection.
            var stationsToReassign = CollectionPool<List<Station>, Station>.Get();
            foreach (var station in _stations.Values)
            {
                if (station.OwnerFactionId == tokens[0])
                {
                    stationsToReassign.Add(station);
                }
            }
            
           
            // Candidate new owners: every faction except the one being deleted. Locked or inactive
            // factions are not filtered out here.
            var factionListPool = CollectionPool<List<Faction>, Faction>.Get();
            foreach (var faction in _factions.Values)
            {
                if (faction.Id != tokens[0])
                {
                    factionListPool.Add(faction);
                }
            }

            // Each station gets its own random pick, so one faction's stations may be split across
            // several factions or land on a single one.
            foreach (var station in stationsToReassign)
            {
                // Unity's integer Random.Range excludes the upper bound. With three remaining
                // factions, the index is 0, 1 or 2.
                var index = UnityEngine.Random.Range(0, factionListPool.Count);
                // CaptureStation takes the station id and the new owner id, not the objects
                // themselves.
                StationSystem.CaptureStation(_stations, _spaceTime, _travelMetadata, _factions, station.Id, factionListPool[index].Id);
            }
            
            // Both lists go back to their pools. They must not be used after this point, since the
            // pool reuses them.
            CollectionPool<List<Station>, Station>.Release(stationsToReassign);
            CollectionPool<List<Faction>, Faction>.Release(factionListPool);
            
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


    /// <summary>
    /// Console command that creates a story mission from its data record id.
    /// </summary>
    [ConsoleCommand(new string[] { "create_story" })]
    public class CreateStoryMissionCommand
    {
        [Inject(false)]
        private readonly MissionFactory _missionFactory;
        [Inject(false)]
        private readonly Missions _missions;
        [Inject(false)]
        private readonly TravelMetadata _travelMetadata;
        [Inject(false)]
        private readonly Stations _stations;        
        public static string Help(string command, bool verbose)
        {
            return "Create story mission command. Syntax: create_story <story_mission_id>";
        }

        // The record is fetched with GetRecord(tokens[0], true). No existence check is made here,
        // so an unknown id is handled inside GetRecord. The mission is then built through
        // MissionSystem with the factory and the mission, travel and station collections.
        public string Execute(string[] tokens)
        {
            MissionSystem.CreateMission(_missionFactory, _missions, _travelMetadata, Data.StoryMissions.GetRecord(tokens[0], true), _stations);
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

    /// <summary>
    /// Console command that sets a faction's base power.
    /// </summary>
    [ConsoleCommand(new string[] { "power" })]
    public class FactionPowerCommand
    {
        [Inject(false)]
        private readonly Factions _factions;

        public static string Help(string command, bool verbose)
        {
            return "Change faction power level. Syntax: power <faction_id> <power_value>";
        }

        // Needs two tokens, the faction id and the power value.
        public string Execute(string[] tokens)
        {
            string factionId = tokens[0];
            // The value is parsed as a float and then rounded to an int below. For example, "power
            // 3 2.6" stores 3 as the BasePower of faction "3".
            float powerLevel = ParseHelper.ParseFloat(tokens[1]);

            // Get is called with true and its result is used directly, so an unknown id is handled
            // inside Get.
            _factions.Get(factionId, true).BasePower = Mathf.RoundToInt(powerLevel);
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


    /// <summary>
    /// Console command that sets health to zero for every monster not allied with the player.
    /// </summary>
    [ConsoleCommand(new string[] { "kill_all" })]
    public class KillAllMonstersCommand
    {
        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Kill all monsters on map.";
        }

        public string Execute(string[] tokens)
        {           
            // Targets are copied into a separate list before any health changes. The kill loop
            // then iterates that copy, not _creatures.Monsters itself.
            List<Creature> monsterList = _creatures.Monsters;
            List<Creature> aliveMonsters = new List<Creature>();
            foreach (Creature creature in monsterList)
            {
                // Alliance is judged relative to the player, so monsters turned to the player's
                // side, for example by follow_ally, are spared.
                if (!creature.IsAlly(_creatures.Player))
                {
                    aliveMonsters.Add(creature);
                }
            }

            // For each target, invulnerability is switched off first, then the death reason is
            // set, then health drops to 0. The reason is therefore in place when health reaches
            // zero.
            foreach (Creature monster in aliveMonsters)
            {
                monster.CreatureData.Health.SetInvulnerability(false);
                monster.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                monster.CreatureData.Health.Value = 0;
            }

            // The count printed is the number of targets chosen, including any that were already
            // at zero health.
            UI.Get<DevConsole>().PrintText($"Killed {aliveMonsters.Count} monsters.");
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

    /// <summary>
    /// Console command that toggles player invulnerability and, with the argument "all", monster
    /// invulnerability too.
    /// </summary>
    [ConsoleCommand(new string[] { "invul" })]
    public class InvulnerabilityCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Make player invulnerable. Type \"invul all\" to make all creatures invulnerable";
        }

        public string Execute(string[] tokens)
        {
            // "all" only counts when it is the single argument; "invul all x" toggles the player
            // alone.
            if (tokens.Length == 1 && tokens[0] == "all")
            {
                // Each monster's flag is flipped on its own, so mixed states stay mixed: one
                // invulnerable and one vulnerable monster swap places.
                foreach (var monster in _creatures.Monsters)
                {
                    monster.CreatureData.Health.SetInvulnerability(!monster.CreatureData.Health.Invulnerability);
                }
            }

            // The player is toggled on every call, including the "all" form. For example, with the
            // player invulnerable and a monster vulnerable, "invul all" leaves the player
            // vulnerable and the monster invulnerable.
            var player = _creatures.Player;
            player.CreatureData.Health.SetInvulnerability(!player.CreatureData.Health.Invulnerability);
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

    /// <summary>
    /// Console command that sets the player's current health and raises the maximum when needed.
    /// </summary>
    [ConsoleCommand(new string[] { "health" })]
    public class HealthCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Set player health. Syntax: health <max_health_value>";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            // With no argument, health is restored to MaxValue. Convert.ToInt32 throws
            // FormatException for non-numeric text.
            int health = tokens.Length > 0 ? Convert.ToInt32(tokens[0]) : player.CreatureData.Health.MaxValue;
            player.CreatureData.Health.Value = health;

            // Value is assigned first, then the maximum is compared. With a max of 100, "health
            // 150" sets Value to 150 and then calls Reinitialize(150); "health 50" only sets
            // Value.
            if (health > player.CreatureData.Health.MaxValue)
            {
                player.CreatureData.Health.Reinitialize(health);
            }

            // The HUD health display is refreshed directly after the change.
            UI.Get<DungeonHudScreen>().RefreshHealth();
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

    /// <summary>
    /// Console command that sets the health of the creature under the cursor, using the same rules
    /// as the player health command.
    /// </summary>
    [ConsoleCommand(new string[] { "health_cursor" })]
    public class HealthCursorCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Set player health. Syntax: health <max_health_value>";
        }

        public string Execute(string[] tokens)
        {
            // The cell under the cursor is resolved when the command runs, not when it is typed.
            var cell = _mapRenderer.GetCellUnderCursor();
            Creature creatureUnderCursor = _creatures.GetCreature(cell.X, cell.Y);

            if (creatureUnderCursor == null)
            {
                return "No Creature Found";
            }

            // The numeric argument is only read after a creature has been found, so "No Creature
            // Found" is returned even for bad input. With no argument, the creature is healed to
            // its own MaxValue.
            int health = tokens.Length > 0 ? Convert.ToInt32(tokens[0]) : creatureUnderCursor.CreatureData.Health.MaxValue;
            creatureUnderCursor.CreatureData.Health.Value = health;

            // With a max of 40, an argument of 60 sets Value to 60 and then calls
            // Reinitialize(60).
            if (health > creatureUnderCursor.CreatureData.Health.MaxValue)
            {
                creatureUnderCursor.CreatureData.Health.Reinitialize(health);
            }

            // The player HUD is refreshed even when the target is another creature.
            UI.Get<DungeonHudScreen>().RefreshHealth();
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

    /// <summary>
    /// Console command that applies one fixed-size hit of a named damage type to the creature under
    /// the cursor.
    /// </summary>
    [ConsoleCommand(new string[] { "injure_cursor" })]
    public class InjureCreatureOnCursorCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Injure a creature under cursor. Syntax: injure_cursor <damage> <damage_type>";
        }

        public string Execute(string[] tokens)
        {
            var cell = _mapRenderer.GetCellUnderCursor();

            Creature creatureUnderCursor = _creatures.GetCreature(cell.X, cell.Y);

            // Both arguments are parsed before the creature check. A missing second token or a
            // non-integer damage value throws even if no creature is under the cursor.
            int damage = int.Parse(tokens[0]);
            string damageType = tokens[1];

            if (creatureUnderCursor == null)
            {
                return "No Creature Found";
            }

            // Invulnerability is cleared first, so the hit is applied even to a creature made
            // invulnerable by invul or invul_cursor.
            creatureUnderCursor.CreatureData.Health.SetInvulnerability(false);
            // Min, max and crit damage all equal the argument and crit chance is 0, so the hit is
            // not random. The damage field carries the damage type name, not a number.
            var dmgInfo = new DmgInfo
            {
                critChance = 0.0f,
                critDmg = damage,
                damage = damageType,
                maxDmg = damage,
                minDmg = damage
            };
            var dmgHitInfo = new DamageHitInfo(0, 1f, dmgInfo, 1f, 0f, 0, 1, 0f, false, false, 0f, false);
            // The hit goes through the creature's normal Injure path rather than setting health
            // directly.
            creatureUnderCursor.Injure(dmgHitInfo, true, true);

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


    /// <summary>
    /// Console command that toggles infinite ammo for the player.
    /// </summary>
    [ConsoleCommand(new string[] { "infiniteammo" })]
    public class InfiniteAmmoCommand
    {
        [Inject(false)] private readonly Creatures _creatures;
        public static string Help(string command, bool verbose)
        {
            return "Make player's ammo infinite.";
        }

        public string Execute(string[] tokens)
        {
            // Each call flips the current flag, so calling it twice restores the original state.
            _creatures.Player.IsInfiniteAmmo = !_creatures.Player.IsInfiniteAmmo;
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

    /// <summary>
    /// Console command that sets the creature under the cursor to zero health.
    /// </summary>
    [ConsoleCommand(new string[] { "kill_cursor" })]
    public class KillUnderCursorCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Kills a creature under cursor.";
        }

        // Unlike kill_all, this skips the alliance check, so allies and the player can be targeted
        // as well.
        public string Execute(string[] tokens)
        {
            var cell = _mapRenderer.GetCellUnderCursor();
            Creature creatureUnderCursor = _creatures.GetCreature(cell.X, cell.Y);

            if (creatureUnderCursor == null)
            {
                return "No Creature Found";
            }
            // The steps match kill_all: remove invulnerability, set the death reason, then zero
            // the health.
            creatureUnderCursor.CreatureData.Health.SetInvulnerability(false);
            creatureUnderCursor.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
            creatureUnderCursor.CreatureData.Health.Value = 0;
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

    /// <summary>
    /// Console command that kills non-allied monsters standing on cells the player has seen.
    /// </summary>
    [ConsoleCommand(new string[] { "kill_visible" })]
    public class KillVisibleMonstersCommand
    {
        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Kill all visible monsters.";
        }

        public string Execute(string[] tokens)
        {
            List<Creature> monsterList = _creatures.Monsters;
            List<Creature> aliveMonsters = new List<Creature>();
            foreach (Creature creature in monsterList)
            {
                // The cell is looked up from the creature's position with GetCell(position, true).
                // Only its isSeen flag decides inclusion.
                var mapCell = _mapGrid.GetCell(creature.CreatureData.Position, true);
                // Both conditions must hold: a hostile monster on an unseen cell, or an ally on a
                // seen cell, is left alone.
                if (!creature.IsAlly(_creatures.Player) && mapCell.isSeen)
                {
                    aliveMonsters.Add(creature);
                }
            }

            // As in kill_all, the kill loop runs over the collected copy, not over
            // _creatures.Monsters.
            foreach (Creature monster in aliveMonsters)
            {
                monster.CreatureData.Health.SetInvulnerability(false);
                monster.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.Exploded;
                monster.CreatureData.Health.Value = 0;
            }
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

    /// <summary>
    /// Console command that toggles player invisibility.
    /// </summary>
    [ConsoleCommand(new string[] { "invis" })]
    public class InvisibleCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Makes Player Invisible.";
        }

        public string Execute(string[] tokens)
        {
            _creatures.Player.IsInvisible = !_creatures.Player.IsInvisible;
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

    /// <summary>
    /// Console command that sets the player's starvation level.
    /// </summary>
    [ConsoleCommand(new string[] { "food" })]
    public class FoodCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;

        public static string Help(string command, bool verbose)
        {
            return "Set player starvation level. Syntax: food <starvation_level>";
        }

        public string Execute(string[] tokens)
        {
            var player = _creatures.Player;
            // With no argument, the level is set to Starvation.MaxLevel. Non-numeric text throws
            // FormatException from Convert.ToInt32.
            int foodCount = tokens.Length > 0 ? Convert.ToInt32(tokens[0]) : player.CreatureData.Starvation.MaxLevel;
            // The level goes through the debug-specific setter on Starvation.
            player.CreatureData.Starvation.SetLevelForDebugPurposes(foodCount);
            // The HUD effects controller's tick handler is called directly after the change.
            UI.Get<DungeonHudScreen>().Effects.EffectsControllerOnTick();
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

    /// <summary>
    /// Console command that ends the current raid as completed.
    /// </summary>
    [ConsoleCommand(new string[] { "finish_mission" })]
    public class FinishCommand
    {
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;
        public static string Help(string command, bool verbose)
        {
            return "Finish mission by primary goal.";
        }

        // Both win-condition flags are set before ForceFinishRaid runs, so the finish logic sees
        // the goals as passed and evacuation as started.
        public string Execute(string[] tokens)
        {
            _raidMetadata.WinCondition.WinConditionsPassed = true;
            _raidMetadata.WinCondition.EvacuationInProgress = true;
            SingletonMonoBehaviour<DungeonGameMode>.Instance.ForceFinishRaid(false);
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

    /// <summary>
    /// Console command that forces the game-over flow.
    /// </summary>
    [ConsoleCommand(new string[] { "gameover" })]
    public class GameOverCommand
    {
        [Inject(false)]
        private readonly RaidMetadata _raidMetadata;

        public static string Help(string command, bool verbose)
        {
            return "WARNING!!! Raises game over screen and DELETES SAVE!!!!.";
        }

        // The same two win-condition flags are set as in finish_mission. Game over is then forced
        // instead of a finish.
        public string Execute(string[] tokens)
        {
            _raidMetadata.WinCondition.WinConditionsPassed = true;
            _raidMetadata.WinCondition.EvacuationInProgress = true;
            SingletonMonoBehaviour<DungeonGameMode>.Instance.ForceGameOver();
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

    /// <summary>
    /// Console command that toggles the ballistic trajectory debugger's GameObject.
    /// </summary>
    [ConsoleCommand(new string[] { "ballistic" })]
    public class DebugTrajectoryCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Draw ballistic trajectory.";
        }

        public string Execute(string[] tokens)
        {
            // The new active state is the inverse of activeSelf, so each call switches the object
            // on or off.
            UI.Staff.TrajectoryDebugger.gameObject.SetActive(!(UI.Staff.TrajectoryDebugger.gameObject.activeSelf));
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

    /// <summary>
    /// Console command that toggles the FPS label's GameObject.
    /// </summary>
    [ConsoleCommand(new string[] { "fps" })]
    public class FpsCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Show fps counter.";
        }

        public string Execute(string[] tokens)
        {
            UI.Staff.DebugFpsLabel.gameObject.SetActive(!UI.Staff.DebugFpsLabel.gameObject.activeSelf);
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

    /// <summary>
    /// Console command that spawns an item scanner debug panel.
    /// </summary>
    [ConsoleCommand(new string[] { "itemscan" })]
    public class ItemScannerCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Shows id of item under cursor.";
        }

        public string Execute(string[] tokens)
        {
            // A new GameObject is created on every call and nothing here removes it, so repeating
            // the command adds another panel each time.
            new GameObject().AddComponent<ItemScannerDebugPanel>();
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

    /// <summary>
    /// Console command that spawns a debug panel for whatever is under the cursor.
    /// </summary>
    [ConsoleCommand(new string[] { "cursor" })]
    public class CursorDebugCommand
    {
        public static string Help(string command, bool verbose)
        {
            return "Show info under cursor. To show only creature info type \"cursor creatures\"";
        }

        public string Execute(string[] tokens)
        {
            var underCursorDebugPanel = new GameObject().AddComponent<UnderCursorDebugPanel>();
            // CreaturesOnly is true only for exactly one token equal to "creatures". A null or
            // empty token array, or any other argument, gives the full panel.
            underCursorDebugPanel.CreaturesOnly = tokens != null && tokens.Length == 1 && tokens[0] == "creatures";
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


    /// <summary>
    /// Console command that disables the GameCamera component.
    /// </summary>
    [ConsoleCommand(new string[] { "freezecam" })]
    public class FreezeCameraCommand
    {
        [Inject(false)]
        private readonly GameCamera _gameCamera;
        public static string Help(string command, bool verbose)
        {
            return "Disables camera move and zoom.";
        }

        // This only ever sets enabled to false. Calling it again leaves the camera disabled, and
        // nothing in this command turns it back on.
        public string Execute(string[] tokens)
        {
            _gameCamera.enabled = false;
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

    /// <summary>
    /// Console command that reveals the whole level and redraws the fog of war and minimap.
    /// </summary>
    [ConsoleCommand(new string[] { "explore_map" })]
    public class ExploreMapCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly ItemsOnFloor _itemsOnFloor;
        [Inject(false)]
        private readonly MapObstacles _mapObstacles;
        [Inject(false)]
        private readonly MapController _mapController;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;
        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Visibilities _visibilities;
        [Inject(false)]
        private readonly FireController _fireController;
        [Inject(false)]
        private readonly MapEntities _mapEntities;

        public static string Help(string command, bool verbose)
        {
            return "Explore entire level.";
        }

        // Exploration is run first, then the fog and minimap refresh is given every map-related
        // collection, so the redraw reflects the newly explored cells.
        public string Execute(string[] tokens)
        {
            _mapController.ExploreLevelFull(false);
            MapSystem.RefreshFogAndMinimap(_mapController, _creatures, _itemsOnFloor, _mapObstacles, _mapRenderer, _mapEntities, _mapGrid, _fireController, _visibilities, false);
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

    /// <summary>
    /// Console command that passes the creature under the cursor to the qmorphos controller's
    /// EccolapseAliveMonster.
    /// </summary>
    [ConsoleCommand(new string[] { "eccolapse_cursor" })]
    public class EccolapseCursorCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;
        [Inject(false)]
        private readonly QmorphosController _qmorphosController;

        public static string Help(string command, bool verbose)
        {
            return "Eccolapses monster under cursor.";
        }

        public string Execute(string[] tokens)
        {
            var cellUnderCursor = _mapRenderer.GetCellUnderCursor();
            var creature = _creatures.GetCreature(cellUnderCursor.X, cellUnderCursor.Y);
            if (creature == null)
            {
                return "No Creature Found";
            }
            // The controller's own Now value is passed as the time of the event. This call returns
            // "Done!" with a capital D, unlike the other commands.
            _qmorphosController.EccolapseAliveMonster(creature, _qmorphosController.Now);
            return "Done!";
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

    /// <summary>
    /// Console command that toggles whether the monster under the cursor follows the player.
    /// </summary>
    [ConsoleCommand(new string[] { "follow_player" })]
    public class FollowPlayerCommand
    {
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;
        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Creatures _creatures;
        public static string Help(string command, bool verbose)
        {
            return "Make monster under cursor follow player";
        }

        public string Execute(string[] tokens)
        {
            var cellUnderCursor = _mapRenderer.GetCellUnderCursor();
            // GetMonster is used here instead of GetCreature, so only cells holding a monster are
            // matched.
            var creature = _creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y);

            if (creature == null)
            {
                return "No Monsters Found";
            }

            // The current AI state decides the direction. Any state other than FollowTarget starts
            // following and sets PlayerAlliance.
            if (!(creature.Behaviour.CurrentState is FollowTarget))
            {
                creature.Behaviour.StartFollowing(_creatures.Player);
                creature.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            }
            else
            {
                // Stopping always sets VictimFaction, whatever alliance the monster had before
                // following.
                creature.Behaviour.StopFollowing();
                creature.CreatureData.CreatureAlliance = CreatureAlliance.VictimFaction;
            }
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
    
    /// <summary>
    /// Console command that puts the monster under the cursor on the player's side and makes it
    /// follow the player.
    /// </summary>
    [ConsoleCommand(new string[] { "follow_ally" })]
    public class FollowAsAllyCommand
    {
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;
        [Inject(false)]
        private readonly MapGrid _mapGrid;
        [Inject(false)]
        private readonly Creatures _creatures;
        
        public static string Help(string command, bool verbose)
        {
            return "Make monster under cursor player alliance and follow player";
        }

        // This only turns following on. Calling it on a monster that is already following repeats
        // the same two assignments.
        public string Execute(string[] tokens)
        {
            var cellUnderCursor = _mapRenderer.GetCellUnderCursor();
            var creature = _creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y);

            if (creature == null)
            {
                return "No Monsters Found";
            }

            // The alliance is set before following starts, the reverse of the order used in
            // follow_player.
            creature.CreatureData.CreatureAlliance = CreatureAlliance.PlayerAlliance;
            creature.Behaviour.StartFollowing(_creatures.Player);
            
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

    /// <summary>
    /// Console command that puts the monster under the cursor into its Panic AI state, with the
    /// player as the target.
    /// </summary>
    [ConsoleCommand(new string[] { "panic_cursor" })]
    public class PanicCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Make creature under cursor invulnerable.";
        }

        public string Execute(string[] tokens)
        {
            var cellUnderCursor = _mapRenderer.GetCellUnderCursor();
            var monster = _creatures.GetMonster(cellUnderCursor.X, cellUnderCursor.Y);

            if (monster == null)
            {
                return "No creature found!";
            }

            // The Panic state object is fetched from the behaviour so its target can be set before
            // the state is made current.
            Panic panic;
            monster.Behaviour.TryGetState(out panic);
            // The target is wrapped as an AiTarget of type Creature that points at the player.
            panic.SelectTarget(new AiTarget
            {
                Value = _creatures.Player,
                Type = AiTargetType.Creature
            });
            // The state switch happens after SelectTarget, so Panic already has its target when it
            // becomes the current state.
            monster.Behaviour.SetState<Panic>();
            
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


    /// <summary>
    /// Console command that toggles invulnerability on the creature under the cursor.
    /// </summary>
    [ConsoleCommand(new string[] { "invul_cursor" })]
    public class InvulnerabilityCursorCommand
    {
        [Inject(false)]
        private readonly Creatures _creatures;
        [Inject(false)]
        private readonly MapRenderer _mapRenderer;

        public static string Help(string command, bool verbose)
        {
            return "Make creature under cursor invulnerable.";
        }

        public string Execute(string[] tokens)
        {
            var cellUnderCursor = _mapRenderer.GetCellUnderCursor();
            var creature = _creatures.GetCreature(cellUnderCursor.X, cellUnderCursor.Y);

            if (creature == null)
            {
                return "No creature found!";
            }

            // The creature's current flag is flipped, matching how invul toggles the player.
            creature.CreatureData.Health.SetInvulnerability(!creature.CreatureData.Health.Invulnerability);
            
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
