/*
 * Stage 2 of SacredFlame keeps the elevators blocked until every objective with id
 * "productionSystem" is out of health. ProcessScenario gathers those objectives and sets the block
 * from the saved destroyed flag, so a reload after destruction leaves the elevators open. Each
 * processed action point checks the gathered objectives. When none has health above zero, it
 * latches the flag, unblocks the elevators and queues a Jane comment. The checkpoint 1 coroutine
 * shows that comment, polling on each fixed update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("SacredFlame", "stage2")]
    public class SacredFlame_stage2 : BaseDungeonScenario
    {
        private const string REPRODUCTOR_ID = "productionSystem";
        
        private readonly List<ObjectiveObstacle> _reproductors = new List<ObjectiveObstacle>();
        
        [Save] private bool _reproductorsDestroyed = false;
        [Save] private bool _shouldCommentAllReproductorDestroyed = false;

        protected override IEnumerator ProcessScenario()
        {
            FindReproductors();
            ToggleElevatorsBlock(!_reproductorsDestroyed);
            return base.ProcessScenario();
        }
        
        private void FindReproductors()
        {
            // Once destroyed, the list is left empty; ProcessOnActionPointProcessed returns early
            // in that case, so it is not read.
            if (_reproductorsDestroyed)
            {
                return;
            }
            
            foreach (var objective in _mapObstacles.Objectives)
            {
                if (objective.ObjectiveId == REPRODUCTOR_ID)
                {
                    _reproductors.Add(objective);
                }
            }
            
            if (_reproductors.Count == 0)
            {
                Debug.Log("Couldn't find any reproductors");
            }
        }
        
        public override void ProcessOnActionPointProcessed()
        {
            if (_reproductorsDestroyed)
            {
                return;
            }
            
            // Null entries count as destroyed. When no objectives were found, the list is empty,
            // so the first check treats them all as destroyed and unblocks the elevators.
            bool reproductorsHasHealth = false;
            foreach (var reproductor in _reproductors)
            {
                if (reproductor != null && reproductor.MapObstacle.ObstacleHealth.Health > 0)
                {
                    reproductorsHasHealth = true;
                    break;
                }
            }

            if (!reproductorsHasHealth)
            {
                _reproductorsDestroyed = true;
                _shouldCommentAllReproductorDestroyed = true;
                ToggleElevatorsBlock(false);
            }
            
            base.ProcessOnActionPointProcessed();
        }
        
        [Checkpoint(0)]
        public IEnumerator Greeting()
        {
            var factionPhrase = string.Format(Localization.Get("ui.dialog.sacredflame_captain_stage2_start"));
            var fraction = _factions.Get("RealWare");
            // Two dialogs play in order: the RealWare captain first, then Jane.
            yield return ProcessShowTerminal(
                fraction.Portrait, 
                "ui.triggerdialog.realware_captain",                 
                factionPhrase);

            var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_jane_stage2_start"));
            yield return ProcessShowTerminal(
                Data.JanePortrait,
                "ui.triggerdialog.jane", 
                phrase);
        }

        [Checkpoint(1)]
        public IEnumerator CheckReproductor()
        {
            while (true)
            {
                if (_shouldCommentAllReproductorDestroyed)
                {
                    var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_jane_stage2_on_reproductor_destroyed"));
                    yield return ProcessShowTerminal(
                        Data.JanePortrait,
                        "ui.triggerdialog.jane", 
                        phrase);
                    
                    // Cleared after the dialog so the comment plays once.
                    _shouldCommentAllReproductorDestroyed = false;
                }

                yield return new WaitForFixedUpdate();
            }
        }
    }
}
