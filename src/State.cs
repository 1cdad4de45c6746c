/*
 * Holds one object per type and fills marked fields and properties by reflection. RegisterInState
 * stores an object under its class, or under its base class when both carry RegisterInState; Get
 * looks up by that exact type and returns null when it is absent. Resolve registers the object,
 * then walks from its runtime type up to object. On that walk [InjectState] fields get this State,
 * [Inject] members get the registered object of their declared type, and [SubInject] member values
 * are resolved in turn.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MELLAFEN
{
    public class State
    {
        /// <summary>
        /// Keyed by exact Type, so an object is found only under the single type it was registered
        /// with.
        /// </summary>
        private readonly Dictionary<Type, object> _objects = new();

        public void Resolve(object obj)
        {
            var type = obj.GetType();

            // Registration comes first, so an [Inject] member typed as the object's own key
            // receives the registered instance.
            RegisterInState(obj);

            var targetType = type;
            Type childType = null;

            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            do
            {
                var properties = targetType.GetProperties(flags);

                foreach (var property in properties)
                {
                    if (property.IsDefined(typeof(Inject)))
                    {
                        // DeclaredOnly shows each level only its own members; a base property is
                        // skipped when the type one level below declares one with the same name.
                        if (childType != null)
                        {
                            var childProp = childType.GetProperty(property.Name, flags);
                            if (childProp != null) continue;
                        }

                        // Members whose type is not registered keep their current value, and no
                        // error is logged.
                        if (!_objects.TryGetValue(property.PropertyType, out object service)) continue;

                        property.SetValue(obj, service);
                    }
                    else if (property.IsDefined(typeof(SubInject)))
                    {
                        if (childType != null)
                        {
                            var childProp = childType.GetProperty(property.Name, flags);
                            if (childProp != null) continue;
                        }

                        var value = property.GetValue(obj);
                        // The recursion also registers the sub-object if its type carries
                        // RegisterInState.
                        Resolve(value);
                    }
                }

                var fields = targetType.GetFields(flags);

                foreach (var field in fields)
                {
                    if (field.IsDefined(typeof(InjectState)))
                    {
                        // Only a field declared exactly as State can take it; any other type is
                        // logged and skipped.
                        if (field.FieldType != typeof(State))
                        {
                            Debug.LogError(
                                $"Failed inject state to {type}, field is on invalid type {field.FieldType}.");
                            continue;
                        }

                        field.SetValue(obj, this);
                    }
                    else if (field.IsDefined(typeof(Inject)))
                    {
                        // Fields get no name check against derived levels, unlike properties
                        // above.
                        if (!_objects.TryGetValue(field.FieldType, out object service)) continue;

                        field.SetValue(obj, service);
                    }
                    else if (field.IsDefined(typeof(SubInject)))
                    {
                        var value = field.GetValue(obj);
                        Resolve(value);
                    }
                }

                childType = targetType;
                targetType = targetType.BaseType;
                
            } while (targetType != null && targetType != typeof(object));
        }

        public void RegisterInState(object obj)
        {
            var type = obj.GetType();

            if (!type.IsDefined(typeof(RegisterInState))) return;

            // Only one level up: for B : A with both marked, B objects are stored under A, so
            // Get<A> finds them and Get<B> returns null.
            if (type.BaseType != null && type.BaseType.IsDefined(typeof(RegisterInState)))
            {
                type = type.BaseType;
            }
            
            // On a duplicate key the first object stays registered and the new one is only logged.
            if (_objects.TryAdd(type, obj)) return;

            Debug.LogError($"Failed to register {type} in State, it's already exists.");
        }

        public void Remove(object obj)
        {
            // Uses the runtime type as the key, which is not the key RegisterInState used when it
            // stored the object under its base class; Remove<T> names the key directly.
            var type = obj.GetType();
            _objects.Remove(type);
        }

        public void Remove<T>()
        {
            var type = typeof(T);
            _objects.Remove(type);
        }

        public T Get<T>() where T : class
        {
            return _objects.TryGetValue(typeof(T), out var obj)
                ? obj as T
                : null;
        }

        public object Get(Type type)
        {
            return _objects.TryGetValue(type, out var obj)
                ? obj
                : null;
        }
    }
}
