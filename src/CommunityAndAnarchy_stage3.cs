/*
 * Runs the third stage: disables the baron, raises the Qmorphos floor to 100 and, at its only
 * checkpoint, shows a RealWare faction terminal message.
 */
using System.Collections;

namespace MELLAFEN
{
	[Scenario("CommunityAndAnarchy", "stage3")]
	public class CommunityAndAnarchy_stage3 : BaseDungeonScenario
	{
		protected override IEnumerator ProcessScenario()
		{
			_raidMetadata.IsBaronAllowed = false;
			_qmorphosController.SetMinQmorphosLevel(100);

			return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator RealWareDialogue()
		{
			var faction = _factions.Get("RealWare");
			var messageText = string.Format(Localization.Get("ui.dialog.caa_realware_archieve_enter"));
			yield return ProcessShowTerminal(faction.Portrait, $"faction.{faction.Id}.name", messageText);
		}
	}
}
