/*
 * Runs two optional medical-block lessons side by side: one waits for the room to be cleared of
 * monsters, the other for the player to approach the heal station. ManageTasks starts both
 * coroutines and finishes only when both flags are true. Each coroutine checks its own flag first,
 * so a lesson whose saved flag is already true ends at once when the checkpoint runs again.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("Tutorial", "stage2")]
	public class Mission1Stage2_medblock_optional : BaseDungeonScenario
	{
		/// <summary>
		/// Set only after the cleared-room dialog has been shown.
		/// </summary>
		[Save]
		private bool _monstersCleared;
		/// <summary>
		/// Set only after the heal-station dialog and the order for all monsters to hunt.
		/// </summary>
		[Save]
		private bool _healingStationShowed;

		[Checkpoint(0, false)]
		private IEnumerator ManageTasks()
		{
			base.StartCoroutine(this.MonitorMonsters());
			base.StartCoroutine(this.HealingStationInteraction());
			yield return new UnityEngine.WaitUntil(() => this._monstersCleared && this._healingStationShowed);
			yield break;
		}

		private IEnumerator MonitorMonsters()
		{
			if (!this._monstersCleared)
			{
				// Polls every frame until HasAliveMonsters returns false.
				while (this.HasAliveMonsters())
				{
					yield return new UnityEngine.WaitForEndOfFrame();
				}
				// The mouse text takes a single key. The keyboard-only and controller text takes
				// the joined look keys, then Interact, Map and Objectives, in that order.
				string text = string.Empty;
				switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
				{
				case InputController.InputMode.KeyboardAndMouse:
					text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_medblock6_mouse"), new object[]
					{
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("ForceCursorMove", InputHelper.ShowBind.Bind1First), Colors.White)
					});
					break;
				case InputController.InputMode.KeyboardOnly:
				case InputController.InputMode.Controller:
				{
					string text2 = string.Join(", ", new string[]
					{
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookUp", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookDown", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookLeft", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookRight", InputHelper.ShowBind.Bind1First), Colors.White)
					});
					text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_medblock6_keyboard_controller"), new object[]
					{
						text2,
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Interact", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Map", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Objectives", InputHelper.ShowBind.Bind1First), Colors.White)
					});
					break;
				}
				}
				yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
				this._monstersCleared = true;
			}
			yield break;
		}

		private IEnumerator HealingStationInteraction()
		{
			if (!this._healingStationShowed)
			{
				MapObstacle healStation = this._mapObstacles.Get<HealStation>();
				if (healStation == null)
				{
					UnityEngine.Debug.LogError("MISSING HEAL STATION!!!");
				}
				else
				{
					// The loop ends when the player dies or when CellPosition.Distance to the
					// station drops below 3, for example at 2. On death the step exits and the
					// flag stays false.
					while (!this._creatures.Player.CreatureData.Health.Dead && CellPosition.Distance(this._creatures.Player.CreatureData.Position, healStation.Position) >= 3)
					{
						yield return new UnityEngine.WaitForEndOfFrame();
					}
					if (this._creatures.Player.CreatureData.Health.Dead)
					{
						yield break;
					}
					// Queued player commands are dropped before the dialog, and every monster is
					// set to hunt after it.
					this._playerCommandQueue.Clear();
					string text = Localization.Get("ui.dialog.tutorial_medblock5");
					yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
					this.MakeAllMonstersHunt();
					this._healingStationShowed = true;
				}
			}
			yield break;
		}
	}
}
