/*
 * Runs the fourth stage, which disables the baron and raises the Qmorphos floor to 100. It breaks
 * the elevators with a sound, a camera shake and a message from Jane. It then waits until the
 * player sees a quest_venus_baron monster, and later until no such monster remains, showing a
 * terminal message at each point. Each waiting loop ends with no message if the player dies.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("CommunityAndAnarchy", "stage4")]
	public class CommunityAndAnarchy_stage4 : BaseDungeonScenario
	{
		protected override IEnumerator ProcessScenario()
		{
			_raidMetadata.IsBaronAllowed = false;
			_qmorphosController.SetMinQmorphosLevel(100);

			return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator ElevatorBreakdown()
		{
			// This is the trigger CommunityAndAnarchy_breakElevator checks before setting
			// elevators to Broken.
			_storyTriggers.Pass("CaA_elevator_destroyed");

			foreach (var elevator in _mapObstacles.Elevators)
			{
				elevator.SetState(InteractElevator.ElevatorState.Broken);
			}

			yield return new WaitForEndOfFrame();
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.ElevatorBroken);
			
			_gameCamera.Shake(3f, 0.3f);
			yield return new WaitForSeconds(.5f);

			var message = Localization.Get("ui.dialog.caa_jane_after_lift_crashed").SafeFormat();
			yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", message);
		}

		[Checkpoint(1)]
		private IEnumerator WaitForReaperSighting()
		{
			while (true)
			{
				if (_creatures.Player.CreatureData.Health.Dead)
				{
					yield break;
				}

				var reaperAlive = false;

				// Despite its name, reaperAlive is set only for a quest_venus_baron monster that
				// the player currently sees.
				foreach (var creature in _creatures.Monsters)
				{
					if (creature.CreatureData.MobClassId == "quest_venus_baron" && creature.IsSeenByPlayer)
					{
						reaperAlive = true;
						break;
					}
				}

				if (reaperAlive)
				{
					var message = string.Format(Localization.Get("ui.dialog.caa_reaper_onplayers_sight"));
					yield return ProcessShowTerminal(Data.TezctlanPortrait, "monster.quest_venus_baron.name", message);
					yield break;
				}
				yield return null;
			}
		}

		[Checkpoint(2)]
		private IEnumerator HandleReaperDefeat()
		{
			while (true)
			{
				if (_creatures.Player.CreatureData.Health.Dead)
				{
					yield break;
				}

				var reaperAlive = false;

				// Only presence counts here, so if no such monster is ever in the list, Jane's
				// message shows on the first pass.
				foreach (var creature in _creatures.Monsters)
				{
					if (creature.CreatureData.MobClassId == "quest_venus_baron")
					{
						reaperAlive = true;
						break;
					}
				}

				if (!reaperAlive)
				{
					var message = string.Format(Localization.Get("ui.dialog.caa_jane_after_reaper_kill"));
					yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", message);
					break;
				}
				else
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
	}
}
