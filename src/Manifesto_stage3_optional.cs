/*
 * Stage 3 of Manifesto runs two optional hints. The first watches for the player coming within 3
 * cells of the server objective and shows a Jane hint when the player lacks the "quest_redChip"
 * item. The second waits until the server is no longer interactable, then shows another hint when
 * the player gets within 4 cells of the first elevator, unless the win conditions have already
 * passed. Both watchers stop on player death. Each sets a saved flag that the checkpoint waits on.
 */
using System.Collections;
using System.Linq;

namespace MELLAFEN
{
    [Scenario("Manifesto", "stage3")]
    public class Manifesto_stage3_optional: BaseDungeonScenario
    {
        [Save]
        private bool _serverMessageShowed = false;
        [Save]
        private bool _elevatorMessageShowed = false;
        
        
        private QuestInteractiveStorage _serverComputer;
        private InteractElevator _elevator;

	    protected override IEnumerator ProcessScenario()
	    {
	        foreach (var objective in _mapObstacles.Objectives)
	        {
	            if (objective.ObjectiveId == "server")
	            {
	                // The last objective with id "server" is kept.
	                _serverComputer = objective.GetComponent<QuestInteractiveStorage>();
	            }
	        }

	        if (_serverComputer == null)
	        {
	            UnityEngine.Debug.LogError($"Server doesn't exist!");
	            // A missing server or elevator ends this coroutine without running
	            // base.ProcessScenario.
	            yield break;
	        }
	        
	        _elevator = _mapObstacles.Elevators.FirstOrDefault();
	        if (_elevator == null)
	        {
	            UnityEngine.Debug.LogError($"Elevator doesn't exist!");
	            yield break;
	        }
	        
	        yield return base.ProcessScenario();
	    }
	    
		[Checkpoint(0)]
        private IEnumerator ManageTasks()
		{
		    // Both watchers run as separate coroutines. This checkpoint finishes only when both
		    // saved flags are true.
		    StartCoroutine(WaitForServer());
		    StartCoroutine(WaitForElevator());
		    
		    yield return new UnityEngine.WaitUntil(() => _serverMessageShowed && _elevatorMessageShowed);
		}

		private IEnumerator WaitForServer()
		{
		    while (true)
		    {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }
		        
		        // Distance 3 or less counts as near; the check repeats every frame until the
		        // player is near.
		        bool isNearToServer = CellPosition.Distance(_creatures.Player.CreatureData.Position, _serverComputer.MapObstacle.pos) <= 3;
		        bool playerHasItem = IsPlayerHasItem("quest_redChip");

		        // Near the server with the chip, the flag is set with no message. Without the
		        // chip, Jane's hint is shown once and the flag is set after it closes.
		        if (isNearToServer)
		        {
		            if (playerHasItem)
		            {
		                _serverMessageShowed = true;
		                break;
		            }
		           
		            yield return ProcessShowTerminal(
                        Data.JanePortrait, 
                        "ui.triggerdialog.jane", 
                        Localization.Get("ui.dialog.manifesto_jane_mainframe_no_chip"));
		            _serverMessageShowed = true;
		            break;
		        }
                
                yield return null;
            }
		}
		
		private IEnumerator WaitForElevator()
		{
		    // The elevator watcher starts only after the server stops being interactable.
		    yield return new UnityEngine.WaitUntil(() => !_serverComputer.IsInteractable);

		    while (true)
		    {
                if (_creatures.Player.CreatureData.Health.Dead)
                {
                    yield break;
                }
                
		        // If the win conditions have already passed, the elevator hint is skipped and only
		        // the flag is set.
		        if (_raidMetadata.WinCondition.WinConditionsPassed)
		        {
		            _elevatorMessageShowed = true;
		            break;
		        }
		        
		        if (CellPosition.Distance(_creatures.Player.CreatureData.Position, _elevator.MapObstacle.pos) <= 4)
		        {
		            yield return ProcessShowTerminal(
		                Data.JanePortrait, 
		                "ui.triggerdialog.jane", 
		                Localization.Get("ui.dialog.manifesto_jane_chip_used"));
		            _elevatorMessageShowed = true;
		            break;
		        }
                
                yield return null;
            }
		}
    }
}
