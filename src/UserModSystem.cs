/*
 * Discovers user mods on disk or from workshop items, reads each modmanifest.json, loads the
 * listed assemblies and records every public static method tagged with the Hook attribute under
 * its hook type. Loaded mods live in a UserMods collection; RemoveModsWithoutDependencies prunes
 * it, and ResloveType searches its assemblies. InvokeHook calls the matching method in each mod,
 * passing one shared ModContext whose state and content path are updated before each call. The
 * state-taking InvokeHook overload fills the cache that the object-array overload reads, so it
 * must run first.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
    public static class UserModSystem
    { 
        /// <summary>
        /// One context object is reused for every hook call, so hooks receive this same instance
        /// each time.
        /// </summary>
        private static readonly ModContext _modContext = new ModContext();
        
        /// <summary>
        /// Argument array handed to MethodInfo.Invoke; it is built once per state so repeated hook
        /// calls do not allocate a new one.
        /// </summary>
        private static object[] _parametersCached;
        private static UserMods _userModsCached;

        /// <summary>
        /// Letters here are any Unicode letters or digits; for example "my_mod2" passes while
        /// "my-mod", "my mod" and an empty name fail.
        /// </summary>
        public static bool IsValidModUniqueName(string name) =>
            !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_');

        public static void InvokeHook(State state, ModHookType hookType)
        {
            // The cache is rebuilt only when a different state arrives; further calls with the
            // same state reuse the earlier lookup.
            if(_modContext.State != state)
            {
                _modContext.SetState(state);
                _userModsCached = state.Get<UserMods>();
                _parametersCached = new[] { _modContext };
            }
            

            foreach (UserMod mod in _userModsCached.Values)
            {

                if (!mod.Hooks.TryGetValue(hookType, out MethodInfo hook)) 
                    continue;
                try
                {
                    // The content path is switched per mod before its hook runs, so a hook reading
                    // it gets its own mod's directory.
                    _modContext.SetContentPath(mod.ContentPath);
                    hook.Invoke(null, _parametersCached);
                }
                catch (Exception exception)
                {
                    // A failing hook is logged and the loop goes on, so one broken mod does not
                    // stop the hooks of the others; Invoke wraps the hook's own exception in a
                    // TargetInvocationException.
                    UnityEngine.Debug.Log($"Unexpected error in hook {hookType} for mod {mod.UniqueModName}: {exception}");
                }
            }
        }

        /// <summary>
        /// Uses the mod list cached by the state overload, which must have run at least once, and
        /// passes the caller's objects as the hook's arguments; the content path is not updated
        /// here.
        /// </summary>
        public static void InvokeHook(ModHookType hookType, params object[] objects)
        {
            foreach (UserMod mod in _userModsCached.Values)
            {

                if (!mod.Hooks.TryGetValue(hookType, out MethodInfo hook))
                    continue;
                try
                {
                    hook.Invoke(null, objects);
                }
                catch (Exception exception)
                {
                    UnityEngine.Debug.Log($"Unexpected error in hook {hookType} for mod {mod.UniqueModName}: {exception}");
                }
            }
        }

        /// <summary>
        /// Registers every ResourcesLoad hook with CustomResources; mods without that hook are
        /// skipped.
        /// </summary>
        public static void InitResourceHooks(UserMods mods)
        {
            foreach (UserMod mod in mods.Values)
            {
                if(mod.Hooks.TryGetValue(ModHookType.ResourcesLoad, out MethodInfo hook))
                {
                    CustomResources.RegisterHook(hook);
                }
            }
        }

        public static void LoadModifications(UserMods mods, string path)
        {
            // Clearing first means each load replaces the whole list, including mods put there by
            // LoadWorkshopModifications.
            mods.Values.Clear();
            try
            {
                if (!Directory.Exists(path))
                    return;

                // Path.Combine returns the second path unchanged when it is rooted, so absolute
                // subdirectory paths are kept and relative ones are resolved against the working
                // directory.
                foreach (string directory in Directory.GetDirectories(path))
                {
                    var mod = LoadModification(mods, Path.Combine(Directory.GetCurrentDirectory(), directory));
                    if (mod != null)
                    {
                        mod.Title = mod.UniqueModName;
                        mods.Values.Add(mod);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception ends the scan, but mods added before it stay in the list.
                UnityEngine.Debug.Log($"Load mods error: " + exception);
            }
        }

        public static void LoadWorkshopModifications(UserMods mods, Dictionary<ulong, WorkshopItem> workshopItems)
        {
            mods.Values.Clear();
            try
            {
                foreach (var entry in workshopItems)
                {
                    var mod = LoadModification(mods, entry.Value.ContentPath);
                    if (mod != null)
                    {
                        // The workshop key and title identify the mod here, whereas local mods use
                        // their unique name as the title.
                        mod.SteamItemId = entry.Key;
                        mod.Title = entry.Value.Title;
                        mods.Values.Add(mod);
                    }
                }
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.Log($"Load workshop mods error: " + exception);
            }
        }
        public static bool CreateModTemplate(string uniqueModName, string modPath)
        {
            var usermod = new UserMod();
            // File.WriteAllText does not create folders, so a missing modPath makes the write
            // throw and the method return false.
            var manifestPath = Path.Combine(modPath, "modmanifest.json");

            usermod.UniqueModName = uniqueModName;
            // Placeholder entry; Assembly.LoadFrom in LoadModification fails on it until it names
            // a real file, which discards the mod.
            usermod.Assemblies.Add("ModAssemblyFilenameHere");

            try
            {
                var node = SaveToJSON.CreateNode(usermod);
                File.WriteAllText(manifestPath, node.ToString());
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes mods whose dependencies are not all present by unique name. The check runs once
        /// against the list as it was before removal, so chains are not followed: if A depends on B
        /// and B depends on a missing C, only B is removed and A stays.
        /// </summary>
        public static void RemoveModsWithoutDependencies(UserMods mods)
        {
            bool HasMod(string id)
            {
                foreach (UserMod userMod in mods.Values)
                {
                    if (userMod.UniqueModName.Equals(id))
                        return true;
                }
                return false;
            }

            // Mods are collected first and removed afterwards, since removing from mods.Values
            // inside the foreach would invalidate the enumeration.
            var disabled = new List<UserMod>();
            foreach (UserMod userMod in mods.Values)
            {
                bool allDependenciesSolved = true;
                foreach (string dependency in userMod.Dependencies)
                {
                    if (!HasMod(dependency))
                    {
                        allDependenciesSolved = false;
                        break;
                    }
                }
                if (!allDependenciesSolved)
                    disabled.Add(userMod);
            }
            foreach (UserMod userMod2 in disabled)
            {
                // Clearing hooks and loaded assemblies leaves the removed mod with nothing to
                // invoke or search.
                userMod2.LoadedAssemblies.Clear();
                userMod2.Hooks.Clear();
                mods.Values.Remove(userMod2);
                UnityEngine.Debug.Log("Disabled mod " + userMod2.UniqueModName + ", no dependencies available.");
            }
        }

        public static Type ResloveType(UserMods userMods, string fullName)
        {
            // Type.GetType with a name that is not assembly-qualified finds types only in the
            // calling assembly and the core library; mod assemblies are searched next in list
            // order and the first match wins, so a name defined by two mods resolves to the
            // earlier one.
            var type = Type.GetType(fullName);
            if(type != null)
            {
                return type;
            }

            foreach(var mod in userMods.Values)
            {
                foreach(var assembly in mod.LoadedAssemblies)
                {
                    type = assembly.GetType(fullName);
                    if(type != null)
                    {
                        return type;
                    }
                }
            }

            return null;
        }

        private static UserMod LoadModification(UserMods userMods, string modDirectory)
        {
            try
            {
                string text = File.ReadAllText(Path.Combine(modDirectory, "modmanifest.json"));
                // An existing but empty manifest is rejected here; a missing one makes ReadAllText
                // throw, which the catch below logs.
                if (string.IsNullOrEmpty(text))
                {
                    UnityEngine.Debug.Log("Failed load modmanifest.json in " + modDirectory + " directory.");
                    return null;
                }
                var userMod = new UserMod();
                var node = JSON.Parse(text);
                LoadFromJSON.LoadJSON(userMod, node);
                userMod.ContentPath = modDirectory;
                // Assemblies load in manifest order. If any fails, the whole mod is discarded,
                // though assemblies loaded before the failure remain in userMods.ModAssemblies.
                foreach (string assemblyFileName in userMod.Assemblies)
                {
                    var assembly = Assembly.LoadFrom(Path.Combine(modDirectory, assemblyFileName));
                    GrabMethods(userMod, assembly);
                    userMod.LoadedAssemblies.Add(assembly);
                    // The shared list holds each assembly once even when several mods list the
                    // same file.
                    if (!userMods.ModAssemblies.Contains(assembly))
                    {
                        userMods.ModAssemblies.Add(assembly);
                    }
                }
                return userMod;
            }
            catch (Exception exception)
            {
                UnityEngine.Debug.Log($"Failed init mod in {modDirectory} directory, reason: {exception}.");
            }
            return null;
        }

        private static void GrabMethods(UserMod mod, Assembly assembly)
        {
            foreach (var type in assembly.DefinedTypes)
            {
                var methodInfos = type.GetMethods(BindingFlags.Static | BindingFlags.Public);

                foreach (MethodInfo method in methodInfos)
                {
                    Hook hookProps = method.GetCustomAttribute<Hook>();
                    if (hookProps != null)
                    {
                        // A second method for the same hook type is logged and then replaces the
                        // first, so each mod keeps one method per hook type, across all its
                        // assemblies.
                        if (mod.Hooks.ContainsKey(hookProps.HookType))
                        {
                            UnityEngine.Debug.Log($"Mod {mod.UniqueModName} already has hook {hookProps.HookType}");
                        }
                        mod.Hooks[hookProps.HookType] = method;
                    }
                }
            }
        }
    }
}
