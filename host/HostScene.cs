using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            if (editor)
            {
                OpenEditorProject();
            }
            var modules = new List<GameObject>();
            foreach (Type type in Services)
            {
                modules.Add(Prefab(type));
            }
            // The palette holds its colour values in its prefab.
            modules[Array.IndexOf(Services, typeof(Colors))] = (GameObject)Resources.Load("Modules/Colors");
            // The music player plays through an audio source on its own object.
            modules[Array.IndexOf(Services, typeof(MusicPlayer))].AddComponent<AudioSource>();
            // Sounds play from a pool of sources, each with an audio source of its own.
            var soundSource = Prefab(typeof(SoundSource));
            soundSource.AddComponent<AudioSource>();
            Set(modules[Array.IndexOf(Services, typeof(SoundController))].GetComponentInChildren<Pool>(true), "_prefab", soundSource);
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
            // The shared pools of item slots fill the item grids, real cells and blank ones.
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).ItemSlots, "_prefab", Resources.Load("UI/Parts/ItemSlot"));
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).FakeItemSlots, "_prefab", Resources.Load("UI/Parts/FakeItemSlot"));
            // The UI's raycaster sits on its canvas root, above the screens whose slots it finds.
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponent<UI>(), "_raycaster", modules[Array.IndexOf(Services, typeof(UI))].AddComponent<UnityEngine.UI.GraphicRaycaster>());
            // Item tooltips list their properties in pooled rows.
            Transform tooltipFactory = modules[Array.IndexOf(Services, typeof(TooltipFactory))].transform;
            Set(tooltipFactory.Find("_itemPropertiesPool").GetComponent<Pool>(), "_prefab", Resources.Load("UI/Parts/TooltipProperty"));
            // Their damage types (a dressing's heal chances, an armor's resists) in pooled icons.
            Set(tooltipFactory.Find("_resistIconsPool").GetComponent<Pool>(), "_prefab", Resources.Load("UI/Parts/ResistIconTooltip"));
            // A line between two parts of a tooltip (a station's two missions).
            Set(tooltipFactory.Find("_breakLinesPool").GetComponent<Pool>(), "_prefab", Resources.Load("UI/Parts/TooltipBreakLine"));
            // The factory sits on the interface's canvas: the blocks it puts in a tooltip (no data, experience...)
            // are interface objects, laid out as its rows are.
            foreach (Transform part in tooltipFactory)
            {
                part.gameObject.AddComponent<RectTransform>();
            }
            // A tooltip's price and count sit in its price block, hidden with it when a tooltip shows no price.
            Transform tooltip = tooltipFactory.Find("_tooltip");
            tooltip.Find("_price").SetParent(tooltip.Find("_priceBlock"), false);
            tooltip.Find("_count").SetParent(tooltip.Find("_priceBlock"), false);

            if (editor)
            {
                // The editor scene runs no main menu: the editor module starts once the services are up.
                modules.Add(Prefab(typeof(GameModeFactory)));
            }
            else
            {
                var mainMenu = Prefab(typeof(MainMenuGameMode));
                modules.Add(Prefab(typeof(GameModeStateMachine)));
                modules.Add(Prefab(typeof(GameModeFactory), ("_mainMenuPrefab", mainMenu.GetComponent<MainMenuGameMode>())));
                modules.Add(Prefab(typeof(SpaceBuilder), ("_spacePrefab", Prefab(typeof(SpaceGameMode)).GetComponent<SpaceGameMode>()),
                    ("_spaceshipPrefab", SpaceshipPrefab())));
            }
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
            // A corpse out of sight is stood for by a decoy posed on its death frame.
            Set(mapRenderer.CorpseDecoyPool, "_prefab", Resources.Load("Creatures/CorpseDecoy"));
            // The fire drawer's tiles: one of each kind, told apart by the tile itself.
            var fireKeeper = ScriptableObject.CreateInstance<FireKeeper>();
            foreach (string kind in new[] { "_smallFire", "_largeFire", "_staticSmallFire", "_staticLargeFire" })
            {
                Set(fireKeeper, kind, new[] { ScriptableObject.CreateInstance<UnityEngine.Tilemaps.AnimatedTile>() });
            }
            Set(dungeon.GetComponent<DungeonGameMode>(), "_fireKeeper", fireKeeper);
            // The minimap's tilesets, each of blank tiles for every index of the tile layout (a wall's is the last, 47).
            var minimapTiles = Enumerable.Repeat<UnityEngine.Tilemaps.TileBase>(ScriptableObject.CreateInstance<UnityEngine.Tilemaps.Tile>(), CornerWallTileset.DefaultFacadeWall + 1).ToArray();
            foreach ((string field, Type type) in new[] { ("_minimapFloorTileset", typeof(SurfaceTileset)), ("_minimapDeepTileset", typeof(SurfaceTileset)),
                ("_minimapLowGroundTileset", typeof(SurfaceTileset)), ("_minimapCornerWallTileset", typeof(CornerWallTileset)), ("_minimapFacadeWallTileset", typeof(FacadeWallTileset)) })
            {
                var tileset = (BaseTileset)ScriptableObject.CreateInstance(type);
                tileset.Tiles = minimapTiles;
                Set(dungeon.GetComponentInChildren<FogOfWar>(true), field, tileset);
            }
            Set(modules[Array.IndexOf(Services, typeof(ItemFactory))].GetComponent<ItemFactory>(), "_itemOnFloorPrefab", Prefab(typeof(ItemOnFloor)));
            // Thrown grenades fly as views from the entity factory's pool.
            Set(modules[Array.IndexOf(Services, typeof(MapEntityFactory))].GetComponent<MapEntityFactory>().grenadesPool, "_prefab", Prefab(typeof(GrenadeEntityView)));
            Set(modules[Array.IndexOf(Services, typeof(CreatureFactory))].GetComponent<CreatureFactory>(), "_creature3dViewPrefab", ((GameObject)Resources.Load("Creatures/Creature3dView")).GetComponent<Creature3dView>());
            // The HUD's action point bar takes its segments from the shared pool.
            Set(modules[Array.IndexOf(Services, typeof(UI))].GetComponentInChildren<UIPools>(true).ApBarSlices, "_prefab", Prefab(typeof(APBarSegment)));
            modules.Add(Prefab(typeof(DungeonBuilder), ("_dungeonPrefab", dungeon.GetComponent<DungeonGameMode>())));
            if (editor)
            {
                modules.Add(EditorPrefab());
            }

            // The scenes that the menu and the space mode load additively hold what their prefab files hold.
            SceneManager.SetContent("startScreen", (GameObject)Resources.Load("Scenes/startScreen"));
            SceneManager.SetContent("spacemap", (GameObject)Resources.Load("Scenes/spacemap"));

            var bootstrap = new GameObject("Bootstrap");
            bootstrap.SetActive(false);
            Set(bootstrap.AddComponent<Bootstrap>(), "_modulesToInstantiate", modules);
            bootstrap.SetActive(true);
        }

        /// <summary>
        /// The map editor works in a project folder, as in the engine's editor: it saves presets and
        /// plans under Assets/Resources of the working directory and loads them back from there. The
        /// project starts as a copy of the game's resources, under the data folder.
        /// </summary>
        private static void OpenEditorProject()
        {
            string project = Path.Combine(Application.persistentDataPath, "EditorProject");
            string resources = Path.Combine(project, "Assets", "Resources");
            if (!Directory.Exists(resources))
            {
                string built = Path.Combine(AppContext.BaseDirectory, "Resources");
                foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
                {
                    string copy = Path.Combine(resources, Path.GetRelativePath(built, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(copy));
                    File.Copy(file, copy);
                }
            }
            Directory.CreateDirectory(Path.Combine(resources, "RoomBinaries"));
            Directory.SetCurrentDirectory(project);
            Resources.ProjectFolder = project;
        }

        /// <summary>
        /// The editor module: the application with its map parts, and the editor UI whose screens,
        /// panels and palettes are built a few levels deep, as the editor scene holds them. What the
        /// editor shows through a Show method starts hidden.
        /// </summary>
        private static GameObject EditorPrefab()
        {
            var root = Part(typeof(GameEditorApplication), 4);
            // The plan screen's rows: six tiles of each kind, four doors each way, parameter fields.
            var planScreen = root.GetComponentInChildren<MapPlanEditorScreen>(true);
            Rows(planScreen, "_surfaceIcons", typeof(TilePaletteIcon), 6);
            Rows(planScreen, "_cornerWallIcons", typeof(TilePaletteIcon), 6);
            Rows(planScreen, "_facadeWallIcons", typeof(TilePaletteIcon), 6);
            Rows(planScreen, "_horizontDoorIcons", typeof(ObstaclePaletteIcon), 4);
            Rows(planScreen, "_verticalDoorIcons", typeof(ObstaclePaletteIcon), 4);
            Rows(planScreen, "_parameterNameInputFields", typeof(UnityEngine.UI.InputField), 4);
            Rows(planScreen, "_parameterValueInputFields", typeof(UnityEngine.UI.InputField), 4);
            // The panels that move the camera or draw the map take the application's own objects.
            var app = root.GetComponent<GameEditorApplication>();
            foreach (MonoBehaviour part in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                foreach (FieldInfo field in PartFields(part.GetType()))
                {
                    FieldInfo own = typeof(GameEditorApplication).GetField(field.Name, BindingFlags.Instance | BindingFlags.NonPublic);
                    if (part != app && own != null && own.FieldType == field.FieldType)
                    {
                        field.SetValue(part, own.GetValue(app));
                    }
                }
            }
            // The map is drawn and painted through the free view camera, the scene's main camera, with
            // the game's sys tileset.
            Component Own(string field) => (Component)typeof(GameEditorApplication).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app);
            var renderer = Own("_mapRenderer");
            var camera = Own("_freeViewCameraMover").GetComponent<Camera>();
            camera.tag = "MainCamera";
            Set(renderer, "_camera", camera);
            Set(renderer, "_sysTileset", Resources.Load("DescriptorsCollections/tilesets/SysTileset"));
            // A game run from the editor hides the tools and the editor's own map views.
            Set(app, "_elemsToHideDuringGame", new List<GameObject> { root.GetComponentInChildren<ToolsPanel>(true).gameObject,
                renderer.gameObject, Own("_brushCursor").gameObject, Own("_emptyTilesGrid").gameObject });
            // The tools panel's list of its brush icons, whose selected one gives the brush mode.
            var tools = root.GetComponentInChildren<ToolsPanel>(true);
            Set(tools, "_allBrushIcons", tools.GetComponentsInChildren<SelectableBrushIcon>(true).ToList());
            // The dropdowns' options, in the order of the values that the screens read from them.
            Options(root.GetComponentInChildren<CreatePresetWindow>(true), "_presetTypeDropdown", "Room", "Location", "VertCorridor", "HorizCorridor");
            Options(root.GetComponentInChildren<WorldStructureEditorScreen>(true), "_transitionsDropdown", Enum.GetNames(typeof(TransitionType)));
            ((UnityEngine.UI.Dropdown)typeof(WorldStructureEditorScreen).GetField("_transitionsDropdown", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(root.GetComponentInChildren<WorldStructureEditorScreen>(true))).value = (int)TransitionType.Lifts;
            // The location card's joints of each transition kind: entries -4..-1 and exits 1..4, which
            // a connection's negative and positive gateway indexes name.
            var worldScreen = root.GetComponentInChildren<WorldStructureEditorScreen>(true);
            var card = (Component)typeof(WorldStructureEditorScreen).GetField("_locationSlotPanelPrefab", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(worldScreen);
            foreach (LocationJointsGroup group in card.GetComponentsInChildren<LocationJointsGroup>(true))
            {
                Rows(group, "_gatewayButtons", typeof(JointConnectorButton), 8);
                var joints = group.GetComponentsInChildren<JointConnectorButton>(true);
                for (int i = 0; i < joints.Length; i++)
                {
                    Set(joints[i], "_gatewayIndex", i < 4 ? i - 4 : i - 3);
                    Set(joints[i], "_colors", Enumerable.Repeat(Color.white, 5).ToArray());
                }
            }
            // The worlds whose plans the editor lists: the stations and the operations (story missions).
            var stations = Resources.Load("DescriptorsCollections/stations_descriptors");
            var operations = Resources.Load("DescriptorsCollections/storymissions_descriptors");
            Set(app, "_worlds", new[] { (DescriptorsCollection)operations, (DescriptorsCollection)stations });
            foreach (MonoBehaviour screen in new MonoBehaviour[] { root.GetComponentInChildren<PresetsGridScreen>(true), root.GetComponentInChildren<WorldListScreen>(true) })
            {
                Set(screen, "_stations", stations);
                Set(screen, "_operations", operations);
            }
            foreach (MonoBehaviour part in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (part.GetType().Assembly == typeof(GameEditorApplication).Assembly && Array.Exists(part.GetType().GetMethods(), method => method.Name == "Show"))
                {
                    part.gameObject.SetActive(false);
                }
            }
            return root;
        }

        /// <summary>
        /// A prefab whose fields of the game's own component types get parts of their own (children,
        /// or separate prefabs for fields named for a prefab), levels deep; the rest get placeholders.
        /// </summary>
        private static GameObject Part(Type component, int levels)
        {
            var go = GameObject.CreatePrefab(component.Name);
            var added = go.AddComponent(component);
            foreach (FieldInfo field in PartFields(component))
            {
                if (levels > 0 && PartFields(field.FieldType).Count > 0)
                {
                    var part = Part(field.FieldType, levels - 1);
                    part.name = field.Name;
                    if (!field.Name.Contains("Prefab", StringComparison.OrdinalIgnoreCase))
                    {
                        part.transform.SetParent(go.transform, false);
                    }
                    field.SetValue(added, part.GetComponent(field.FieldType));
                }
            }
            Resources.FillPlaceholders(go);
            return go;
        }

        /// <summary>A list field filled with rows of the component, children of the screen.</summary>
        private static void Rows(MonoBehaviour screen, string field, Type component, int count)
        {
            var rows = (System.Collections.IList)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            for (int i = 0; i < count; i++)
            {
                var row = Part(component, 0);
                row.name = field + i;
                row.transform.SetParent(screen.transform, false);
                rows.Add(row.GetComponent(component));
            }
        }

        private static void Options(MonoBehaviour screen, string field, params string[] options)
        {
            var dropdown = (UnityEngine.UI.Dropdown)screen.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
            dropdown.AddOptions(Array.ConvertAll(options, option => new UnityEngine.UI.Dropdown.OptionData(option)).ToList());
        }

        /// <summary>The serialized fields of a component that refer to the game's own components.</summary>
        private static List<FieldInfo> PartFields(Type component)
        {
            var fields = new List<FieldInfo>();
            for (Type type = component; type != null && type.Assembly == typeof(GameEditorApplication).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType.Assembly == type.Assembly && typeof(MonoBehaviour).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    {
                        fields.Add(field);
                    }
                }
            }
            return fields;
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
            // The ship's module: its anchor for the module point and its entry in the camera list.
            var anchors = GameObject.CreatePrefab("_uiAnchorsParent");
            anchors.transform.SetParent(ship.transform, false);
            GameObject.CreatePrefab("module_core").transform.SetParent(anchors.transform, false);
            Set(ship.GetComponent<Spaceship>(), "_uiAnchorsParent", anchors.transform);
            Resources.FillPlaceholders(ship);
            // The ship's camera is the scene's main camera, which the star map places its sun by.
            ship.GetComponent<Spaceship>().Camera.gameObject.tag = "MainCamera";
            Set(ship.GetComponentInChildren<TravelingCameraManager>(true), "_moduleIds", new List<string> { "module_core" });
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
