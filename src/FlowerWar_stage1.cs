/*
 * Runs the first FlowerWar stage and blocks descent until it is cleared. ProcessScenario attaches
 * ElevatorUseCondition to the down elevator, and OnDisable detaches it. The condition refuses use
 * while the stage's passed trigger is unset and raises a leave-early flag. After each action
 * point, a cleared flag is raised the first time the trigger is found passed. CheckComments polls
 * both flags each frame, shows the matching Jane line and then lowers the flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("FlowerWar", "stage1")]
	public class FlowerWar_stage1 : BaseDungeonScenario
	{
		[Save]
		private bool _shouldCommentLeaveEarly;
		[Save]
		private bool _commentedStageCleared;
		[Save]
		private bool _shouldCommentStageCleared;

		protected override IEnumerator ProcessScenario()
		{
			SubscribeElevator();
			// This method has no yield, so SubscribeElevator runs as soon as it is called, not
			// when the returned base iterator is first advanced.
			return base.ProcessScenario();
		}

		private void OnDisable()
		{
			UnsubscribeElevator();
		}

		private void SubscribeElevator()
		{
			TryGetElevatorDown(out var elevator);
			if (elevator == null)
			{
				Debug.LogError("No elevator down!");
			}
			elevator?.SetUseCondition(ElevatorUseCondition);
		}

		private void UnsubscribeElevator()
		{
			TryGetElevatorDown(out var elevator);
			elevator?.ResetUseCondition();
		}

		[Checkpoint(0)]
		public IEnumerator Greeting()
		{
			var faction = _factions.Get("Tezctlan", true);
			var str = Localization.Get("ui.dialog.flowerWar_Tesctlan_stage1_start");
			yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", str);
		}

		[Checkpoint(1)]
		public IEnumerator CheckComments()
		{
			while (true)
			{
				if (_shouldCommentLeaveEarly)
				{
					yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.flowerWar_jane_stage1_leave_early"));
					_shouldCommentLeaveEarly = false;
				}

				if (_shouldCommentStageCleared)
				{
					yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.flowerWar_jane_stage1_cleared"));
					_shouldCommentStageCleared = false;
				}

				yield return new WaitForEndOfFrame();
			}
		}

		private bool ElevatorUseCondition()
		{
			if (!_storyTriggers.IsPassed(FlowerWarHelper.PassedStoryTrigger(GetCurrentStageId())))
			{
				// CheckComments plays the warning on a later frame; every refused attempt can
				// raise the flag again.
				_shouldCommentLeaveEarly = true;
				return false;
			}
			return true;
		}

		public override void ProcessOnActionPointProcessed()
		{
			base.ProcessOnActionPointProcessed();

			if (!_commentedStageCleared && _storyTriggers.IsPassed(FlowerWarHelper.PassedStoryTrigger(GetCurrentStageId())))
			{
				_commentedStageCleared = true;
				_shouldCommentStageCleared = true;
			}
		}
	}
}
