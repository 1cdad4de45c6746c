/*
 * Runs a server-defense stage. ProcessScenario finds the "server" objective and reapplies the
 * saved elevator block. The checkpoints then play Jane's arrival line and wait for the server's
 * quest storage to stop being interactable. When it does, they block the elevators, end the
 * player's turn, run the wave loop, and finally unblock the elevators and pass the win condition.
 * Player turns are counted through OnTurnChanged to pace the waves. A server with zero health at
 * any poll fails the raid with AbortMission.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Manifesto", "stage3")]
    public class Manifesto_stage3 : BaseDungeonScenario
    {
        /// <summary>
        /// _waveCounter runs from 0 up to MAX_WAVES inclusive, so MAX_WAVES + 1 waves spawn.
        /// </summary>
        private const int MAX_WAVES = 3;

        [Save] private bool _elevatorBlocked;
        [Save] private int _waveCounter;
        /// <summary>
        /// Counts the player's turns after DefenseLoop subscribes; it paces the waves.
        /// </summary>
        [Save] private int _ticks;

        private MapObstacle _serverComputer;
        /// <summary>
        /// Not marked [Save]; only ComputerDestroyed sets it, which lets AfterDefense skip the
        /// success dialogs.
        /// </summary>
        private bool _missionFailed;

        protected override IEnumerator ProcessScenario()
        {
            foreach (var objective in _mapObstacles.Objectives)
            {
                if (objective.ObjectiveId == "server")
                {
                    _serverComputer = objective.MapObstacle;
                }
            }

            if (_serverComputer == null)
            {
                Debug.LogError("There is no quest obstacle `quest_serverStation` on the stage");
            }


            // Reapplies the saved block, so a restart during the defense keeps the elevators in
            // the same state.
            ToggleElevatorsBlock(_elevatorBlocked);

            return base.ProcessScenario();
        }

        [Checkpoint(0)]
        private IEnumerator EnteringControlRoom()
        {
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.manifesto_jane_control_room"));
        }

        [Checkpoint(1)]
        private IEnumerator ChipApplied()
        {
            var questStorage = _serverComputer.GetComponent<QuestInteractiveStorage>();

            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }

                // This is checked before the storage state, so a destroyed server fails the raid
                // even if the chip was used in the same frame.
                if (_serverComputer == null || _serverComputer.ObstacleHealth.Health == 0)
                {
                    ComputerDestroyed();
                    yield break;
                }

                // The storage turning non-interactable is taken as the chip having been used; the
                // dialog plays once and the coroutine ends.
                if (!questStorage.IsInteractable)
                {
                    UI.BackToDefault(); //case of closed terminal - it could be in bellow state to.
                    var crFaction = _factions.Get("CResistance");
                    yield return ProcessShowTerminal(
                        crFaction.Portrait,
                        "faction." + crFaction.Id + ".name",
                        Localization.Get("ui.dialog.manifesto_cres_contact_chip_used"));

                    _elevatorBlocked = true;
                    ToggleElevatorsBlock(_elevatorBlocked);

                    // trigger PlayerEndTurnContext.HandAction which will trigger action happened - that trigger player action animation and the will end player turn
                    // without this we will got situation when player can escape UI of the terminal (because we need to open query player so the UI will remain opened)
                    _creatures.Player.CreatureData.EffectsController.PropagateAction(PlayerActionHappened.HandAction);
                    PlayerInteractionSystem.EndPlayerTurn(_creatures, PlayerEndTurnContext.InventoryInteraction);
                    yield break;
                }

                yield return null;
            }
        }

        [Checkpoint(2)]
        private IEnumerator DefenseLoop()
        {
            _turnController.OnTurnChanged += TurnOnTurnChanged;
            while (true)
            {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }

                var monstersCount = GetAliveMonstersCount(false, true);
                // A wave spawns only when no monsters are alive, the counter is at most MAX_WAVES,
                // and at least 8 player turns per earlier wave have passed. So wave 0 spawns at
                // once, wave 1 at 8 turns, wave 2 at 16 and wave 3 at 24.
                if (monstersCount == 0 && _waveCounter <= MAX_WAVES && _ticks >= 8 * _waveCounter)
                {
                    SpawnMonsters(_serverComputer);
                    _waveCounter++;
                }

                if (_serverComputer == null || _serverComputer.ObstacleHealth.Health == 0)
                {
                    ComputerDestroyed();
                    yield break;
                }

                // Once the counter exceeds MAX_WAVES, the loop ends as soon as the last wave's
                // monsters are gone.
                if (_waveCounter > MAX_WAVES && GetAliveMonstersCount(false, true) == 0)
                {
                    yield break;
                }

                yield return null;
            }
        }

        [Checkpoint(3)]
        private IEnumerator AfterDefense()
        {
            // Without this check, a failed raid would also get the success dialogs and the win
            // flag.
            if (_missionFailed)
            {
                yield break;
            }

            var crFaction = _factions.Get("CResistance");
            yield return ProcessShowTerminal(
                crFaction.Portrait,
                "faction." + crFaction.Id + ".name",
                Localization.Get("ui.dialog.manifesto_cres_contact_event_ended"));
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane",
                Localization.Get("ui.dialog.manifesto_jane_event_ended"));

            _elevatorBlocked = false;
            ToggleElevatorsBlock(_elevatorBlocked);

            _raidMetadata.WinCondition.WinConditionsPassed = true;
        }

        private void SpawnMonsters(MapObstacle objective)
        {
            var drop = Data.LocationUnitDrop.Get("ManifestoDefence");
            var missionData = _missions.Get(_raidMetadata);
            var victim = _factions.Get(missionData.VictimFactionId);
            var techLevel = Mathf.Max(missionData.MinTechLevel, victim.CurrentTechLevel);
            var unit = UnitGenerationSystem.GenerateUnit(_statistics, _difficulty, drop.RandomElement(), victim.Id, techLevel);

            // The group is placed at _serverComputer's position, which is the same obstacle passed
            // as objective in the only call. Members allied with the player are left alone; the
            // rest target the objective and hunt it endlessly.
            foreach (var m in SpawnSystem.SpawnFixedGroup(_perkFactory, _difficulty, _turnController, _debugData, _mapGrid, _creatures, _raidMetadata, _serverComputer.pos, unit, 12, 2, 4, 0, true, "Scenario script (Manifesto elite Squad)"))
            {
                if (m.IsAlly(_creatures.Player))
                {
                    continue;
                }
                
                m.Behaviour.SelectTarget(objective);
                m.Behaviour.SetEndlessHunt(true, true);
            }
        }

        private void TurnOnTurnChanged(ITurnable obj)
        {
            // Only turns belonging to this scenario's own player increment _ticks.
            if (obj is not Player player)
            {
                return;
            }

            if (player != _creatures.Player)
            {
                return;
            }

            _ticks++;
        }

        private void OnDestroy()
        {
            _turnController.OnTurnChanged -= TurnOnTurnChanged;
        }

        private void ComputerDestroyed()
        {
            _missionFailed = true;
            InvokeFailRaid(HealthInfo.DeathReason.AbortMission);
        }
    }
}
