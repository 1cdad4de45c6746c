/*
 * Sets up a dungeon raid, drives it frame by frame, and turns every way a raid can end into one
 * finish result. ResolveDependencies must run first: it registers the scene's services in the
 * shared state and caches Creatures, MapObstacles and ItemsOnFloor, which Run, Update and the
 * event handlers all read. Run then hooks scenario, UI, turn, player and obstacle events, waits
 * for assets, and sets _initialized, which lets Update start ticking the game loop and handling
 * input. Each end-of-raid handler builds a DungeonFinishedData and passes it to FinishGame, which
 * acts only on the first call and raises OnFinished, sometimes only after a results screen is
 * dismissed. ReleaseComponents undoes the subscriptions and registrations.
 */
using MELLAFEN;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

namespace MELLAFEN
{
	[RegisterInState]
	public class DungeonGameMode : SingletonMonoBehaviour<DungeonGameMode>
	{
		[SerializeField]
		private RenderPipelineAsset _renderPipeline;

		[SerializeField]
		private GameCamera _camera;

		[SerializeField]
		private EnvironmentManager _environmentManager;

		[SerializeField]
		private FireKeeper _fireKeeper;

		[SerializeField]
		private SelectTargetView _selectTargetView;

		[SerializeField]
		private MapRenderer _mapRenderer;

		[SerializeField]
		private DebugDataMapRenderer _debugMapRenderer;

		[SerializeField]
		private FogOfWar _fogOfWar;

		[SerializeField]
		private GibsController _gibsController;

		/// <summary>
		/// Shared service container behind every Get, Resolve and Remove in this class; no code in
		/// this class assigns it.
		/// </summary>
		[InjectState]
		private readonly State _state;

		/// <summary>
		/// Set only at the very end of Run, after the fade-out; until then Update returns at once.
		/// </summary>
		private bool _initialized;

		/// <summary>
		/// Set by FinishGame and PlayerAlreadyDead. Once true, further FinishGame calls return
		/// without effect and Update only processes the UI.
		/// </summary>
		private bool _finished;

		/// <summary>
		/// When false, OnPlayerDied returns without finishing the raid, so the player's death does
		/// not end it.
		/// </summary>
		public bool IsFailByDeathAllowed = true;

		/// <summary>
		/// Starts with an empty delegate, so raising the event needs no null check even when
		/// nothing has subscribed.
		/// </summary>
		public event Action<DungeonFinishedData> OnFinished = delegate
		{
		};

		/// <summary>
		/// Run shows the floor-scanned notification and applies the location event only while this
		/// is true; nothing in this class sets it to false.
		/// </summary>
		public bool IsFirstLoad { get; set; } = true;

		[field: SerializeField]
		public GameObject DebugPortal { get; private set; }

		[field: SerializeField]
		public GameObject DebugEdge { get; private set; }

		/// <summary>
		/// Creatures, MapObstacles and ItemsOnFloor are cached at the end of ResolveDependencies
		/// and stay null until it runs.
		/// </summary>
		public Creatures Creatures { get; private set; }

		public MapObstacles MapObstacles { get; private set; }

		public ItemsOnFloor ItemsOnFloor { get; private set; }

		/// <summary>
		/// Assigned part-way through Run. The mission-victory check in FinishGame's PlayerDead case
		/// reads it.
		/// </summary>
		public MagnumProgression MagnumSpaceship { get; private set; }

		public DebugDataMapRenderer DebugMapRenderer => _debugMapRenderer;

		/// <summary>
		/// Fetched from the state on each access rather than from the serialized _camera field.
		/// </summary>
		public GameCamera GameCamera => _state.Get<GameCamera>();

		public Scenarios Scenarios => _state.Get<Scenarios>();

		public RaidMetadata RaidMetadata => _state.Get<RaidMetadata>();

		public bool Initialized => _initialized;

