/*
 * On FlowerWar stage 4, a single checkpoint shows the AnCom faction portrait under the ancom
 * consultant title key with the localized greeting.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("FlowerWar", "stage4")]
	public class FlowerWar_stage4 : BaseDungeonScenario
	{
		[Checkpoint(0)]
		public IEnumerator Greeting()
		{
			var faction = _factions.Get("AnCom", true);

			yield return ProcessShowTerminal(faction.Portrait, "ui.triggerdialog.ancom_consultant", Localization.Get("ui.dialog.flowerWar_ancom_stage4_greeting"));
		}
	}
}
