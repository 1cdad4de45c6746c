/*
 * Runs the main menu. On Awake it sets the render pipeline, loads the start screen scene
 * additively, starts the screen fade and menu music, and subscribes to the saves and difficulty
 * screens. Choosing a slot that has a session raises GameStarted directly, while a slot without
 * one goes through difficulty selection and the intro before raising it with newGame true. Once
 * GameStarted fires, Update stops ticking the menu loop; OnDestroy unregisters the mode, unloads
 * the scene and runs the mods' destroyed hook.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace MELLAFEN
{
    [RegisterInState]
    public class MainMenuGameMode : MonoBehaviour
    {
        [SerializeField] private RenderPipelineAsset _renderPipeline;
        
        [InjectState] private readonly State _state;

        /// <summary>
        /// Starts with an empty handler, so raising the event never needs a null check.
        /// </summary>
        public event Action<bool, int, DifficultyPreset> GameStarted = (a, b, c) => { };

        /// <summary>
        /// Set just before GameStarted is raised; after that Update no longer ticks the menu.
        /// </summary>
        private bool _finished = false;

        private int _introSlot;
        private DifficultyPreset _introPreset;

        public void Run(bool initialLaunch = false)
        {
            if (initialLaunch)
            {
                UI.Chain<PressAnyKeyScreen>().Show();
            }
            else
            {
                UI.Chain<MainMenuScreen>().Show();
            }
            // Mods are notified after the first screen is shown.
            UserModSystem.InvokeHook(_state, ModHookType.MainMenuStarted);
        }

        private void Awake()
        {
            UI.Get<ManageSavesScreen>().OnStartGame += ManageSavesScreenOnStartGame;
            UI.Get<DifficultyScreen>().OnNewGameStart += DifficultyScreenOnStartGame;
            UI.Get<CustomDifficultyScreen>().OnNewGameStart += DifficultyScreenOnStartGame;

            GraphicsSettings.defaultRenderPipeline = _renderPipeline;
            
            SceneManager.LoadScene("startScreen", LoadSceneMode.Additive);
            SingletonMonoBehaviour<CoroutineRunner>.Instance.StartCoroutine(UI.Fade.ProcessFadeOut(0.5f, 0.0f, false));
            SingletonMonoBehaviour<MusicPlayer>.Instance.Play(MusicPlayer.Track.MainMenu, 0.65f);
            SingletonMonoBehaviour<MusicPlayer>.Instance.DoFadeOut(1f);
        }

        private void ManageSavesScreenOnStartGame(int slot, bool newGame)
        {
            var fileManager = SingletonMonoBehaviour<FileManager>.Instance;
            
            // A slot without a session file is treated as new and sent to difficulty selection
            // instead of starting.
            if (!fileManager.IsFileExist($"slot_{slot}_session.dat"))
            {
                UI.Chain<DifficultyScreen>().Invoke(v => v.Configure(slot)).HideAll().Show();
                return;
            }
            
            _finished = true;
            // No preset is passed on this path.
            GameStarted(newGame, slot, null);
        }

        private void DifficultyScreenOnStartGame(int slot, DifficultyPreset preset)
        {
            // The intro screen holds a single handler, which uses the latest confirmed slot and preset.
            _introSlot = slot;
            _introPreset = preset;
            UI.Get<IntroScreen>().OnIntroFinished -= IntroScreenOnIntroFinished;
            UI.Get<IntroScreen>().OnIntroFinished += IntroScreenOnIntroFinished;
            
            UI.Chain<IntroScreen>().HideAll().Show();
        }

        private void IntroScreenOnIntroFinished()
        {
            _finished = true;
            // The intro path always starts a new game.
            GameStarted(true, _introSlot, _introPreset);
        }

        private void Update()
        {
            if (_finished)
                return;

            _state.Get<GameLoop>().Tick_MainMenu();
            
            SingletonMonoBehaviour<UI>.Instance.Process(out _);
        }

        private void OnDestroy()
        {
            _state.Remove(this);
            // The start screen scene loaded additively in Awake is unloaded here.
            SceneManager.UnloadScene("startScreen");
            UserModSystem.InvokeHook(_state, ModHookType.MainMenuDestroyed);
        }
    }
}
