/*
 * A UserMod describes one loaded mod: its unique name, content path, title, assemblies and
 * dependencies, plus one hook method per ModHookType. UserMods is the state-registered list that
 * Bootstrap creates, fills through UserModSystem, and hands to TypeCache.
 */
using System.Collections.Generic;
using System.Reflection;

namespace MELLAFEN
{
    public class UserMod
    {
        [Save] public string UniqueModName;
        public string ContentPath;
        public string Title;
        public ulong SteamItemId;
        [Save] public List<string> Assemblies = new List<string>();
        [Save] public List<string> Dependencies = new List<string>();
        [Save] public List<string> SteamTags = new List<string>();
        
        /// <summary>
        /// Keyed by hook type, so a mod holds at most one method per ModHookType.
        /// </summary>
        public Dictionary<ModHookType, MethodInfo> Hooks = new Dictionary<ModHookType, MethodInfo>();

        public List<Assembly> LoadedAssemblies = new List<Assembly>();

        /// <summary>
        /// File name of each mod's manifest.
        /// </summary>
        public const string MOD_MANIFEST_FILENAME = "modmanifest.json";
    }

    [RegisterInState]
    public class UserMods : IWrapTypeOnSave
    {
        [Save] public readonly List<UserMod> Values = new List<UserMod>();
        public List<Assembly> ModAssemblies = new List<Assembly>();
    }
}
