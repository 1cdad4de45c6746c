/*
 * Teaches reloading as an optional arsenal task: ManageTasks starts ReloadCheck and waits until
 * _reloadComplete is true. ReloadCheck waits for the player to reach column 18 and shows the
 * reload instructions for the current input mode. If the held weapon uses ammo and is not full, it
 * then hands over ammo of the loaded type and highlights the reload button until the ammo count
 * changes.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("Tutorial", "stage3")]
	public class Mission1Stage3_arsenal_optional : BaseDungeonScenario
	{
		/// <summary>
		/// Saved, so a finished reload lesson ends at once when the checkpoint runs again.
		/// </summary>
		[Save]
		private bool _reloadComplete;
		/// <summary>
		/// Saved, so the tutorial ammo is handed over at most once.
		/// </summary>
		[Save]
		private bool _ammoSpawned;

		[Checkpoint(0, false)]
		private IEnumerator ManageTasks()
		{
			base.StartCoroutine(this.ReloadCheck());
			yield return new UnityEngine.WaitUntil(() => this._reloadComplete);
			yield break;
		}

		private IEnumerator ReloadCheck()
		{
			if (!this._reloadComplete)
			{
				Player player = this._creatures.Player;
				while (player.CreatureData.Position.X != 18)
				{
					yield return new UnityEngine.WaitForEndOfFrame();
				}
				string text = string.Empty;
				// The controller text takes four keys: ReloadWeapon, Vest, Confirm and SwapWeapon.
				// The mouse and keyboard-only texts take ReloadWeapon and SwapWeapon.
				switch (SingletonMonoBehaviour<InputController>.Instance.Mode)
				{
				case InputController.InputMode.KeyboardAndMouse:
					text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_arsenal2_mouse"), new object[]
					{
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("ReloadWeapon", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("SwapWeapon", InputHelper.ShowBind.Bind1First), Colors.White)
					});
					break;
				case InputController.InputMode.KeyboardOnly:
					text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_arsenal2_keyboard"), new object[]
					{
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("ReloadWeapon", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("SwapWeapon", InputHelper.ShowBind.Bind1First), Colors.White)
					});
					break;
				case InputController.InputMode.Controller:
					text = FormatHelper.SafeFormat(Localization.Get("ui.dialog.tutorial_arsenal2_controller"), new object[]
					{
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("ReloadWeapon", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Vest", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("Confirm", InputHelper.ShowBind.Bind1First), Colors.White),
						FormatHelper.WrapInColor(InputHelper.LocalizeGameKey("SwapWeapon", InputHelper.ShowBind.Bind1First), Colors.White)
					});
					break;
				}
				yield return this.ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", text);
				if (player.CreatureData.Inventory.CurrentWeapon != null)
				{
					WeaponComponent weapon = player.CreatureData.Inventory.CurrentWeapon.Comp<WeaponComponent>();
					ButtonHighlighter reloadButton = UI.Get<DungeonHudScreen>().ReloadHighlight;
					// For example, a weapon holding 3 of 10 rounds qualifies: ammo of
					// CurrentAmmoType is given and the loop waits until the count is no longer 3.
					// A full weapon, one that needs no ammo, or ammo already given skips this
					// block and leaves _reloadComplete false.
					if (weapon.RequireAmmo && weapon.CurrentAmmo < weapon.MaxAmmo && !this._ammoSpawned)
					{
						short ammoBeforeTutorial = weapon.CurrentAmmo;
						this.EnsurePlayerHasItem(weapon.CurrentAmmoType.Id);
						this.UnexamineItem(weapon.CurrentAmmoType.Id);
						this._ammoSpawned = true;
						reloadButton.Highlight(true);
						while (ammoBeforeTutorial == weapon.CurrentAmmo)
						{
							yield return new UnityEngine.WaitForEndOfFrame();
						}
						this._reloadComplete = true;
						reloadButton.Highlight(false);
					}
				}
			}
			yield break;
		}
	}
}
