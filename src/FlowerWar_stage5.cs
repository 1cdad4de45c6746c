/*
 * On FlowerWar stage 5, a single checkpoint shows the Tezctlan faction's portrait and name key
 * with the localized greeting.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("FlowerWar", "stage5")]
	public class FlowerWar_stage5 : BaseDungeonScenario
	{
		[Checkpoint(0)]
		public IEnumerator Greeting()
		{
			var faction = _factions.Get("Tezctlan", true);
			yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", Localization.Get("ui.dialog.flowerWar_tezctlan_stage5_greeting"));
		}
	}
}
