/*
 * Shared base for scenario scripts that run inside a dungeon raid. It holds the injected dungeon
 * services and empty virtual hooks for turn changes, processed action points, monster kills and
 * dungeon creation, which concrete scenarios override. Three events report the raid's end: a win,
 * a failure with a death reason, or a move to another location. The Invoke helpers set a flag on
 * the raid's win condition before raising FinishRaid, so any handler that reads that condition
 * sees the new state. The remaining helpers act on the live map: counting hostile monsters,
 * spawning groups, forcing hunts, finding floor items, granting items and blocking elevators.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    public abstract class BaseDungeonScenario : BaseScenario
    {
        /// <summary>
        /// Every event starts with an empty delegate subscribed, so raising it never needs a null
        /// check, even when no one has subscribed.
        /// </summary>
        public event Action<TransitionType, LocationAddress> LocationFinishRaid = delegate { };
        public event Action FinishRaid = delegate { };
        /// <summary>
        /// Carries the reason the raid failed to whoever handles the failure.
        /// </summary>
        public event Action<HealthInfo.DeathReason> FailRaid = delegate { };

        #region Dependencies

        /// <summary>
        /// No field in this region is assigned anywhere in this class, so every helper below
        /// depends on these being filled before it is called.
        /// </summary>
        [Inject] protected readonly Missions _missions;
        [Inject] protected readonly RaidMetadata _raidMetadata;
        [Inject] protected readonly CombatLog _combatLog;
        [Inject] protected readonly Factions _factions;
        [Inject] protected readonly StoryTriggers _storyTriggers;
        [Inject] protected readonly MapGrid _mapGrid;
        [Inject] protected readonly MapRenderer _mapRenderer;
        [Inject] protected readonly MapObstacles _mapObstacles;
        [Inject] protected readonly Creatures _creatures;
        [Inject] protected readonly ItemsOnFloor _itemsOnFloor;
        [Inject] protected readonly TurnMetadata _turnMetadata;
        [Inject] protected readonly Mercenaries _mercenaries;
        [Inject] protected readonly MagnumCargo _magnumCargo;
        [Inject] protected readonly LocationMetadata _locationMetadata;
        [Inject] protected readonly TurnController _turnController;
        [Inject] protected readonly FireController _fireController;
        [Inject] protected readonly QmorphosController _qmorphosController;
        [Inject] protected readonly PlayerCommandQueue _playerCommandQueue;
        [Inject] protected readonly EnvironmentManager _environmentManager;
        [Inject] protected readonly SaveManager _saveManager;
        [Inject] protected readonly GameCamera _gameCamera;
        [Inject] protected readonly Statistics _statistics;
        [Inject] protected readonly Difficulty _difficulty;
        [Inject] protected readonly MapEntities _mapEntities;
        [Inject] protected readonly MagnumProgression _magnumSpaceship;
        [Inject] protected readonly Stations _stations;
        [Inject] protected readonly MapController _mapController;
        [Inject] protected readonly DungeonGeneratedDebugData _debugData;
        [Inject] protected readonly DungeonGameMode _dungeonGameMode;
        [Inject] protected readonly Visibilities _visibilities;
        [Inject] protected readonly PerkFactory _perkFactory;
        [Inject] protected readonly Pathfinder _pathfinder;


        #endregion

        #region CompletionConditions

        /// <summary>
        /// All completion flags default to false. A concrete scenario overrides only the ones it
        /// needs, for example returning true from LockEvacuation.
        /// </summary>
        public virtual bool LockEvacuation => false;
        public virtual bool ReloadDungeonAfterDeath => false;
        public virtual bool ShowGameFinishedScreen => false;
        public virtual bool DoFadeInAtFinish => false;

        #endregion

        /// <summary>
        /// Starts empty and is filled only by InitializeTriggers. That method appends without
        /// clearing, so a second call adds every trigger again.
        /// </summary>
        protected List<TriggerCell> _triggers = new();

        /// <summary>
        /// By default the player may interact with any obstacle. An override can refuse interaction
        /// per obstacle.
        /// </summary>
        public virtual bool CanInteractObstacles(MapObstacle contextObstacle)
        {
            return true;
        }

        /// <summary>
        /// Each of these hooks does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void ProcessOnTurnChanged() { }
        public virtual void ProcessOnActionPointProcessed() { }

        public virtual void ProcessMonsterKilled(Creature creature) { }

        /// <summary>
        /// Receives the generation plan and the generator, so an override can place extra monsters
        /// while the dungeon is being built.
        /// </summary>
        public virtual void SpawnMonstersOnCreate(DungeonGenerationPlan plan, DungeonGenerator dungeonGenerator) { }

        /// <summary>
        /// WinConditionsPassed is set before the event fires, so handlers already see a won raid.
        /// The same flag also ends the polling loop in AwaitMissionEnd.
        /// </summary>
        protected void InvokeFinishRaid()
        {
            _raidMetadata.WinCondition.WinConditionsPassed = true;
            FinishRaid();
        }

        protected void InvokeFailRaid(HealthInfo.DeathReason deathReason) => FailRaid(deathReason);

        /// <summary>
        /// Raises the same FinishRaid event as a win. The only difference from InvokeFinishRaid is
        /// which win-condition flag is set first.
        /// </summary>
        protected void InvokeEvacuateRaid()
        {
            _raidMetadata.WinCondition.EvacuationInProgress = true;
            FinishRaid();
        }

        protected void InvokeLocationFinishRaid(TransitionType transitionType, LocationAddress locationAddress)
        {
            LocationFinishRaid(transitionType, locationAddress);
        }

        /// <summary>
        /// Returns true at the first monster that is not allied with the player; event creatures
        /// count too. An empty monster list gives false.
        /// </summary>
        protected bool HasAliveMonsters()
        {
            // Loop through each monster in the creatures' monsters list
            foreach (var creature in _creatures.Monsters)
            {
                // Check if the monster is not an ally of the player
                if (!(creature as Monster).IsAlly(_creatures.Player))
                {
                    // If a non-ally monster is found, return true immediately
                    return true;
                }
            }

            // If no non-ally monsters are found, return false
            return false;
        }

        /// <summary>
        /// Two filters apply: hostility, which countAllies switches off, and event-creature status,
        /// which countEventCreatures switches off. Example with 3 hostile regular monsters, 1
        /// hostile event creature and 2 allies: the defaults give 4, countAllies true gives 6, and
        /// countEventCreatures false gives 3.
        /// </summary>
        protected int GetAliveMonstersCount(bool countAllies = false, bool countEventCreatures = true)
        {
            int aliveMonstersCount = 0;
            // Loop through each monster in the creatures' monsters list
            foreach (var creature in _creatures.Monsters)
            {
                // Check if the monster is not an ally of the player
                if (!creature.IsAlly(_creatures.Player) || countAllies) // is not player creature or count all monsters (even allies)
                {
                    if (!creature.CreatureData.IsEventCreature || countEventCreatures ) // if creature is not event
                    {
                        aliveMonstersCount++;
                    }
                }
            }

            return aliveMonstersCount;
        }


        /// <summary>
        /// Picks one random record from spawnGroup and generates a single unit from it at the given
        /// faction and tech level. SpawnSystem then places a group from that unit around position.
        /// cnt only appears in the source label text.
        /// </summary>
        protected List<Monster> SpawnMonsterGroup(CellPosition position, List<UnitDropRecord> spawnGroup, Faction faction, int techLevel, int cnt = 0)
        {
            // A null or empty group logs an error and returns an empty list instead of throwing,
            // so callers can loop over the result without checking it.
            if (spawnGroup == null || spawnGroup.Count == 0)
            {
                Debug.LogError("Trying to spawn empty monster group or there are no group exists");
                return new List<Monster>();
            }
            var randomUnitDrop = spawnGroup.RandomElement();
            // The statistics and difficulty services are passed so unit generation can use them
            // along with the faction id and tech level.
            var unit = UnitGenerationSystem.GenerateUnit(_statistics, _difficulty, randomUnitDrop, faction.Id, techLevel);

            return SpawnSystem.SpawnFixedGroup(_perkFactory,
                                               _difficulty,
                                               _turnController,
                                               _debugData,
                                               _mapGrid,
                                               _creatures,
                                               _raidMetadata,
                                               position,
                                               unit,
                                               2,
                                               2,
                                               10,
                                               0,
                                               true,
                                               $"Scenario script (spawn squad № {cnt})");
        }

        /// <summary>
        /// Turns on endless hunting for every monster not allied with the player. Allied monsters
        /// keep their current behaviour.
        /// </summary>
        protected void MakeAllMonstersHunt()
        {
            foreach (var monsterCreature in _creatures.Monsters)
            {
                if (!monsterCreature.IsAlly(_creatures.Player))
                {
                    var monster = monsterCreature as Monster;
                    monster.Behaviour.SetEndlessHunt(true);
                }
            }
        }

        /// <summary>
        /// Meant to be a checkpoint body. Each frame it waits, then re-checks the kill-percentage
        /// win condition. The loop can end either through that check or through InvokeFinishRaid
        /// setting WinConditionsPassed elsewhere.
        /// </summary>
        protected IEnumerator AwaitMissionEnd()
        {
            while (!_raidMetadata.WinCondition.WinConditionsPassed)
            {
                yield return new WaitForEndOfFrame();
                _raidMetadata.WinCondition.CheckKillAllPercentWinCondition();
            }
            
            // Once the raid is won, all UI is hidden and the tutorial end dialog is shown. The
            // coroutine waits for the dialog to close before raising FinishRaid directly, without
            // calling InvokeFinishRaid.
            UI.HideAll();
            yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.tutorial_end"));
            
            FinishRaid();
        }

        /// <summary>
        /// Scans x in the outer loop and y in the inner loop, so when the item lies in several
        /// cells, the one with the smallest x, then the smallest y, is returned. Returns null when
        /// no cell holds the item.
        /// </summary>
        protected MapCell FindItem(string itemId)
        {
            for (var x = 0; x < _mapGrid.MaxWidth; x++)
            {
                for (var y = 0; y < _mapGrid.MaxHeight; y++)
                {
                    var cell = _mapGrid.GetCell(x, y);
                    if (_itemsOnFloor.ContainsItem(x, y, itemId))
                    {
                        return cell;
                    }
                }
            }

            return null; // Return null if the item is not found
        }

        /// <summary>
        /// True when the inventory reports any count other than zero for itemId.
        /// </summary>
        protected bool IsPlayerHasItem(string itemId)
        {
            return _creatures.Player.CreatureData.Inventory.GetSpecificItemCount(itemId) != 0;
        }
        
        /// <summary>
        /// Does nothing if the player already holds at least one of the item.
        /// </summary>
        protected void EnsurePlayerHasItem(string itemId)
        {
            var player = _creatures.Player;
            if (player.CreatureData.Inventory.GetSpecificItemCount(itemId) == 0)
            {
                // With at least one free backpack slot, a new item is created and passed to
                // TakeOrEquip.
                if (player.CreatureData.Inventory.BackpackStore.EmptySlotsCount >= 1)
                {
                    var pickupItem = ItemFactory.Instance.CreateForInventory(itemId);
                    _creatures.Player.CreatureData.Inventory.TakeOrEquip(pickupItem);
                }
                else
                {
                    // With no free slot, the item is spawned on the floor at the player's own cell
                    // instead.
                    ItemOnFloorSystem.SpawnItem(_itemsOnFloor,
                                                _mapGrid,
                                                itemId,
                                                _creatures.Player.CreatureData.Position);
                }
            }
        }

        /// <summary>
        /// Clears the examined flag on every matching item in every storage, so duplicates are all
        /// reset, not just the first.
        /// </summary>
        protected void UnexamineItem(string itemId)
        {
            foreach (var storage in _creatures.Player.CreatureData.Inventory.Storages)
            {
                foreach (var item in storage.Items)
                {
                    if (item.Id.Equals(itemId))
                    {
                        item.ExaminedItem = false;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only obstacles that carry a TriggerCell component; all other obstacles are
        /// skipped.
        /// </summary>
        protected void InitializeTriggers()
        {
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                var cell = obstacle.GetComponent<TriggerCell>();
                if (cell == null)
                {
                    continue;
                }

                _triggers.Add(cell);
            }
        }

        protected void ToggleElevatorsBlock(bool isBlocked)
        {
            foreach (var elevator in _mapObstacles.Elevators)
            {
                elevator.ToggleForbidInteraction(isBlocked);
            }
        }

        /// <summary>
        /// Only elevators that go down are blocked or unblocked; up elevators keep their current
        /// state.
        /// </summary>
        protected void ToggleElevatorDownBlock(bool isBlocked)
        {
            foreach (var elevator in _mapObstacles.Elevators)
            {
                if (elevator.IsElevatorGoesDown())
                {
                    elevator.ToggleForbidInteraction(isBlocked);
                }
            }
        }

        /// <summary>
        /// Searches the obstacle list and keeps the first elevator that does not go down, logging
        /// when there is none. The out value is null whenever the method returns false.
        /// </summary>
        protected bool TryGetElevatorUp(out InteractElevator elevator)
        {
            elevator = null;
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.Elevator != null && !obstacle.Elevator.IsElevatorGoesDown())
                {
                    elevator = obstacle.Elevator;
                    break;
                }
            }

            if (elevator == null)
            {
                Debug.Log("No elevator up found!");
            }

            return elevator != null;
        }

        /// <summary>
        /// Same search as TryGetElevatorUp, but it keeps the first elevator that goes down.
        /// </summary>
        protected bool TryGetElevatorDown(out InteractElevator elevator)
        {
            elevator = null;
            foreach (var obstacle in _mapObstacles.Obstacles)
            {
                if (obstacle.Elevator != null && obstacle.Elevator.IsElevatorGoesDown())
                {
                    elevator = obstacle.Elevator;
                    break;
                }
            }

            if (elevator == null)
            {
                Debug.Log("No elevator down found!");
            }

            return elevator != null;
        }

        /// <summary>
        /// Returns an empty string when there is no world, when the world has no location for this
        /// id, or when that location's CustomID is null.
        /// </summary>
        protected string GetCurrentStageId()
        {
            string customID = string.Empty;

            if (_raidMetadata.World != null)
            {
                // Get the LocationUniqueId
                string locationUniqueId = _locationMetadata.LocationUniqueId;

                // Retrieve the location using GetLocation with locationUniqueId
                var location = _raidMetadata.World.GetLocation(locationUniqueId);

                // Return the CustomID of the location, or an empty string if the location is null
                customID = location?.CustomID ?? string.Empty;
            }

            return customID;
        }
    }
}
