/*
 * Fills objects from SimpleJSON nodes by reflection. Members marked [Save] are read by name and
 * converted by CreateObjectFromJSON, which recurses into lists, dictionaries and nested objects.
 * IManualLoad lets a type take over its own loading, and IAfterLoad runs once members are set.
 * Registered resolvers, validators and activators let callers control how wrapped and custom types
 * are found and built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SimpleJSON;
using UnityEngine;

namespace MELLAFEN
{
	public static class LoadFromJSON
	{
		/// <summary>
		/// These types skip ParseHelper even when it has a parser for them, and are built through
		/// the class or struct path instead.
		/// </summary>
		private static List<Type> _ignoreParseHelperTypes = new List<Type>()
		{
			typeof(PerkParameter),
			typeof(DmgInfo)
		};

		private static List<Func<string, Type>> _wrappedTypeResolvers = new List<Func<string, Type>>();
		private static Dictionary<Type, Func<Type, JSONNode, object>> _customActivators = new Dictionary<Type, Func<Type, JSONNode, object>>();
		private static Dictionary<Type, Func<Type, JSONNode, bool>> _customValidators = new Dictionary<Type, Func<Type, JSONNode, bool>>();

		public static void AddCustomActivator(Type type, Func<Type, JSONNode, object> func)
		{
			_customActivators.Add(type, func);
		}

		public static void AddCustomValidator(Type type, Func<Type, JSONNode, bool> func)
		{
			_customValidators.Add(type, func);
		}

		/// <summary>
		/// Register custom type resolver for wrapped types save.
		/// </summary>
		public static void AddCustomTypeResolver(Func<string, Type> func)
		{
			_wrappedTypeResolvers.Add(func);
		}

		/// <summary>
		/// Only IWrapTypeOnSave objects also load members declared on their base types.
		/// </summary>
		public static void LoadJSON(this object obj, JSONNode node)
		{
			if (obj is IManualLoad manualLoad)
			{
				manualLoad.OnManualLoad(node);
			}
			else
			{
				LoadFieldsAndProperties(obj, node, obj is IWrapTypeOnSave);
			}

			if (obj is IAfterLoad afterLoad)
			{
				afterLoad.OnAfterLoad();
			}
		}

		/// <summary>
		/// Each pass reads only members declared on the current type, then moves to its base type.
		/// This continues while deepHierarchy is true and the base is not object. For example, with
		/// deepHierarchy false, only the object's exact type is read. A key absent from node leaves
		/// that member's current value untouched.
		/// </summary>
		public static void LoadFieldsAndProperties(object obj, JSONNode node, bool deepHierarchy)
		{
			Type type = obj.GetType();
			Type readType = null;

			BindingFlags bindings = BindingFlags.Public
			                        | BindingFlags.Instance
			                        | BindingFlags.NonPublic
			                        | BindingFlags.DeclaredOnly;

			do
			{
				var property = type.GetProperties(bindings);
				foreach (var info in property)
				{
					var attribute = info.GetCustomAttribute<Save>();
					if (attribute is null)
					{
						continue;
					}

					if (readType is not null && readType.GetProperty(info.Name, bindings) is not null)
					{
						// Some types may override properties (mark them as Save), we should get childest one from C# standpoint.
						continue;
					}

					JSONNode childNode = node[info.Name];
					if (childNode != null)
					{
						var value = CreateObjectFromJSON(childNode, info.PropertyType);
						info.SetValue(obj, value, null);
					}
				}

				var field = type.GetFields(bindings);
				foreach (FieldInfo info in field)
				{
					Load(info);
				}

				void Load(FieldInfo field)
				{
					var attribute = field.GetCustomAttribute<Save>();
					if (attribute is null)
					{
						return;
					}

					JSONNode childNode = node[field.Name];
					if (childNode != null)
					{
						var value = CreateObjectFromJSON(childNode, field.FieldType);
						field.SetValue(obj, value);
					}
				}

				readType = type;
				type = type.BaseType;
			} while (deepHierarchy && type is not null && type != typeof(object));
		}

		/// <summary>
		/// Returns null on empty or unloadable input; an error is also logged when the type is
		/// unsupported.
		/// </summary>
		private static object CreateObjectFromJSON(JSONNode node, Type type)
		{
			/**
			 * handle special cases first
			 */
			if (type == typeof(bool[]))
			{
				if (node.IsArray)
				{
					JSONArray ja = node.AsArray;
					bool[] baobj = new bool[ja.Count];
					for (int i = 0; i < ja.Count; i++)
					{
						baobj[i] = ja[i].AsBool;
					}

					return baobj;
				}
				Debug.LogError($"Expected JSONArray for bool[], but got: {node}");
				return default;
			}

			// List items that come back null are dropped. Dictionaries are read from an array of
			// {"Key","Value"} objects, and a duplicate key throws. A node that is not an array
			// falls through to the error below.
			if(type.IsGenericType)
			{
				if (type.GetGenericTypeDefinition() == typeof(List<>))
				{
					JSONArray jlobj = node.AsArray;
					Type listItemType = type.GetGenericArguments()[0];
					// Create an instance of the generic list
					IList lobj = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(listItemType));
					// Iterate over the JSON array and deserialize each item
					foreach (JSONNode itemNode in jlobj.Children)
					{
						object item = CreateObjectFromJSON(itemNode, listItemType);
						if (item is not null)
						{
							lobj.Add(item);
						}
					}

					return lobj;
				}

				if (type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
				{
					JSONArray jsObj = node.AsArray;
					Type keyType = type.GetGenericArguments()[0];
					Type valueType = type.GetGenericArguments()[1];
					// Create an instance of the generic dictionary
					IDictionary obj = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, valueType));
					if (jsObj != null)
					{
						foreach (JSONNode itemNode in jsObj.Children)
						{
							JSONNode keyNode = itemNode["Key"];
							JSONNode valueNode = itemNode["Value"];

							// Deserialize key
							var keyObj = CreateObjectFromJSON(keyNode, keyType);
							// Deserialize value
							var valueObj = CreateObjectFromJSON(valueNode, valueType);
							// Add to the dictionary
							obj.Add(keyObj, valueObj);
						}

						return obj;
					}
				}

				Debug.LogError($"Failed load data of type {type} from JSON, unknown generic type.");
				return null;
			}

			/**
			 * Main type conversion stuff
			 */
			if (ParseHelper.HasParserForType(type) && !_ignoreParseHelperTypes.Contains(type))
			{
				/**
				 * Primitive
				 */
				if (string.IsNullOrEmpty(node.Value) && node.Count == 0)
				{
					return null;
				}

				return ParseHelper.ParseByType(type, node.Value);
			}
			if (type.IsClass || type.IsStruct())
			{
				/**
				 * Classes
				 */
				if (string.IsNullOrEmpty(node.Value) && node.Count == 0)
				{
					return null;
				}
				
				// The saved "Type" string is passed to the resolvers in registration order, and
				// the first non-null result is used. With no resolvers registered, the declared
				// type is kept. If resolvers exist and all return null, the value loads as null.
				// Either way, members are then read from "Content".
				bool wrapped = typeof(IWrapTypeOnSave).IsAssignableFrom(type);
				if (wrapped)
				{
					JSONNode typeNode = node[nameof(IWrapTypeOnSave.Type)];
					foreach (var func in _wrappedTypeResolvers)
					{
						type = func(typeNode);
						if (type is not null)
						{
							break;
						}
					}

					if (type is null)
					{
						Debug.LogError($"Failed load json, unable to resolve unknown type '{typeNode}.'");
						return null;
					}

					node = node[nameof(IWrapTypeOnSave.Content)];
				}

				object obj = null;

				// Validators match only the exact type. An activator is looked up by exact type
				// first, then by the first registered key the type is assignable to. If neither
				// produces an object, a parameterless constructor is used.
				if (_customValidators.TryGetValue(type, out var validator))
				{
					if(!validator(type, node))
					{
						return null;
					}
				}

				if (_customActivators.TryGetValue(type, out var activator))
				{
					obj = activator(type, node);
				}
				else
				{
					foreach (var activatorObj in _customActivators)
					{
						if (!activatorObj.Key.IsAssignableFrom(type))
						{
							continue;
						}

						obj = activatorObj.Value(type, node);
						break;
					}

					if (obj is null)
					{
						obj = Activator.CreateInstance(type);
					}
				}

				if (obj is IManualLoad manualLoad)
				{
					manualLoad.OnManualLoad(node);
				}
				else
				{
					LoadFieldsAndProperties(obj, node, wrapped);
				}

				if (obj is IAfterLoad afterLoad)
				{
					afterLoad.OnAfterLoad();
				}

				return obj;
			}

			Debug.LogError($"Failed load data of type {type} from JSON.");
			return null;
		}
	}
}
