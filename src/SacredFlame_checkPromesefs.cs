/*
 * Applies to every SacredFlame stage. Each elevator gets a use condition that allows use only when
 * a quest creature is found by a breadth-first search of depth 5 from the player. A refused use
 * sets a saved flag. The checkpoint coroutine polls that flag every frame and shows a terminal
 * comment with the Promesefs portrait. The conditions are set in ProcessScenario and reset in
 * OnDisable.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("SacredFlame", "any")]
    public class SacredFlame_checkPromesefs : BaseDungeonScenario
    {
        [Save] private bool _shouldCommentPromesefsAbandon = false;
        
        protected override IEnumerator ProcessScenario()
        {
            Subscribe();
            return base.ProcessScenario();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            foreach (var elevator in _mapObstacles.Elevators)
            {
                elevator.SetUseCondition(ElevatorUseCondition);
            }
        }
        
        private void Unsubscribe()
        {
            foreach (var elevator in _mapObstacles.Elevators)
            {
                elevator.ResetUseCondition();
            }
        }

        private bool ElevatorUseCondition()
        {
            const int distance = 5;
            var playerPosition = _creatures.Player.CreatureData.Position;
            // The predicate accepts every cell, so only the limit of 5 bounds the search. The
            // first quest creature found allows the elevator.
            foreach (var cell in _mapGrid.BreadthFirstSearch(playerPosition, (c) => true, distance))
            {
                var monster = _creatures.GetMonster(cell.X, cell.Y);
                if (monster != null && monster.CreatureData.IsQuestCreature)
                {
                    return true;
                }
            }
            
            // Repeated refusals before the comment plays still produce a single comment, because
            // the flag is only set to true.
            _shouldCommentPromesefsAbandon = true;
            return false;
        }

        [Checkpoint(0)]
        public IEnumerator CheckPromesefs()
        {
            while (true)
            {
                if (_shouldCommentPromesefsAbandon)
                {
                    var phrase = string.Format(Localization.Get("ui.dialog.sacredflame_promesefs_on_abandon"));
                    var portrait = Data.Portraits.GetRecord("faction_GodBuilders_Promesefs").ContentDescriptor as PortraitDescriptor;
                    yield return ProcessShowTerminal(portrait, "ui.triggerdialog.promesefs", phrase);
                    
                    _shouldCommentPromesefsAbandon = false;
                }
                
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
