/*
 * Runs the escort part of InterplanLove stage 1. ProcessScenario finds the "portalRoom" trigger
 * and the portal, sets the portal's lock and visibility from the two Interplan triggers, and
 * caches the room's floor cells. EnteringStage spawns the VIP. Each turn, ProcessOnTurnChanged
 * looks for a quest creature on those cells. When one is found, PortalOpening passes
 * PORTAL_OPENED, drops the herald's health to 0, opens the portal and sets the custom stage.
 * AfterFokermaDeath waits for FOKERMA_DEAD, then shows Jane's line and sets all monsters hunting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace MELLAFEN
{
	[Scenario("InterplanLove", "stage1")]
	public class InterplanLove_stage1 : BaseDungeonScenario
	{
		private const int SPAWN_RADIUS_FOR_VIP = 3;
		private const int VIP_ACTION_POINTS = 2;
		private const string VIP_MONSTER_ID = "quest_venus_herald";

		private List<CellPosition> _portalRoomPositions = new();
		private TriggerCell _portalRoom;
		private Faction _tezctlan;
		private MapObstacle _portal;

		protected override IEnumerator ProcessScenario()
		{
			_raidMetadata.IsBaronAllowed = false;
			InitializeTriggers();
			foreach (var trigger in _triggers)
			{
				if (trigger.triggerId == "portalRoom")
				{
					_portalRoom = trigger;
				}
			}
			if (_portalRoom == null)
			{
				Debug.LogError("Portal room trigger doesn't exist!");
				yield break;
			}
			_portalRoom.showMark = true;

			_portal = _mapObstacles.Get<InteractElevator>();
			if (_portal == null)
			{
				Debug.LogError("Portal object doesn't exist!");
				yield break;
			}

			// The portal is locked until it has opened and again after Fokerma is dead, and the
			// renderer is the exact inverse: opened but not dead gives a usable, visible portal.
			_portal.Elevator.ToggleForbidInteraction(!_storyTriggers.IsPassed(InterplanStoryTriggers.PORTAL_OPENED) || _storyTriggers.IsPassed(InterplanStoryTriggers.FOKERMA_DEAD));
			_portal.Renderer.enabled = _storyTriggers.IsPassed(InterplanStoryTriggers.PORTAL_OPENED) && !_storyTriggers.IsPassed(InterplanStoryTriggers.FOKERMA_DEAD);

			// A pooled list is filled, copied into the field and returned to the pool, so the
			// field keeps its own copy.
			var positions = CollectionPool<List<CellPosition>, CellPosition>.Get();
			MapSystem.GetValidFloorPositionsInRadius(positions, _mapGrid, _portalRoom.MapObstacle.Position, _portalRoom.radius);
			_portalRoomPositions.Clear();
			foreach (var position in positions)
			{
				_portalRoomPositions.Add(position);
			}
			CollectionPool<List<CellPosition>, CellPosition>.Release(positions);

			_tezctlan = _factions.Get("Tezctlan", true);

			yield return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator EnteringStage()
		{
			EscortModeHelper.SpawnEscortCreature(
				_creatures,
				_raidMetadata,
				_missions,
				_factions,
				_mapGrid,
				_difficulty,
				_perkFactory,
				_turnController,
				VIP_MONSTER_ID,
				SPAWN_RADIUS_FOR_VIP,
				VIP_ACTION_POINTS,
				true);


			yield return ProcessShowTerminal(_tezctlan.Portrait, "faction." + _tezctlan.Id + ".name", Localization.Get("ui.dialog.InterplanLove_stage1_Tezctlan_entrance"));
		}

		[Checkpoint(1)]
		private IEnumerator AfterFokermaDeath()
		{
			while (!_storyTriggers.IsPassed(InterplanStoryTriggers.FOKERMA_DEAD))
			{
				yield return new WaitForEndOfFrame();
			}
			yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", Localization.Get("ui.dialog.InterplanLove_stage2_Jane_fokerma_death"));

			MakeAllMonstersHunt();
		}

		private IEnumerator PortalOpening(Creature herald)
		{
			_storyTriggers.Pass(InterplanStoryTriggers.PORTAL_OPENED);
			yield return ProcessShowTerminal(_tezctlan.Portrait, "faction." + _tezctlan.Id + ".name", Localization.Get("ui.dialog.InterplanLove_stage1_Tezctlan_open_portal"));
			yield return new WaitForSeconds(1);
			herald.CreatureData.Health.Value = 0;

			_portal.Renderer.enabled = true;
			_portal.Elevator.ToggleForbidInteraction(false);

			_portalRoom.showMark = false;

			_raidMetadata.CustomStage = "FindFokerma";
		}

		public override void ProcessOnTurnChanged()
		{
			if (_storyTriggers.IsPassed(InterplanStoryTriggers.PORTAL_OPENED))
			{
				return;
			}

			foreach (var position in _portalRoomPositions)
			{
				// Only quest creatures count, so the player standing in the room does nothing.
				// StartCoroutine runs PortalOpening up to its first yield, which passes
				// PORTAL_OPENED at once, so the early return above stops a second start.
				var creature = _creatures.GetCreature(position.X, position.Y);

				if (creature != null && creature.CreatureData.IsQuestCreature)
				{
					StartCoroutine(PortalOpening(creature));
					return;
				}
			}
		}
	}
}
