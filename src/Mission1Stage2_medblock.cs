/*
 * Runs the medical-block tutorial as checkpoint coroutines 0 through 6. The steps charge the heal
 * stations, record the monster count and save, then introduce the health monitor and make the
 * player open it. Next they inflict a fracture and an infection to treat with a supplied bandage,
 * supply antibiotics, steer the player into the inventory and wait for the mission end. Each
 * waiting step polls UI.IsShowing once per frame and posts its instructions through
 * ProcessShowTerminal once the awaited screen opens or closes.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("Tutorial", "stage2")]
	public class Mission1Stage2_medblock : BaseDungeonScenario
	{
		/// <summary>
		/// Phase marker written by the steps below; its default is None.
		/// </summary>
		private Mission1Stage2_medblock.ValidationType _validate;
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
			this.InitMapObstacles();
			UI.Get<DungeonHudScreen>().LowerRightBlock.gameObject.SetActive(false);
			// The stage2 win-condition counter is seeded from the alive-monster count before the
			// save, so the saved game holds both the charged stations and this count.
			this._raidMetadata.WinCondition.StageCounters["stage2"] = this.GetAliveMonstersCount(false, true);
			this._saveManager.SaveGame(true, true, false);
			yield break;
		}

		[Checkpoint(1, false)]
		private IEnumerator HealthMonitorDialogue()
		{
			yield return new WaitForSeconds(1.5f);
			string text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_medblock1"), new object[]
			{
				FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Health", InputHelper.ShowBind.Bind1First), Colors.White)
			});
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(2, false)]
		private IEnumerator HealthMonitorInteraction()
		{
			this._validate = Mission1Stage2_medblock.ValidationType.OnlyHealthMonitor;
			ButtonHighlighter healthMonitorButton = UI.Get<DungeonHudScreen>().HealthHighlight;
			healthMonitorButton.Highlight(true);
			// Waits frame by frame until the health screen opens, then drops the highlight before
			// the treatment explanation.
			while (!UI.IsShowing<HealthScreen>())
			{
				yield return new WaitForEndOfFrame();
			}
			healthMonitorButton.Highlight(false);
			string text = string.Empty;
			// Both branches use the same tutorial_medblock2 text and differ only in the inserted
			// key: the primary cursor action for mouse, Confirm for keyboard-only and controller.
			// If no case matches, the text stays empty.
			switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
			{
			case InputController.InputMode.KeyboardAndMouse:
				text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_medblock2"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("PrimaryCursorAction", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			case InputController.InputMode.KeyboardOnly:
			case InputController.InputMode.Controller:
				text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_medblock2"), new object[]
				{
					FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Confirm", InputHelper.ShowBind.Bind1First), Colors.White)
				});
				break;
			}
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(3, false)]
		private IEnumerator HealthTreatmentSimulation()
		{
			this._validate = Mission1Stage2_medblock.ValidationType.NoActionsAllowed;
			// Movement state is reset to Normal and the bandage is guaranteed and marked
			// unexamined before the health monitor is forced open.
			this._creatures.Player.MovementState = CreatureMovementState.Normal;
			this.EnsurePlayerHasItem("bandage");
			this.UnexamineItem("bandage");
			if (!UI.IsShowing<HealthScreen>())
			{
				UI.Get<DungeonHudScreen>().ToggleHealthMonitor();
			}
			this._validate = Mission1Stage2_medblock.ValidationType.None;
			yield return new WaitForSeconds(0.5f);
			// The wound and the infection are applied half a second after the monitor is shown.
			// The screen is then hidden and shown again through UI.Chain with
			// SetBackOnBackgroundClick(true), and the step waits until the player closes it.
			WoundSystem.AddWound("HumanKnee", "fracture", this._creatures.Player, WoundCategory.Normal, default(WoundBonus));
			StatusEffectsSystem.ApplyStatusEffect("infectionEffect", this._creatures.Player.CreatureData.EffectsController, 1);
			UI.Hide<HealthScreen>();
			UI.Chain<HealthScreen>().Show(true).SetBackOnBackgroundClick(true);
			this._validate = Mission1Stage2_medblock.ValidationType.None;
			while (UI.IsShowing<HealthScreen>())
			{
				yield return new WaitForEndOfFrame();
			}
			string text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_medblock3"), new object[]
			{
				FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Inventory", InputHelper.ShowBind.Bind1First), Colors.White)
			});
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(4, false)]
		private IEnumerator GiveAntibiotic()
		{
			// Hands over the antibiotic without waiting, so this step finishes in the same frame
			// it starts.
			this.EnsurePlayerHasItem("pills_antibiotics");
			this.UnexamineItem("pills_antibiotics");
			yield break;
		}

		[Checkpoint(5, false)]
		private IEnumerator InventoryMedkitInteraction()
		{
			// The inventory button stays highlighted until the inventory opens, and the dialog
			// waits until it is closed again.
			this._validate = Mission1Stage2_medblock.ValidationType.OnlyInventory;
			ButtonHighlighter inventoryButton = UI.Get<DungeonHudScreen>().InventoryHighlight;
			inventoryButton.Highlight(true);
			while (!UI.IsShowing<InventoryScreen>())
			{
				yield return new WaitForEndOfFrame();
			}
			this._validate = Mission1Stage2_medblock.ValidationType.None;
			inventoryButton.Highlight(false);
			while (UI.IsShowing<InventoryScreen>())
			{
				yield return new WaitForEndOfFrame();
			}
			string text = Localization.Get("ui.dialog.tutorial_medblock4");
			yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
			yield break;
		}

		[Checkpoint(6, false)]
		private IEnumerator FinalizeMedblock()
		{
			yield return this.AwaitMissionEnd();
		}

		private void InitMapObstacles()
		{
			// Every obstacle with a HealStation component gets AddCellCharge called three times;
			// obstacles without one are skipped.
			foreach (MapObstacle mapObstacle in this._mapObstacles.Obstacles)
			{
				HealStation component = mapObstacle.GetComponent<HealStation>();
				if (component != null)
				{
					component.AddCellCharge();
					component.AddCellCharge();
					component.AddCellCharge();
				}
			}
		}

		private enum ValidationType
		{
			None,
			NoActionsAllowed,
			OnlyHealthMonitor,
			OnlyInventory
		}
	}
}
