// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): a plain object model that lets the game's code run on .NET. Not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId = 1;
        private readonly int _instanceId = _nextInstanceId++;
        internal bool IsDestroyed;
        private string _name;

        public virtual string name
        {
            get => _name ?? GetType().Name;
            set => _name = value;
        }

        /// <summary>
        /// Instance IDs count up from 1 in creation order in this stub, whereas Unity gives objects
        /// created at runtime negative IDs.
        /// </summary>
        public int GetInstanceID() => _instanceId;

        public override int GetHashCode() => _instanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsDestroyed;

        public override string ToString() => $"{name} ({GetType().FullName})";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj, float t = 0f) => PlayerLoop.ScheduleDestroy(obj, t);

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so an asset is destroyed like any scene
        /// object, unlike Unity, which refuses to destroy assets unless that argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => PlayerLoop.DestroyNow(obj);

        /// <summary>
        /// This stub marks the root of the given object's hierarchy, so passing a child keeps its
        /// whole tree, whereas Unity applies DontDestroyOnLoad only to root GameObjects and logs a
        /// warning for a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.KeptOnLoad = true;
        }

        /// <summary>Called when the object is destroyed; the asset types release nothing.</summary>
        internal virtual void OnDestroyed()
        {
        }

        /// <summary>Copies an asset by its fields; GameObject and Component override this.</summary>
        internal virtual Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.AssignNewId();
            return copy;
        }

        private void AssignNewId() => typeof(Object).GetField(nameof(_instanceId), BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(this, _nextInstanceId++);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateInternal(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)InstantiateInternal(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)InstantiateInternal(original, parent, true, position, rotation);

        private static Object InstantiateInternal(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject clone = GameObject.CloneHierarchy(sourceGo, parent, worldSpace);
            clone.name = sourceGo.name + "(Clone)";
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            clone.ActivateHierarchyAfterClone();
            if (original is Component c)
            {
                int index = sourceGo.ComponentList.IndexOf(c);
                return clone.ComponentList[index];
            }
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            PlayerLoop.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.ComponentList.OfType<T>().Concat(g is T t ? new[] { t } : Array.Empty<T>())).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoop.CallLifecycle(so, "Awake");
            PlayerLoop.CallLifecycle(so, "OnEnable");
            return so;
        }
    }

    public class Component : Object
    {
        internal GameObject Owner;

        public GameObject gameObject => Owner;
        public Transform transform => Owner?.transform;

        public override string name
        {
            get => Owner != null ? Owner.name : base.name;
            set
            {
                if (Owner != null) Owner.name = value;
                else base.name = value;
            }
        }

        public T GetComponent<T>() => Owner.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => Owner.GetComponentInParent<T>();

        internal Component CloneComponent()
        {
            var copy = (Component)CloneObject();
            copy.IsDestroyed = false;
            if (copy is Behaviour behaviour)
            {
                behaviour.Awoken = false;
                behaviour.Started = false;
            }
            return copy;
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (Owner != null && Owner.activeInHierarchy && Awoken)
                {
                    PlayerLoop.CallLifecycle(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal bool Awoken;
        internal bool Started;

        public bool isActiveAndEnabled => _enabled && Owner != null && Owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!isActiveAndEnabled && !(Owner != null && Owner.activeInHierarchy))
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return PlayerLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo method = PlayerLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (method == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            return PlayerLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) => PlayerLoop.StopCoroutines(this, c => c.MethodName == methodName);
        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this, c => true);

        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
        public bool IsInvoking(string methodName) => PlayerLoop.IsInvoking(this, methodName);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped in this stub, while Unity's HeaderAttribute keeps it in its
        /// public header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height = 8)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped in this stub, while Unity's RangeAttribute keeps them in its
        /// public min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad,
        BeforeSceneLoad
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}
