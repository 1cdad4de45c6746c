/*
 * Ends the Eradication stage after both quest kills. ProcessMonsterKilled records deaths of
 * "quest_tezctlan" and "urparp_boss" by mob class, in either order. Once both are recorded it
 * starts FinishMission, which marks the win, shows the aftermath line and finishes the raid.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
	[Scenario("Eradication", "stage3")]
	public class Eradication_winCondition : BaseDungeonScenario
	{
		[Save]
		private bool _urparpKilled = false;
		[Save]
		private bool _tezctlanKilled = false;
		/// <summary>
		/// Unlike the kill flags it has no Save mark; it only keeps FinishMission from starting
		/// twice.
		/// </summary>
		private bool _finishStarted = false;

		public override void ProcessMonsterKilled(Creature creature)
		{
			switch (creature.CreatureData.MobClassId)
			{
				case "quest_tezctlan":
					{
						_tezctlanKilled = true;
						break;
					}
				case "urparp_boss":
					{
						_urparpKilled = true;
						break;
					}
			}

			if (_urparpKilled && _tezctlanKilled && !_finishStarted)
			{
				_finishStarted = true;
				StartCoroutine(FinishMission());
			}
		}

		private IEnumerator FinishMission()
		{
			_raidMetadata.WinCondition.WinConditionsPassed = true;
			yield return ProcessShowTerminal(Data.GangtungrPortrait, "ui.triggerdialog.gangtungr", Localization.Get("ui.dialog.Eradication_stage3_Gangtungr_aftermath"));
			yield return new WaitForEndOfFrame();
			InvokeFinishRaid();
		}
	}
}
