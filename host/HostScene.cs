using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN.Host
{
    /// <summary>
    /// Builds in code what the game's scene holds: the scene's singletons, the module prefabs and
    /// the Bootstrap object that instantiates them. Serialized references left unset get the engine
    /// stand-in's blank placeholders.
    /// </summary>
    public static class HostScene
    {
        /// <summary>
        /// Singletons that the game's code finds in the scene (SingletonMonoBehaviour.Instance).
        /// </summary>
        private static readonly Type[] SceneSingletons =
        {
            typeof(FileManager), typeof(SteamWrapper), typeof(GameSettings), typeof(InputController),
            typeof(CoroutineRunner), typeof(Colors), typeof(SoundsStorage), typeof(SoundController),
            typeof(MusicPlayer), typeof(LocalizationFontKeeper), typeof(FxStorage), typeof(UI),
            typeof(TooltipFactory), typeof(ItemFactory), typeof(CreatureFactory), typeof(BulletFactory),
            typeof(ExplosionFactory), typeof(MapEntityFactory), typeof(MapObstacleFactory)
        };

        public static void Build(bool editor)
        {
            foreach (Type type in SceneSingletons)
            {
                CreateInScene(type.Name, type);
            }

            var mainMenu = Prefab(typeof(MainMenuGameMode));
            var modules = new List<GameObject>
            {
                Prefab(typeof(GameModeStateMachine)),
                Prefab(typeof(GameModeFactory), ("_mainMenuPrefab", mainMenu.GetComponent<MainMenuGameMode>())),
                Prefab(typeof(SpaceBuilder)),
                Prefab(typeof(DungeonBuilder))
            };

            var bootstrap = new GameObject("Bootstrap");
            bootstrap.SetActive(false);
            Set(bootstrap.AddComponent<Bootstrap>(), "_modulesToInstantiate", modules);
            bootstrap.SetActive(true);
        }

        private static GameObject CreateInScene(string name, Type component)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            go.AddComponent(component);
            Resources.FillPlaceholders(go);
            go.SetActive(true);
            return go;
        }

        private static GameObject Prefab(Type component, params (string field, object value)[] values)
        {
            var go = GameObject.CreatePrefab(component.Name);
            var added = go.AddComponent(component);
            foreach (var (field, value) in values)
            {
                Set(added, field, value);
            }
            Resources.FillPlaceholders(go);
            return go;
        }

        private static void Set(object target, string field, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }
    }
}