		/// <summary>
		/// Startup coroutine. It needs ResolveDependencies to have run, because SubscribeToEvents
		/// and IsAllAssetsLoaded read Creatures and MapObstacles.
		/// </summary>
		public System.Collections.IEnumerator Run()
		{
			_state.Get<SaveManager>().SaveGame(true, true, false);
			SubscribeToEvents();
			// Polls once per frame and keeps waiting while the player is missing or any creature
			// or corpse asset is still loading.
			while (!IsAllAssetsLoaded())
			{
				yield return new WaitForEndOfFrame();
			}
			GC.Collect();
			// A camera already in ShuttleFollow or ObstacleInteraction mode keeps that mode; any
			// other mode is reset and centred on the follow target.
			if (GameCamera.CameraMode != CameraMode.ShuttleFollow && GameCamera.CameraMode != CameraMode.ObstacleInteraction)
			{
				GameCamera.SetCameraMode(CameraMode.None);
				GameCamera.StartBorderLockTimer();
				GameCamera.CenterOnFollowTarget();
			}
			MagnumSpaceship = _state.Get<MagnumProgression>();
			LocationMetadata locationMetadata = _state.Get<LocationMetadata>();
			float entryLocationCaptionDelay = 0f;
			// A previously scanned floor gets a notification and a sound, and the entry caption is
			// pushed back by 3.5 seconds so the two do not overlap; otherwise the delay stays 0.
			if (IsFirstLoad && MagnumSpaceship.GetDepartment<HyperwaveScannerDepartment>().HasFloorAsScanned(locationMetadata.LocationCustomId))
			{
				UI.Staff.NotificationPanel.AddNotification(Localization.Get("notification.floorscanned"), false);
				SingletonMonoBehaviour<SoundController>.Instance.PlayUISound(SingletonMonoBehaviour<SoundsStorage>.Instance.HyperwaveScannerScan, false, 0f);
				entryLocationCaptionDelay = 3.5f;
			}
			// The HUD is not shown while the shuttle arrival screen is up or once the player is
			// dead.
			if (!UI.IsShowing<ShuttleArrivalScreen>() && Creatures.Player.CreatureData.Health.Alive)
			{
				UI.Chain<DungeonHudScreen>().Show().Invoke(delegate(DungeonHudScreen v)
				{
					v.ShowEntryLocationCaption(entryLocationCaptionDelay);
				});
			}
			// Hands the first turn to the player before any scenario runs.
			_state.Get<TurnController>().ForceTurn(Creatures.Player);
			// SubscribeToEvents hooks ConditionsPassed only while the conditions are still unmet,
			// so a raid loaded with them already met gets the same reaction here.
			if (RaidMetadata.WinCondition.WinConditionsPassed)
			{
				OnWinConditionsPassed();
			}
			foreach (BaseScenario baseScenario in _state.Get<Scenarios>().Values)
			{
				baseScenario.Run();
			}
			// The location event applies only on first load. A MobSpawnEventRecord with a nonzero
			// QmorphosLevel raises the Qmorphos value by that level. The narrative screen text
			// comes from the key "ui.dialog.event_" plus the event id.
			if (IsFirstLoad && !string.IsNullOrEmpty(locationMetadata.EventId))
			{
				if (Data.Events.TryGet<MobSpawnEventRecord>(locationMetadata.EventId, out var record) && record.QmorphosLevel != 0)
				{
					_state.Get<QmorphosController>().QmorphosValue += record.QmorphosLevel;
				}
				IngameEventRecord eventRecord = Data.Events.GetRecord(locationMetadata.EventId, true);
				UI.Chain<NarrativeTextScreen>().Invoke(delegate(NarrativeTextScreen v)
				{
					v.Configure(Data.Portraits.GetRecord(eventRecord.PortraitId, true).ContentDescriptor as PortraitDescriptor, eventRecord.DialogCaptionTag, Localization.Get("ui.dialog.event_" + locationMetadata.EventId));
				}).Show(false);
			}
			UserModSystem.InvokeHook(_state, ModHookType.DungeonStarted);
			// _initialized is set only after the fade finishes, so no turns or input run during
			// the fade.
			yield return UI.Fade.ProcessFadeOut(1f);
			_initialized = true;
		}

		/// <summary>
		/// Registers fresh service instances and the scene's serialized components in the state.
		/// ReleaseComponents has a matching Remove for each type registered here, so a type added
		/// here needs a Remove added there too.
		/// </summary>
		public void ResolveDependencies()
		{
			_state.Resolve(new Entities());
			_state.Resolve(new Scenarios());
			_state.Resolve(new Visibilities());
			_state.Resolve(new MapGrid());
			_state.Resolve(new MapMetadata());
			_state.Resolve(new LocationMetadata());
			_state.Resolve(new Creatures());
			_state.Resolve(new MapEntities());
			_state.Resolve(new MapObstacles());
			_state.Resolve(new ItemsOnFloor());
			_state.Resolve(new PlayerCommandQueue());
			_state.Resolve(new TurnController());
			_state.Resolve(new TurnMetadata());
			_state.Resolve(new DungeonGeneratedDebugData());
			_state.Resolve(_fireKeeper);
			_state.Resolve(_camera);
			_state.Resolve(_environmentManager);
			_state.Resolve(new AiVisionCalculator());
			_state.Resolve(_fogOfWar);
			_state.Resolve(_mapRenderer);
			_state.Resolve(new ToxicController());
			_state.Resolve(_gibsController);
			_state.Resolve(new FireController());
			_state.Resolve(new FireDrawer());
			_state.Resolve(new QmorphosController());
			_state.Resolve(_selectTargetView);
			_state.Resolve(new HazardController());
			_state.Resolve(new Pathfinder());
			_state.Resolve(new MapController());
			_state.Resolve(new TurnDebugLogger());
			Creatures = _state.Get<Creatures>();
			MapObstacles = _state.Get<MapObstacles>();
			ItemsOnFloor = _state.Get<ItemsOnFloor>();
		}

		public T Get<T>() where T : class
		{
			return _state.Get<T>();
		}

