/*
 * Loads Unity assets by asking registered hook methods first and falling back to Resources.Load.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
	public static class CustomResources
	{
		/// <summary>
		/// Hooks are invoked with a null target and one argument, so each one must be a static
		/// method taking a single string-compatible parameter.
		/// </summary>
		public static void RegisterHook(MethodInfo loadHook)
		{
			_hooks.Add(loadHook);
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path);
		}

		/// <summary>
		/// The first hook to return a UnityEngine.Object wins. A non-null result of any other type
		/// logs an error and stops the search, so Resources.Load is used instead.
		/// </summary>
		public static Object Load(string path)
		{
			// One shared argument array is reused for every call instead of allocating a new one.
			_parametersCached[0] = path;

			foreach (var hook in _hooks)
			{
				var result = hook.Invoke(null, _parametersCached);
				if (result != null)
				{
					if (result is Object unityObject)
					{
						return unityObject;
					}
					else
					{
						Debug.LogError($"Failed to load resource at {path} with hook. Loaded object is not UnityObject!");
						break;
					}
				}
			}

			return Resources.Load(path);
		}

		private static object[] _parametersCached = new object[1];
		private static List<MethodInfo> _hooks = new List<MethodInfo>();
	}
}
