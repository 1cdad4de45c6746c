/*
 * Runs the second stage. It keeps the baron off and the Qmorphos floor at 100, shows a RealWare
 * faction terminal message, then watches for the player to approach a ladder, which triggers a
 * message from Jane.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("CommunityAndAnarchy", "stage2")]
	public class CommunityAndAnarchy_stage2 : BaseDungeonScenario
	{
		protected override IEnumerator ProcessScenario()
		{
			_raidMetadata.IsBaronAllowed = false;
			_qmorphosController.SetMinQmorphosLevel(100);

			return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator RealWareDialogue()
		{
			yield return new WaitForEndOfFrame();
			var faction = _factions.Get("RealWare");
			var messageText = string.Format(Localization.Get("ui.dialog.caa_realware_communications_enter"));
			yield return ProcessShowTerminal(faction.Portrait, $"faction.{faction.Id}.name", messageText);
		}

		[Checkpoint(1)]
		private IEnumerator WaitForLadder()
		{
			// Takes the first obstacle whose InterfloorLadder is not bottom-to-up. If there is
			// none, the coroutine logs an error and ends.
			MapObstacle ladder = null;
			foreach (var obstacle in _mapObstacles.Obstacles)
			{
				var interloor = obstacle.GetComponent<InterfloorLadder>();
				if (interloor != null && !interloor.IsFromBottomToUp)
				{
					ladder = obstacle;
					break;
				}
			}
			if (ladder == null)
			{
				UnityEngine.Debug.LogError($"Ladder upstairs doesn't exist!");
				yield break;
			}

			// Checks each frame until the player is within CellPosition.Distance 4 of the ladder,
			// then shows Jane's message once. The player's death ends the loop with no message.
			while(true)
			{
				if (_creatures.Player.CreatureData.Health.Dead)
				{
					yield break;
				}

				if (CellPosition.Distance(_creatures.Player.CreatureData.Position, ladder.pos) <= 4)
				{
					var message = string.Format(Localization.Get("ui.dialog.caa_jane_player_see_last_ladder"));
					yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", message);
					break;
				}
				yield return null;
			}
		}
	}
}
