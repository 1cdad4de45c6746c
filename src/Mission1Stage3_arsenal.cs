/*
 * Runs the arsenal tutorial as checkpoint coroutines 0 through 5. The steps hide the lower-right
 * HUD block, seed the stage3 monster counter and save, give an introduction, and teach cover. They
 * then explain shooting without a target, explain the offhand once the fight is over, and wait for
 * the mission end. Each step polls once per frame on the player's position or on the monsters
 * before it posts its terminal dialog.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("Tutorial", "stage3")]
	public class Mission1Stage3_arsenal : BaseDungeonScenario
	{
		public override bool LockEvacuation
		{
			get
			{
				return true;
			}
		}

		public override bool ReloadDungeonAfterDeath
		{
			get
			{
				return true;
			}
		}

		public override bool ShowGameFinishedScreen
		{
			get
			{
				return false;
			}
		}

		[Checkpoint(0, false)]
		private IEnumerator InitializeScenario()
		{
			UI.Get<DungeonHudScreen>().LowerRightBlock.gameObject.SetActive(false);
			// The counter is stored under the "stage3" key from the alive-monster count, before
			// saving.
			this._raidMetadata.WinCondition.StageCounters["stage3"] = this.GetAliveMonstersCount(false, true);
			this._saveManager.SaveGame(true, true, false);
			yield break;
		}

		[Checkpoint(1, false)]
		private IEnumerator IntroductionToArsenal()
		{
			yield return new UnityEngine.WaitForSeconds(1.5f);
			string text = Localization.Get("ui.dialog.tutorial_arsenal1");
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(2, false)]
		private IEnumerator TeachUsingCover()
		{
			Player player = this._creatures.Player;
			// Triggers on row 8 exactly, whatever the column.
			while (player.CreatureData.Position.Y != 8)
			{
				yield return new UnityEngine.WaitForEndOfFrame();
			}
			string text = Localization.Get("ui.dialog.tutorial_arsenal3");
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			// Monsters start hunting right after the cover dialog, and the HighlightedCell
			// obstacle is then made visible as the target tile.
			this.MakeAllMonstersHunt();
			MapObstacle mapObstacle = this._mapObstacles.Get<HighlightedCell>();
			if (mapObstacle == null)
			{
				UnityEngine.Debug.LogError("MISSING COVER CELL!!!");
			}
			HighlightedCell component = mapObstacle.GetComponent<HighlightedCell>();
			component.SetVisible(true);
			// Both coordinates must match the highlighted cell. The wait also ends early once the
			// monster list is empty, and the cell is hidden in either case.
			while (player.CreatureData.Position.X != mapObstacle.Position.X || player.CreatureData.Position.Y != mapObstacle.Position.Y)
			{
				if (this._creatures.Monsters.Count == 0)
				{
					break;
				}
				yield return new UnityEngine.WaitForEndOfFrame();
			}
			component.SetVisible(false);
			yield break;
		}

		[Checkpoint(3, false)]
		private IEnumerator NonTargetShoot()
		{
			string text = string.Empty;
			// Mouse players get the HighlightPreciseShoot key. Keyboard-only and controller
			// players get Shoot plus the four UI move keys joined with commas.
			switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
			{
			case InputController.InputMode.KeyboardAndMouse:
				text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_arsenal4_mouse"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("HighlightPreciseShoot", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			case InputController.InputMode.KeyboardOnly:
			case InputController.InputMode.Controller:
			{
				string text2 = string.Join(", ", new string[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("UI_MoveUp", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("UI_MoveDown", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("UI_MoveLeft", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("UI_MoveRight", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_arsenal4_keyboard_controller"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Shoot", InputHelper.ShowBind.Bind1First), Colors.White),
					text2
				});
				break;
			}
			}
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(4, false)]
		private IEnumerator TeachOffhandShoot()
		{
			// The offhand lesson waits until HasAliveMonsters is false, so it follows the end of
			// the fight.
			while (this.HasAliveMonsters())
			{
				yield return new UnityEngine.WaitForEndOfFrame();
			}
			string text = string.Empty;
			switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
			{
			// The mouse text has no key inserted; the other modes insert the SwapAttackMode key.
			case InputController.InputMode.KeyboardAndMouse:
				text = Localization.Get("ui.dialog.tutorial_arsenal5_mouse");
				break;
			case InputController.InputMode.KeyboardOnly:
			case InputController.InputMode.Controller:
				text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_arsenal5_keyboard_controller"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("SwapAttackMode", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			}
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(5, false)]
		private IEnumerator FinalizeArsenal()
		{
			// The last checkpoint simply yields AwaitMissionEnd.
			yield return this.AwaitMissionEnd();
		}
	}
}
