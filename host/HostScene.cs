using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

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
        /// The scene's services, made as module prefabs that Bootstrap instantiates after the configs
        /// load, in an order where each finds the ones it reads in Awake.
        /// </summary>
        private static readonly Type[] Services =
        {
            typeof(FileManager), typeof(SteamWrapper), typeof(GameSettings), typeof(InputController),
            typeof(CoroutineRunner), typeof(Colors), typeof(SoundsStorage), typeof(SoundController),
            typeof(MusicPlayer), typeof(LocalizationFontKeeper), typeof(FxStorage), typeof(UI),
            typeof(TooltipFactory), typeof(ItemFactory), typeof(CreatureFactory), typeof(BulletFactory),
            typeof(ExplosionFactory), typeof(MapEntityFactory), typeof(MapObstacleFactory)
        };

        public static void Build(bool editor)
        {
            var modules = new List<GameObject>();
            foreach (Type type in Services)
            {
                modules.Add(Prefab(type));
            }
            // The music player plays through an audio source on its own object.
            modules[Array.IndexOf(Services, typeof(MusicPlayer))].AddComponent<AudioSource>();
            // Two blank fonts: one for the alphabetic languages, one for Korean, Japanese and Chinese.
            var hieroglyphic = new List<Localization.Lang> { Localization.Lang.Korean, Localization.Lang.Japanese, Localization.Lang.ChineseSimp };
            var alphabetic = new List<Localization.Lang>((Localization.Lang[])Enum.GetValues(typeof(Localization.Lang)));
            alphabetic.RemoveAll(hieroglyphic.Contains);
            Set(modules[Array.IndexOf(Services, typeof(LocalizationFontKeeper))].GetComponent<LocalizationFontKeeper>(), "_fontPresets", new List<FontPreset>
            {
                new FontPreset { FontAsset = Font("Alphabetic"), AvaialableLangs = alphabetic },
                new FontPreset { FontAsset = Font("Hieroglyphic"), AvaialableLangs = hieroglyphic }
            });

            // The intro's seven voice lines in each language, as blank clips a second long.
            var sounds = modules[Array.IndexOf(Services, typeof(SoundsStorage))].GetComponent<SoundsStorage>();
            sounds.IntroVoiceEn = new AudioClip[7];
            sounds.IntroVoiceRu = new AudioClip[7];
            for (int i = 0; i < 7; i++)
            {
                sounds.IntroVoiceEn[i] = new AudioClip { name = $"intro_en_{i}", length = 1f };
                sounds.IntroVoiceRu[i] = new AudioClip { name = $"intro_ru_{i}", length = 1f };
            }
            // The shared pool of key icons makes hotkey icons.
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).KeyIcons, "_prefab", Resources.Load("UI/Parts/HotkeyIcon"));

            var mainMenu = Prefab(typeof(MainMenuGameMode));
            modules.Add(Prefab(typeof(GameModeStateMachine)));
            modules.Add(Prefab(typeof(GameModeFactory), ("_mainMenuPrefab", mainMenu.GetComponent<MainMenuGameMode>())));
            modules.Add(Prefab(typeof(SpaceBuilder), ("_spacePrefab", Prefab(typeof(SpaceGameMode)).GetComponent<SpaceGameMode>()),
                ("_spaceshipPrefab", SpaceshipPrefab())));
            // The raid's mode: its serialized parts (camera, map renderer and its tilemaps, fog,
            // gibs...) are children of its own, as the game's dungeon prefab holds them.
            var dungeon = Prefab(typeof(DungeonGameMode));
            // The map renderer's pools hand out the decoys that stand for obstacles out of sight.
            var mapRenderer = dungeon.GetComponentInChildren<MapRenderer>(true);
            Set(mapRenderer.SpriteDecoyPool, "_prefab", Prefab(typeof(SpriteDecoy)));
            Set(mapRenderer.HorizontalDecoyPool, "_prefab", Prefab(typeof(DoorDecoy), ("_orientation", Door.Orientation.Horizontal)));
            Set(mapRenderer.VerticalDecoyPool, "_prefab", Prefab(typeof(DoorDecoy), ("_orientation", Door.Orientation.Vertical)));
            // One environment (post effects and ambient) for the cells' environment index 0.
            var environment = dungeon.GetComponentInChildren<EnvironmentManager>(true);
            var environmentPreset = ScriptableObject.CreateInstance<EnvironmentPreset>();
            environmentPreset.PostFXVolume = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            Set(environment, "_environmentPresets", new[] { environmentPreset });
            // The raid's camera keeps its picture in line with the graphics settings.
            var gameCamera = dungeon.GetComponentInChildren<GameCamera>(true);
            Set(gameCamera, "_zoomLevels", new[] { 32, 48, 64 });
            var tracker = gameCamera.gameObject.AddComponent<GraphicChangedTracker>();
            Set(tracker, "_camera", gameCamera.GetComponent<Camera>());
            Set(tracker, "_environmentManager", environment);
            Set(mapRenderer.CorpseDecoyPool, "_prefab", Prefab(typeof(CorpseDecoy)));
            Set(modules[Array.IndexOf(Services, typeof(ItemFactory))].GetComponent<ItemFactory>(), "_itemOnFloorPrefab", Prefab(typeof(ItemOnFloor)));
            Set(modules[Array.IndexOf(Services, typeof(CreatureFactory))].GetComponent<CreatureFactory>(), "_creature3dViewPrefab", ((GameObject)Resources.Load("Creatures/Creature3dView")).GetComponent<Creature3dView>());
            // The HUD's action point bar takes its segments from the shared pool.
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).ApBarSlices, "_prefab", Prefab(typeof(APBarSegment)));
            // Inventory grids (the arsenal, the raid's inventory) take their cells from the shared pool.
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).ItemSlots, "_prefab", Resources.Load("UI/Parts/ItemSlot"));
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).FakeItemSlots, "_prefab", Resources.Load("UI/Parts/FakeItemSlot"));
            modules.Add(Prefab(typeof(DungeonBuilder), ("_dungeonPrefab", dungeon.GetComponent<DungeonGameMode>())));

            // The scenes that the menu and the space mode load additively hold what their prefab files hold.
            SceneManager.SetContent("startScreen", (GameObject)Resources.Load("Scenes/startScreen"));
            SceneManager.SetContent("spacemap", (GameObject)Resources.Load("Scenes/spacemap"));

            var bootstrap = new GameObject("Bootstrap");
            bootstrap.SetActive(false);
            Set(bootstrap.AddComponent<Bootstrap>(), "_modulesToInstantiate", modules);
            bootstrap.SetActive(true);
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

        /// <summary>
        /// The ship with its skin, which follows the ship's orbit progress.
        /// </summary>
        private static Spaceship SpaceshipPrefab()
        {
            var ship = GameObject.CreatePrefab(nameof(Spaceship));
            var skin = GameObject.CreatePrefab(nameof(SpaceshipSkin));
            skin.transform.SetParent(ship.transform, false);
            Set(ship.AddComponent<Spaceship>(), "_spaceshipSkin", skin.AddComponent<SpaceshipSkin>());
            Set(skin.GetComponent<SpaceshipSkin>(), "_spaceship", ship.GetComponent<Spaceship>());
            Resources.FillPlaceholders(ship);
            return ship.GetComponent<Spaceship>();
        }

        private static TMP_FontAsset Font(string name)
        {
            var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = name;
            return font;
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
