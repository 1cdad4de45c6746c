/*
 * Drives the game between three modes, main menu, space and dungeon, each created through
 * GameModeFactory or the save manager and looked up in the shared _state container. Every Run step
 * subscribes a handler to the mode's finish event, and the matching Kill step unsubscribes it,
 * tears the mode down and removes it from _state. Finish handlers only choose the next transition
 * and start a coroutine. That coroutine usually fades to black, kills the modes being left, waits
 * a frame and then starts the next mode. Save data changes along the way: a successful dungeon
 * start saves the game, entering a dungeon from space clears the slot's dungeon saves, and a game
 * over deletes the slot save.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace MELLAFEN
{
    [RegisterInState]
    public class GameModeStateMachine : MonoBehaviour
    {
        [InjectState] private readonly State _state;

        /// <summary>
        /// Entry point; passing true makes the menu open on the press-any-key screen instead of the
        /// main menu screen.
        /// </summary>
        public void Run()
        {
            RunMainMenu(true);
        }

        private void LateUpdate()
        {
            // The developer console hotkey is checked only when the global console flag is set.
            if (Data.Global.Console && Input.GetKeyDown(KeyCode.BackQuote))
            {
                UI.Get<DevConsole>().ToggleConsole();
            }
        }

        private void OnDestroy()
        {
            // Unregisters this instance from the shared state when Unity destroys it.
            _state.Remove(this);
        }

        private void RunMainMenu(bool initialLaunch = false)
        {
            Debug.Log("GameModeStateMachine transition -> MainMenu");

            var mainMenuGameMode = _state.Get<GameModeFactory>().CreateMainMenu();
            // The subscription is undone in KillMainMenu; this event is how the menu reports the
            // chosen slot and preset back here.
            mainMenuGameMode.GameStarted += MainMenuFinished;
            mainMenuGameMode.Run(initialLaunch);
        }

        private void RunSpaceMode(DungeonFinishedData dungeonFinishedData = null, bool loadSpace = false)
        {
            var savedGame = _state.Get<SavedGameMetadata>();
            Debug.Log($"GameModeStateMachine transition -> Space (slot: {savedGame.Slot})");

            // With loadSpace the space state is restored from the save; otherwise a fresh space is
            // created, as for a new game.
            if (loadSpace)
            {
                LoadSpace();
            }
            else
            {
                _state.Get<GameModeFactory>().CreateSpace();
            }

            // The instance is read back from _state, so the create or load call above must have
            // registered one.
            var spaceGameMode = _state.Get<SpaceGameMode>();
            spaceGameMode.OnFinished += SpaceModeFinished;
            // The first argument is false here; only a loaded game in ProcessStartGame passes the
            // flag returned by the save manager. dungeonFinishedData is null on a new game and
            // carries the dungeon result when returning from a raid.
            spaceGameMode.Run(false, dungeonFinishedData);
        }

        private void LoadSpace()
        {
            var spaceLoadResult = _state.Get<SaveManager>().LoadSpace();
            // Any result other than Success is logged and falls back to a freshly created space,
            // so the caller still finds a SpaceGameMode.
            if (spaceLoadResult != ELoadResult.Success)
            {
                Debug.LogError("Couldn't load space!");
                _state.Get<GameModeFactory>().CreateSpace();
            }
        }

        private void RunDungeon(InputMapData inputMapData)
        {
            var missionFactory = _state.Get<MissionFactory>();
            var missions = _state.Get<Missions>();
            var stations = _state.Get<Stations>();
            var storyTriggers = _state.Get<StoryTriggers>();
            var travelMetadata = _state.Get<TravelMetadata>();
            
            var raidMetadata = _state.Get<RaidMetadata>();
            var mercenaries = _state.Get<Mercenaries>();
            
            // The location is looked up before the dungeon is built so its custom ID can be
            // checked.
            var location = raidMetadata.World.GetLocation(inputMapData.locationId);
            
            var savedGame = _state.Get<SavedGameMetadata>();
            Debug.Log($"GameModeStateMachine transition -> Dungeon (slot: {savedGame.Slot})");

            // For this location the story system may spawn a mission, and because inputMapData is
            // passed by ref, it may change the map data used to create the dungeon below.
            if (location.CustomID.Equals("fake_ladder"))
            {
                StorySystem.SpawnPeaceVisitMission(missionFactory, missions, storyTriggers, travelMetadata, raidMetadata, mercenaries, stations, ref inputMapData);
            }

            // generationResult reports how creation went; the switch acts on Success and
            // GeometryFail.
            var dungeonGameMode = _state.Get<GameModeFactory>().CreateDungeon(inputMapData, out DungeonCreationResult generationResult);
            
            switch (generationResult)
            {
                case DungeonCreationResult.Success:
                    dungeonGameMode.OnFinished += DungeonFinished;
                    // The game is saved after the finish handler is attached and before the
                    // dungeon's Run coroutine starts.
                    _state.Get<SaveManager>().SaveGame(true);
                    StartCoroutine(dungeonGameMode.Run());    
                    break;
                case DungeonCreationResult.GeometryFail:
                    // On a geometry failure the camera is switched off and the black fade lifted
                    // so the alert is visible; confirming it returns to the main menu.
                    _state.Get<GameCamera>().enabled = false;
                    UI.Fade.HideBlackFade();
                    UI.Chain<AlertDialogWindow>().Invoke(v =>
                    {
                        v.Configure(Localization.Get("ui.dialog.failed_generation"), () => StartCoroutine(GoToMainMenu()));
                    }).Show();
                    break;
            }
        }

        private void KillMainMenu()
        {
            var mainMenuGameMode = _state.Get<MainMenuGameMode>();
            // The null check lets this run when no menu is registered.
            if (mainMenuGameMode != null)
            {
                // Unity destroys the object at the end of the frame, so unsubscribing and removing
                // it right after still act on a live instance.
                Destroy(mainMenuGameMode.gameObject);
                mainMenuGameMode.GameStarted -= MainMenuFinished;
                _state.Remove(mainMenuGameMode);
            }
        }

        private void KillSpaceMode()
        {
            var spaceGameMode = _state.Get<SpaceGameMode>();
            if (spaceGameMode != null)
            {
                // Same teardown order as KillDungeon: release components, detach the finish
                // handler, kill the mode, then drop it from _state.
                spaceGameMode.ReleaseComponents();
                spaceGameMode.OnFinished -= SpaceModeFinished;
                spaceGameMode.Kill();
                _state.Remove(spaceGameMode);
            }
        }

        private void KillDungeon()
        {
            var dungeonGameMode = _state.Get<DungeonGameMode>();
            if (dungeonGameMode != null)
            {
                dungeonGameMode.ReleaseComponents();
                dungeonGameMode.OnFinished -= DungeonFinished;
                dungeonGameMode.Kill();
                _state.Remove(dungeonGameMode);
            }
        }

        private void MainMenuFinished(bool newGame, int slot, DifficultyPreset preset)
        {
            // Runs as a coroutine because starting a game fades the screen and waits on it before
            // loading.
            StartCoroutine(ProcessStartGame(newGame, slot, preset));
        }

        private void SpaceModeFinished(SpaceModeFinishedData data)
        {
            if (data.ExitToMainMenu)
            {
                StartCoroutine(GoToMainMenu());
            }
            else
            {
                // The dungeon target is built from the location, spawn index and transition type
                // that the space mode reports.
                var inputMapData = new InputMapData
                {
                    locationId = data.locationId,
                    spawnIndex = data.spawnIndex,
                    transitionType = data.transitionType
                };

                var savedGame = _state.Get<SavedGameMetadata>();
                // Dungeon saves of the current slot are removed before a new raid begins;
                // GoToNextLocation later checks those saves to decide between loading and
                // generating a location.
                _state.Get<SaveManager>().RemoveAllDungeonSaves(savedGame.Slot);

                StartCoroutine(GoToDungeon(inputMapData));
            }
        }

        private void DungeonFinished(DungeonFinishedData dungeonFinishedData)
        {
            var savedGame = _state.Get<SavedGameMetadata>();
            var mercenaries = _state.Get<Mercenaries>();
            var statistics = _state.Get<Statistics>();
            var raidMetadata = _state.Get<RaidMetadata>();
            
            // For every finish reason, dependencies of the raid mercenary are cleared before
            // dispatching, and so are those of the mutated one when present.
            mercenaries.MercenaryInRaid.ClearDependencies();
            mercenaries.MutatedQuasimorph?.ClearDependencies();

            Debug.Log($"Dungeon finished, reason: {dungeonFinishedData.Reason}, raidMetadata: ({raidMetadata})");
            switch (dungeonFinishedData.Reason)
            {
                case GameFinishedReason.GameOver:
                    // On game over the slot save is deleted before the game-over screens show.
                    _state.Get<SaveManager>().RemoveSlotSave(savedGame.Slot);
                    StartCoroutine(GameOver(statistics));
                    break;
                
                case GameFinishedReason.ExitToMainMenu:
                    StartCoroutine(GoToMainMenu());
                    break;
                
                case GameFinishedReason.LoadLastSave:
                    // Reloads the same slot from its autosave; see LoadLastSave.
                    StartCoroutine(LoadLastSave(savedGame.Slot));
                    break;
                
                case GameFinishedReason.RegenerateDungeon:
                    StartCoroutine(RegenerateDungeon());
                    break;
                
                case GameFinishedReason.PlayerDead:
                case GameFinishedReason.LeaveStation:
                case GameFinishedReason.MissionFinished:
                    // These three reasons all return to space with the finish data, which
                    // RunSpaceMode hands to the space mode.
                    StartCoroutine(GoToSpacemode(dungeonFinishedData));
                    break;
                
                case GameFinishedReason.MoveNextLocation:
                    StartCoroutine(GoToNextLocation(dungeonFinishedData.To, dungeonFinishedData.TransitionType));
                    break;
                
                case GameFinishedReason.FinishReached:
                // These two reasons start no transition, and the dungeon mode is not removed from
                // _state here.
                case GameFinishedReason.EditorExit:
                    break;
            }
        }

        /// <summary>
        /// preset is null when the menu starts a game from the saves screen, and isAutoSave is set
        /// only by LoadLastSave.
        /// </summary>
        private IEnumerator ProcessStartGame(bool newGame, int slot, DifficultyPreset preset = null, bool isAutoSave = false)
        {
            var saveManager = _state.Get<SaveManager>();
            
            // State of the previous session is cleared before the fade: custom project records,
            // global components and the saved-game metadata.
            MagnumDevelopmentSystem.CleanCustomRecords(_state.Get<MagnumProjects>());
            
            _state.Get<ComponentsLayout>().RemoveGlobalComponents();
            _state.Remove<SavedGameMetadata>();

            // The menu and UI views are torn down only after the screen has faded to black.
            yield return UI.Fade.ProcessFadeIn();
            KillMainMenu();
            SingletonMonoBehaviour<UI>.Instance.ReleaseViews();

            // A save is loaded only when newGame is false and the slot has one; otherwise a new
            // game starts in this slot, even if newGame was false.
            if (!newGame && saveManager.IsSaveExist(slot))
            {
                // The timing is only logged.
                var load_begin = DateTime.Now;
                var loadResult = saveManager.LoadGame(slot, out bool isSpaceMode, isAutoSave);

                var load_end = DateTime.Now;
                var load_elapsed = load_end - load_begin;
                Debug.Log($"GameModeStateMachine load game, slot {slot} ({loadResult}). Load process took {load_elapsed.TotalSeconds} seconds.");

                if (loadResult != ELoadResult.Success)
                {
                    // Any space or dungeon mode the failed load may have registered is killed, and
                    // the menu is shown again with the error recorded for the slot; the alert's
                    // callback quits the application.
                    KillSpaceMode();
                    KillDungeon();
                    RunMainMenu();

                    saveManager.SaveSlotError(slot, loadResult);
                    UI.Chain<AlertDialogWindow>().Invoke(v =>
                    {
                        v.Configure($"{Localization.Get("ui.dialog.failed_load_game")} {loadResult}", TryToRestartOrQuit);
                    }).Show();

                    yield break;
                }
                
                saveManager.RemoveSlotError(slot);
                // Called again after loading; the null check in KillMainMenu covers a menu that is
                // already gone.
                KillMainMenu();
                
                var dungeonGameMode = _state.Get<DungeonGameMode>();
                var spaceGameMode = _state.Get<SpaceGameMode>();
                // The load leaves a space or a dungeon mode in _state; space is checked first, and
                // the isSpaceMode flag from the load is passed to its Run.
                if (spaceGameMode != null)
                {
                    Debug.Log($"GameModeStateMachine transition -> Space (slot: {slot})");
                    spaceGameMode.OnFinished += SpaceModeFinished;
                    spaceGameMode.Run(isSpaceMode);
                }
                else if (dungeonGameMode != null)
                {
                    Debug.Log($"GameModeStateMachine transition -> Dungeon (slot: {slot})");
                    dungeonGameMode.OnFinished += DungeonFinished;
                    StartCoroutine(dungeonGameMode.Run());
                }
            }
            else
            {
                Debug.Log($"GameModeStateMachine start new game, slot {slot}");
                
                var fileManager = SingletonMonoBehaviour<FileManager>.Instance;
                
                // A leftover error file for this slot is removed before the new game takes the
                // slot over.
                fileManager.RemoveFile($"slot_{slot}_error.dat");
                
                KillMainMenu();
                
                var itemFactory = SingletonMonoBehaviour<ItemFactory>.Instance;
                
                // Item factory modifiers are reset to neutral values, a zero stack bonus and
                // multipliers of 1.0, so nothing carries over from a previous game.
                itemFactory.SetConsumablesStackBonus(0);
                itemFactory.SetWeaponDurabilityMult(1.0f);
                itemFactory.SetArmorDurabilityMult(1.0f);
                
                // The metadata for the slot is registered before the global components are
                // created, replacing the one removed at the start of this method.
                _state.Resolve(new SavedGameMetadata(slot));
                
                _state.Get<ComponentsLayout>().CreateGlobalComponents(true);
                
                var difficulty = _state.Get<Difficulty>();
                // The preset is set before starting items and mercenaries are generated, since
                // both receive the difficulty.
                difficulty.Preset = preset;

                var spaceTime = _state.Get<SpaceTime>();

                var magnumProjects = _state.Get<MagnumProjects>();
                
                MagnumCargoSystem.GenerateStartingItems(_state.Get<MagnumCargo>(), spaceTime, difficulty);
                MercenarySystem.FillStartMercsAndClasses(spaceTime, magnumProjects, difficulty, _state.Get<Mercenaries>(), _state.Get<PerkFactory>());
                // A new game always begins in space, created fresh rather than loaded.
                RunSpaceMode();
            }
        }

        private IEnumerator LoadLastSave(int slot)
        {
            // The dungeon is killed and a frame passes before the reload begins.
            KillDungeon();
            yield return new WaitForEndOfFrame();

            // Goes through the normal load path with newGame false, so a slot without a save
            // starts a new game instead.
            StartCoroutine(ProcessStartGame(false, slot, isAutoSave: true));
        }

        private IEnumerator GoToMainMenu()
        {
            // Waits a frame, fades to black, kills both modes, waits again and opens the main menu
            // screen without the press-any-key step.
            yield return new WaitForEndOfFrame();
            yield return UI.Fade.ProcessFadeIn();

            KillDungeon();
            KillSpaceMode();

            yield return new WaitForEndOfFrame();
            
            RunMainMenu();
        }

        private IEnumerator RegenerateDungeon()
        {
            yield return new WaitForEndOfFrame();
            
            // Only the location ID is kept, read before the kills, so spawn index and transition
            // type stay at their defaults.
            var inputMapData = new InputMapData
            {
                locationId = _state.Get<LocationMetadata>().LocationUniqueId
            };
               
            KillDungeon();
            KillMainMenu();
            KillSpaceMode();

            yield return new WaitForEndOfFrame();
            
            RunDungeon(inputMapData);
        }

        private IEnumerator GoToDungeon(InputMapData inputMapData)
        {
            // The fade is skipped when FadeEnabled is already set, so it does not run twice.
            if (!UI.Fade.FadeEnabled)
            {
                yield return UI.Fade.ProcessFadeIn();
            }
            
            KillMainMenu();
            KillSpaceMode();
            RunDungeon(inputMapData);
        }

        private IEnumerator GoToSpacemode(DungeonFinishedData dungeonFinishedData)
        {
            // Only the first dungeon scenario decides the fade; with none, the fade is done.
            var scenario = _state.Get<DungeonGameMode>().Scenarios.First<BaseDungeonScenario>();

            if (scenario == null || scenario.DoFadeInAtFinish)
            {
                yield return UI.Fade.ProcessFadeIn();
            }

            KillDungeon();
            // loadSpace true restores space from the save, with a fresh space as the fallback in
            // LoadSpace, and passes the dungeon result on.
            RunSpaceMode(dungeonFinishedData, true);
        }

        private IEnumerator GoToNextLocation(LocationAddress to, TransitionType transitionType)
        {
            yield return UI.Fade.ProcessFadeIn();
            
            KillDungeon();
            yield return new WaitForEndOfFrame();

            var inputMapData = new InputMapData
            {
                locationId = to.LocationUniqueId, 
                spawnIndex = to.GatewayIndex, 
                transitionType = transitionType
            };

            var saveManager = _state.Get<SaveManager>();
            
            // A location already saved in this slot is loaded with the new entry data; otherwise
            // it is generated fresh through RunDungeon, which also saves the game.
            if (saveManager.IsDungeonExist(_state.Get<SavedGameMetadata>().Slot, to.LocationUniqueId))
            {
                var loadResult = saveManager.LoadDungeon(to.LocationUniqueId, inputMapData);
                if (loadResult != ELoadResult.Success)
                {
                    Debug.LogError("Failed load dungeon, load result " + loadResult);
                    
                    UI.Chain<AlertDialogWindow>().Invoke(v =>
                    {
                        v.Configure($"{Localization.Get("ui.dialog.failed_go_next_dungeon")} {loadResult}");
                    }).Show();
                }

                var nextDungeonGameMode = _state.Get<DungeonGameMode>();
                // Unlike RunDungeon, a loaded location is started without saving the game first.
                nextDungeonGameMode.OnFinished += DungeonFinished;
                StartCoroutine(nextDungeonGameMode.Run());
            }
            else
            {
                RunDungeon(inputMapData);
            }
        }

        private IEnumerator GameOver(Statistics statistics)
        {
            yield return new WaitForEndOfFrame();
            // The music fades to the game-over track over one second, and the next line waits the
            // same second before the narrative screen appears.
            SingletonMonoBehaviour<MusicPlayer>.Instance.FadeToNextTrack(MusicPlayer.Track.GameOver, 1f);
            yield return new WaitForSeconds(1f);
            
            UI.Chain<NarrativeTextScreen>().Invoke(v =>
            {
                v.Configure(Data.JanePortrait, "ui.triggerdialog.jane", 
                    Localization.Get("ui.dialog.jane_boss_killed"));
            }).Show(false);
            
            // Polled each frame until the player closes the narrative screen.
            while (UI.IsShowing<NarrativeTextScreen>())
                yield return null;
            
            bool isButtonClicked = false;
            // The handler is kept in a local so the same delegate can be unsubscribed after the
            // click.
            Action onLeaveToMenu = () => isButtonClicked = true;
            
            UI.Get<GameOverScreen>().LeaveToMenu += onLeaveToMenu;
            UI.Chain<GameOverScreen>().Invoke(v => v.Configure(statistics)).HideAll().Show();
            
            // Waits frame by frame until LeaveToMenu fires.
            while (!isButtonClicked)
            {
                yield return new WaitForEndOfFrame();
            }
            
            UI.Hide<GameOverScreen>();
            UI.Get<GameOverScreen>().LeaveToMenu -= onLeaveToMenu;
            // Both modes are torn down before the menu opens; the slot save was already deleted in
            // DungeonFinished.
            KillDungeon();
            KillSpaceMode();
            yield return new WaitForEndOfFrame();
            RunMainMenu();
        }

        private void TryToRestartOrQuit()
        {
            // Despite the name, the alert's callback only quits the application.
            Application.Quit();
        }
    }
}
