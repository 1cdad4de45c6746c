/*
 * Runs the level editor scene. It builds a private State container of editor services, map data
 * and UI panels, and wires their events to handlers here. Each frame it turns mouse and keyboard
 * input into brush strokes on the current preset's grid and metadata, then refreshes the tilemap
 * renderer. It can also start a playable dungeon from the open preset, or a test generation from a
 * world plan. While that game runs, `_dungeonGameMode` is non-null and editing input is ignored.
 * Editor views are released before a game starts, and rebuilt or the screens restored when it
 * finishes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;
using EngUI = MELLAFEN.UI;
using static MELLAFEN.PresetLoader;

namespace MELLAFEN
{
	/// <summary>
	/// Singleton editor controller. Its public accessors expose the services that `Initialize`
	/// registers in `_gameEditorState`, so other editor code can reach them through the singleton.
	/// </summary>
	public class GameEditorApplication : SingletonMonoBehaviour<GameEditorApplication>
	{
		//UI

		[SerializeField]
		private GameEditorUI _gameEditorUI;

		//Map

		[SerializeField]
		private GameEditorMapRenderer _mapRenderer;

		/// <summary>
		/// Cursor that follows the mouse over the map; `Update` tells it whether the active brush
		/// can paint the hovered cell, and brush-mode changes switch its fence mode.
		/// </summary>
		[SerializeField]
		private BrushCursor _brushCursor;

		[SerializeField]
		private PresetScreenshotMaker _presetScreenshotMaker;

		[SerializeField]
		private FreeViewCameraMover _freeViewCameraMover;

		/// <summary>
		/// Editor-only objects that `LaunchGameInEditor` deactivates while a game runs and that the
		/// finish handlers reactivate.
		/// </summary>
		[SerializeField]
		private List<GameObject> _elemsToHideDuringGame;

		/// <summary>
		/// Background grid whose size is kept equal to the renderer's grid size after every stroke
		/// and every content refresh.
		/// </summary>
		[SerializeField]
		private SpriteRenderer _emptyTilesGrid;

		[SerializeField]
		private Light2D _globalLight;

		[SerializeField]
		private EditorViewsFactory _editorViewsFactory;

		//sources
		[SerializeField]
		private DescriptorsCollection[] _worlds;

		//Etc

		[InjectState]
		private readonly State _state;

		/// <summary>
		/// Editor-local container, separate from the injected game-wide `_state`; every accessor
		/// below reads from this one.
		/// </summary>
		private readonly State _gameEditorState = new State();

		/// <summary>
		/// Each accessor returns the instance that `Initialize` registered with `Resolve`, so these
		/// are meant to be read only after that coroutine has run past its registration block.
		/// </summary>
		public CurrentPreset CurrentPreset => this._gameEditorState.Get<CurrentPreset>();
		public PresetManager PresetManager => this._gameEditorState.Get<PresetManager>();
		public PresetLoader PresetLoader => this._gameEditorState.Get<PresetLoader>();
		public Brushes Brushes => this._gameEditorState.Get<Brushes>();
		public MapGrid MapGrid => this._gameEditorState.Get<MapGrid>();
		public MapMetadata MapMetadata => this._gameEditorState.Get<MapMetadata>();
		public MapRenderer MapRenderer => this._gameEditorState.Get<MapRenderer>();
		public EditorCreatures Creatures => this._gameEditorState.Get<EditorCreatures>();
		public EditorItemsOnFloor ItemsOnFloor => this._gameEditorState.Get<EditorItemsOnFloor>();
		public EditorObstacles MapObstacles => this._gameEditorState.Get<EditorObstacles>();

		public SelectedMapObstacleController SelectedMapObstacle => this._gameEditorState.Get<SelectedMapObstacleController>();
		
		/// <summary>
		/// Set by `LaunchGameInEditor` and cleared in the finish handlers. While it is non-null,
		/// `Update` skips all editing and `LateUpdate` handles the console key.
		/// </summary>
		private DungeonGameMode _dungeonGameMode;

		#region Initialization

		/// <summary>
		/// Initialization is a coroutine, so the fade and the frame wait can happen before any
		/// services are built.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			StartCoroutine(Initialize());
		}

		/// <summary>
		/// Shows a black fade and waits for the end of the first frame before building anything.
		/// The editor services are then registered in `_gameEditorState`, and the UI,
		/// preset-manager and selection events are wired to the handlers in this class. Presets are
		/// loaded before the brushes and screens are initialized, and the start screen is shown
		/// last. It finishes by creating the global game components and applying the default
		/// difficulty preset to the game-wide `_state`.
		/// </summary>
		private IEnumerator Initialize()
		{
			UI.Fade.ShowBlackFade();
			yield return new WaitForEndOfFrame();

			UI.Fade.HideBlackFade();

			// The order of registration matters for anything that resolves dependencies from the
			// container. For example, `PresetManager` and the UI panels come after the map data,
			// brushes and renderer they may need.
			this._gameEditorState.Resolve(new Visibilities());
			this._gameEditorState.Resolve(new CurrentPreset());
			this._gameEditorState.Resolve(new PresetLoader());
			this._gameEditorState.Resolve(new MapGrid());
			this._gameEditorState.Resolve(new MapMetadata());
			this._gameEditorState.Resolve(new EditorCreatures());
			this._gameEditorState.Resolve(new EditorItemsOnFloor());
			this._gameEditorState.Resolve(new EditorObstacles());
			this._gameEditorState.Resolve(new Brushes());
			this._gameEditorState.Resolve(this._mapRenderer);
			this._gameEditorState.Resolve(this._editorViewsFactory);
			this._gameEditorState.Resolve(this._presetScreenshotMaker);
			this._gameEditorState.Resolve(this._freeViewCameraMover);
			this._gameEditorState.Resolve(new SelectedMapObstacleController());
			this._gameEditorState.Resolve(new PresetManager());
			this._gameEditorState.Resolve(this._brushCursor);
			this._gameEditorState.Resolve(this._gameEditorUI.ToolsPanel);
			this._gameEditorState.Resolve(this._gameEditorUI.MapObjectInspectorPanel);
			this._gameEditorState.Resolve(this._gameEditorUI.CreatePresetWindow);
			this._gameEditorState.Resolve(this._gameEditorUI.DuplicatePresetWindow);
			this._gameEditorState.Resolve(this._gameEditorUI.MapPresetEditorScreen);
			this._gameEditorState.Resolve(this._gameEditorUI.MapPlanEditorScreen);
			this._gameEditorState.Resolve(this._gameEditorUI.PresetsGridScreen);
			// Event subscriptions come after every `Resolve`, because the accessors used here
			// (`PresetManager`, `SelectedMapObstacle`) read from the container.
			this._gameEditorUI.MapPlanEditorScreen.RunGameTestGeneration += MapPlanEditorScreenOnRunGameTestGeneration;
			this._gameEditorUI.GameControlPanel.StartGame += GameControlPanelOnStartGame;
			this._gameEditorUI.GameControlPanel.StopGame += GameControlPanelOnStopGame;
			this._gameEditorUI.ToolsPanel.OnBrushModeChanged += ToolsPanelOnOnBrushModeChanged;

			PresetManager.RefreshMapContent += RefreshMapContent;
			PresetManager.ReleaseMapContent += ReleaseMapContent;

			this.SelectedMapObstacle.OnRemoveFromMapObject += SelectedMapObstacleControllerOnOnRemoveFromMapObstacle;
			this.SelectedMapObstacle.OnPositionChanged += SelectedMapObstacleControllerOnPositionChanged;
			this.SelectedMapObstacle.OnSelected += SelectedMapObstacleControllerOnSelected;
			this.SelectedMapObstacle.OnDiselected += SelectedMapObstacleControllerOnDiselected;


			// Presets must be loaded before brushes and screens initialize, since those may list
			// or read loaded presets.
			this.PresetLoader.LoadAllPresets();
			this.Brushes.Initialize();

			this._gameEditorUI.MapPresetEditorScreen.Initialize();
			this._gameEditorUI.MapPlanEditorScreen.Initialize();
			this._gameEditorUI.ToolsPanel.Initialize();
			this._gameEditorUI.GameEditorStartScreen.Show();
			
			_state.Get<ComponentsLayout>().CreateGlobalComponents(true);
			_state.Get<Difficulty>().Preset = Data.DifficultyPresets[Data.Global.DefaultDifficulty];
		}

		/// <summary>
		/// Maintenance pass over every loaded preset. It drops item entries whose id has no record
		/// in `Data.Items`, recomputes the generation joints, and trims map content lying outside
		/// the grid's max width and height. It then saves the preset back under its own preset
		/// type.
		/// </summary>
		private void ForceResaveAllPresets()
		{
			var presets = this.PresetLoader.LoadedPresets;
			foreach (var preset in presets)
			{
				// Walks backwards so `RemoveAt` never shifts an unvisited entry. With Items [a,
				// bad, c], index 2 keeps c, index 1 removes bad, and index 0 keeps a.
				for ( var i = preset.mapMetadata.Items.Count - 1; i >= 0; i--)
				{
					var itemMetadata = preset.mapMetadata.Items[i];
					if (Data.Items.GetRecord(itemMetadata.Id) == null)
					{
						Debug.LogError($"Found invalid item {itemMetadata.Id}! Remove it from preset {preset.binaryId}.");
						preset.mapMetadata.Items.RemoveAt(i);
					}
				}

				preset.genMetadata.CalculateValidJoints();
				preset.mapMetadata.RemoveContentOutsideMap(preset.MapGrid.MaxWidth, preset.MapGrid.MaxHeight);
				PresetLoader.SavePreset(preset, preset.presetType);
			}
			
			Debug.LogError("All presets resaved!");
		}
		
		/// <summary>
		/// Maintenance pass over the plan files in `Assets/Resources/Plans`. It skips `.meta` files
		/// and derives each plan id from the file name. Plans that `IsUsedPlan` rejects are deleted
		/// together with their `.meta`; the others are loaded and saved again.
		/// </summary>
		private void ForceResaveAllGenPlansAndRemoveUnused()
		{
			var gameFiles = Directory.GetFiles("Assets/Resources/Plans");
			foreach(var file in gameFiles)
			{
				if (!file.Contains(".meta"))
				{
					// The id is the path with the directory prefix, exactly as written here, and
					// the `.bytes` extension stripped. For example,
					// `Assets/Resources/Plans\cave_01.bytes` becomes `cave_01`.
					var planId = file.Replace("Assets/Resources/Plans\\", string.Empty);
					planId = planId.Replace(".bytes", "");

					var isUsedPlan = IsUsedPlan(planId);

					if (!isUsedPlan)
					{
						Debug.LogError("Deleted unused plan " + planId);
						File.Delete("Assets/Resources/Plans/" + planId + ".bytes");
						File.Delete("Assets/Resources/Plans/" + planId + ".bytes.meta");
					}
					else
					{
						DungeonGenerationPlanLoader.LoadPlan(out var plan, planId, true);
						DungeonGenerationPlanLoader.SavePlan(plan, planId);
					}
				}
			}

			Debug.LogError("All plans resaved!");
		}

		private bool IsUsedPlan(string planId)
		{
			foreach (var descriptorsCollection in _worlds)
			{
				foreach (UnityEngine.Object descriptor in descriptorsCollection.Descriptors)
				{
				}
			}
			
			return false;
		}

		#endregion

		#region Sandbox launch

		/// <summary>
		/// Handler for the control panel's StartGame event; the launch runs as a coroutine so it
		/// can wait a frame after saving.
		/// </summary>
		private void GameControlPanelOnStartGame()
		{
			StartCoroutine(LaunchEditorSandbox());
		}

		/// <summary>
		/// Saves the open preset first, so the dungeon loaded by `binaryId` matches what is on
		/// screen, then waits to the end of the frame. It then builds a one-location world. The
		/// `InputMapData` forces loading that specific preset into the location, identified by its
		/// `UniqueInternalID`. The raid type is `ProcMission`, and `ProcessGameFinished` runs when
		/// the game ends.
		/// </summary>
		private IEnumerator LaunchEditorSandbox()
		{
			this.PresetManager.SavePreset(PresetType.None);
			yield return new WaitForEndOfFrame();
			var inputMapData = new InputMapData
			{
				forceLoadSpecificPreset = true,
				specificPresetBinaryId = this.CurrentPreset.Preset.binaryId
			};
			
			var gameWorldStructure = new GameWorldStructure();
			var location = new GameLocation();
			location.CustomID = "editor_location";
			gameWorldStructure.AddLocation(location);
			
			inputMapData.locationId = location.UniqueInternalID;
			
			_state.Get<RaidMetadata>().RaidType = RaidType.ProcMission;
			LaunchGameInEditor(inputMapData, gameWorldStructure, _ => { StartCoroutine(ProcessGameFinished()); });
		}

		/// <summary>
		/// Runs after the sandbox game ends. It resets the control panel and tears down the dungeon
		/// mode. After a frame, it re-shows the editor-only objects and reopens the current preset,
		/// because `LaunchGameInEditor` released the editor views before the game started.
		/// </summary>
		private IEnumerator ProcessGameFinished()
		{
			this._gameEditorUI.GameControlPanel.UpdateView(active: false);
			
			//release old components
			try
			{
				// Releasing and killing can throw if dungeon creation failed. The catch still
				// clears the field, so `Update` resumes editing either way.
				_dungeonGameMode.ReleaseComponents();
				_dungeonGameMode.Kill();
				_dungeonGameMode = null;
			}
			catch (System.Exception)
			{
				_dungeonGameMode = null;
				//ignore
				//it's possible that game failed to be created
			}

			// Waits one frame after killing the game mode before editor objects come back and the
			// preset is reopened.
			yield return new WaitForEndOfFrame();
			
			foreach (var elemToHide in _elemsToHideDuringGame)
			{
				elemToHide.SetActive(true);
			}
			
			this.PresetManager.OpenPreset(this.CurrentPreset.Preset);
		}

		/// <summary>
		/// Starts a generated dungeon from a world plan instead of a single preset.
		/// `forceLoadSpecificPreset` is false, so the location id alone drives generation. The plan
		/// screens are hidden, and the free-view camera is enabled and centred on the bounds of the
		/// renderer's `Layer2` tilemap.
		/// </summary>
		private void MapPlanEditorScreenOnRunGameTestGeneration(string locationId, GameWorldStructure world)
		{
			_gameEditorUI.GameControlPanel.gameObject.SetActive(true);
			var inputMapData = new InputMapData
			{
				locationId = locationId,
				forceLoadSpecificPreset = false,
			};
			
			_state.Get<RaidMetadata>().RaidType = RaidType.EditorTestGeneration;
			// Finish callback: does the same guarded teardown as `ProcessGameFinished`, but
			// restores the plan screens instead of reopening a preset.
			LaunchGameInEditor(inputMapData, world, _ =>
			{
				//release old components
				try
				{
					_dungeonGameMode.ReleaseComponents();
					_dungeonGameMode.Kill();
					_dungeonGameMode = null;
				}
				catch (System.Exception)
				{
					_dungeonGameMode = null;
					//ignore
					//it's possible that game failed to be created
				}


				_gameEditorUI.WorldStructureEditorScreen.gameObject.SetActive(true);
				_gameEditorUI.MapPlanEditorScreen.gameObject.SetActive(true);
				
				_gameEditorUI.GameControlPanel.UpdateView(active: false);

				foreach (var element in _elemsToHideDuringGame)
				{
					element.SetActive(true);
				}
			} );

			_gameEditorUI.WorldStructureEditorScreen.gameObject.SetActive(false);
			_gameEditorUI.MapPlanEditorScreen.gameObject.SetActive(false);
			_freeViewCameraMover.gameObject.SetActive(true);
			_freeViewCameraMover.Centrate(19f, this._state.Get<MapRenderer>().Layer2.GetComponent<TilemapRenderer>().bounds);
			
			// Started after `LaunchGameInEditor`, so `_dungeonGameMode` is already assigned when
			// the coroutine first checks it.
			StartCoroutine(ProcessAfterDungeonStartedForTestGen());
		}
		
		/// <summary>
		/// Turns the game view into an overview of the generated level. It hides the game camera,
		/// waits frame by frame until the dungeon reports `Initialized`, then explores the whole
		/// level and turns fog of war off. It then makes every monster and floor item update its
		/// visibility.
		/// </summary>
		private IEnumerator ProcessAfterDungeonStartedForTestGen()
		{
			_state.Get<GameCamera>().gameObject.SetActive(false);
			while (!_dungeonGameMode.Initialized)
			{
				yield return new WaitForEndOfFrame();
			}
			
			_state.Get<MapController>().ExploreLevelFull(true);
			_state.Get<FogOfWar>().gameObject.SetActive(false);
			foreach (var monster in _state.Get<Creatures>().Monsters)
			{
				// The static debug flag is raised only around each monster's own
				// `UpdateVisibility` call and lowered right after, so it does not stay on for
				// normal gameplay.
				Monster.DebugShowAlwaysMonsters = true;
				(monster as Monster).UpdateVisibility();
				Monster.DebugShowAlwaysMonsters = false;
			}

			VisibilitySystem.UpdateItemsVisibility(_state.Get<ItemsOnFloor>());
		}

		/// <summary>
		/// Shared launcher for both sandbox and test generation. It fades out, switches the control
		/// panel to active, hides the editor-only objects, and destroys the editor's monster, item
		/// and obstacle views. It then prepares a raid for the merc profile and class picked on the
		/// preset screen, creates the dungeon game mode from `inputMapData` and runs it.
		/// `gameFinishedDelegate` is attached to the game mode's `OnFinished` event.
		/// </summary>
		private void LaunchGameInEditor(InputMapData inputMapData, GameWorldStructure world, System.Action<DungeonFinishedData> gameFinishedDelegate)
		{
			UI.Fade.ShowBlackFade();

			this._gameEditorUI.GameControlPanel.UpdateView(active: true);
			
			foreach (var elemToHide in _elemsToHideDuringGame)
			{
				elemToHide.SetActive(false);
			}
			
			ReleaseMapContent();

			var perkFactory = _state.Get<PerkFactory>();

			var raidMetadata = _state.Get<RaidMetadata>();
			var mercenaries = _state.Get<Mercenaries>();
			var mapPresetEditorScreen = this._gameEditorUI.MapPresetEditorScreen;
			var selectedMercProfile = Data.MercenaryProfiles.GetRecord(mapPresetEditorScreen.SelectedMercProfile);
			var selectedMercClass = Data.MercenaryClasses.GetRecord(mapPresetEditorScreen.SelectedMercClass);
			var initialPerks = new List<Perk>();

			raidMetadata.World = world;
			// `CloneMercenariesInRaid` runs before the test merc is added, and any merc already
			// holding the selected profile id is removed. This leaves a single merc for that
			// profile, freshly generated and set to `InRaid`.
			raidMetadata.BramfaturaId = "Venus";
			
			MercenarySystem.CloneMercenariesInRaid(_state.Get<SpaceTime>(), this._state.Get<MagnumProjects>(), mercenaries, _state.Get<Difficulty>(), _state.Get<PerkFactory>());

			var oldMerc = mercenaries.Get(selectedMercProfile.Id);
			if (oldMerc != null)
			{
				mercenaries.Values.Remove(oldMerc);
			}

			var merc = MercenarySystem.GenerateMercenary(selectedMercProfile, selectedMercClass.Id, initialPerks);
			mercenaries.Values.Add(merc);
			merc.State = MercenaryState.InRaid;
			
			//hack: selected merc perks not added!
			var talentPerk = perkFactory.CreatePerk(Data.Perks.GetRecord(selectedMercProfile.TalentPerkId));
			initialPerks.Add(talentPerk);
			
			var rankPerk = perkFactory.CreatePerk(Data.Perks.GetRecord("rank_0"));
			initialPerks.Add(rankPerk);
			
			foreach (var perkId in selectedMercClass.PerkIds)
			{
				var mercPerk = perkFactory.CreatePerk(Data.Perks.GetRecord(perkId));
				initialPerks.Add(mercPerk);
			}

			merc.SetMercClass(selectedMercClass.Id, initialPerks);

			// A fresh `SavedGameMetadata` built with -1 replaces any earlier one in the game-wide
			// state before the dungeon is created.
			_state.Resolve(new SavedGameMetadata(-1));

			_dungeonGameMode = this._state.Get<GameModeFactory>().CreateDungeon(inputMapData, out _);
			StartCoroutine(this._dungeonGameMode.Run());
			this._dungeonGameMode.OnFinished += gameFinishedDelegate;
		}

		/// <summary>
		/// Handler for the panel's StopGame event; any teardown is left to the `OnFinished`
		/// delegate attached in `LaunchGameInEditor`.
		/// </summary>
		private void GameControlPanelOnStopGame()
		{
			this._dungeonGameMode.ForceFinishRaid(true);
		}

		#endregion

		/// <summary>
		/// Per-frame editing input. The early returns skip editing while a game runs, while the
		/// pointer is over UI, and while the preset editor screen is inactive. Object mode lets the
		/// selection controller handle input first. Otherwise, while the left button is held over a
		/// valid, unblocked cell, the active brush paints it, and the renderer is refreshed
		/// afterwards.
		/// </summary>
		private void Update()
		{
			if (this._dungeonGameMode != null)
			{
				return;
			}
			
			if (EventSystem.current.IsPointerOverGameObject())
			{
				return;
			}
			
			if (!this._gameEditorUI.MapPresetEditorScreen.gameObject.activeSelf)
			{
				return;
			}
			
			// Redraws the environment overlay before input is handled, so it shows even on frames
			// with no click.
			if (this._gameEditorUI.ToolsPanel.BrushMode == TileBrushMode.EnvironmentBasic)
			{
				this.DrawEnvironment();
			}

			if (this._gameEditorUI.ToolsPanel.BrushMode == TileBrushMode.Object)
			{
				// Whether something was selected is read before `ProcessUpdate`. A selection held
				// at frame start therefore ends the frame with the camera locked and no painting.
				// A selection made during this call disables the camera, but painting can still
				// run this frame.
				var hasSelection = this.SelectedMapObstacle.Selected != null;
				this.SelectedMapObstacle.ProcessUpdate();

				if (hasSelection)
				{
					this._freeViewCameraMover.enabled = false;
					return;
				}
				else
				{
					this._freeViewCameraMover.enabled = this.SelectedMapObstacle.Selected == null;
				}
			}
			else
			{
				// In every mode other than Object, the selection is dropped each frame and free
				// camera movement is allowed.
				this.SelectedMapObstacle.ResetSelection();
				this._freeViewCameraMover.enabled = true;
			}

			var isBlocked = this.IsBlocked();
			this._brushCursor.Block(isBlocked);

			if (isBlocked || !Input.GetMouseButton(0))
			{
				return;
			}

			// The cursor cell is checked against `MapGrid` before any brush runs; a null cell
			// means the cursor is outside the map, so nothing is drawn.
			var angleCellPos = this._mapRenderer.GetCellUnderCursor();
			var cellPos = new CellPosition(angleCellPos.X, angleCellPos.Y);

			if (this.MapGrid.GetCell(angleCellPos.X, angleCellPos.Y) == null)
			{
				//invalid position
				return;
			}
			
			//Draw
			switch (this._gameEditorUI.ToolsPanel.BrushMode)
			{
				case TileBrushMode.Surface:
				{
					// Holding the button drags the brush across cells each frame. With Left Shift
					// held, the first frame of a click instead fills the whole area returned by
					// `GetSameCellsArea`.
					if (Input.GetKey(KeyCode.LeftShift)
					    && Input.GetMouseButtonDown(0))
					{
						var cells = this.MapGrid.GetSameCellsArea(angleCellPos);

						foreach (var cell in cells)
						{
							this.Brushes.SurfaceBrush.Draw(this.MapGrid, cell);
						}
					}
					else
					{
						this.Brushes.SurfaceBrush.Draw(this.MapGrid, cellPos);
					}
				}
					break;
				case TileBrushMode.CornerWall:
				{
					if (Input.GetKey(KeyCode.LeftShift)
					    && Input.GetMouseButtonDown(0))
					{
						var cells = this.MapGrid.GetSameCellsArea(angleCellPos);

						foreach (var cell in cells)
						{
							this.Brushes.CornerWallBrush.Draw(this.MapGrid, cell, this.Brushes.CornerWallBrush.CurrentTileset);
							// After each corner wall is drawn, neighbouring facade walls are
							// checked so they can adapt to it.
							this.Brushes.CornerWallBrush.CheckNeighbourFacadeWalls(this.MapGrid, cell);
						}
					}
					else
					{
						this.Brushes.CornerWallBrush.Draw(this.MapGrid, cellPos, this.Brushes.CornerWallBrush.CurrentTileset);
						this.Brushes.CornerWallBrush.CheckNeighbourFacadeWalls(this.MapGrid, cellPos);
					}
				}
					break;
				case TileBrushMode.FacadeWall:
				{
					if (Input.GetKey(KeyCode.LeftShift)
					    && Input.GetMouseButtonDown(0))
					{
						var cells = this.MapGrid.GetSameCellsArea(angleCellPos);

						foreach (var cell in cells)
						{
							this.Brushes.FacadeWallBrush.Draw(this.MapGrid, cell);
						}
					}
					else
					{
						this.Brushes.FacadeWallBrush.Draw(this.MapGrid, cellPos);
					}
				}
					break;
				case TileBrushMode.RandomFacadeWall:
				{
					// Several brushes act only on the frame the button goes down, so holding the
					// button does not repeat random walls, spawns, exits, objects or items.
					if (Input.GetMouseButtonDown(0))
					{
						this.Brushes.RandomFacadeWallBrush.Draw(this.MapGrid, cellPos);
					}
				}
					break;
				case TileBrushMode.Blood:
					// Blood paints every frame while the button is held, using the brush's current
					// tileset and tile index and the constant 4 as passed here.
					this.Brushes.BloodBrush.Draw(this.MapGrid, cellPos, this.Brushes.BloodBrush.CurrentTileset, 4, (byte)this.Brushes.BloodBrush.CurrentTileIndex);
					break;
				case TileBrushMode.SysPlayerSpawn:
				{
					if (Input.GetMouseButtonDown(0))
					{
						DrawSystem.DrawSysBrush(this.MapGrid, this.MapMetadata, this._gameEditorUI.ToolsPanel, SysBrushType.Spawn, cellPos);
					}
				}
					break;
				case TileBrushMode.SysLevelExit:
				{
					if (Input.GetMouseButtonDown(0))
					{
						DrawSystem.DrawSysBrush(this.MapGrid, this.MapMetadata, this._gameEditorUI.ToolsPanel, SysBrushType.Exit, cellPos);
					}
				}
					break;
				case TileBrushMode.Erase:
					DrawSystem.DrawClearBrush(this.MapGrid, this.MapRenderer, this.MapMetadata, this.MapObstacles, this.Creatures, this.ItemsOnFloor, cellPos, this._gameEditorUI.ToolsPanel.CurrentClearBrush);
					break;
				case TileBrushMode.Monsters:
					DrawSystem.DrawMonsterBrush(this.MapGrid, this.MapMetadata, this.Creatures, this._gameEditorUI.ToolsPanel.CurrentMonsterId, cellPos, true);
					break;
				case TileBrushMode.Object:
				{
					// Holding Left Control suppresses placement in Object mode. The palette mode
					// string picks light, trigger or obstacle placement.
					if (Input.GetMouseButtonDown(0) && !Input.GetKey(KeyCode.LeftControl))
					{
						if (this._gameEditorUI.ToolsPanel.ObjectPaletteWorkMode.Equals("Lights"))
						{
							DrawSystem.DrawLightBrush(this.MapMetadata, this.MapRenderer, this.MapObstacles, this._gameEditorUI.ToolsPanel.CurrentObjectId, cellPos);
						}
						else if (this._gameEditorUI.ToolsPanel.ObjectPaletteWorkMode.Equals("Triggers"))
						{
							DrawSystem.DrawTriggerBrush(this.MapMetadata, this.MapRenderer, this.MapObstacles, this._gameEditorUI.ToolsPanel.CurrentObjectId, cellPos);
						}
						else
						{
							DrawSystem.DrawObstacleBrush(this.MapMetadata, this.MapRenderer, this.MapObstacles, this._gameEditorUI.ToolsPanel.CurrentObjectId, cellPos);
						}
					}
				}
					break;
				case TileBrushMode.Item:
				{
					if (Input.GetMouseButtonDown(0))
					{
						DrawSystem.DrawItemBrush(this.MapMetadata, this.ItemsOnFloor, this._gameEditorUI.ToolsPanel.CurrentItemId, cellPos, true);
					}
				}
					break;
				case TileBrushMode.EnvironmentBasic:
				{
					// Left Shift paints environment type 0, which the overlay shows red; without
					// Shift it paints 1, which shows green.
					var type = Input.GetKey(KeyCode.LeftShift) ? (byte) 0 : (byte) 1;
					DrawSystem.DrawEnvironmentBrush(this.MapGrid, type, cellPos);
				}
					break;
			}

			// After any stroke, tile indexes are recomputed and the renderer re-initialized. The
			// empty-grid sprite is resized to match, and the environment overlay is redrawn if
			// that mode is active.
			this._mapRenderer.RefreshMapTilesIndexes();
			this._mapRenderer.Initialize();
			this._emptyTilesGrid.size = this._mapRenderer.GridSize;

			if (this._gameEditorUI.ToolsPanel.BrushMode == TileBrushMode.EnvironmentBasic)
			{
				this.DrawEnvironment();
			}
		}

		/// <summary>
		/// The dev console key works only while a game runs and the global console flag is on.
		/// </summary>
		private void LateUpdate()
		{
			if (this._dungeonGameMode != null)
			{
				if (Data.Global.Console)
				{
					if (Input.GetKeyDown(KeyCode.BackQuote))
					{
						UI.Get<DevConsole>().ToggleConsole();
					}
				}
			}
			
		}

		/// <summary>
		/// Reports whether the active brush refuses the hovered cell. Only the surface, wall,
		/// facade, random facade and blood brushes are checked; every other mode counts as
		/// unblocked.
		/// </summary>
		private bool IsBlocked()
		{
			var angleCellPos = this._mapRenderer.GetCellUnderCursor();
			var cellPos = new CellPosition(angleCellPos.X, angleCellPos.Y);
		
			//Draw
			switch (this._gameEditorUI.ToolsPanel.BrushMode)
			{
				case TileBrushMode.Surface:
					return !this.Brushes.SurfaceBrush.CanDraw(this.MapGrid, cellPos);
				case TileBrushMode.CornerWall:
					return !this.Brushes.CornerWallBrush.CanDraw(this.MapGrid, cellPos);
				case TileBrushMode.FacadeWall:
					return !this.Brushes.FacadeWallBrush.CanDraw(this.MapGrid, cellPos);
				case TileBrushMode.Blood:
					return !this.Brushes.BloodBrush.CanDraw(this.MapGrid, cellPos);
				case TileBrushMode.RandomFacadeWall:
					return !this.Brushes.RandomFacadeWallBrush.CanDraw(this.MapGrid, cellPos);
				default:
					return false;
			}
		}

		/// <summary>
		/// Subscribed to `PresetManager.RefreshMapContent`. It resizes the background grid and
		/// destroys existing views so none are duplicated, then rebuilds monster, item, obstacle,
		/// light and trigger views from the current `MapMetadata`.
		/// </summary>
		private void RefreshMapContent()
		{
			this._emptyTilesGrid.size = this._mapRenderer.GridSize;
			this.ReleaseMapContent();
			
			foreach (var monster in this.MapMetadata.Monsters)
			{
				// Monsters and items pass false as the last argument, where the interactive
				// brushes in `Update` pass true, since these entries already exist in the metadata
				// being read.
				DrawSystem.DrawMonsterBrush(this.MapGrid, this.MapMetadata, this.Creatures, monster.Id,
					new CellPosition(monster.Position.X, monster.Position.Y), false);
			}

			foreach (var item in this.MapMetadata.Items)
			{
				DrawSystem.DrawItemBrush(this.MapMetadata, this.ItemsOnFloor, item.Id,
					new CellPosition(item.Position.X, item.Position.Y), false);
			}

			foreach (var obstacle in this.MapMetadata.MapObstacles)
			{
				DrawSystem.DrawObstacleBrush(obstacle, this.MapObstacles);
			}
			
			foreach (var obstacle in this.MapMetadata.MapLights)
			{
				DrawSystem.DrawLightBrush(obstacle, this.MapObstacles);
			}

			foreach (var trigger in this.MapMetadata.MapTriggers)
			{
				DrawSystem.DrawTriggerBrush(trigger, this.MapObstacles);
			}
		}
		
		/// <summary>
		/// Runs when the tools panel changes brush mode. It refreshes the debug layer and turns
		/// fence mode off, then applies mode-specific setup. The selection is reset afterwards
		/// whatever the mode.
		/// </summary>
		private void ToolsPanelOnOnBrushModeChanged(TileBrushMode obj)
		{
			this._mapRenderer.RefreshDebugLayer();
			this._brushCursor.SetFenceMode(false);
			
			switch (obj)
			{
				case TileBrushMode.Object:
					// Object mode defaults to `OnlyObjects`. The palette checks are separate ifs,
					// but their strings differ, so at most one changes the mode. "Fences" keeps
					// `OnlyObjects` and only turns on the cursor's fence mode.
					SelectedMapObstacleController.SelectionMode mode = SelectedMapObstacleController.SelectionMode.OnlyObjects;
					if (this._gameEditorUI.ToolsPanel.ObjectPaletteWorkMode.Equals("Doors"))
					{
						mode = SelectedMapObstacleController.SelectionMode.OnlyDoors;
					}
					if (this._gameEditorUI.ToolsPanel.ObjectPaletteWorkMode.Equals("Lights"))
					{
						mode = SelectedMapObstacleController.SelectionMode.OnlyLights;
					}
					if (this._gameEditorUI.ToolsPanel.ObjectPaletteWorkMode.Equals("Triggers"))
					{
						mode = SelectedMapObstacleController.SelectionMode.OnlyTriggers;
					}

					if (this._gameEditorUI.ToolsPanel.ObjectPaletteWorkMode.Equals("Fences"))
					{
						this._brushCursor.SetFenceMode(true);
					}
					
					this.SelectedMapObstacle.ChangeSelectionMode(mode);
					break;
				case TileBrushMode.EnvironmentBasic:
					this.DrawEnvironment();
					break;
			}
			this.SelectedMapObstacle.ResetSelection();
		}

		/// <summary>
		/// Removes the view first, then the metadata entry. Objects and doors share `RemoveObject`;
		/// lights and triggers have their own lists.
		/// </summary>
		private void SelectedMapObstacleControllerOnOnRemoveFromMapObstacle(int uniqueId, SelectedMapObstacleController.SelectionMode selectionMode)
		{
			var view = this.MapObstacles.Get(uniqueId);
			this.MapObstacles.Remove(view);

			switch (selectionMode)
			{
				case SelectedMapObstacleController.SelectionMode.OnlyObjects:
				case SelectedMapObstacleController.SelectionMode.OnlyDoors:
					this.MapMetadata.RemoveObject(uniqueId);
					break;
				case SelectedMapObstacleController.SelectionMode.OnlyLights:
					this.MapMetadata.RemoveLight(uniqueId);
					break;
				case SelectedMapObstacleController.SelectionMode.OnlyTriggers:
					this.MapMetadata.RemoveTrigger(uniqueId);
					break;
			}
		}
		
		/// <summary>
		/// Moves a selected entry. Its metadata is looked up in the current preset's map metadata
		/// by selection mode, the new cell and offset are written to it, and the view is
		/// repositioned and redrawn to match.
		/// </summary>
		private void SelectedMapObstacleControllerOnPositionChanged(int uniqueId, SelectedMapObstacleController.SelectionMode selectionMode, CellPosition cell, CellPosition offset)
		{
			MapObjectMetadata metadata = null;

			switch (selectionMode)
			{
				case SelectedMapObstacleController.SelectionMode.OnlyObjects:
				case SelectedMapObstacleController.SelectionMode.OnlyDoors:
					metadata = this.CurrentPreset.Preset.mapMetadata.GetObjMetadata(uniqueId);
					break;
				case SelectedMapObstacleController.SelectionMode.OnlyLights:
					metadata = this.CurrentPreset.Preset.mapMetadata.GetLightMetadata(uniqueId);
					break;
				case SelectedMapObstacleController.SelectionMode.OnlyTriggers:
					metadata = this.CurrentPreset.Preset.mapMetadata.GetTriggerMetadata(uniqueId);
					break;
			}
			
			var view = this.MapObstacles.Get(uniqueId);

			metadata.Pos = cell;
			metadata.Offset = offset;

			view.InitializePosition(cell, offset);
			view.RefreshVisual();
		}

		private void SelectedMapObstacleControllerOnDiselected()
		{
			this._gameEditorUI.MapObjectInspectorPanel.Hide();
		}

		private void SelectedMapObstacleControllerOnSelected(int uniqueId)
		{
			var view = this.MapObstacles.Get(uniqueId);
			this._gameEditorUI.MapObjectInspectorPanel.Show(view);
		}

		/// <summary>
		/// Destroys every editor view through the views factory and empties each list. Each list is
		/// cleared only after its loop, so every index is still valid while views are killed.
		/// Called before a game starts and before content is rebuilt.
		/// </summary>
		private void ReleaseMapContent()
		{
			for (int i = 0; i < this.Creatures.Monsters.Count; i++)
			{
				SingletonMonoBehaviour<EditorViewsFactory>.Instance.Kill(this.Creatures.Monsters[i]);
			}

			this.Creatures.Monsters.Clear();

			for (int i = 0; i < this.ItemsOnFloor.Items.Count; i++)
			{
				SingletonMonoBehaviour<EditorViewsFactory>.Instance.Kill(this.ItemsOnFloor.Items[i]);
			}

			this.ItemsOnFloor.Items.Clear();


			for (int i = 0; i < this.MapObstacles.Obstacles.Count; i++)
			{
				SingletonMonoBehaviour<EditorViewsFactory>.Instance.Kill(this.MapObstacles.Obstacles[i]);
			}

			this.MapObstacles.Obstacles.Clear();
		}

		/// <summary>
		/// Fills the debug layer with one tile per grid cell. A cell whose `environmentIndex` is 0
		/// gets the red debug tile, any other value gets green. A 40 by 30 grid thus receives 1200
		/// tiles, and the layer is then redrawn once.
		/// </summary>
		private void DrawEnvironment()
		{
			this._mapRenderer.ClearDebugLayer();
			for (int x = 0; x < this.MapGrid.MaxWidth; x++)
			{
				for (int y = 0; y < this.MapGrid.MaxHeight; y++)
				{
					if (this.MapGrid.GetCell(x, y).environmentIndex == 0)
					{
						this._mapRenderer.DrawDebugTile(x, y, Data.Tilesets.SysTileset.DebugRedTile);
					}
					else
					{
						this._mapRenderer.DrawDebugTile(x, y, Data.Tilesets.SysTileset.DebugGreenTile);
					}
				}
			}
			this._mapRenderer.RedrawDebugLayer();
		}
	}
}
