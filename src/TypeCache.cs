/*
 * Builds static lookup tables by scanning every type in this assembly, then in each user mod's
 * loaded assemblies. It records the [Save] fields and properties of each type, which SaveToJSON
 * reads, and the ScenarioAttribute, UIViewAttribute and ConsoleCommandAttribute found on types.
 * Initialize clears all four tables first, so a later call rebuilds them from scratch. SaveToJSON
 * writes no reflected members for a type until Initialize has cached it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
    public static class TypeCache
    {
        public class TypeSaveCache
        {
            public Dictionary<PropertyInfo, Save> Properties = new();
            public Dictionary<FieldInfo, Save> Fields = new(); 
        }

        /// <summary>
        /// Keyed by declaring type; a type is present only if it declares at least one [Save]
        /// member itself.
        /// </summary>
        public static Dictionary<Type, TypeSaveCache> Save = new();

        public static Dictionary<Type, ScenarioAttribute> Scenarios = new();
        public static Dictionary<Type, UIViewAttribute> UiViews = new();
        public static Dictionary<Type, ConsoleCommandAttribute> ConsoleCommands = new();


        public static void Initialize(UserMods userMods)
        {
            var start = DateTime.Now;
            var assembly = typeof(TypeCache).Assembly;

            Save.Clear();
            Scenarios.Clear();
            UiViews.Clear();
            ConsoleCommands.Clear();

            var types = assembly.GetTypes();

            foreach (var type in types)
            {
                CacheTypeForSaveSystem(type);
                CacheScenario(type);
                CacheUIView(type);
                CacheConsoleCommands(type);
            }
            
            // Mod types are scanned after the game's own, through the same four caching steps.
            foreach (var mod in userMods.Values)
            {
                foreach (var userModLoadedAssembly in mod.LoadedAssemblies)
                {
                    var userModTypes = userModLoadedAssembly.GetTypes();

                    foreach (var type in userModTypes)
                    {
                        CacheTypeForSaveSystem(type);
                        CacheScenario(type);
                        CacheUIView(type);
                        CacheConsoleCommands(type);
                    }
                }
            }

            var diff = DateTime.Now - start;
            Debug.Log($"Cache types, process took {diff.TotalSeconds:0.00} seconds.");
        }

        private static void CacheTypeForSaveSystem(Type type)
        {
            // DeclaredOnly keeps inherited members out, so each saved member is cached once, under
            // the class that declares it.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

            var typeSaveCache = new TypeSaveCache();
            var properties = type.GetProperties(flags);

            foreach (var property in properties)
            {
                var saveAttribute = property.GetCustomAttribute<Save>();
                if (saveAttribute == null) continue;

                typeSaveCache.Properties.Add(property, saveAttribute);
            }

            var fields = type.GetFields(flags);

            foreach (var field in fields)
            {
                var saveAttribute = field.GetCustomAttribute<Save>();
                if (saveAttribute == null) continue;

                typeSaveCache.Fields.Add(field, saveAttribute);
            }

            if (typeSaveCache.Fields.Count > 0 || typeSaveCache.Properties.Count > 0)
            {
                // A type left out here makes SaveToJSON's lookup fail, so none of that type's own
                // members are written.
                Save.Add(type, typeSaveCache);
            }
        }

        private static void CacheScenario(Type type)
        {
            // GetCustomAttribute returns a single attribute and throws AmbiguousMatchException
            // when a type carries several of that kind.
            var attribute = type.GetCustomAttribute<ScenarioAttribute>();
            if (attribute == null) return;

            // Indexer assignment replaces any existing entry instead of throwing, unlike Save.Add.
            Scenarios[type] = attribute;
        }

        private static void CacheUIView(Type type)
        {
            var attribute = type.GetCustomAttribute<UIViewAttribute>();
            if (attribute == null) return;

            UiViews[type] = attribute;
        }

        private static void CacheConsoleCommands(Type type)
        {
            var attribute = type.GetCustomAttribute<ConsoleCommandAttribute>();
            if (attribute == null) return;

            ConsoleCommands[type] = attribute;
        }
    }
}
