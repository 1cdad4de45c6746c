/*
 * Drives a raid's Qmorphos level and the phase record that level maps to. Each action point adds
 * weighted points through the QmorphosValue setter, which clamps the level and can refuse a baron
 * phase. When the record changes, the setter notifies living creatures and runs
 * ProcessPhaseChangedLogic, which switches music and spawns the baron. The records also drive
 * eccolapse, which replaces monsters from a drop table, and mutation. Level, minimum and
 * baron-spawned flag live in _raidMetadata, and Initialize must run to subscribe to MonsterKilled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MELLAFEN
{
	[RegisterInState]
	public class QmorphosController : Turnable, IWrapTypeOnSave
	{
		/// <summary>
		/// Looked up afresh on each read from the stored level and the raid's bramfatura.
		/// </summary>
		public QmorphosRecord Now => GetRecordByLevel(QmorphosValue, _raidMetadata.BramfaturaId);

		public int QmorphosValue
		{
			get => _raidMetadata.QMorphosLevel;
			// Refuses any change, up or down, while in a baron phase or a record that does not
			// grow. Otherwise it clamps to the raid minimum and global maximum and drops a
			// baron-phase target unless the raid allows the baron. It refreshes the stage only
			// when the old and new records differ.
			set
			{
				// На станции квконтроллер паузится и тик идет только в локациях
				if (_raidMetadata.StationVisit || Now.BaronPhase || !Now.QmorphLevelGrow)
				{
					return;
				}

				var oldRecord = GetRecordByLevel(_raidMetadata.QMorphosLevel, _raidMetadata.BramfaturaId);
				value = Mathf.Clamp(value, _raidMetadata.QMorphosMinLevel, Data.Global.QmorphosMaxLevel);

				var nowRecord = GetRecordByLevel(value, _raidMetadata.BramfaturaId);

				if (nowRecord.BaronPhase && !_raidMetadata.IsBaronAllowed)
				{
					return;
				}

				_raidMetadata.QMorphosLevel = value;
				UI.Get<DungeonHudScreen>().RefreshQmorphos();

				if (oldRecord != nowRecord)
				{
					InvokeRefreshStage(nowRecord, true);
				}
			}
		}

		/// <summary>
		/// Raises the level through the setter, then stores the minimum. From level 20, calling
		/// this with 100 leaves both at 100. If the setter refuses, the level stays below the new
		/// minimum until a later change is clamped up.
		/// </summary>
		public void SetMinQmorphosLevel(int value)
		{
			if (QmorphosValue < value)
			{
				QmorphosValue = value;
			}
			
			_raidMetadata.QMorphosMinLevel = value;
		}

		public void Initialize()
		{
			_creatures.MonsterKilled += OnMonsterKilled;

			// The initial refresh passes stageDirty false, unlike the setter's. It is skipped when
			// no record exists for this bramfatura.
			var now = Now;
			if (now != null)
			{
				InvokeRefreshStage(now, stageDirty: false);
			}

			if (_raidMetadata.QMorphosBaronSpawned)
			{
				SetGlobalEndlessHunt(true);
			}
		}

		/// <summary>
		/// Points added are (weighted per-turn points + summed wound Qmorph values) × difficulty
		/// growth, rounded: 2, 1 and 1.2 give 3.6, so 4. Eccolapse and mutation then use the record
		/// after this growth.
		/// </summary>
		public override void ProcessActionPoint()
		{
			base.ProcessActionPoint();

			if (_raidMetadata.StationVisit)
			{
				IsProcessing = false;
				return;
			}

			var addIndex = DropManager.GetWeightedIndex(Data.Global.QmorphosPerTurnWeights);
			var sumWounds = Mathf.RoundToInt(_creatures.Player.CreatureData.EffectsController.SumEffectsValue<WoundEffectQmorph>(w => w.QmorphValue));
			var addPoints = Mathf.RoundToInt((Data.Global.QmorphosPerTurnPoints[addIndex] + sumWounds) * _difficulty.Preset.QmorphLevelGrowth);

			QmorphosValue += addPoints;

			TryEccolapseAliveMonsters();
			TryMutateAliveMonsters();

			IsProcessing = false;
		}

		private void ProcessPhaseChangedLogic(QmorphosRecord phaseNow)
		{
			// Later thresholds override earlier ones, so the highest level reached picks the
			// track. A forced track is left alone.
			var nextOstTrack = MusicPlayer.Track.QPhase1;

			if (QmorphosValue >= Data.Global.Qmorphos2PhaseOstMinLevel)
			{
				nextOstTrack = MusicPlayer.Track.QPhase2;
			}

			if (QmorphosValue >= Data.Global.Qmorphos3PhaseOstMinLevel)
			{
				nextOstTrack = MusicPlayer.Track.QPhase3;
			}

			if (MusicPlayer.Instance != null && !MusicPlayer.Instance.IsForcePlay)
			{
				MusicPlayer.Instance.FadeToNextTrack(nextOstTrack, _raidMetadata.BramfaturaId, 0.65f, 2f, 2f);
			}

			if (phaseNow != null && phaseNow.BaronPhase && !_raidMetadata.QMorphosBaronSpawned)
			{
				// The flag is set before the search, so the failure branch's refresh, which
				// re-enters this method, does not try a second spawn.
				_raidMetadata.QMorphosBaronSpawned = true;

				if (MapSystem.FindBaronSpawnPos(_mapGrid, _creatures, _itemsOnFloor, _mapObstacles, out var pos) && _missions.Get(_raidMetadata) != null)
				{
					var mobClassId = phaseNow.BaronCreatureId;
					var mobAlliance = GetQuasimorphAlliance();
					var mission = _missions.Get(_raidMetadata);

					var dropSkull = DropManager.GenerateDrop(phaseNow.BaronSkullsDrop);
					// Ksiomara replaces the baron only outside story missions. She joins the
					// player's alliance with no skull drop and the maximum tech level.
					var needSpawnKsiomara = !mission.IsStoryMission && StorySystem.NeedSpawnKsiomara(_storyTriggers, _travelMetadata);
					var victimFaction = _factions.Get(mission.VictimFactionId);
					// Uses the larger of the mission minimum and the victim faction's current tech
					// level, so 2 and 4 give 4.
					var techLevel = Mathf.Max(mission.MinTechLevel, victimFaction.CurrentTechLevel);

					if (needSpawnKsiomara)
					{
						mobClassId = "venus_ksiomara";
						mobAlliance = CreatureAlliance.PlayerAlliance;
						dropSkull = string.Empty;
						techLevel = Data.Global.MaxTechLevel;
					}

					var monster = CreatureSystem.SpawnMonsterFromMobClass(
						_perkFactory,
						_difficulty,
						_creatures,
						_raidMetadata,
						_turnController,
						mobClassId,
						pos, 
						techLevelLimit: techLevel);

					monster.CreatureData.CreatureAlliance = mobAlliance;
					monster.Behaviour.SetEndlessHunt(true);
					monster.OnQmorphStageChanged(Now, stageDirty: true);

					if (!string.IsNullOrEmpty(dropSkull))
					{
						monster.AddItem(ItemFactory.Instance.CreateForInventory(dropSkull));
					}

					if (needSpawnKsiomara)
					{
						UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(Data.KsiomaraPortrait, "ui.triggerdialog.ksiomara", Localization.Get("ui.dialog.ksiomara_venus_gift1"))).Show();
					}
					else if (monster.CreatureData.CreatureAlliance != CreatureAlliance.PlayerAlliance)
					{
						var record = Data.Portraits.GetRecord(monster.CreatureData.PortraitId);
						var portraitDesc = record.ContentDescriptor as PortraitDescriptor;
						UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(portraitDesc, $"monster.{monster.CreatureData.LocalizationId}.name", Localization.Get(phaseNow.BaronMessageTag))).Show();
					}
					else
					{
						var record = Data.Portraits.GetRecord(monster.CreatureData.PortraitId);
						var portraitDesc = record.ContentDescriptor as PortraitDescriptor;
						UI.Chain<NarrativeTextScreen>().Invoke(v => v.Configure(portraitDesc, $"monster.{monster.CreatureData.LocalizationId}.name", Localization.Get(phaseNow.BaronFriendlyMessageTag))).Show();
					}

					SetGlobalEndlessHunt(true);
				}
				else
				{
					Debug.LogError("Failed find baron position");

					// Without a position or mission, the level drops straight to the minimum,
					// bypassing the setter's checks. The flag is then cleared so a later baron
					// phase can try again.
					_raidMetadata.QMorphosLevel = _raidMetadata.QMorphosMinLevel;
					InvokeRefreshStage(Now, stageDirty: true);
					_raidMetadata.QMorphosBaronSpawned = false;
					UI.Get<DungeonHudScreen>().RefreshQmorphos();

					SetGlobalEndlessHunt(false);
				}
			}
		}

		/// <summary>
		/// Does nothing when no monster allows eccolapse or the record's drop table is empty.
		/// ForceEcolapseAll replaces every eligible monster; otherwise one roll against
		/// EcolapseChance replaces a single random one.
		/// </summary>
		private void TryEccolapseAliveMonsters()
		{
			_monstersCache.Clear();

			var qmorphosRecord = Now;

			foreach (var creature in _creatures.Monsters)
			{
				if (creature.CreatureData.AllowEccolapse)
				{
					_monstersCache.Add(creature);
				}
			}

			if (_monstersCache.Count == 0 || qmorphosRecord.EcolapseCreatureDrop.Count == 0)
			{
				_monstersCache.Clear();
				return;
			}

			if (qmorphosRecord.ForceEcolapseAll)
			{
				foreach (var monster in _monstersCache)
				{
					EccolapseAliveMonster(monster, qmorphosRecord);
				}
			}
			else
			{
				var chance = qmorphosRecord.EcolapseChance;

				if (UnityEngine.Random.Range(0f, 1f) < chance)
				{
					var selected = _monstersCache[UnityEngine.Random.Range(0, _monstersCache.Count)];
					EccolapseAliveMonster(selected, qmorphosRecord);
				}
			}

			_monstersCache.Clear();
		}

		/// <summary>
		/// Spawns the replacement at the target's cell before killing the target, then removes any
		/// corpse pile there. While health is zeroed, _ignoreEccolapse stops a kill event from
		/// rolling a second eccolapse in OnMonsterKilled.
		/// </summary>
		public void EccolapseAliveMonster(Creature target, QmorphosRecord qmorphosRecord)
		{
			EccolapseMonster(target.CreatureData.Position, DropManager.GenerateDrop(qmorphosRecord.EcolapseCreatureDrop));
			var mapCell = _mapGrid.GetCell(target.CreatureData.Position);

			_ignoreEccolapse = true;
			target.CreatureData.Health.Value = 0;
			_ignoreEccolapse = false;
			
			MapObstacleSystem.TryKillAt<CorpsePile>(_mapGrid, _mapObstacles, mapCell.Position);
		}

		/// <summary>
		/// Candidates need a mutation body type, must not be quest monsters and must allow
		/// mutation. One random candidate mutates if a roll falls below the record chance plus its
		/// bonus, e.g. 0.1 + 0.05 = 0.15.
		/// </summary>
		private void TryMutateAliveMonsters()
		{
			_monstersCache.Clear();

			var qmorphosRecord = Now;

			if (qmorphosRecord.MutateChance == 0)
			{
				return;
			}

			foreach (var creature in _creatures.Monsters)
			{
				if (string.IsNullOrEmpty(creature.CreatureData.MutateBodyTypeId))
				{
					continue;
				}

				if (MissionSystem.IsQuestMonster(_raidMetadata, creature as Monster))
				{
					continue;
				}

				if (!creature.CreatureData.AllowMutate)
				{
					continue;
				}

				_monstersCache.Add(creature);
			}

			if (_monstersCache.Count == 0)
			{
				return;
			}

			var target = _monstersCache[UnityEngine.Random.Range(0, _monstersCache.Count)];
			var chance = qmorphosRecord.MutateChance + target.CreatureData.MutateBonusChance;

			if (UnityEngine.Random.Range(0f, 1f) < chance)
			{
				(target as Monster).Mutate(Data.Global.MutateMobClassId, target.CreatureData.MutateBodyTypeId, GetQuasimorphAlliance());
			}

			_monstersCache.Clear();
		}

		/// <summary>
		/// Returns null and spawns nothing when the raid has no mission. On seen cells the
		/// explosion plays after the delay and the monster stays hidden that long. On unseen cells
		/// the delay becomes 0 and no explosion shows.
		/// </summary>
		public Monster EccolapseMonster(CellPosition position, string monsterToSpawn, float delay = 0)
		{
			var cell = _mapGrid.GetCell(position);
			if (!cell.isSeen)
			{
				delay = 0;
			}

			var mission = _missions.Get(_raidMetadata);
			if (mission == null)
			{
				return null;
			}

			TutorialSystem.ShowTutorialMessage(_missions, _raidMetadata, _storyTriggers, "tutorial.eccolapse");

			var victimFaction = _factions.Get(mission.VictimFactionId);
			var techLevel = Mathf.Max(mission.MinTechLevel, victimFaction.CurrentTechLevel);

			var spawned = CreatureSystem.SpawnMonsterFromMobClass(_perkFactory, _difficulty, _creatures, _raidMetadata, _turnController, monsterToSpawn, position, techLevelLimit: techLevel);
			spawned.CreatureData.CreatureAlliance = GetQuasimorphAlliance();
			spawned.Behaviour.Eccolapse();

			if (_raidMetadata.QMorphosBaronSpawned)
			{
				spawned.Behaviour.SetEndlessHunt(true);
			}

			_turnController.InsertAsLast(spawned, spawned.GetActualActionPoints());

			if (cell.isSeen)
			{
				SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(ShowEccolapseExplosion(delay, position));

				if (delay > 0)
				{
					spawned.HideForTime(delay);
				}
			}

			spawned.OnQmorphStageChanged(Now, stageDirty: true);
			return spawned;
		}

		private IEnumerator ShowEccolapseExplosion(float delay, CellPosition position)
		{
			yield return new WaitForSeconds(delay);

			var explosion = MapEntityFactory.Instance.CreateEccolapsePrefab();
			explosion.transform.position = _mapRenderer.ConvertPosToWorld(position, new Vector2(0f, -0.06f));

			SingletonMonoBehaviour<SoundController>.Instance.PlaySound(explosion.transform.position, SingletonMonoBehaviour<SoundsStorage>.Instance.EccolapseSoundBank, false);
		}

		/// <summary>
		/// A baron kill comes first: the minimum becomes one above the highest Somnia record and
		/// the level resets to it. Otherwise a kill eccolapses only if every one of these holds:
		/// off-station, outside EccolapseAliveMonster, non-empty table, eligible creature, non-Deep
		/// cell, and a roll under EcolapseChanceAfterDeath.
		/// </summary>
		private void OnMonsterKilled(CreatureData creatureData, float delay)
		{
			var currentPhase = Now;

			if (_raidMetadata.QMorphosBaronSpawned && creatureData.CreatureClass == CreatureClass.QuasimorphBaron)
			{
				_raidMetadata.QMorphosMinLevel = LowestQmorphosLevelWithoutSomnia();
				_raidMetadata.QMorphosLevel = _raidMetadata.QMorphosMinLevel;
				InvokeRefreshStage(Now, stageDirty: true);
				_raidMetadata.QMorphosBaronSpawned = false;
				UI.Get<DungeonHudScreen>().RefreshQmorphos();

				SetGlobalEndlessHunt(false);
				return;
			}

			if (_raidMetadata.StationVisit || _ignoreEccolapse || currentPhase.EcolapseCreatureDrop.Count == 0)
			{
				return;
			}
			
			if (!creatureData.AllowEccolapse)
			{
				return;
			}

			var mapCell = _mapGrid.GetCell(creatureData.Position);

			if (mapCell.Type == MapCellType.Deep)
			{
				return;
			}

			var eccolapseChance = currentPhase.EcolapseChanceAfterDeath;

			if (UnityEngine.Random.Range(0f, 1f) >= eccolapseChance)
			{
				return;
			}

			MapObstacleSystem.TryKillAt<CorpsePile>(_mapGrid, _mapObstacles, mapCell.Position);
			EccolapseMonster(creatureData.Position, DropManager.GenerateDrop(currentPhase.EcolapseCreatureDrop), delay);
		}

		/// <summary>
		/// Among this bramfatura's records, picks the Somnia one with the highest MaxLevel and
		/// returns one above it, so records ending at 20 and 35 give 36. With no Somnia record, it
		/// uses the first record's MaxLevel + 1.
		/// </summary>
		private int LowestQmorphosLevelWithoutSomnia()
		{
			_qmorphosCache.Clear();

			foreach (var record in Data.Qmorphos.Records)
			{
				if (record.BramfaturaId != _raidMetadata.BramfaturaId)
				{
					continue;
				}

				_qmorphosCache.Add(record);
			}

			var minRecord = _qmorphosCache[0];

			foreach (var record in _qmorphosCache)
			{
				if (record.Somnia)
				{
					if (!minRecord.Somnia)
					{
						minRecord = record;
					}
					else if (record.MaxLevel > minRecord.MaxLevel)
					{
						minRecord = record;
					}
				}
			}

			return minRecord.MaxLevel + 1;
		}

		/// <summary>
		/// Changes only monsters whose alliance matches what GetQuasimorphAlliance returns for the
		/// current record.
		/// </summary>
		private void SetGlobalEndlessHunt(bool val)
		{
			var qmorphosAlliance = GetQuasimorphAlliance();

			foreach (var creature in _creatures.Monsters)
			{
				if (creature.CreatureData.CreatureAlliance == qmorphosAlliance)
				{
					(creature as Monster).Behaviour.SetEndlessHunt(val);
				}
			}
		}

		/// <summary>
		/// A victim faction in the ally list wins over the beneficiary, which counts only at
		/// maximum player reputation. No list, an empty list, no mission or no match gives
		/// BramfaturaFerals.
		/// </summary>
		private CreatureAlliance GetQuasimorphAlliance()
		{
			var qmorphosRecord = Now;
			var mission = _missions.Get(_raidMetadata);

			if (qmorphosRecord.AllyFactionIds != null && qmorphosRecord.AllyFactionIds.Count > 0 && mission != null)
			{
				var victimAllied = false;
				var beneficiaryAllied = false;

				foreach (var allyFaction in qmorphosRecord.AllyFactionIds)
				{
					if (mission.BeneficiaryFactionId == allyFaction && (Math.Abs(_factions.Get(mission.BeneficiaryFactionId).PlayerReputation - Data.Global.MaxReputation) < Mathf.Epsilon))
					{
						beneficiaryAllied = true;
					}
					if (mission.VictimFactionId == allyFaction)
					{
						victimAllied = true;
					}
				}

				if (victimAllied)
				{
					return CreatureAlliance.VictimFaction;
				}
				if (beneficiaryAllied)
				{
					return CreatureAlliance.PlayerAlliance;
				}
			}

			return CreatureAlliance.BramfaturaFerals;
		}

		/// <summary>
		/// Dead creatures are skipped, and phase logic runs only after every living creature has
		/// the new stage.
		/// </summary>
		private void InvokeRefreshStage(QmorphosRecord stage, bool stageDirty)
		{
			if (_creatures.Player.CreatureData.Health.Alive)
			{
				_creatures.Player.OnQmorphStageChanged(stage, stageDirty);
			}

			foreach (var creature in _creatures.Monsters)
			{
				if (creature.CreatureData.Health.Alive)
				{
					creature.OnQmorphStageChanged(stage, stageDirty);
				}
			}

			ProcessPhaseChangedLogic(stage);
		}

		/// <summary>
		/// Returns the first record in table order with this bramfatura and MaxLevel at or above
		/// the level. With MaxLevels 30, 60 and 100 in that order, level 45 gives the 60 record.
		/// Above all bounds it takes the highest MaxLevel, a later tie winning, and with no record
		/// for the bramfatura it returns null.
		/// </summary>
		private QmorphosRecord GetRecordByLevel(int level, string bramfaturaId)
		{
			foreach (var record in Data.Qmorphos.Records)
			{
				if (record.MaxLevel >= level)
				{
					if (record.BramfaturaId != bramfaturaId)
					{
						continue;
					}

					return record;
				}
			}

			var maxlvl = 0;
			QmorphosRecord maxLvlRecord = null;

			foreach (var record in Data.Qmorphos.Records)
			{
				if (record.BramfaturaId != bramfaturaId)
				{
					continue;
				}

				if (record.MaxLevel >= maxlvl)
				{
					maxlvl = record.MaxLevel;
					maxLvlRecord = record;
				}
			}

			if (maxLvlRecord == null)
			{
				foreach (var record in Data.Qmorphos.Records)
				{
					if (record.BramfaturaId != bramfaturaId)
					{
						continue;
					}

					return record;
				}
			}

			return maxLvlRecord;
		}

		[Inject(false)] private readonly Missions _missions;

		[Inject(false)] private readonly StoryTriggers _storyTriggers;

		[Inject(false)] private readonly RaidMetadata _raidMetadata;

		[Inject(false)] private readonly TravelMetadata _travelMetadata;

		[Inject(false)] private readonly Factions _factions;

		[Inject(false)] private readonly MapGrid _mapGrid;

		[Inject(false)] private readonly Creatures _creatures;

		[Inject(false)] private readonly MapRenderer _mapRenderer;

		[Inject(false)] private readonly TurnController _turnController;

		[Inject(false)] private readonly MapObstacles _mapObstacles;

		[Inject(false)] private readonly ItemsOnFloor _itemsOnFloor;

		[Inject(false)] private readonly Difficulty _difficulty;

		[Inject(false)] private readonly PerkFactory _perkFactory;
		
		/// <summary>
		/// Scratch list shared by eccolapse and mutation, cleared before each use.
		/// </summary>
		private readonly List<Creature> _monstersCache = new List<Creature>();
		
		private readonly List<QmorphosRecord> _qmorphosCache = new List<QmorphosRecord>();

		private bool _ignoreEccolapse;
	}
}
