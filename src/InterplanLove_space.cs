/*
 * Space-mode intro for InterplanLove: after the HUD-and-travel wait, the Tezctlan faction's first
 * contact line is shown with its portrait and name key.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("Intro_InterplanLove", "")]
	public class InterplanLove_space : BaseSpacemodeScenario
	{
		[Checkpoint(0)]
		private IEnumerator ProceedSpaceScenario()
		{
			yield return WaitForHUDAndTravel();

			var faction = _factions.Get("Tezctlan", true);
			var str = string.Format(Localization.Get("ui.dialog.Intro_InterplanLove_Tezctlan_contact_1"));
			yield return ProcessShowTerminal(faction.Portrait, "faction." + faction.Id + ".name", str);
		}
	}
}
