/*
 * Reactor dungeon stage with three phases. Jane greets the player once. A polling loop then voices
 * terminal events until the defence starts. A turn-driven defence follows, and its end finishes
 * the raid. The terminal's health and use events are the only things that start the defence; their
 * handlers set flags and the custom stage, while the coroutines show the messages.
 * ProcessOnTurnChanged counts defence turns, spawns three waves, and marks completion. DefendStage
 * reacts to completion by passing the story trigger, killing the player with a victory death,
 * fading out, and finishing the raid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("FromSparkToFlame", "stage4")]
    public class FromSparkToFlame_stage4 : BaseDungeonScenario
    {
        /// <summary>
        /// Objective ids that InitializeQuestObstacles looks up among the map objectives.
        /// </summary>
        private readonly string _reactorObstacleId = "questReactor";
        private readonly string _terminalObstacleId = "questReactorTerminal";

        /// <summary>
        /// Source of the OnUsed event; stays null if the terminal objective is missing.
        /// </summary>
        private InformationTerminal _informationTerminal;
        /// <summary>
        /// Source of OnValueChanged, which is also read for the current health in
        /// OnTerminalHealthChanged.
        /// </summary>
        private ObstacleHealth _terminalObstacleHealth;
        private MapObstacle _reactorObstacle;

        /// <summary>
        /// These three flags are not saved. The event handlers set them and BeforeDefending clears
        /// each one after its message.
        /// </summary>
        private bool _shouldCommentTerminalDestroyed;
        private bool _shouldCommentTerminalDamaged;
        private bool _shouldCommentTerminalUsed;
        [Save] private bool _isPlayerStartedStage;
        /// <summary>
        /// Set by either handler. It also ends BeforeDefending and enables turn counting.
        /// </summary>
        [Save] private bool _isDefendStarted;
        /// <summary>
        /// Counts turn changes since the defence began; the thresholds in ProcessOnTurnChanged are
        /// compared against it.
        /// </summary>
        [Save] private int _currentDefenseTurn;
        [Save] private bool _isDefenseCompleted;
        /// <summary>
        /// Saved, so the damaged message plays at most once even across reloads.
        /// </summary>
        [Save] private bool _isTerminalDamaged;

        /// <summary>
        /// Counts every Monster in the creature list that is not allied with the player. Creatures
        /// that are not Monster instances are not counted.
        /// </summary>
        public int SurvivorsCount
        {
            get
            {
                int count = 0;
                foreach (var creature in _creatures.Monsters)
                {
                    if (creature is Monster monster && !monster.IsAlly(_creatures.Player))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        protected override IEnumerator ProcessScenario()
        {
            // Subscribe needs the components found here, so it must come after this call.
            InitializeQuestObstacles();
            Subscribe();
            yield return base.ProcessScenario();
        }

        private void OnDisable()
        {
            // Removes the handlers added in Subscribe, with the same null checks.
            Unsubscribe();
        }

        private void KillPlayer()
        {
            // Fail-by-death is turned off before health reaches zero, and the death reason is set
            // to a victory death.
            _dungeonGameMode.IsFailByDeathAllowed = false;
            var player = _creatures.Player;
            // Invulnerability is removed before health is set to zero.
            player.CreatureData.Health.SetInvulnerability(false);
            player.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.VictoryDeath;
            player.CreatureData.Health.Value = 0;
        }

        [Checkpoint(0)]
        private IEnumerator EnteringStage()
        {
            // The saved flag keeps the reactor greeting to the first entry only.
            if (!_isPlayerStartedStage)
            {
                var janeContactMessage =
                    string.Format(Localization.Get("ui.dialog.sparktoflame_jane_enter_reactor"));
                yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane",
                    janeContactMessage);
                _isPlayerStartedStage = true;
            }
        }

        [Checkpoint(1)]
        private IEnumerator BeforeDefending()
        {
            // Messages are checked in a fixed order: used, destroyed, damaged. Each flag is
            // cleared only after its terminal message finishes.
            while (true)
            {
                if (_shouldCommentTerminalUsed)
                {
                    var janeContactMessage =
                        string.Format(Localization.Get("ui.dialog.sparktoflame_jane_terminal_used"));
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeContactMessage);
                    _shouldCommentTerminalUsed = false;
                }

                if (_shouldCommentTerminalDestroyed)
                {
                    var janeContactMessage =
                        string.Format(Localization.Get("ui.dialog.sparktoflame_jane_terminal_destroyed"));
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeContactMessage);
                    _shouldCommentTerminalDestroyed = false;
                }

                if (_shouldCommentTerminalDamaged)
                {
                    var janeContactMessage =
                        string.Format(Localization.Get("ui.dialog.sparktoflame_jane_terminal_damaged"));
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", janeContactMessage);
                    _shouldCommentTerminalDamaged = false;
                }

                // The flag checks come before this exit check, so a used or destroyed message from
                // the handler that started the defence is still shown before the loop ends.
                if (_isDefendStarted)
                {
                    yield break;
                }

                yield return null;
            }
            // ReSharper disable once IteratorNeverReturns
        }

        [Checkpoint(2)]
        private IEnumerator DefendStage()
        {
            while (true)
            {
                // Until the defence starts, and then until it completes, this loop waits one frame
                // per pass.
                if (!_isDefendStarted)
                {
                    yield return null;
                }
                else
                {
                    if (_isDefenseCompleted)
                    {
                        _storyTriggers.Pass("fromSparkToFlame_completed");
                        _dungeonGameMode.IsFailByDeathAllowed = false;
                        // KillPlayer also turns off fail-by-death, after the completion trigger
                        // has been passed.
                        KillPlayer();
                        _gameCamera.Shake(5f, 0.3f);
                        // The sounds run on the shared coroutine runner, independently of this
                        // iterator, so they overlap the five-second fade.
                        SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(SoundCoroutine());
                        yield return UI.Fade.ProcessFadeIn(5f, Color.black);

                        // Win and evacuation are marked after the fade, then after one more second
                        // the raid is finished.
                        _raidMetadata.WinCondition.WinConditionsPassed = true;
                        _raidMetadata.WinCondition.EvacuationInProgress = true;
                        yield return new WaitForSeconds(1f);
                        InvokeFinishRaid();
                        yield break;
                    }

                    yield return null;
                }
            }
            // ReSharper disable once IteratorNeverReturns
        }

        private IEnumerator SoundCoroutine()
        {
            // Plays four explosion sounds with gaps of 1.2, 1.0 and 0.8 seconds, about three
            // seconds in all.
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.TutorialExplosion3);
            yield return new WaitForSeconds(1.2f);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.TutorialExplosion2);
            yield return new WaitForSeconds(1.0f);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.TutorialExplosion3);
            yield return new WaitForSeconds(0.8f);
            SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(
                SingletonMonoBehaviour<SoundsStorage>.Instance.TutorialExplosion2);
        }

        public override void ProcessOnTurnChanged()
        {
            // The base runs first. Counting happens only during an active, unfinished defence.
            base.ProcessOnTurnChanged();
            if (!_isDefendStarted || _isDefenseCompleted)
            {
                return;
            }

            _currentDefenseTurn++;
            // Waves spawn on defence turns 5, 25 and 50, one per turn.
            switch (_currentDefenseTurn)
            {
                case 5:
                    SpawnNewMonsters(0);
                    break;
                case 25:
                    SpawnNewMonsters(1);
                    break;
                case 50:
                    SpawnNewMonsters(2);
                    break;
            }

            // After the last wave, the first later turn with no living monsters completes the
            // defence. For example, if the waves are cleared by turn 60, completion comes on that
            // turn change; turn 51 is the earliest possible.
            if (_currentDefenseTurn > 50 && !HasAliveMonsters())
            {
                _isDefenseCompleted = true;
                return;
            }

            // Turn 80 completes the defence even if monsters remain alive.
            if (_currentDefenseTurn >= 80)
            {
                _isDefenseCompleted = true;
            }
        }

        private void InitializeQuestObstacles()
        {
            foreach (var objectiveObstacle in _mapObstacles.Objectives)
            {
                // If an id appears more than once, the last match wins.
                if (objectiveObstacle.ObjectiveId == _reactorObstacleId)
                {
                    _reactorObstacle = objectiveObstacle.MapObstacle;
                }
                else if (objectiveObstacle.ObjectiveId == _terminalObstacleId)
                {
                    _terminalObstacleHealth = objectiveObstacle.MapObstacle.GetComponent<ObstacleHealth>();
                    _informationTerminal = objectiveObstacle.MapObstacle.GetComponent<InformationTerminal>();
                }
            }

            // These checks only log errors; Subscribe and Unsubscribe skip the missing components.
            if (_reactorObstacle == null)
            {
                Debug.LogError("There is no reactor on the stage");
                return;
            }

            if (_terminalObstacleHealth == null || _informationTerminal == null)
            {
                Debug.LogError("There is no terminal on the stage");
                return;
            }
        }

        private void Subscribe()
        {
            if (_terminalObstacleHealth != null)
            {
                _terminalObstacleHealth.OnValueChanged += OnTerminalHealthChanged;
            }

            if (_informationTerminal != null)
            {
                _informationTerminal.OnUsed += OnTerminalUsed;
            }
        }

        private void Unsubscribe()
        {
            if (_terminalObstacleHealth != null)
            {
                _terminalObstacleHealth.OnValueChanged -= OnTerminalHealthChanged;
            }

            if (_informationTerminal != null)
            {
                _informationTerminal.OnUsed -= OnTerminalUsed;
            }
        }

        private void OnTerminalUsed()
        {
            // Only the first trigger counts, whether it is a use or a destruction.
            if (_isDefendStarted)
            {
                return;
            }

            _shouldCommentTerminalUsed = true;
            _isDefendStarted = true;
            // The same stage name is set when the terminal is destroyed.
            _raidMetadata.CustomStage = "DefendReactor";
        }

        private void OnTerminalHealthChanged(int delta, bool stageChanged)
        {
            if (_isDefendStarted)
            {
                return;
            }

            // Destruction is checked first, so a destroying hit gives only the destroyed message
            // and starts the defence.
            if (_terminalObstacleHealth.Health <= 0)
            {
                _shouldCommentTerminalDestroyed = true;
                _isDefendStarted = true;
                _raidMetadata.CustomStage = "DefendReactor";
                return;
            }

            // Only a positive delta counts here, and only the first time it occurs.
            if (delta > 0 && !_isTerminalDamaged)
            {
                _shouldCommentTerminalDamaged = true;
                _isTerminalDamaged = true;
            }
        }

        private void SpawnNewMonsters(int wave)
        {
            // The point budget comes from the current station's plan for this location.
            var mission = _missions.Get(_raidMetadata.StationId);
            float monstersPointsLimit =
                mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit;
            var waves = Data.Global.DefenseMissionWavePowerMults;
            // The wave index is clamped into the multiplier list. For example, with two
            // multipliers, wave 2 uses index 1. With a budget of 200 and a multiplier of 0.5, the
            // wave gets 100 points.
            var count = Mathf.Clamp(wave, 0, waves.Count - 1);
            var mult = waves[count];
            var monstersPointsLimitPerWave = monstersPointsLimit * mult;
            // Spawned monsters are drawn from this location's monster tables for the mission's
            // victim faction.
            var victimFaction = _factions.Get(mission.VictimFactionId);
            var monstersList =
                mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersTableIds;
            SpawnSystem.SpawnMonsters(_statistics, _difficulty, _turnController, _debugData, _mapGrid, _creatures,
                _raidMetadata, _perkFactory, monstersList, victimFaction, mission, monstersPointsLimitPerWave,
                0, false, $"scenario wave: {wave}");
            // Every monster is then set to hunt, not only the ones from this wave.
            MakeAllMonstersHunt();
        }
    }
}
