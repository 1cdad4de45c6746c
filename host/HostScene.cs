using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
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

            var mainMenu = Prefab(typeof(MainMenuGameMode));
            modules.Add(Prefab(typeof(GameModeStateMachine)));
            modules.Add(Prefab(typeof(GameModeFactory), ("_mainMenuPrefab", mainMenu.GetComponent<MainMenuGameMode>())));
            modules.Add(Prefab(typeof(SpaceBuilder)));
            modules.Add(Prefab(typeof(DungeonBuilder)));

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
