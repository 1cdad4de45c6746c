/*
 * On FlowerWar stage 2, a single checkpoint shows Jane's localized greeting in the terminal.
 */
using System.Collections;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("FlowerWar", "stage2")]
	public class FlowerWar_stage2 : BaseDungeonScenario
	{
		[Checkpoint(0)]
		public IEnumerator Greeting()
		{
			yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.flowerWar_stage2_greeting"));
		}

	}
}
