/*
 * Runs the first stage of this story. It disables the baron and lifts the Qmorphos floor to 100,
 * then waits for two rounds of kills, each ending in a terminal dialogue, and finally drops two
 * reward capsules near the player. Kill progress is measured against a saved baseline of the total
 * kill count. ResetProgress moves that baseline between the rounds, so the second check counts
 * only new kills.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
	[Scenario("CommunityAndAnarchy", "stage1")]
	public class CommunityAndAnarchy_stage1 : BaseDungeonScenario
	{
		private const string AIRDROP_DESCRIPTOR = "89708297-fad2-4293-ad7e-73e0b94db27c";

		[Save]
		private int _killsNeeded = 3;

		[Save]
		private int _initialKillCount; // This should be reset after the first dialogue

		[Save]
		private int _currentProgressKills; // This should be reset after the first dialogue

		protected override IEnumerator ProcessScenario()
		{
			_raidMetadata.IsBaronAllowed = false;
			_qmorphosController.SetMinQmorphosLevel(100);
			
			// Zero means no baseline yet, so the current total becomes the baseline. With 10 kills
			// so far, the first check passes at 13.
			if (_initialKillCount == 0)
			{
				_initialKillCount = _statistics.GetTotalKills();
			}

			return base.ProcessScenario();
		}

		[Checkpoint(0)]
		private IEnumerator FirstKillCheck()
		{
			// Polls once per frame. Progress only ever rises to the kills gained above the
			// baseline, and the round ends when that gain reaches _killsNeeded.
			while (_currentProgressKills < _killsNeeded)
			{
				if (_statistics.GetTotalKills() - _initialKillCount > _currentProgressKills)
				{
					_currentProgressKills = _statistics.GetTotalKills() - _initialKillCount;
				}
				yield return null;
			}

			var message = string.Format(Localization.Get("ui.dialog.caa_jane_after_realware_killed"));
			yield return ProcessShowTerminal(Data.JanePortrait, "ui.triggerdialog.jane", message);
			_storyTriggers.Pass("CaA_stage1_dialog1");
			// Moves the baseline to the current total and zeroes progress, so SecondKillCheck
			// needs three further kills.
			ResetProgress();
		}

		[Checkpoint(1)]
		private IEnumerator SecondKillCheck()
		{
			while (_currentProgressKills < _killsNeeded)
			{
				if (_statistics.GetTotalKills() - _initialKillCount > _currentProgressKills)
				{
					_currentProgressKills = _statistics.GetTotalKills() - _initialKillCount;
				}
				yield return null;
			}
			var currentMission = _missions.Get(_raidMetadata);
			var faction = _factions.Get(currentMission.BeneficiaryFactionId);
			var message = string.Format(Localization.Get("ui.dialog.ancom_after_realware_killed"));
			yield return ProcessShowTerminal(faction.Portrait, $"faction.{faction.Id}.name", message);
			_storyTriggers.Pass("CaA_stage1_dialog2");
		}

		[Checkpoint(2)]
		private IEnumerator HandleDrops()
		{
			InitializeRewards();

			// Collects capsule-valid cells 1 to 5 cells around the player and shuffles them. Both
			// spawns index this list, so at least two cells are needed.
			MapSystem.GetValidSpawnPositionsInRadius(_cellPositions, _mapGrid, _creatures, _itemsOnFloor, _mapObstacles, _creatures.Player.CreatureData.Position, 1, 5, MapSystem.ValidCellRule.Capsule);
			_cellPositions.Shuffle();

			yield return new WaitForSeconds(2f);
			yield return SpawnAutoCapsule(_rewards[0], _cellPositions[0]);

			yield return new WaitForSeconds(2f);
			yield return SpawnAutoCapsule(_rewards[1], _cellPositions[1]);
			
			_storyTriggers.Pass("CaA_air_drop_received");
		}

		private IEnumerator SpawnAutoCapsule(List<string> rewardItems, CellPosition spawnPoint)
		{
			yield return new WaitForEndOfFrame();

			SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.CallAutonomousCapsule);

			var capsule = SingletonMonoBehaviour<MapObstacleFactory>.Instance.Spawn(AIRDROP_DESCRIPTOR, spawnPoint, new CellPosition(13, 0));

			// Each entry creates its own item, so the two grenade entries give two grenades.
			foreach (var rewardItem in rewardItems)
			{
				var item = SingletonMonoBehaviour<ItemFactory>.Instance.CreateForInventory(rewardItem);
				capsule.Store.storage.AddItemAndReshuffle(item);
			}
		}

		private void InitializeRewards()
		{
			var firstCapsuleContents = new List<string>
			{
				"anc_quasi_pistol_1",
				"quasi_basic_ammo"
			};

			var secondCapsuleContents = new List<string>
			{
				"quasi_sensor_device",
				"nanorobot_grenade",
				"nanorobot_grenade"
			};

			_rewards.Add(firstCapsuleContents);
			_rewards.Add(secondCapsuleContents);
		}

		private void ResetProgress()
		{
			_initialKillCount = _statistics.GetTotalKills();
			_currentProgressKills = 0;
		}

		private readonly List<List<string>> _rewards = new List<List<string>>();

		private List<CellPosition> _cellPositions = new List<CellPosition> { };
	}
}
