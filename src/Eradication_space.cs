/*
 * Space-mode intro for Eradication: after the HUD-and-travel wait, the Tezctlan faction's contact
 * line is shown in the terminal, then a "venus_spear_hmg_1" item is added to cargo.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("Intro_Eradication", "")]
	public class Eradication_space : BaseSpacemodeScenario
	{
		[Checkpoint(0)]
		private IEnumerator ProceedSpaceScenario()
		{
			yield return WaitForHUDAndTravel();

			var faction = _factions.Get("Tezctlan", true);
			var str = string.Format(Localization.Get("ui.dialog.Intro_Eradication_Tezctlan_contact"));
			yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", str);

			// The check means a player who already holds the item gets no duplicate.
			if (!MagnumCargoSystem.IsPlayerHasItem(_magnumCargo, _mercenaries, "venus_spear_hmg_1"))
			{
				var itemToAdd = ItemFactory.Instance.CreateForInventory("venus_spear_hmg_1", false);
				MagnumCargoSystem.AddCargo(_magnumCargo, _spaceTime, itemToAdd, null, false, true);
			}
		}
	}
}
