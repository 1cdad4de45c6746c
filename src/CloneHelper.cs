/*
 * Deep-copies object graphs by reflection. DeepClone handles null and the cast, while
 * DeepCloneObject recurses through arrays, lists, dictionaries, sets and plain objects, cloning
 * every element, key, value, field and writable property. Strings, value types and Unity objects
 * are returned as they are, so a clone shares them with the original. New instances come from
 * Activator.CreateInstance, so each collection or class type reached needs a public parameterless
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
    public static class CloneHelper
    {
        public static T DeepClone<T>(this T obj)
        {
            if (obj is null)
            {
                return default(T);
            }

            return (T)DeepCloneObject(obj);
        }

        private static object DeepCloneObject(object obj)
        {
            if (obj == null) return null;

            var type = obj.GetType();

            // A boxed value type is returned as it is, so reference fields inside a struct stay
            // shared with the original. Strings are immutable and have to be caught here, before
            // the IEnumerable check further down.
            if (type.IsValueType || type == typeof(string))
                return obj;
            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) // We will not clone any unity object like ScriptableObjects 
                return obj;

            // Arrays are handled before the IList check because arrays implement IList but have no
            // parameterless constructor for Activator.
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var originalArray = (Array)obj;
                var clonedArray = Array.CreateInstance(elementType, originalArray.Length);
                for (int i = 0; i < originalArray.Length; i++)
                {
                    clonedArray.SetValue(DeepCloneObject(originalArray.GetValue(i)), i);
                }
                return clonedArray;
            }

            // The list is rebuilt by cloning each element in enumeration order into a new instance
            // of the same concrete type.
            if (typeof(IList).IsAssignableFrom(type))
            {
                var clonedList = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)obj)
                {
                    clonedList.Add(DeepCloneObject(item));
                }
                return clonedList;
            }

            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var clonedDictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)obj)
                {
                    // Both the key and the value are cloned before they are added.
                    clonedDictionary.Add(DeepCloneObject(entry.Key), DeepCloneObject(entry.Value));
                }
                return clonedDictionary;
            }

            // Matches any type that implements the generic set interface.
            var setInterface = Array.Find(type.GetInterfaces(), i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISet<>));
            // Sets are found through their generic ISet<> interface, and each cloned item is added
            // by calling that interface's Add method through reflection.
            if (setInterface != null)
            {
                var clonedHashSet = Activator.CreateInstance(obj.GetType());
                var addMethod = setInterface.GetMethod("Add");
                foreach (var item in (IEnumerable)obj)
                {
                    addMethod.Invoke(clonedHashSet, new object[] { DeepCloneObject(item) });
                }
                return clonedHashSet;
            }

            if (typeof(IEnumerable).IsAssignableFrom(type))
            {
                var clonedList = (IEnumerable)Activator.CreateInstance(type);
                foreach (var item in (IEnumerable)obj)
                {
                    ((IList)clonedList).Add(DeepCloneObject(item));
                }
                return clonedList;
            }

            var cloned = Activator.CreateInstance(type);
            // Every instance field, public or private, is cloned recursively; readable and
            // writable properties are then set again from their cloned getter values.
            foreach (var field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(cloned, DeepCloneObject(field.GetValue(obj)));
            }

            foreach (var prop in type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance))
            {
                if (prop.CanWrite && prop.CanRead)
                {
                    prop.SetValue(cloned, DeepCloneObject(prop.GetValue(obj)));
                }
            }

            return cloned;
        }
    }
}
