// Stand-in for the engine's object copying (Instantiate): new instances and serialized field copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        /// <summary>
        /// Nested serializable classes are not copied past 8 levels here; Unity's serializer stops
        /// at a depth of 10.
        /// </summary>
        private const int MaxDepth = 8;

        private static readonly Assembly _engineAssembly = typeof(Object).Assembly;

        public static object New(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)New(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CopyNode(source, map, sources);
            foreach (Component c in sources)
            {
                Component target = (Component)map[c];
                CopyFields(c, target, map, 0);
                if (c is Behaviour b)
                {
                    ((Behaviour)target).SetEnabledSilently(b.enabled);
                }
            }
            root.name = source.name + "(Clone)";
            MarkScene(root);
            Transform t = root.transform;
            if (parent != null)
            {
                t._parent = parent;
                parent._children.Add(t);
                root._isAsset = parent.gameObject._isAsset;
                if (worldPositionStays)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            else
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            Lifecycle.ActivationChanged(root, false);
            return (Object)map[original];
        }

        private static GameObject CopyNode(GameObject source, Dictionary<object, object> map, List<Component> sources)
        {
            GameObject copy = new GameObject(source.name, true, source.transform.GetType());
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy._activeSelf = source._activeSelf;
            copy._isPlaceholder = source._isPlaceholder;
            copy.transform.CopyPlacement(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component target = (Component)New(c.GetType());
                copy.Attach(target);
                map[c] = target;
                sources.Add(c);
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject childCopy = CopyNode(child.gameObject, map, sources);
                childCopy.transform._parent = copy.transform;
                copy.transform._children.Add(childCopy.transform);
            }
            return copy;
        }

        internal static void MarkScene(GameObject go)
        {
            go._isAsset = false;
            go._scene = SceneManagement.SceneManager.GetActiveScene();
            foreach (Transform child in go.transform._children)
            {
                MarkScene(child.gameObject);
            }
        }

        /// <summary>Engine base classes whose own fields are engine state, not serialized values.</summary>
        public static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
        }

        /// <summary>The instance fields a copy carries: the game's serialized fields, and every field of an engine stand-in type.</summary>
        public static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (t.Assembly == _engineAssembly || IsSerialized(f))
                    {
                        yield return f;
                    }
                }
            }
        }

        public static bool IsSerialized(FieldInfo f)
        {
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType);
        }

        public static bool IsSerializableType(Type t)
        {
            // Any struct passes here, so a public field of a struct without [Serializable] is
            // copied; Unity copies only its built-in structs and those marked [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                // Jagged arrays and lists of lists pass this check and are copied here; Unity does
                // not serialize nested containers, so its copies do not carry them over.
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType)
            {
                return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializableType(t.GetGenericArguments()[0]);
            }
            return t.IsClass && !t.IsAbstract && (t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == _engineAssembly) && !typeof(Delegate).IsAssignableFrom(t);
        }

        public static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in CopiedFields(source.GetType()))
            {
                object sourceValue = f.GetValue(source);
                object current = f.GetValue(target);
                // As the engine does, a serializable class that the constructor already made is filled in
                // place, so what it does not serialize stays as the constructor built it.
                if (current != null && sourceValue != null && current.GetType() == sourceValue.GetType() && !(current is Object)
                    && !(current is IList) && !(current is string) && !current.GetType().IsValueType && depth < MaxDepth)
                {
                    CopyFields(sourceValue, current, map, depth + 1);
                    continue;
                }
                if (TryCopyValue(sourceValue, map, depth, out object value))
                {
                    f.SetValue(target, value);
                }
            }
        }

        private static bool TryCopyValue(object value, Dictionary<object, object> map, int depth, out object copy)
        {
            // A null value stays null in the copy; Unity's serializer gives a null field of a
            // serializable class a new instance, and a null array or List an empty one.
            copy = value;
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            Type type = value.GetType();
            if (!IsSerializableType(type) || depth >= MaxDepth)
            {
                return false;
            }
            if (value is Array array)
            {
                Array newArray = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopyValue(array.GetValue(i), map, depth + 1, out object element))
                    {
                        newArray.SetValue(element, i);
                    }
                }
                copy = newArray;
                return true;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList newList = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    newList.Add(TryCopyValue(item, map, depth + 1, out object element) ? element : null);
                }
                copy = newList;
                return true;
            }
            // The copy takes the runtime type of the value, so a subclass stays a subclass; Unity
            // serializes such a field by its declared type unless it has [SerializeReference], so
            // its copy is of that declared type.
            object instance = New(type);
            CopyFields(value, instance, map, depth + 1);
            copy = instance;
            return true;
        }
    }
}
