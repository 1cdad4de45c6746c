/*
 * Stage 3 of SacredFlame is a timed defense. Elevators are blocked, and checkpoint 0 sends the
 * quest creature to the RitualPlace objective. Once a processed action point finds it standing
 * there, it is held in the Stay state facing down, healed to full, and the custom stage becomes
 * "Ritual". From then on, each turn change advances a saved counter. It spawns waves at turns 5,
 * 25 and 50, flags a half-point comment at 30 and completes the defense at 60. The checkpoint 1
 * coroutine plays those comments and finishes the raid after the completion dialog.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("SacredFlame", "stage3")]
    public class SacredFlame_stage3 : BaseDungeonScenario
    {
        private const string RITUAL_SPOT_ID = "RitualPlace";
        /// <summary>
        /// A retargeted monster picks the quest creature when its random draw is below 0.6,
        /// otherwise the player.
        /// </summary>
        private const float PROMESEFS_ATTACK_RATIO = 0.6f;
        
        /// <summary>
        /// Not saved; found again on each ProcessScenario from the RitualPlace objective's
        /// position.
        /// </summary>
        private CellPosition _ritualSpot;
        /// <summary>
        /// The first monster flagged as a quest creature.
        /// </summary>
        private Monster _promesefs;
        
        [Save] private bool _isDefendStarted = false;
        [Save] private bool _isDefenseCompleted = false;
        /// <summary>
        /// Counts turn changes since the ritual began; saved, so the wave schedule resumes from the
        /// same turn after a reload.
        /// </summary>
        [Save] private int  _currentDefenseTurn = 0;
        [Save] private bool _shouldCommentDefenseHalfPoint = false;
        [Save] private bool _shouldCommentDefenseCompletion = false;
        
        protected override IEnumerator ProcessScenario()
        {
            ToggleElevatorsBlock(true);
            FindPromesefs();
            FindRitualSpot();
            return base.ProcessScenario();
        }
        
        private void FindRitualSpot()
        {
            foreach (var objective in _mapObstacles.Objectives)
            {
                if (objective.ObjectiveId == RITUAL_SPOT_ID)
                {
                    _ritualSpot = objective.MapObstacle.Position;
                    return;
                }
            }
            
            UnityEngine.Debug.LogError("Couldn't find ritual spot!");
        }
        
        public void FindPromesefs()
        {
            foreach (var monster in _creatures.Monsters)
            {
                if (monster.CreatureData.IsQuestCreature)
                {
                    _promesefs = (Monster)monster;
                    return;
                }
            }
            
            UnityEngine.Debug.LogError("Couldn't find Promesefs!");
        }
        
        public override void ProcessOnActionPointProcessed()
        {
            base.ProcessOnActionPointProcessed();

            // Only the first arrival matters; after it, the position is no longer checked.
            if (_isDefendStarted)
            {
                return;
            }
            
            var promesefsPosition = _promesefs.CreatureData.Position;
            if (promesefsPosition.Equals(_ritualSpot))
            {
                _isDefendStarted = true;
                
                //turn to idle monster
                _promesefs.Behaviour.SetState<Stay>();
                // Transitions are switched off right after entering Stay, so the behaviour does
                // not leave that state on its own.
                _promesefs.Behaviour.AllowTransitions = false;
                _promesefs.ChangeDirection(Direction.Down, true, true);
                
                //restore HP
                var health = _promesefs.CreatureData.Health;
                _promesefs.CreatureData.Health.Restore(health.MaxValue, false);
                
                // The custom stage changes only on arrival, not when the stage starts.
                _raidMetadata.CustomStage = "Ritual";
            }
        }

        public override void ProcessOnTurnChanged()
        {
            base.ProcessOnTurnChanged();
            
            // Turns are counted only between arrival and completion.
            if (_isDefenseCompleted || !_isDefendStarted)
            {
                return;
            }
            
            // The counter is incremented before the switches, so the first turn change after
            // arrival is turn 1 and the first wave arrives on the fifth.
            _currentDefenseTurn++;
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

            // Comment flags sit in their own switch. At turn 60 the defense is completed, and the
            // early return above stops the counter.
            switch (_currentDefenseTurn)
            {
                case 30:
                    _shouldCommentDefenseHalfPoint = true;
                    break;
                case 60:
                    _isDefenseCompleted = true;
                    _shouldCommentDefenseCompletion = true;
                    break;
            }
        }
        
        [Checkpoint(0)]
        private IEnumerator SendPromesefs()
        {
            // The creature stops following, is ordered to migrate to the ritual spot, and has
            // transitions locked while it walks there.
            _promesefs.Behaviour.StopFollowing();
            _promesefs.Behaviour.DemandMigration(_ritualSpot);
            _promesefs.Behaviour.AllowTransitions = false;
            var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_promesefs_stage3_start"));
            var portrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs").ContentDescriptor as PortraitDescriptor;
            yield return ProcessShowTerminal(portrait, "ui.triggerdialog.promesefs", phrase);
        }

        [Checkpoint(1)]
        private IEnumerator CheckCompletion()
        {
            while (true)
            {
                if (_shouldCommentDefenseHalfPoint)
                {
                    var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_promesefs_stage3_defense_half"));
                    var promesefsPortrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs").ContentDescriptor as PortraitDescriptor;
                    yield return ProcessShowTerminal(promesefsPortrait, "ui.triggerdialog.promesefs", phrase);
                    _shouldCommentDefenseHalfPoint = false;
                }
                
                if (_shouldCommentDefenseCompletion)
                {
                    var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_jane_stage3_defense_completed"));
                    yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", phrase);
                    // The raid finishes only after the completion dialog closes.
                    InvokeFinishRaid();
                    _shouldCommentDefenseCompletion = false;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
        
        /// <summary>
        /// Spawns one wave sized from the location plan's monster point limit times a per-wave
        /// multiplier from the global table. It then retargets hostile monsters that are not
        /// attacking.
        /// </summary>
        private void SpawnNewMonsters(int wave)
        {
            var mission = _missions.Get(_raidMetadata.StationId);
            var monsterPointsLimits = mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersPointsLimit;
            var monsterPointsMults = Data.Global.DefenseMissionWavePowerMults;
            // Clamps the wave number to the table. For example, wave 2 with a two-entry table
            // clamps to index 1, so the last multiplier is reused.
            var clampedWavenum = Mathf.Clamp(wave, 0, monsterPointsMults.Count-1);
            var customMonsterPointsLimits = monsterPointsLimits * monsterPointsMults[clampedWavenum];
            var victimFaction = _factions.Get(mission.VictimFactionId);
            var monsterClassTableIds = mission.LocationPlans[_locationMetadata.LocationUniqueId].MonstersTableIds;
            SpawnSystem.SpawnMonsters(_statistics, _difficulty, 
                _turnController, _debugData, 
                _mapGrid, _creatures, 
                _raidMetadata, _perkFactory,
                monsterClassTableIds, victimFaction, 
                mission, 
                customMonsterPointsLimits,
                0, false,
                $"scenario wave: {wave}");
            
            // Iterates over every monster, not only the new wave. Each hostile monster that is not
            // in the Attack state gets its own random draw.
            foreach (Monster creature in _creatures.Monsters)
            {
                if (!creature.IsAlly(_creatures.Player) && 
                    !(creature.Behaviour.CurrentState is Attack))
                {
                    // Random.Range(0, 1f) gives a float between 0 and 1. A draw of 0.45 picks the
                    // quest creature; a draw of 0.7 picks the player.
                    Creature randomChoice = UnityEngine.Random.Range(0, 1f) < PROMESEFS_ATTACK_RATIO ? _promesefs : _creatures.Player;
                    creature.Behaviour.SelectTarget(randomChoice);
                }
            }
        }
    }
}
