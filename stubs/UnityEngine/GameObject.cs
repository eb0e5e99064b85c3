// Stand-in for the Unity engine: GameObject and Transform/RectTransform hierarchy with activation and
// the component lifecycle. Every transform is a RectTransform so UI and world objects share one type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool KeptOnLoad;
        internal bool Destroying;
        private bool _activeSelf = true;
        private bool _wasActiveInHierarchy;
        private bool _suspended;
        private readonly Transform _transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components) AddComponent(type);
        }

        private GameObject(string name, bool suspended)
        {
            this.name = name;
            _suspended = suspended;
            _transform = new RectTransform();
            _transform.Owner = this;
            ComponentList.Add(_transform);
            _wasActiveInHierarchy = !suspended;
            PlayerLoop.Register(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !IsDestroyed && !_suspended && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Only the first type of each RequireComponent is added here, whereas Unity also adds
            // the second and third types the attribute can name.
            foreach (RequireComponent requirement in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                if (requirement.m_Type0 != null && GetComponent(requirement.m_Type0) == null) AddComponent(requirement.m_Type0);
            }
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform)) return _transform;
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.Owner = this;
            ComponentList.Add(component);
            if (activeInHierarchy) PlayerLoop.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => ComponentList.OfType<T>().FirstOrDefault(c => !(c is Object o) || o);

        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && c);

        public T[] GetComponents<T>() => ComponentList.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.ComponentList.OfType<T>());
            foreach (Transform child in go._transform.Children.ToArray()) CollectInChildren(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.ComponentList.OfType<T>());
            }
            return result.ToArray();
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshActiveState();
        }

        /// <summary>Runs Awake/OnEnable or OnDisable on this subtree where its active-in-hierarchy state changed.</summary>
        internal void RefreshActiveState()
        {
            bool now = activeInHierarchy;
            if (now != _wasActiveInHierarchy)
            {
                _wasActiveInHierarchy = now;
                foreach (Component component in ComponentList.ToArray())
                {
                    if (component.IsDestroyed) continue;
                    if (now)
                    {
                        PlayerLoop.Awaken(component);
                    }
                    else if (component is Behaviour behaviour && behaviour.Awoken && behaviour.enabled)
                    {
                        PlayerLoop.CallLifecycle(behaviour, "OnDisable");
                        if (behaviour is MonoBehaviour mono) PlayerLoop.StopCoroutines(mono, c => true);
                    }
                }
            }
            foreach (Transform child in _transform.Children.ToArray()) child.gameObject.RefreshActiveState();
        }

        internal override void OnDestroyed()
        {
            foreach (Transform child in _transform.Children.ToArray()) PlayerLoop.DestroyNow(child.gameObject);
            foreach (Component component in ComponentList.ToArray())
            {
                if (!(component is Transform)) PlayerLoop.DestroyNow(component);
            }
            _transform.SetParent(null, false);
            _transform.IsDestroyed = true;
            PlayerLoop.Unregister(this);
        }

        internal void RemoveComponent(Component component) => ComponentList.Remove(component);

        /// <summary>
        /// A tag that is not defined gives null here, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => PlayerLoop.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);

        /// <summary>
        /// Copies a hierarchy with its components' fields; references inside the hierarchy point at the copies.
        /// The copy stays suspended (no Awake) until ActivateHierarchyAfterClone.
        /// </summary>
        internal static GameObject CloneHierarchy(GameObject source, Transform parent, bool worldSpace)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneNode(source, map);
            root._suspended = true;
            foreach (var pair in map)
            {
                if (pair.Value is Component copy && !(copy is Transform)) RemapFields(copy, map);
            }
            root._transform.SetParent(parent, worldSpace);
            return root;
        }

        private static GameObject CloneNode(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, true)
            {
                _activeSelf = source._activeSelf, layer = source.layer, tag = source.tag
            };
            copy._suspended = false;
            copy._wasActiveInHierarchy = false;
            map[source] = copy;
            map[source._transform] = copy._transform;
            source._transform.CopyLocalTo(copy._transform);
            foreach (Component component in source.ComponentList)
            {
                if (component is Transform || component.IsDestroyed) continue;
                Component clone = component.CloneComponent();
                ResetUnserializedFields(clone);
                clone.Owner = copy;
                copy.ComponentList.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in source._transform.Children)
            {
                GameObject childCopy = CloneNode(child.gameObject, map);
                childCopy._transform.SetParent(copy._transform, false);
            }
            return copy;
        }

        /// <summary>
        /// The engine makes a script's clone anew and copies in only its serialized fields: the
        /// others (private without [SerializeField], [NonSerialized], readonly, delegates) hold what
        /// a new instance holds, not the original's objects (a dictionary filled by one clone is not
        /// another's).
        /// </summary>
        private static void ResetUnserializedFields(Component clone)
        {
            Type scriptType = clone.GetType();
            if (scriptType.Assembly == typeof(Object).Assembly) return;
            object fresh = Activator.CreateInstance(scriptType, true);
            for (Type type = scriptType; type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field)) field.SetValue(clone, field.GetValue(fresh));
                }
            }
        }

        /// <summary>A script's field the engine serializes: public or [SerializeField], not [NonSerialized], readonly or a delegate.</summary>
        internal static bool IsSerialized(FieldInfo field) =>
            (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && !field.IsNotSerialized && !field.IsInitOnly
            && !typeof(Delegate).IsAssignableFrom(field.FieldType);

        private static void RemapFields(object copy, Dictionary<Object, Object> map)
        {
            for (Type type = copy.GetType(); type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(copy);
                    if (value is Object o && map.TryGetValue(o, out Object mapped))
                    {
                        field.SetValue(copy, mapped);
                    }
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var newArray = (Array)array.Clone();
                        for (int i = 0; i < newArray.Length; i++)
                        {
                            if (newArray.GetValue(i) is Object item && map.TryGetValue(item, out Object m)) newArray.SetValue(m, i);
                        }
                        field.SetValue(copy, newArray);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && !field.IsInitOnly)
                    {
                        var newList = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) newList.Add(item is Object io && map.TryGetValue(io, out Object m) ? m : CopySerializedClass(item, map));
                        field.SetValue(copy, newList);
                    }
                    else if (IsSerializedClass(value) && !field.IsInitOnly
                             && (value is Events.UnityEventBase || field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                    {
                        field.SetValue(copy, CopySerializedClass(value, map));
                    }
                }
            }
        }

        private static bool IsSerializedClass(object value) =>
            value != null && !(value is Object) && !(value is string) && value.GetType().IsClass && value.GetType().IsSerializable
            && !(value.GetType().Namespace ?? "").StartsWith("System");

        /// <summary>
        /// A component's serialized plain classes are copied with it, as Unity does; an event copy
        /// holds the original's persistent calls, mapped to the clone, and none of its runtime listeners.
        /// </summary>
        private static object CopySerializedClass(object value, Dictionary<Object, Object> map)
        {
            if (!IsSerializedClass(value)) return value;
            if (value is Events.UnityEventBase unityEvent) return unityEvent.CopyPersistentCalls(target => target != null && map.TryGetValue(target, out Object mapped) ? mapped : target);
            object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            RemapFields(copy, map);
            return copy;
        }

        internal void ActivateHierarchyAfterClone()
        {
            _suspended = false;
            RefreshActiveState();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Transform _parent;
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;

        public Vector3 localPosition
        {
            get => _localPosition;
            set => _localPosition = value;
        }

        public Quaternion localRotation
        {
            get => _localRotation;
            set => _localRotation = value;
        }

        public Vector3 localScale
        {
            get => _localScale;
            set => _localScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => _localRotation.eulerAngles;
            set => _localRotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 scale = lossyScale;
            return new Vector3(scale.x == 0 ? 0 : local.x / scale.x, scale.y == 0 ? 0 : local.y / scale.y, scale.z == 0 ? 0 : local.z / scale.z);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            _parent?.Children.Remove(this);
            _parent = p;
            _parent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                _localScale = new Vector3(parentScale.x == 0 ? 0 : worldScale.x / parentScale.x,
                    parentScale.y == 0 ? 0 : worldScale.y / parentScale.y, parentScale.z == 0 ? 0 : worldScale.z / parentScale.z);
            }
            gameObject?.RefreshActiveState();
        }

        public Transform GetChild(int index) => Children[index];

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Mathf.Clamp(index, 0, _parent.Children.Count), this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        internal virtual void CopyLocalTo(Transform other)
        {
            other._localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            // anchoredPosition is always localPosition's x and y here, whatever the anchors and
            // parent size, whereas Unity measures it from the anchor reference point, so the two
            // agree only when that point sits at the parent's pivot.
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>
        /// The size is sizeDelta alone, so stretched anchors add nothing here, whereas Unity adds
        /// the anchor span times the parent's size.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        internal override void CopyLocalTo(Transform other)
        {
            base.CopyLocalTo(other);
            if (other is RectTransform r)
            {
                r.anchorMin = anchorMin;
                r.anchorMax = anchorMax;
                r.pivot = pivot;
                r.sizeDelta = sizeDelta;
            }
        }
    }
}
