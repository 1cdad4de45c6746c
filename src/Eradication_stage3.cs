/*
 * Sets up and runs the Eradication arena stage. ProcessScenario caches the Tezctlan faction, the
 * UrparpAwakened obstacle and the "tezctlanSpawner" trigger, and disables the obstacle's collider.
 * It then hands off to the base scenario, but if the obstacle or the faction is missing it logs
 * and stops without calling the base. EnteringStage reveals the map, spawns the Urparp boss next
 * to the obstacle and runs the dialog exchange. It then spawns a hunting Tezctlan at the spawner
 * trigger and forces the arena music.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
	[Scenario("Eradication", "stage3")]
	public class Eradication_stage3 : BaseDungeonScenario
	{
		private Faction _tezctlan;
		private MapObstacle _urparp;
		private TriggerCell _tezctlanSpawner;

		protected override IEnumerator ProcessScenario()
		{
			_tezctlan = _factions.Get("Tezctlan", true);
			_urparp = _mapObstacles.Get<UrparpAwakened>();
			if (_urparp == null)
			{
				Debug.LogError("MISSING URPARP!!!");
				yield break;
			}

			// Only the collider is turned off; the obstacle stays in _mapObstacles, and its pos is
			// reused in EnteringStage as the boss spawn anchor.
			_urparp.BoxCollider.enabled = false;

			InitializeTriggers();
			// If several triggers carry this id, the last one found is kept.
			foreach (var trigger in _triggers)
			{
				if (trigger.triggerId == "tezctlanSpawner")
				{
					_tezctlanSpawner = trigger;
				}
			}

			if (_tezctlan == null)
			{
				Debug.LogError("MISSING TEZCTLAN SPAWNER!!!");
				yield break;
			}

			yield return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator EnteringStage()
		{
			yield return new WaitForEndOfFrame();

			_mapController.ExploreLevelFull();

			var mission = _missions.Get(_raidMetadata);
			var victim = _factions.Get(mission.VictimFactionId, true);

			// Tech level is the higher of the mission minimum and the victim faction's current
			// level, e.g. minimum 3 and current 5 gives 5; the boss appears three cells above the
			// obstacle (Y + 3).
			var urparpQuestMonster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
			_creatures,
			_raidMetadata,
			_turnController,
			"urparp_boss",
			new CellPosition(_urparp.pos.X, _urparp.pos.Y + 3),
			-1,
			true,
			-1,
			false,
			Mathf.Max(mission.MinTechLevel, victim.CurrentTechLevel),
			-1,
			null,
			"",
			"",
			victim.Id,
			null);

			// The boss is turned toward Y + 2, one step back toward the obstacle, and the player
			// is turned toward the cell at its own Y + 1.
			urparpQuestMonster.ChangeDirection(new CellPosition(_urparp.pos.X, _urparp.pos.Y + 2), true, true, true);
			_creatures.Player.ChangeDirection(new CellPosition(_creatures.Player.CreatureData.Position.X, _creatures.Player.CreatureData.Position.Y + 1), true, true, false);

			yield return ProcessShowTerminal(Data.UrparpPortrait, "ui.triggerdialog.urparp", Localization.Get("ui.dialog.Eradication_stage3_Urparp_arena"));
			yield return ProcessShowTerminal(_tezctlan.Portrait, "faction." + _tezctlan.Id + ".name", Localization.Get("ui.dialog.Eradication_stage3_Tezctlan_arena"));

			var tezctlanQuestMonster = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
			_creatures,
			_raidMetadata,
			_turnController,
			"quest_tezctlan",
			_tezctlanSpawner.MapObstacle.pos,
			-1,
			true,
			-1,
			false,
			Mathf.Max(mission.MinTechLevel, victim.CurrentTechLevel),
			-1,
			null,
			"",
			"",
			victim.Id,
			null);

			// Endless hunt is set on the Tezctlan only; the Urparp boss keeps its default
			// behaviour.
			tezctlanQuestMonster.Behaviour.SetEndlessHunt(true);

			SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.EccolapseSoundBank);

			yield return ProcessShowTerminal(Data.GangtungrPortrait, "ui.triggerdialog.gangtungr", Localization.Get("ui.dialog.Eradication_stage3_Gangtungr_arena"));

			SingletonMonoBehaviour<MusicPlayer>.Instance.FadeToNextTrack(MusicPlayer.Track.QPhase3);
			SingletonMonoBehaviour<MusicPlayer>.Instance.IsForcePlay = true;
		}
	}
}
