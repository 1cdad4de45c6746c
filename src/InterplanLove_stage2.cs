/*
 * Runs the Fokerma fight on InterplanLove stage 2. ProcessScenario sets raid fields, collects the
 * "arena" trigger and every "spawner" trigger, sets the portal from _arenaTriggered and caches the
 * arena's floor cells. ProcessOnTurnChanged sets _arenaTriggered when the player stands on one of
 * those cells. EnteringArena waits for that flag, spawns Fokerma and one squad per spawner, then
 * locks and hides the portal. FokermaFightLoop waits for Fokerma's death, then BackToStationStage
 * passes FOKERMA_DEAD, marks the win and returns to "stage1". Other monsters' deaths drain
 * Fokerma's health.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
	[Scenario("InterplanLove", "stage2")]
	public class InterplanLove_stage2 : BaseDungeonScenario
	{
		[Save]
		private bool _arenaTriggered = false;

		private List<CellPosition> _arenaRoomPositions = new();
		private TriggerCell _arena;
		private MapObstacle _portal;
		private List<TriggerCell> _spawners = new();
		private Faction _tezctlan;

		private const float FOKERMA_PERCENT_DAMAGE = 0.08f;

		protected override IEnumerator ProcessScenario()
		{
			_raidMetadata.QMorphosMinLevel = 300;
			_raidMetadata.BramfaturaId = "Moon";
			_raidMetadata.IsBaronAllowed = false;

			InitializeTriggers();
			foreach (var trigger in _triggers)
			{
				if (trigger.triggerId == "arena")
				{
					_arena = trigger;
				}
				// Each trigger found here yields one squad in EnteringArena, so the number of such
				// triggers sets the number of squads.
				if (trigger.triggerId.StartsWith("spawner"))
				{
					_spawners.Add(trigger);
				}
			}

			_portal = _mapObstacles.Get<InteractElevator>();
			if (_portal == null)
			{
				Debug.LogError("Portal object doesn't exist!");
				yield break;
			}

			// With the flag unset the portal is visible and usable; once it is set the portal is
			// hidden and locked, matching what EnteringArena leaves behind.
			_portal.Elevator.ToggleForbidInteraction(_arenaTriggered);
			_portal.Renderer.enabled = !_arenaTriggered;

			if (_arena == null)
			{
				Debug.LogError("Arena room trigger doesn't exist!");
				yield break;
			}

			if (_spawners.Count == 0)
			{
				Debug.LogError("Spawner triggers doesn't exist!");
				yield break;
			}

			var positions = CollectionPool<List<CellPosition>, CellPosition>.Get();
			MapSystem.GetValidFloorPositionsInRadius(positions, _mapGrid, _arena.MapObstacle.Position, _arena.radius);
			_arenaRoomPositions.Clear();
			foreach (var position in positions)
			{
				_arenaRoomPositions.Add(position);
			}
			CollectionPool<List<CellPosition>, CellPosition>.Release(positions);

			_tezctlan = _factions.Get("Tezctlan", true);

			yield return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator EnteringStage()
		{
			yield return ProcessShowTerminal(_tezctlan.Portrait, "faction." + _tezctlan.Id + ".name", Localization.Get("ui.dialog.InterplanLove_stage2_Tezctlan_entrance"));
		}

		[Checkpoint(1)]
		private IEnumerator EnteringArena()
		{
			while (!_arenaTriggered)
			{
				yield return new WaitForEndOfFrame();
			}

			yield return ProcessShowTerminal(_tezctlan.Portrait, "faction." + _tezctlan.Id + ".name", Localization.Get("ui.dialog.InterplanLove_stage2_Tezctlan_arena_trigger"));

			yield return new WaitForEndOfFrame();
			var mission = _missions.Get(_raidMetadata);

			var victim = _factions.Get(mission.VictimFactionId, true);

			var fokerma = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty,
				_creatures,
				_raidMetadata,
				_turnController,
				"quest_moon_fokerma",
				_arena.MapObstacle.pos,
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

			// If Fokerma has the warp_accelerator implant, each of its parameters named
			// "ICooldown" is set to 1; otherwise nothing changes.
			if (fokerma.CreatureData.ImplantActivesMap.TryGetValue("warp_accelerator", out var warpAccelerator))
			{
				foreach (var parameter in warpAccelerator.Parameters)
				{
					if (parameter.Name == "ICooldown")
					{
						parameter.IntVal = 1;
					}
				}
			}

			fokerma.Behaviour.SetEndlessHunt(true);

			SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.EccolapseSoundBank);

			yield return new WaitForEndOfFrame();

			SingletonMonoBehaviour<MusicPlayer>.Instance.FadeToNextTrack(MusicPlayer.Track.QPhase3);
			SingletonMonoBehaviour<MusicPlayer>.Instance.IsForcePlay = true;

			yield return ProcessShowTerminal(Data.FokermaPortrait, "monster.quest_moon_fokerma.name", Localization.Get("ui.dialog.InterplanLove_stage2_Fokerma_appears"));
			yield return ProcessShowTerminal(_tezctlan.Portrait, "faction." + _tezctlan.Id + ".name", Localization.Get("ui.dialog.InterplanLove_stage2_Tezctlan_kill_order"));

			var techLevel = Mathf.Max(mission.MinTechLevel, victim.CurrentTechLevel);
			var tables = Data.LocationUnitDrop.Get("InterplanLove_Moon");
			// Each squad uses a random table from "InterplanLove_Moon", and the player's current
			// position is its position argument rather than the spawner's; i only labels the debug
			// source text.
			for (int i = 0; i < _spawners.Count; i++)
			{
				var unit = UnitGenerationSystem.GenerateUnit(
					_statistics,
					_difficulty,
					tables.RandomElement(),
					victim.Id,
					techLevel,
					conditions: default);

				SpawnSystem.SpawnFixedGroup(
					_perkFactory,
					_difficulty,
					_turnController,
					_debugData,
					_mapGrid,
					_creatures,
					_raidMetadata,
					_creatures.Player.CreatureData.Position,
					unit,
					2,
					2,
					10,
					0,
					true,
					$"Scenario script (spawn squad № {i})");
			}

			// Every monster, the new squads included, is brought to the current QMorph stage
			// before all are set hunting.
			foreach (var monster in _creatures.Monsters)
			{
				monster.OnQmorphStageChanged(_qmorphosController.Now, true);
			}


			MakeAllMonstersHunt();
			_portal.Elevator.ToggleForbidInteraction(true);
			_portal.Renderer.enabled = false;
		}

		[Checkpoint(2)]
		private IEnumerator FokermaFightLoop()
		{
			// Fokerma is found by mob class; if it is absent, the method logs and returns without
			// waiting.
			var fokerma = _creatures.Monsters
				.FirstOrDefault(m => m.CreatureData.MobClassId == "quest_moon_fokerma") as Monster;

			if (fokerma == null)
			{
				Debug.LogError("Fokerma does not exist on this stage. Check the spawn conditions.");
				yield break;
			}
			while(fokerma.CreatureData.Health.Alive)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		[Checkpoint(3)]
		private IEnumerator BackToStationStage()
		{
			// On return to stage 1, this trigger lets AfterFokermaDeath proceed and keeps the
			// portal there hidden and locked.
			_storyTriggers.Pass(InterplanStoryTriggers.FOKERMA_DEAD);
			_raidMetadata.WinCondition.WinConditionsPassed = true;
			_raidMetadata.CustomStage = "FokermaDead";

			yield return new WaitForSeconds(2);

			_gameCamera.Shake(3, 0.4f);
			SingletonMonoBehaviour<SoundController>.Instance.PlayUiSound(SingletonMonoBehaviour<SoundsStorage>.Instance.RockShaking.Clips[0]);
			var prevLocation = _raidMetadata.World.GetLocationByCustomID("stage1");
			var locationAddress = new LocationAddress(prevLocation.UniqueInternalID, 1);
			InvokeLocationFinishRaid(TransitionType.None, locationAddress);
			yield return new WaitForSeconds(1);
		}

		public override void ProcessMonsterKilled(Creature creature)
		{
			// The lookup runs on every kill, so kills before Fokerma spawns, or after it leaves
			// Monsters, have no effect.
			var fokerma = _creatures.Monsters
				.FirstOrDefault(m => m.CreatureData.MobClassId == "quest_moon_fokerma") as Monster;

			if (fokerma == null)
			{
				return;
			}

			// player doesn't suffer from other monsters advantage
			if (creature.CreatureData.CreatureAlliance == CreatureAlliance.PlayerAlliance || creature == fokerma)
			{
				return;
			}

			// Damage is 8% of max health rounded to an int, e.g. max 1000 gives 80, so thirteen
			// such deaths take it from 1000 past 0.
			var damage = Mathf.RoundToInt(fokerma.CreatureData.Health.MaxValue * FOKERMA_PERCENT_DAMAGE);
			fokerma.CreatureData.Health.Value -= damage;
		}

		public override void ProcessOnTurnChanged()
		{
			if (_arenaTriggered)
			{
				return;
			}

			foreach (var position in _arenaRoomPositions)
			{
				var creature = _creatures.GetCreature(position.X, position.Y);

				// Only the player sets the flag, and because it is marked Save it is never cleared
				// here.
				if (creature != null && creature is Player)
				{
					_arenaTriggered = true;
					return;
				}
			}
		}

	}
}
