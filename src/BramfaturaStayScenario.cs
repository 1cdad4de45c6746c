/*
 * Waits while the ship is inside a bramfatura with a positive counter, then waits out any travel.
 * If the ship is still inside afterwards, it starts the jump-out scenario unless one is already
 * queued. It returns early if a jump-out gets queued during the first wait.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
    [Scenario("Bramfatura_Stay", "")]
    public class BramfaturaStayScenario : BaseSpacemodeScenario
    {
        [Checkpoint(0, manualIncrement: false)]
        private IEnumerator StartJump()
        {
            yield return WaitForHUDAndTravel();
            while (_travelMetadata.IsInBramfatura && _travelMetadata.BramfaturaCounter > 0)
            {
                if (SingletonMonoBehaviour<SpaceGameMode>.Instance.IsScenarioQueued<BramfaturaJumpOutScenario>())
                {
                    yield break;
                }
                yield return null;
            }

            while (_travelMetadata.IsInTravel) // Waiting for end of Jump Out travel
            {
                yield return null;
            }

            if (_travelMetadata.IsInBramfatura)
            {
                // Checked again here so a second jump-out is not started.
                if (!SingletonMonoBehaviour<SpaceGameMode>.Instance.IsScenarioQueued<BramfaturaJumpOutScenario>())
                {
                    SingletonMonoBehaviour<SpaceGameMode>.Instance.RunScenarioByStoryId("Bramfatura_JumpOut");
                }
            }
        }
    }
}
