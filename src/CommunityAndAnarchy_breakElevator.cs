/*
 * Sets every elevator on the map to Broken once the trigger that stage 4's elevator breakdown
 * passes is set, then runs the base scenario.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("CommunityAndAnarchy", "any")]
	public class CommunityAndAnarchy_breakElevator : BaseDungeonScenario
	{
		protected override IEnumerator ProcessScenario()
		{
			if (_storyTriggers.IsPassed("CaA_elevator_destroyed"))
			{
				foreach (var elevator in _mapObstacles.Elevators)
				{
					elevator.SetState(InteractElevator.ElevatorState.Broken);
				}
			}

			return base.ProcessScenario();
		}
	}
}
