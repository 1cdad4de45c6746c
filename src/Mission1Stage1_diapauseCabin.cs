/*
 * Drives the first tutorial room as a chain of coroutine steps tagged as checkpoints 0 through 5.
 * The steps stock the locker, change the doors and hide the HUD, then teach movement, wait for the
 * inventory, wait for the player to reach the corridor, guide them to the elevator and finally
 * wait for the mission to end. Each teaching step writes _validate, and CanInteractObstacles reads
 * it, so the phase a step sets decides which map obstacles the player may use until a later step
 * changes it. HUD corner blocks are switched back on one at a time as each control is introduced.
 */
using System;
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("Tutorial", "stage1")]
	public class Mission1Stage1_diapauseCabin : BaseDungeonScenario
	{
		/// <summary>
		/// Current interaction phase. Its default, None, allows every obstacle until
		/// MovementControls narrows it.
		/// </summary>
		private Mission1Stage1_diapauseCabin.ValidationType _validate;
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
			// The locker is stocked and the doors are changed before the save, so the saved state
			// already contains them. The HUD blocks are hidden afterwards so later steps can
			// reveal them one by one.
			this.InitMapObstacles();
			this._saveManager.SaveGame(true, true, false);
			this.ToggleUIBlocks(false);
			yield break;
		}

		[Checkpoint(1, false)]
		private IEnumerator MovementControls()
		{
			// Blocks all obstacle interaction while the movement prompt is introduced; see
			// CanInteractObstacles.
			this._validate = Mission1Stage1_diapauseCabin.ValidationType.OnlyMoveActionsAllowed;
			yield return new WaitForSeconds(1.5f);
			UI.Get<DungeonHudScreen>().LowerLeftBlock.gameObject.SetActive(true);
			yield return new WaitForSeconds(0.5f);
			// Stays empty if the input mode matches none of the three cases, and the terminal then
			// shows an empty message.
			string str = string.Empty;
			switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
			{
			case InputController.InputMode.KeyboardAndMouse:
			{
				// Each key is looked up by its first binding and wrapped in white, then the four
				// move keys are joined with commas into a single format argument.
				string text = string.Join(", ", new string[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveUp", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveDown", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveLeft", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveRight", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				str = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_diapauseCabin1_mouse"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("PrimaryCursorAction", InputHelper.ShowBind.Bind1First), Colors.White),
					text,
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("SecondaryCursorAction", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			}
			case InputController.InputMode.KeyboardOnly:
			{
				string text2 = string.Join(", ", new string[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveUp", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveDown", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveLeft", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveRight", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				string text3 = string.Join(", ", new string[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookUp", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookDown", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookLeft", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookRight", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				// The look-key list is passed twice, so it fills two separate placeholders of the
				// keyboard-only text.
				str = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_diapauseCabin1_keyboard"), new object[]
				{
					text2,
					text3,
					text3,
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Interact", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			}
			case InputController.InputMode.Controller:
			{
				string text4 = string.Join(", ", new string[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookUp", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookDown", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookLeft", InputHelper.ShowBind.Bind1First), Colors.White),
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("LookRight", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				// As in the keyboard case, the joined look list fills both the second and the
				// third slot of the controller text.
				str = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_diapauseCabin1_controller"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("MoveTowardsSight", InputHelper.ShowBind.Bind1First), Colors.White),
					text4,
					text4,
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Interact", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			}
			}
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", str);
			yield break;
		}

		[Checkpoint(2, false)]
		private IEnumerator WaitForInventoryScreen()
		{
			// From here doors cannot be used, while obstacles without a Door, such as the locker,
			// still can.
			this._validate = Mission1Stage1_diapauseCabin.ValidationType.DiapuaseCabinFloor1;
			// The dialog only follows a full open-then-close cycle: wait for the inventory to
			// appear, reveal the upper-left HUD block, then wait for the inventory to be closed.
			while (!UI.IsShowing<InventoryScreen>())
			{
				yield return null;
			}
			UI.Get<DungeonHudScreen>().UpperLeftBlock.gameObject.SetActive(true);
			while (UI.IsShowing<InventoryScreen>())
			{
				yield return null;
			}
			string text = Localization.Get("ui.dialog.tutorial_diapauseCabin2");
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(3, false)]
		private IEnumerator WaitForPlayerAtCorridor()
		{
			this._validate = Mission1Stage1_diapauseCabin.ValidationType.DiapuaseCabinFloor2;
			// Polls once per frame for column 11 exactly; the Y coordinate is ignored.
			while (this._creatures.Player.CreatureData.Position.X != 11)
			{
				yield return new WaitForEndOfFrame();
			}
			// Discards whatever commands the player had queued before the dialog takes over.
			this._playerCommandQueue.Clear();
			UI.Get<DungeonHudScreen>().UpperRightBlock.SetActive(true);
			string text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_diapauseCabin3"), new object[]
			{
				FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Objectives", InputHelper.ShowBind.Bind1First), Colors.White)
			});
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(4, false)]
		private IEnumerator WaitForElevatorInteraction()
		{
			// Lifts every interaction limit, doors included, so the elevator can be reached.
			this._validate = Mission1Stage1_diapauseCabin.ValidationType.None;
			ButtonHighlighter raidManagementButton = UI.Get<DungeonHudScreen>().ObjectivesHighlight;
			raidManagementButton.Highlight(true);
			MapObstacle elevator = this._mapObstacles.Get<InteractElevator>();
			// Without an elevator the step ends early, after the objectives highlight has already
			// been switched on.
			if (elevator == null)
			{
				Debug.LogError("MISSING ELEVATOR!!!");
				yield break;
			}
			bool interactionComplete = false;
			// Each frame the loop does three checks. It stops if the player has died. It drops the
			// highlight once the raid-management screen is open. When CellPosition.Distance to the
			// elevator is below 2 and that screen is closed, it shows the final dialog and leaves
			// the loop. For example, a distance of 1 triggers the dialog and a distance of 2 does
			// not.
			while (!interactionComplete)
			{
				if (this._creatures.Player.CreatureData.Health.Dead)
				{
					yield break;
				}
				if (UI.IsShowing<ManageRaidScreen>())
				{
					raidManagementButton.Highlight(false);
				}
				if (CellPosition.Distance(this._creatures.Player.CreatureData.Position, elevator.Position) < 2 && !UI.IsShowing<ManageRaidScreen>())
				{
					string text = Localization.Get("ui.dialog.tutorial_diapauseCabin4");
					yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
					raidManagementButton.Highlight(false);
					interactionComplete = true;
				}
				yield return new WaitForEndOfFrame();
			}
			this._validate = Mission1Stage1_diapauseCabin.ValidationType.None;
			yield break;
		}

		[Checkpoint(5, false)]
		private IEnumerator FinalizeStage()
		{
			yield return this.AwaitMissionEnd();
		}

		/// <summary>
		/// Sets all four HUD corner blocks to the same active state; InitializeScenario calls it
		/// with false.
		/// </summary>
		private void ToggleUIBlocks(bool state)
		{
			UI.Get<DungeonHudScreen>().UpperLeftBlock.gameObject.SetActive(state);
			UI.Get<DungeonHudScreen>().LowerLeftBlock.gameObject.SetActive(state);
			UI.Get<DungeonHudScreen>().UpperRightBlock.gameObject.SetActive(state);
			UI.Get<DungeonHudScreen>().LowerRightBlock.gameObject.SetActive(state);
		}

		/// <summary>
		/// Finds the first obstacle named "blueSmallCupboard" and fills its Store with one new item
		/// for each id in Data.Global.TutorialItemsInLocker, then refreshes its visual. It then
		/// calls BlockDoor(false, true) on each obstacle that has a Door and a Y above 10. For
		/// example, a door at Y 11 is included and one at Y 10 is not.
		/// </summary>
		private void InitMapObstacles()
		{
			MapObstacle mapObstacle = null;
			foreach (MapObstacle mapObstacle2 in this._mapObstacles.Obstacles)
			{
				if (mapObstacle2.name.Equals("blueSmallCupboard"))
				{
					mapObstacle = mapObstacle2;
					break;
				}
			}
			if (mapObstacle == null)
			{
				Debug.LogError("MISSING STORE!!!");
			}
			Store component = mapObstacle.GetComponent<Store>();
			foreach (string tweakId in Data.Global.TutorialItemsInLocker)
			{
				// Every id creates a fresh inventory item, so a duplicate id in the list yields a
				// duplicate item.
				BasePickupItem item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(tweakId, false);
				component.storage.AddItemAndReshuffle(item, true);
			}
			component.RefreshVisual();
			foreach (MapObstacle mapObstacle3 in this._mapObstacles.Obstacles)
			{
				if (mapObstacle3.Door != null && mapObstacle3.pos.Y > 10)
				{
					mapObstacle3.Door.BlockDoor(false, true);
				}
			}
		}

		/// <summary>
		/// OnlyMoveActionsAllowed rejects every obstacle, DiapuaseCabinFloor1 rejects only
		/// obstacles that have a Door, and None and DiapuaseCabinFloor2 accept all. For example, a
		/// cupboard checked during DiapuaseCabinFloor1 has no Door, so the result is true.
		/// </summary>
		public override bool CanInteractObstacles(MapObstacle contextObstacle)
		{
			return this._validate != Mission1Stage1_diapauseCabin.ValidationType.OnlyMoveActionsAllowed && (this._validate != Mission1Stage1_diapauseCabin.ValidationType.DiapuaseCabinFloor1 || contextObstacle.Door == null);
		}

		/// <summary>
		/// Phases written by the checkpoint steps; CanInteractObstacles treats DiapuaseCabinFloor2
		/// the same as None.
		/// </summary>
		private enum ValidationType
		{
			None,
			OnlyMoveActionsAllowed,
			DiapuaseCabinFloor1,
			DiapuaseCabinFloor2
		}
	}
}
