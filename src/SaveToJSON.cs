/*
 * Turns an object into a SimpleJSON node, recursing into members and elements. Checks run in a
 * fixed order: null gives an empty object, IManualSave types build their own node, types
 * ParseHelper can stringify become strings, and bool arrays become arrays. List<> and
 * Dictionary<,> become arrays, and remaining classes or structs become objects holding the members
 * TypeCache.Save lists for them. Anything else is logged and yields null.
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
    public static class SaveToJSON
    {
        public static JSONNode CreateNode(object obj)
        {
            if (obj == null)
            {
                return new JSONObject();
            }

            var type = obj.GetType();

            if (obj is IManualSave m)
            {
                var node = m.OnManualSave();

                // IWrapTypeOnSave adds the full type name next to the content, in the same
                // Type/Content shape used for reflected objects below.
                if (obj is IWrapTypeOnSave)
                {
                    var json = new JSONObject
                    {
                        ["Type"] = type.FullName,
                        ["Content"] = node
                    };

                    return json;
                }

                return node;
            }

            if (ParseHelper.CanConvertToString(type))
            {
                return new JSONString(ParseHelper.ConvertToString(obj));
            }

            if (type == typeof(bool[]))
            {
                var array = new JSONArray();

                foreach (var value in (bool[])obj)
                {
                    array.Add(value);
                }

                return array;
            }
            
            if (type.IsGenericType)
            {
                var generic = type.GetGenericTypeDefinition();
                // Only constructed List<> and Dictionary<,> types match; a non-generic class
                // deriving from them falls through to the member-based branch.
                if (generic == typeof(List<>))
                {
                    var array = new JSONArray();
                    var objArray = (IList)obj;
                    for (int i = 0; i < objArray.Count; i++)
                    {
                        array.Add(CreateNode(objArray[i]));
                    }

                    return array;
                }

                if (generic == typeof(Dictionary<,>))
                {
                    // Each entry becomes a {Key, Value} object in an array, so keys of any
                    // convertible type are kept, not only strings.
                    var array = new JSONArray();
                    var objDictionary = (IDictionary)obj;
                    foreach (var key in objDictionary.Keys)
                    {
                        var jsonKeyValue = new JSONObject
                        {
                            ["Key"] = CreateNode(key),
                            ["Value"] = CreateNode(objDictionary[key])
                        };
                        array.Add(jsonKeyValue);
                    }

                    return array;
                }
            }

            if (type.IsClass || SerializationHelper.IsStruct(type))
            {
                var save = new JSONObject();

                // OnBeforeSave runs before any member is read, so the values written below already
                // reflect its changes.
                if (obj is IBeforeSave beforeSave)
                {
                    beforeSave.OnBeforeSave();
                }

                var currentType = type;
                Type childType = null;
                var isWrapType = obj is IWrapTypeOnSave;
                var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

                // The cache holds only members declared by each type. Without IWrapTypeOnSave the
                // body runs once, so [Save] members inherited from base classes are not written;
                // with it the walk continues through base types until object or MonoBehaviour.
                do
                {
                    if (TypeCache.Save.TryGetValue(currentType, out var cache))
                    {
                        foreach (var (property, saveInfo) in cache.Properties)
                        {
                            // A base property is skipped when the type one level below declares a
                            // property of the same name, so the more derived value is the one
                            // written.
                            if (childType != null)
                            {
                                var childProp = childType.GetProperty(property.Name, flags);
                                if (childProp != null) continue;
                            }

                            save[property.Name] = CreateNode(property.GetValue(obj));
                        }

                        foreach (var (field, saveInfo) in cache.Fields)
                        {
                            save[field.Name] = CreateNode(field.GetValue(obj));
                        }
                    }

                    childType = currentType;
                    currentType = currentType.BaseType;

                } while (isWrapType && currentType != null && currentType != typeof(object) && currentType != typeof(MonoBehaviour));
                
                if (isWrapType)
                {
                    var json = new JSONObject
                    {
                        ["Type"] = type.FullName,
                        ["Content"] = save
                    };

                    return json;
                }

                return save;
            }

            // Callers receive null here rather than an empty object.
            Debug.LogError(
                $"Failed create json node from obj of type {obj.GetType()}, no converters to JSON for type {type}.");
            return null;
        }
    }
}