		/// <summary>
		/// With editorExit false this is FinishReached with an empty destination. FinishGame then
		/// treats it as the end of the whole raid, deletes the dungeon saves and shows the
		/// raid-finished screen unless the scenario hides it.
		/// </summary>
		public void ForceFinishRaid(bool editorExit = false)
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = (editorExit ? GameFinishedReason.EditorExit : GameFinishedReason.FinishReached),
				DeathReason = HealthInfo.DeathReason.None,
				To = new LocationAddress(string.Empty, 0),
				TransitionType = TransitionType.None
			};
			FinishGame(dungeonFinishedData);
		}

		/// <summary>
		/// FinishGame clears the monster transfer for this reason and raises OnFinished at once,
		/// without saving.
		/// </summary>
		public void ForceRegenerateDungeon()
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.RegenerateDungeon,
				DeathReason = HealthInfo.DeathReason.None,
				To = new LocationAddress(string.Empty, 0),
				TransitionType = TransitionType.None
			};
			FinishGame(dungeonFinishedData);
		}

		/// <summary>
		/// Bypasses FinishGame: it sets _finished itself, so any later FinishGame call is ignored.
		/// OnFinished is raised only when the death screen's ResumeGame fires.
		/// </summary>
		public void PlayerAlreadyDead(HealthInfo.DeathReason deathReason)
		{
			_finished = true;
			_state.Get<MonsterTransfer>()?.Clear();
			_state.Get<Statistics>().IncreaseStatistic(StatisticType.PlayerDeath, 1);
			UI.HideAll(typeof(DungeonHudScreen));
			UI.Chain<PreDeathBlockScreen>().Show().SetBackgroundColor(Colors.Transparent);
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.PlayerDead,
				DeathReason = deathReason
			};
			UI.Get<DeathInRaidScreen>().ResumeGame += delegate
			{
				this.OnFinished(dungeonFinishedData);
			};
			UI.Chain<DeathInRaidScreen>().HideAll().Show();
		}

		/// <summary>
		/// In FinishGame, GameOver adds a player death entry to the combat log and raises
		/// OnFinished immediately.
		/// </summary>
		public void ForceGameOver()
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.GameOver,
				DeathReason = HealthInfo.DeathReason.None,
				To = new LocationAddress(string.Empty, 0),
				TransitionType = TransitionType.None
			};
			FinishGame(dungeonFinishedData);
		}

		/// <summary>
		/// False while there is no player. Otherwise true only when the player's view and every
		/// monster's view have loaded and are not refreshing items, and every obstacle that has a
		/// corpse storage has loaded it. Each loop stops at the first failure.
		/// </summary>
		public bool IsAllAssetsLoaded()
		{
			Creatures creatures = _state.Get<Creatures>();
			if (creatures.Player == null)
			{
				return false;
			}
			bool flag = creatures.Player == null || (creatures.Player.Creature3dView.IsAssetsLoaded && !creatures.Player.Creature3dView.RefreshItemsInProcess);
			foreach (Creature monster in creatures.Monsters)
			{
				if (!monster.Creature3dView.IsAssetsLoaded || monster.Creature3dView.RefreshItemsInProcess)
				{
					flag = false;
					break;
				}
			}
			foreach (MapObstacle obstacle in MapObstacles.Obstacles)
			{
				if (!(obstacle.CorpseStorage == null) && !obstacle.CorpseStorage.IsAssetsLoaded)
				{
					flag = false;
					break;
				}
			}
			return flag;
		}

		/// <summary>
		/// Destroying the object triggers OnDestroy, which hides tooltips and fires the
		/// DungeonFinished mod hook.
		/// </summary>
		public void Kill()
		{
			Destroy(gameObject);
		}

		public void ReleaseComponents()
		{
			// Must come first: UnsubscribeFromEvents looks up TurnController, Scenarios and
			// Creatures through the state, and the Remove calls below take those away.
			UnsubscribeFromEvents();
			ItemOnFloorSystem.Release(_state.Get<ItemsOnFloor>());
			MapObstacleSystem.Release(_state.Get<MapObstacles>());
			CreatureSystem.Release(_state.Get<Creatures>());
			MapEntitiesSystem.Release(_state.Get<MapEntities>());
			_state.Get<FogOfWar>().Release();
			_state.Get<GibsController>().Release();
			_state.Get<Scenarios>().Release();
			// Entities, like the systems above, are released before their registrations are
			// removed, while they can still be found in the state.
			_state.Get<Entities>().Release();
			_state.Remove<Entities>();
			_state.Remove<Scenarios>();
			_state.Remove<MapGrid>();
			_state.Remove<MapRenderer>();
			_state.Remove<MapController>();
			_state.Remove<MapMetadata>();
			_state.Remove<LocationMetadata>();
			_state.Remove<MapObstacles>();
			_state.Remove<Visibilities>();
			_state.Remove<MapEntities>();
			_state.Remove<FogOfWar>();
			_state.Remove<GameCamera>();
			_state.Remove<ItemsOnFloor>();
			_state.Remove<Creatures>();
			_state.Remove<DungeonGeneratedDebugData>();
			_state.Remove<SelectTargetView>();
			_state.Remove<FireController>();
			_state.Remove<FireDrawer>();
			_state.Remove<ToxicController>();
			_state.Remove<HazardController>();
			_state.Remove<TurnController>();
			_state.Remove<QmorphosController>();
			_state.Remove<GibsController>();
			_state.Remove<TurnMetadata>();
			_state.Remove<BaseDungeonScenario>();
			_state.Remove<FireKeeper>();
			_state.Remove<EnvironmentManager>();
			_state.Remove<PlayerCommandQueue>();
			_state.Remove<AiVisionCalculator>();
			_state.Remove<TurnDebugLogger>();
			_state.Remove<Pathfinder>();
			// Removes this instance last, so a later dungeon can register its own.
			_state.Remove(this);
		}

		private void FinishGame(DungeonFinishedData dungeonFinishedData)
		{
			// Only the first finish request counts. Handlers that fire after it, such as a death
			// right after reaching an exit, are ignored.
			if (_finished)
			{
				return;
			}
			MonsterTransfer monsterTransfer = _state.Get<MonsterTransfer>();
			UI.HideAll(typeof(ShuttleArrivalScreen));
			GameCamera.SetCameraMode(CameraMode.GameFinished);
			// Set before the switch, so a FinishGame call made from an OnFinished subscriber or
			// screen handler below also returns early.
			_finished = true;
			SaveManager saveManager = _state.Get<SaveManager>();
			RaidMetadata raidMetadata = _state.Get<RaidMetadata>();
			switch (dungeonFinishedData.Reason)
			{
			case GameFinishedReason.ExitToMainMenu:
				saveManager.SaveGame(true, false, false);
				OnFinished(dungeonFinishedData);
				break;
			case GameFinishedReason.EditorExit:
				monsterTransfer?.Clear();
				OnFinished(dungeonFinishedData);
				break;
			case GameFinishedReason.RegenerateDungeon:
				monsterTransfer?.Clear();
				OnFinished(dungeonFinishedData);
				break;
			case GameFinishedReason.LeaveStation:
				monsterTransfer?.Clear();
				Creatures.Player.ForceFinishReload();
				saveManager.RemoveAllDungeonSaves(_state.Get<SavedGameMetadata>().Slot);
				OnFinished(dungeonFinishedData);
				break;
			case GameFinishedReason.FinishReached:
				Creatures.Player.ForceFinishReload();
				// A non-empty destination means moving to another location. Transferable monsters
				// near the player are taken into the transfer before the save is written.
				if (!string.IsNullOrEmpty(dungeonFinishedData.To.LocationUniqueId))
				{
					TakeTransferableMonsters(Creatures, monsterTransfer, _state.Get<MapGrid>());
				}
				saveManager.SaveGame(false, false, false);
				// An empty destination ends the whole raid. The player's death reason becomes
				// VictoryDeath if they are dead, otherwise None. OnFinished is raised at once only
				// when a scenario exists and hides the finished screen; with no scenario, the
				// RaidFinishedScreen is shown.
				if (string.IsNullOrEmpty(dungeonFinishedData.To.LocationUniqueId))
				{
					monsterTransfer?.Clear();
					saveManager.RemoveAllDungeonSaves(_state.Get<SavedGameMetadata>().Slot);
					saveManager.RemoveAutoSaves(_state.Get<SavedGameMetadata>().Slot);
					BaseDungeonScenario baseDungeonScenario = Scenarios.First<BaseDungeonScenario>();
					bool alive = Creatures.Player.CreatureData.Health.Alive;
					HealthInfo.DeathReason deathReason = (alive ? HealthInfo.DeathReason.None : HealthInfo.DeathReason.VictoryDeath);
					if (baseDungeonScenario != null && !baseDungeonScenario.ShowGameFinishedScreen)
					{
						dungeonFinishedData.DeathReason = deathReason;
						dungeonFinishedData.Reason = GameFinishedReason.MissionFinished;
						OnFinished(dungeonFinishedData);
					}
					else
					{
						UI.Get<RaidFinishedScreen>().ResumeGame += delegate
						{
							dungeonFinishedData.DeathReason = deathReason;
							dungeonFinishedData.Reason = GameFinishedReason.MissionFinished;
							OnFinished(dungeonFinishedData);
						};
						UI.Chain<RaidFinishedScreen>().HideAll().Show();
					}
				}
				else
				{
					// Moving on to the next location is reported with MoveNextLocation instead of
					// FinishReached.
					dungeonFinishedData.Reason = GameFinishedReason.MoveNextLocation;
					OnFinished(dungeonFinishedData);
				}
				break;
			case GameFinishedReason.GameOver:
				CombatLogSystem.AddPlayerDeathEntry(_state.Get<RaidMetadata>(), _state.Get<CombatLog>(), _state.Get<Creatures>().Player.Mercenary, dungeonFinishedData.DeathReason);
				OnFinished(dungeonFinishedData);
				break;
			// The death entry is logged, any changed mercenary is cleared and a mutated player is
			// reverted. One of four outcomes follows, and each adds one PlayerDeath statistic.
			case GameFinishedReason.PlayerDead:
				{
					BaseDungeonScenario baseDungeonScenario = Scenarios.First<BaseDungeonScenario>();
					CombatLogSystem.AddPlayerDeathEntry(_state.Get<RaidMetadata>(), _state.Get<CombatLog>(), _state.Get<Creatures>().Player.Mercenary, dungeonFinishedData.DeathReason);
					_state.Get<Mercenaries>().ChangedMercenary = null;
					Player player = _state.Get<Creatures>().Player;
					if (player.MutatedQuasimorph)
					{
						player.MutateBack();
					}
					// A procedural mission counts as won despite the death when its win conditions
					// passed, or when its condition is item-in-inventory and the mission item
					// allows evacuation. For item-in-inventory, only the item check decides, not
					// WinConditionsPassed.
					if (raidMetadata.RaidType == RaidType.ProcMission && ((raidMetadata.WinCondition.WinConditionsPassed && raidMetadata.WinCondition.WinCondition != WinCondition.ItemInInventoryById) || (raidMetadata.WinCondition.WinCondition == WinCondition.ItemInInventoryById && raidMetadata.WinCondition.CanEvacuateByMissionItem(MagnumSpaceship, player.CreatureData.Inventory, out var _, true))))
					{
						monsterTransfer?.Clear();
						saveManager.RemoveAllDungeonSaves(_state.Get<SavedGameMetadata>().Slot);
						saveManager.RemoveAutoSaves(_state.Get<SavedGameMetadata>().Slot);
						_state.Get<Statistics>().IncreaseStatistic(StatisticType.PlayerDeath, 1);
						player.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.VictoryDeath;
						// A player who counts as alive is forced to zero health so the victory
						// death holds.
						if (player.CreatureData.Health.Alive)
						{
							player.CreatureData.Health.ClearDependencies();
							player.CreatureData.Health.Value = 0;
						}
						UI.Get<RaidFinishedScreen>().ResumeGame += delegate
						{
							dungeonFinishedData.DeathReason = HealthInfo.DeathReason.VictoryDeath;
							dungeonFinishedData.Reason = GameFinishedReason.MissionFinished;
							OnFinished(dungeonFinishedData);
						};
						UI.Chain<RaidFinishedScreen>().HideAll().Show();
					}
					else if (baseDungeonScenario != null && baseDungeonScenario.ReloadDungeonAfterDeath)
					{
						_state.Get<Statistics>().IncreaseStatistic(StatisticType.PlayerDeath, 1);
						dungeonFinishedData.Reason = GameFinishedReason.LoadLastSave;
						UI.Get<DeathInRaidScreen>().ResumeGame += delegate
						{
							OnFinished(dungeonFinishedData);
						};
						UI.Chain<DeathInRaidScreen>().HideAll().Show();
					}
					else if (_state.Get<Difficulty>().Preset.Autosave && dungeonFinishedData.DeathReason != HealthInfo.DeathReason.AbortMission)
					{
						_state.Get<Statistics>().IncreaseStatistic(StatisticType.PlayerDeath, 1);
						dungeonFinishedData.Reason = GameFinishedReason.LoadLastSave;
						UI.Get<DeathInRaidScreen>().ResumeGame += delegate
						{
							OnFinished(dungeonFinishedData);
						};
						UI.Chain<DeathInRaidScreen>().HideAll().Show();
					}
					else
					{
						monsterTransfer?.Clear();
						_state.Get<Statistics>().IncreaseStatistic(StatisticType.PlayerDeath, 1);
						UI.Get<DeathInRaidScreen>().ResumeGame += delegate
						{
							OnFinished(dungeonFinishedData);
						};
						UI.Chain<DeathInRaidScreen>().HideAll().Show();
					}
					break;
				}
			}
		}

		/// <summary>
		/// The render pipeline is set globally as soon as this mode awakes, after the singleton
		/// base setup.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			GraphicsSettings.defaultRenderPipeline = _renderPipeline;
		}

		/// <summary>
		/// Tooltips are cleared only if the tooltip factory still exists. The DungeonFinished mod
		/// hook fires after the base cleanup.
		/// </summary>
		protected override void OnDestroy()
		{
			if (SingletonMonoBehaviour<TooltipFactory>.Instance != null)
			{
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideTooltip();
				SingletonMonoBehaviour<TooltipFactory>.Instance.HideSimpleTextTooltip();
				SingletonMonoBehaviour<TooltipFactory>.Instance.ReleaseCurrentMercenary(_state.Get<Mercenaries>()?.MercenaryInRaid);
			}
			base.OnDestroy();
			UserModSystem.InvokeHook(_state, ModHookType.DungeonFinished);
		}

		private void TakeTransferableMonsters(Creatures creatures, MonsterTransfer monsterTransfer, MapGrid mapGrid)
		{
			// The player's cell is the start of a breadth-first search that accepts every cell,
			// with 5 passed as the search limit. Any transferable monster on a visited cell is
			// handed to the transfer.
			int num = 5;
			CellPosition position = creatures.Player.CreatureData.Position;
			IEnumerable<MapCell> enumerable = mapGrid.BreadthFirstSearch(position, (MapCell c) => true, num);
			foreach (MapCell item in enumerable)
			{
				Monster monster = creatures.GetMonster(item.X, item.Y);
				if (monster != null && monster.IsTransferable)
				{
					monsterTransfer.TakeMonster(monster, creatures);
				}
			}
		}

		/// <summary>
		/// Per-frame order: game loop, then turn controller, then UI, hotkeys, queued commands and
		/// finally direct input. Each stage can end the frame early.
		/// </summary>
		private void Update()
		{
			if (!_initialized)
			{
				return;
			}
			// After the raid finishes, only the UI keeps processing, so death and results screens
			// still respond.
			if (_finished)
			{
				SingletonMonoBehaviour<UI>.Instance.Process(out var _);
				return;
			}
			Player player = Creatures.Player;
			// A dead player who is not a mutated quasimorph stops the game loop. Only fire visuals
			// keep animating.
			if (player.CreatureData.Health.Dead && !player.MutatedQuasimorph)
			{
				_state.Get<FireDrawer>().Update(Time.deltaTime);
				return;
			}
			UserModSystem.InvokeHook(_state, ModHookType.DungeonUpdateBeforeGameLoop);
			_state.Get<GameLoop>().Tick_Dungeon();
			UserModSystem.InvokeHook(_state, ModHookType.DungeonUpdateAfterGameLoop);
			_state.Get<FireDrawer>().Update(Time.deltaTime);
			TurnMetadata turnMetadata = _state.Get<TurnMetadata>();
			// While turns are paused, neither the turn controller nor player input runs.
			if (TurnSystem.IsPaused(turnMetadata))
			{
				return;
			}
			TurnController turnController = _state.Get<TurnController>();
			turnController.Tick();
			// When UI.IsAnyShowing reports true for the HUD type argument, input goes to general
			// UI processing and the map gets none this frame.
			if (UI.IsAnyShowing(typeof(DungeonHudScreen)))
			{
				SingletonMonoBehaviour<UI>.Instance.Process(out var _);
				return;
			}
			// The HUD gets the next chance at input; if it consumed the input, hotkeys and map
			// input are skipped.
			if (UI.IsShowing<DungeonHudScreen>())
			{
				UI.Get<DungeonHudScreen>().Process(out var processed);
				if (processed)
				{
					return;
				}
			}
			UI.Navigation.Diselect();
			UI.Navigation.ExecuteHotkey(out var executed);
			if (executed)
			{
				return;
			}
			PlayerCommandQueue playerCommandQueue = _state.Get<PlayerCommandQueue>();
			// Any key pressed while the player is walking to a target position clears the command
			// queue, which interrupts a multi-step move.
			if (UnityEngine.Input.anyKeyDown && player.CreatureData.Health.Alive && player.Creature3dView.MoveToPosInProgress)
			{
				playerCommandQueue.Clear();
			}
			else if (TurnSystem.CanProcessPlayerTurn(turnController, turnMetadata, Creatures))
			{
				// After an action has been processed, without free inventory use, this frame only
				// resets the player's processing flag.
				if (!player.FreeInventoryUse && player.AnyActionProcessedFlag)
				{
					player.IsProcessing = false;
				}
				else if (!playerCommandQueue.Empty)
				{
					PlayerInteractionSystem.ProcessCmd(_state.Get<Scenarios>(), _state.Get<MapGrid>(), _state.Get<MapMetadata>(), _state.Get<MapRenderer>(), _state.Get<MapController>(), Creatures, ItemsOnFloor, MapObstacles, _state.Get<MapEntities>(), playerCommandQueue, turnMetadata, _state.Get<RaidMetadata>(), _state.Get<CombatLog>(), playerCommandQueue.Pop(), _state.Get<FireController>(), _state.Get<Visibilities>(), out var executeSuccessful);
					if (executeSuccessful)
					{
						playerCommandQueue.Clear();
					}
				}
				else
				{
					// With nothing queued, fresh player input is read and may fill the queue.
					PlayerInteractionSystem.ProcessInput(_state.Get<MapGrid>(), _state.Get<MapMetadata>(), _state.Get<MapRenderer>(), _state.Get<MapController>(), _state.Get<HazardController>(), MapObstacles, _state.Get<MapEntities>(), Creatures, ItemsOnFloor, GameCamera, playerCommandQueue, turnMetadata, _state.Get<RaidMetadata>(), Scenarios, _state.Get<CombatLog>(), _state.Get<FireController>(), _state.Get<Visibilities>(), _state.Get<Pathfinder>());
				}
			}
		}

		private void SubscribeToEvents()
		{
			foreach (BaseScenario baseScenario in _state.Get<Scenarios>().Values)
			{
				// Null scenario entries are skipped; only BaseDungeonScenario instances raise the
				// finish and fail events.
				if (!(baseScenario == null))
				{
					if (baseScenario is BaseDungeonScenario baseDungeonScenario)
					{
						baseDungeonScenario.FinishRaid += ScenarioOnFinishRaid;
						baseDungeonScenario.LocationFinishRaid += ScenarioOnLocationFinishRaid;
						baseDungeonScenario.FailRaid += ScenarioOnFailRaid;
					}
				}
			}
			UI.Get<ManageRaidScreen>().AbortMission += ManageRaidScreenOnAbortMission;
			UI.Get<ShuttleWindow>().SpaceshipUsed += SpaceshipIntConOnSpaceshipUsed;
			UI.Get<EscScreen>().ExitToMainMenu += EscScreenOnExitToMainMenu;
			UI.Get<EscScreen>().AbortMission += EscScreenOnAbortMission;
			// The wave-spawner handler is attached only for Defense missions;
			// UnsubscribeFromEvents removes it regardless.
			if (RaidMetadata.WinCondition.WinCondition == WinCondition.Defense)
			{
				_state.Get<TurnController>().OnTurnChanged += DefenseOnTurnChanged;
			}
			_state.Get<TurnController>().OnTurnChanged += OnTurnChanged;
			_state.Get<TurnController>().OnActionPointsProcessed += OnActionPointProcessed;
			// Already-passed conditions are handled directly in Run, so this hook is only needed
			// while they are still pending.
			if (!RaidMetadata.WinCondition.WinConditionsPassed)
			{
				RaidMetadata.WinCondition.ConditionsPassed += OnWinConditionsPassed;
			}
			Creatures.Player.PlayerDied += OnPlayerDied;
			// Ladders, elevators, shuttle arrival cutscenes, monoliths and UrparpAwakened on any
			// obstacle all route to MapObstacleOnFinishRaid with their own transition and
			// destination.
			foreach (MapObstacle obstacle in MapObstacles.Obstacles)
			{
				if (obstacle.Ladder != null)
				{
					obstacle.Ladder.FinishRaid += MapObstacleOnFinishRaid;
				}
				if (obstacle.Elevator != null)
				{
					obstacle.Elevator.FinishRaid += MapObstacleOnFinishRaid;
				}
				ShuttleArrivalCutscene cutscene = obstacle.GetComponent<ShuttleArrivalCutscene>();
				if (cutscene != null)
				{
					cutscene.FinishRaid += MapObstacleOnFinishRaid;
				}
				Monolith monolith = obstacle.GetComponent<Monolith>();
				if (monolith != null)
				{
					monolith.FinishRaid += MapObstacleOnFinishRaid;
				}
				UrparpAwakened urparpAwakened = obstacle.GetComponent<UrparpAwakened>();
				if (urparpAwakened != null)
				{
					urparpAwakened.FinishRaid += MapObstacleOnFinishRaid;
				}
			}
		}

		private void UnsubscribeFromEvents()
		{
			// In C#, removing a handler that was never added has no effect, so handlers attached
			// only conditionally are removed here without checks.
			RaidMetadata.WinCondition.ConditionsPassed -= OnWinConditionsPassed;
			if (Creatures.Player != null)
			{
				Creatures.Player.PlayerDied -= OnPlayerDied;
			}
			_state.Get<TurnController>().OnTurnChanged -= DefenseOnTurnChanged;
			_state.Get<TurnController>().OnTurnChanged -= OnTurnChanged;
			_state.Get<TurnController>().OnActionPointsProcessed -= OnActionPointProcessed;
			foreach (BaseScenario baseScenario in _state.Get<Scenarios>().Values)
			{
				if (!(baseScenario == null))
				{
					if (baseScenario is BaseDungeonScenario baseDungeonScenario)
					{
						baseDungeonScenario.FinishRaid -= ScenarioOnFinishRaid;
						baseDungeonScenario.LocationFinishRaid -= ScenarioOnLocationFinishRaid;
						baseDungeonScenario.FailRaid -= ScenarioOnFailRaid;
					}
				}
			}
			// HUD effects are unsubscribed here even though SubscribeToEvents does not subscribe
			// them.
			UI.Get<DungeonHudScreen>().Effects.Unsubscribe();
			UI.Get<ManageRaidScreen>().AbortMission -= ManageRaidScreenOnAbortMission;
			UI.Get<ShuttleWindow>().SpaceshipUsed -= SpaceshipIntConOnSpaceshipUsed;
			UI.Get<EscScreen>().ExitToMainMenu -= EscScreenOnExitToMainMenu;
			UI.Get<EscScreen>().AbortMission -= EscScreenOnAbortMission;
		}

		private void EscScreenOnExitToMainMenu()
		{
			FinishGame(new DungeonFinishedData
			{
				Reason = GameFinishedReason.ExitToMainMenu
			});
		}

		/// <summary>
		/// On a station visit the shuttle ends the raid as LeaveStation. Anywhere else it is
		/// FinishReached with an empty destination, which FinishGame treats as the end of the raid.
		/// </summary>
		private void SpaceshipIntConOnSpaceshipUsed()
		{
			if (RaidMetadata.StationVisit)
			{
				DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
				{
					Reason = GameFinishedReason.LeaveStation,
					DeathReason = HealthInfo.DeathReason.LeaveStation
				};
				FinishGame(dungeonFinishedData);
			}
			else
			{
				DungeonFinishedData dungeonFinishedData2 = new DungeonFinishedData
				{
					Reason = GameFinishedReason.FinishReached,
					DeathReason = HealthInfo.DeathReason.None,
					To = new LocationAddress(string.Empty, 0),
					TransitionType = TransitionType.None
				};
				FinishGame(dungeonFinishedData2);
			}
		}

		private void ManageRaidScreenOnAbortMission()
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.LeaveStation,
				DeathReason = HealthInfo.DeathReason.LeaveStation
			};
			FinishGame(dungeonFinishedData);
		}

		private void EscScreenOnAbortMission(bool isStationLeave)
		{
			// A mission abort counts as a death with reason AbortMission. The player's own death
			// reason is set to match, so later checks see it.
			DungeonFinishedData dungeonFinishedData = (isStationLeave ? new DungeonFinishedData
			{
				Reason = GameFinishedReason.LeaveStation,
				DeathReason = HealthInfo.DeathReason.LeaveStation
			} : new DungeonFinishedData
			{
				Reason = GameFinishedReason.PlayerDead,
				DeathReason = HealthInfo.DeathReason.AbortMission
			});
			if (!isStationLeave)
			{
				Creatures.Player.CreatureData.Health.ReasonOfDeath = HealthInfo.DeathReason.AbortMission;
			}
			// A boss profile (id ending in "_boss") under the PermanentDeath penalty turns the
			// abort into GameOver. Unlike OnPlayerDied, the autosave setting is not checked here.
			if (!isStationLeave && Creatures.Player.Mercenary.ProfileId.EndsWith("_boss") && _state.Get<Difficulty>().Preset.RevivePenalty == RevivePenalty.PermanentDeath)
			{
				dungeonFinishedData.Reason = GameFinishedReason.GameOver;
			}
			FinishGame(dungeonFinishedData);
		}

		private void OnTurnChanged(ITurnable obj)
		{
			// Equivalent to obj equal to the FireController. The turn counter and scenario turn
			// callbacks advance only when the turn passes to the fire controller, not on every
			// creature's turn.
			if (!(obj != _state.Get<FireController>()))
			{
				Scenarios scenarios = _state.Get<Scenarios>();
				_state.Get<RaidMetadata>().TurnNumber++;
				foreach (BaseScenario baseScenario in scenarios.Values)
				{
					if (baseScenario is BaseDungeonScenario baseDungeonScenario)
					{
						baseDungeonScenario.ProcessOnTurnChanged();
					}
				}
			}
		}

		private void OnActionPointProcessed(ITurnable obj)
		{
			foreach (BaseScenario baseScenario in _state.Get<Scenarios>().Values)
			{
				if (baseScenario is BaseDungeonScenario baseDungeonScenario)
				{
					baseDungeonScenario.ProcessOnActionPointProcessed();
				}
			}
		}

		private void DefenseOnTurnChanged(ITurnable obj)
		{
			if (!(obj != _state.Get<FireController>()))
			{
				// The spawner is looked up on each fire-controller turn; with no spawner obstacle
				// on the map, nothing happens.
				MissionDefenseWavesSpawner missionDefenseWavesSpawner = MapObstacles.Get<MissionDefenseWavesSpawner>()?.GetComponent<MissionDefenseWavesSpawner>();
				if (missionDefenseWavesSpawner != null)
				{
					missionDefenseWavesSpawner.ProcessTick();
				}
			}
		}

		private void OnWinConditionsPassed()
		{
			// Reaching the win conditions only plays the HUD communications animation here;
			// finishing still needs one of the finish events.
			UI.Get<DungeonHudScreen>().PlayCommunicationsAnimation();
		}

		private void OnPlayerDied()
		{
			if (!IsFailByDeathAllowed)
			{
				return;
			}
			DifficultyPreset preset = _state.Get<Difficulty>().Preset;
			SaveManager saveManager = _state.Get<SaveManager>();
			BaseDungeonScenario baseDungeonScenario = _state.Get<Scenarios>().First<BaseDungeonScenario>();
			// Without autosave, and unless a scenario will reload the dungeon, the game is saved
			// right at death.
			if (!preset.Autosave && (baseDungeonScenario == null || !baseDungeonScenario.ReloadDungeonAfterDeath))
			{
				saveManager.SaveGame(false, false, false);
			}
			// Example: a "_boss" profile under PermanentDeath with autosave off becomes GameOver.
			// With autosave on it stays PlayerDead, and FinishGame then offers LoadLastSave unless
			// the death reason is AbortMission.
			bool flag = Creatures.Player.Mercenary.ProfileId.EndsWith("_boss") && preset.RevivePenalty == RevivePenalty.PermanentDeath && !preset.Autosave;
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = (flag ? GameFinishedReason.GameOver : GameFinishedReason.PlayerDead),
				DeathReason = Creatures.Player.CreatureData.Health.ReasonOfDeath
			};
			FinishGame(dungeonFinishedData);
		}

		private void ScenarioOnFinishRaid()
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.FinishReached,
				DeathReason = HealthInfo.DeathReason.None,
				To = new LocationAddress(string.Empty, 0),
				TransitionType = TransitionType.None
			};
			FinishGame(dungeonFinishedData);
		}

		/// <summary>
		/// Routes a scenario's location exit through the FinishReached path. A non-empty
		/// destination then becomes MoveNextLocation.
		/// </summary>
		private void ScenarioOnLocationFinishRaid(TransitionType transitionType, LocationAddress to)
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.FinishReached,
				DeathReason = HealthInfo.DeathReason.None,
				To = to,
				TransitionType = transitionType
			};
			FinishGame(dungeonFinishedData);
		}

		/// <summary>
		/// A scenario failure is handled like a player death with the scenario's reason, going
		/// through the same four outcomes.
		/// </summary>
		private void ScenarioOnFailRaid(HealthInfo.DeathReason deathReason)
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.PlayerDead,
				DeathReason = deathReason,
				To = new LocationAddress(string.Empty, 0),
				TransitionType = TransitionType.None
			};
			FinishGame(dungeonFinishedData);
		}

		private void MapObstacleOnFinishRaid(TransitionType arg1, LocationAddress arg2)
		{
			DungeonFinishedData dungeonFinishedData = new DungeonFinishedData
			{
				Reason = GameFinishedReason.FinishReached,
				DeathReason = HealthInfo.DeathReason.None,
				To = arg2,
				TransitionType = arg1
			};
			FinishGame(dungeonFinishedData);
		}
	}
}
