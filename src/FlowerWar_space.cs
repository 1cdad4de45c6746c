/*
 * Space-mode intro for FlowerWar: after the HUD-and-travel wait, the Tezctlan faction's portrait
 * and name key are shown with the localized intro line.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("Intro_FlowerWar", "")]
	public class FlowerWar_space : BaseSpacemodeScenario
	{
		[Checkpoint(0)]
		private IEnumerator ProceedSpaceScenario()
		{
			yield return WaitForHUDAndTravel();

			var faction = _factions.Get("Tezctlan", true);
			var str = string.Format(Localization.Get("ui.dialog.flowerWar_tezctlan_intro"));
			yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", str);
		}
	}
}
