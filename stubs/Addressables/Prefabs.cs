// Stand-in for the engine's prefab assets: a prefab ships in the data folder as a JSON file, KEY.prefab,
// holding its root's components by full type name and just the serialized values the code needs. The
// stand-in builds it as the engine deserializes a prefab, under an inactive store (nothing of it runs
// until an instance is made), and fills each serialized reference the file leaves out: a child object
// for a GameObject or Transform, a child carrying the component for a component type (filled in turn),
// empty lists, arrays and events.
// In a file, a GameObject, Transform or component value is a path of children from the root ("a/b"),
// made when missing, or an object: the child named after the field, holding that component with those
// values ("$type" names it where the field's type is abstract; for a GameObject or Transform, its
// components by type name, and "m_IsActive": false for an object that starts inactive). A list of them
// names its children field0, field1, ... Beside a component's values, a key that names a component
// type is another component of its object; in a list of components, a key that names no type is a
// child of that name holding its components (a button that no field holds). An asset
// (ScriptableObject, art) takes its key. An event (a button's onClick) is the list of its persistent
// calls, the listeners set in the editor: { "target": PATH, "type": COMPONENT, "method": NAME }, the
// target being the component of that full type name at that path of children from the root ("" for
// the root, made when missing) and the method its one without arguments, or, with "argument": VALUE
// (an int, float, string or bool), the one taking that static argument. Other values are as Unity
// serializes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine.AddressableAssets
{
    public static class PrefabBuilder
    {
        private const int MaxDepth = 8;
        private static GameObject _store;
        private static readonly HashSet<Transform> Declared = new HashSet<Transform>();

        /// <summary>The prefab in the file, built under the key's name.</summary>
        internal static GameObject Build(string key, string file)
        {
            if (_store == null)
            {
                _store = new GameObject("Prefabs");
                _store.SetActive(false);
            }
            var root = new GameObject(Path.GetFileNameWithoutExtension(key));
            root.transform.SetParent(_store.transform, false);
            Declared.Clear();
            AddComponents(root.transform, JObject.Parse(File.ReadAllText(file)), root.transform);
            foreach (Component component in root.GetComponentsInChildren<Component>(true).Where(c => !(c is Transform)))
            {
                Wire(component, component.transform == root.transform ? 0 : 1);
            }
            Declared.Clear();
            return root;
        }

        /// <summary>
        /// Fills every empty serialized reference of the component, as a prefab holds it: a child
        /// object for a GameObject or Transform, a child carrying the component for a component type
        /// (filled in turn), empty lists, arrays and events. The engine's part: host/ fills the scene
        /// objects it creates with it.
        /// </summary>
        public static T Wire<T>(T component, int depth = 0) where T : Component
        {
            WireFields(component, component.transform, depth);
            return component;
        }

        private static void AddComponents(Transform place, JObject components, Transform root)
        {
            foreach (JProperty property in components.Properties())
            {
                if (property.Name == "m_IsActive")
                {
                    place.gameObject.SetActive((bool)property.Value);
                    continue;
                }
                Type type = FindType(property.Name, false);
                if (type == null)
                {
                    AddComponents(Child(place, property.Name, true).transform, (JObject)property.Value, root);
                    continue;
                }
                Component component = place.gameObject.GetComponent(type) ?? place.gameObject.AddComponent(type);
                Fill(component, (JObject)property.Value, place, root);
            }
        }

        private static void Fill(object target, JObject values, Transform owner, Transform root)
        {
            foreach (JProperty property in values.Properties())
            {
                FieldInfo field = SerializedFields(target.GetType()).FirstOrDefault(f => f.Name == property.Name);
                if (field != null)
                {
                    field.SetValue(target, Read(field.FieldType, property.Value, owner, field.Name, root));
                    continue;
                }
                PropertyInfo engineValue = target.GetType().GetProperty(property.Name);
                if (engineValue == null && target is Component component && FindType(property.Name, false) != null)
                {
                    AddComponents(component.transform, new JObject(property), root);
                    continue;
                }
                // The engine's own components keep their serialized values behind properties.
                if (engineValue == null) throw new InvalidDataException($"{target.GetType().Name} has no serialized field {property.Name}");
                engineValue.SetValue(target, Read(engineValue.PropertyType, property.Value, owner, property.Name, root));
            }
        }

        private static object Read(Type type, JToken token, Transform owner, string name, Transform root)
        {
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                Transform place = token.Type == JTokenType.String ? PathFrom(root, (string)token) : Child(owner, name, true).transform;
                if (token is JObject values)
                {
                    if (values["$type"] != null)
                    {
                        type = FindType((string)values["$type"]);
                        values.Remove("$type");
                    }
                    if (type == typeof(GameObject) || type == typeof(Transform) || type == typeof(RectTransform)) AddComponents(place, values, root);
                    else Fill(place.gameObject.GetComponent(type) ?? place.gameObject.AddComponent(type), values, place, root);
                }
                if (type == typeof(GameObject)) return place.gameObject;
                return place.gameObject.GetComponent(type) ?? place.gameObject.AddComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return AddressablesContent.Load((string)token, type);
            }
            if (typeof(UnityEventBase).IsAssignableFrom(type) && token is JArray calls)
            {
                var unityEvent = (UnityEventBase)Activator.CreateInstance(type, true);
                foreach (JToken call in calls)
                {
                    Type targetType = FindType((string)call["type"]);
                    Transform target = PathFrom(root, (string)call["target"]);
                    object argument = call["argument"] is JValue value
                        ? value.Type switch { JTokenType.Integer => (int)value, JTokenType.Float => (float)value, _ => value.Value }
                        : null;
                    unityEvent.AddPersistentListener(target.gameObject.GetComponent(targetType) ?? target.gameObject.AddComponent(targetType), (string)call["method"], argument);
                }
                return unityEvent;
            }
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null && token is JArray array)
            {
                var items = array.Select((item, i) => Read(element, item, owner, name + i, root)).ToList();
                IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    if (type.IsArray) list[i] = items[i];
                    else list.Add(items[i]);
                }
                return list;
            }
            if (token is JObject plain && IsPlainClass(type))
            {
                object instance = NewPlain(type);
                Fill(instance, plain, owner, root);
                WireFields(instance, owner, owner == root ? 0 : 1);
                return instance;
            }
            return token.ToObject(type, JsonSerializer.Create(AddressablesContent.SerializedFieldSettings));
        }

        private static Transform PathFrom(Transform root, string path)
        {
            Transform place = root;
            foreach (string name in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                place = Child(place, name, true).transform;
            }
            return place;
        }

        private static void WireFields(object target, Transform owner, int depth)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                object value = field.GetValue(target);
                Type type = field.FieldType;
                if (value is Object o && o != null || value != null && !(value is Object))
                {
                    continue;
                }
                // A bare object or transform is a place in the prefab: it sits beside its owner, so
                // code that moves the owner under it makes no loop.
                Transform place = depth == 0 ? owner : owner.parent;
                if (type == typeof(GameObject))
                {
                    field.SetValue(target, Child(place, field.Name));
                }
                else if (type == typeof(Transform) || type == typeof(RectTransform))
                {
                    field.SetValue(target, Child(place, field.Name).transform);
                }
                else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && depth < MaxDepth)
                {
                    GameObject child = Child(owner, field.Name);
                    Component part = child.GetComponent(type) ?? child.AddComponent(type);
                    field.SetValue(target, part);
                    WireFields(part, part.transform, depth + 1);
                }
                else if (typeof(UnityEventBase).IsAssignableFrom(type) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (IsPlainClass(type) && depth < MaxDepth)
                {
                    object plain = NewPlain(type);
                    field.SetValue(target, plain);
                    WireFields(plain, owner, depth + 1);
                }
            }
        }

        private static bool IsPlainClass(Type type) =>
            type.IsClass && type.IsSerializable && !typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !(type.Namespace ?? "").StartsWith("System");

        /// <summary>As the engine does, a serialized class without a parameterless constructor is made uninitialised.</summary>
        private static object NewPlain(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(GameObject.IsSerialized))
                {
                    yield return field;
                }
            }
        }

        /// <summary>A new child of the parent, or the one of that name that the prefab's file made.</summary>
        private static GameObject Child(Transform parent, string name, bool declared = false)
        {
            foreach (Transform existing in parent)
            {
                if (existing.gameObject.name == name && Declared.Contains(existing)) return existing.gameObject;
            }
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            if (declared) Declared.Add(go.transform);
            return go;
        }

        private static Type FindType(string name, bool required = true) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? (required ? throw new InvalidDataException("no component type " + name) : (Type)null);
    }
}
