/*
 * Runs once at startup as a coroutine. It loads mods, sets up type lookup and JSON type resolving
 * for them, loads config data, and fills the static shared State with the game's services and with
 * one component from each module prefab. Mod hooks fire at fixed points between these steps. At
 * the end it starts the game mode state machine if the state holds one, then destroys its own
 * GameObject. Because the State sits in a static field, everything registered here outlives this
 * component.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

namespace MELLAFEN
{
    public class Bootstrap : MonoBehaviour
    {
        private static State _state = new State();

        [SerializeField] private List<GameObject> _modulesToInstantiate;

        private IEnumerator Start()
        {
            // Waits for InitMods to finish, including its one-frame yield, before anything reads
            // UserMods.
            yield return InitMods();

            // TypeCache include Mods, so it needs to be initiated after mods are loaded
            TypeCache.Initialize(_state.Get<UserMods>());
            // The resolver fetches UserMods from the state on every lookup of a JSON type name,
            // rather than capturing the instance once.
            LoadFromJSON.AddCustomTypeResolver((string jsonName) =>
            {
                var userMods = _state.Get<UserMods>();
                return UserModSystem.ResloveType(userMods, jsonName);
            });

            // Hooks fire in a fixed order: BeforeBootstrap, then AfterConfigsLoaded after
            // Data.Load, then AfterBootstrap once every service below is resolved. Each hook
            // therefore runs after exactly the steps above it here.
            UserModSystem.InvokeHook(_state, ModHookType.BeforeBootstrap);

            LogSystemInfo();
            
            Data.Load();
            
            UserModSystem.InvokeHook(_state, ModHookType.AfterConfigsLoaded);

            var gameMode = new GameLoop();

            _state.Resolve(gameMode);
            _state.Resolve(new ComponentsLayout());
            _state.Resolve(new MissionFactory());
            _state.Resolve(new DepartmentFactory());
            _state.Resolve(new ScenarioFactory());
            _state.Resolve(new StationFactory());
            _state.Resolve(new PerkFactory());
            _state.Resolve(new AIFactory());
            _state.Resolve(new PopulationDebugData());

            // Let additional codebase to be loaded in the game
            foreach (GameObject go in _modulesToInstantiate)
            {                
                var instantiatedObject = Instantiate(go);
                var moduleComponents = instantiatedObject.GetComponents(typeof(Component));

                // Only the first component that is not a Transform gets resolved, and the break
                // skips the rest. For example, a prefab holding Transform, A and B registers only
                // A.
                foreach (var component in moduleComponents)
                {
                    if (component is Transform)
                    {
                        continue;
                    }
                    _state.Resolve(component);
                    break;
                }
            }

            _state.Resolve(Singleton<EffectFactory>.Instance);
            _state.Resolve(SingletonMonoBehaviour<TooltipFactory>.Instance);
            _state.Resolve(new SaveManager());

            UserModSystem.InvokeHook(_state, ModHookType.AfterBootstrap);

            // The state machine is not created in this method. The null check lets startup end
            // with nothing run if the state holds none.
            GameModeStateMachine gameModeState = _state.Get<GameModeStateMachine>();
            if (gameModeState != null)
            {
                gameModeState.Run();
            }

            Destroy(gameObject);
        }

        private IEnumerator InitMods()
        {
            UserMods mods = new UserMods();
            _state.Resolve(mods);

            // Loads from "Mods", then yields one frame before the RemoveModsWithoutDependencies
            // and InitResourceHooks passes.
            UserModSystem.LoadModifications(mods, "Mods");
            yield return null;

            UserModSystem.RemoveModsWithoutDependencies(mods);
            UserModSystem.InitResourceHooks(mods);
        }
        private void LogSystemInfo()
        {
            System.Text.StringBuilder info = new System.Text.StringBuilder();
            var culture = CultureInfo.CurrentCulture;

            info.AppendLine("---------------------------------");
            info.AppendLine("Game version: " + Application.version + ".");
            info.AppendLine("OS: " + SystemInfo.operatingSystem + ".");
            info.AppendLine($"Resolution: {Screen.width}x{Screen.height}, fullScreenMode: {Screen.fullScreenMode}.");
            info.AppendLine($"System language: {Application.systemLanguage}, locale: {culture}.");
            info.AppendLine($"System memory size: {SystemInfo.systemMemorySize} mb.");
            info.AppendLine($"Genuine: {Application.genuine}, genuineCheckAvailable: {Application.genuineCheckAvailable}.");

            var userMods = _state.Get<UserMods>();
            // The count is taken after InitMods, so it reflects the list left by
            // RemoveModsWithoutDependencies.
            info.AppendLine($"Total {userMods.Values.Count} loaded. Mods list:");
            foreach (var userMod in userMods.Values)
            {
                info.AppendLine($"Mod {userMod.UniqueModName} loaded.");
            }

            Debug.Log(info);
        }
    }
}
