/*
 * Tracks FlowerWar progress through per-stage alive-monster counters in the raid's win condition.
 * Initialize resets all five counters to -1 on stage1 and stores the current stage's count. After
 * each action point, CheckStageProgress refreshes that count and passes the stage's story trigger
 * when it reaches zero. CheckWinCondition then marks the win only when every counter is 0.
 * CheckComment polls the resulting flag each frame to show the victory line and finish the raid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
	[Scenario("FlowerWar", "any")]
	public class FlowerWar_CheckCondition : BaseDungeonScenario
	{
		[Save]
		private bool _shouldCommentVictory = false;

		[Checkpoint(0)]
		public IEnumerator Initialize()
		{
			GetAliveMonstersCount();

			var stageId = GetCurrentStageId();

			if (stageId == "stage1")
			{
				// The value -1 keeps unvisited stages from counting as cleared, because the win
				// check needs every value to be exactly 0.
				_raidMetadata.WinCondition.StageCounters["stage1"] = -1;
				_raidMetadata.WinCondition.StageCounters["stage2"] = -1;
				_raidMetadata.WinCondition.StageCounters["stage3"] = -1;
				_raidMetadata.WinCondition.StageCounters["stage4"] = -1;
				_raidMetadata.WinCondition.StageCounters["stage5"] = -1;
			}

			_raidMetadata.WinCondition.StageCounters[stageId] = GetAliveMonstersCount();

			yield break;
		}

		[Checkpoint(1)]
		public IEnumerator CheckComment()
		{
			while (true)
			{
				if (_shouldCommentVictory)
				{
					yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.flowerWar_jane_comment_victory"));
					_shouldCommentVictory = false;
					InvokeFinishRaid();
				}

				yield return new WaitForEndOfFrame();
			}
		}

		public override void ProcessOnActionPointProcessed()
		{
			CheckStageProgress();
			CheckWinCondition();
		}

		private void CheckStageProgress()
		{
			var stageId = GetCurrentStageId();

			var stageTrigger = FlowerWarHelper.PassedStoryTrigger(stageId);
			var passedStageTrigger = _storyTriggers.IsPassed(stageTrigger);

			// Once the stage is passed, its counter is left at its last value.
			if (passedStageTrigger)
			{
				return;
			}

			var monsterCount = GetAliveMonstersCount();
			_raidMetadata.WinCondition.StageCounters[stageId] = monsterCount;

			if (monsterCount == 0)
			{
				_storyTriggers.Pass(stageTrigger);
			}
		}

		private void CheckWinCondition()
		{
			if (_raidMetadata.WinCondition.WinConditionsPassed)
			{
				return;
			}

			foreach (var stageCounter in _raidMetadata.WinCondition.StageCounters)
			{
				if (stageCounter.Value != 0)
				{
					return;
				}
			}

			_raidMetadata.WinCondition.SetWinConditionPassed(true);
			_shouldCommentVictory = true;
		}
	}
}
