// Stand-in for Unity's object model: Object (with Unity's null), GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject and the attributes the project uses. The lifecycle (Awake,
// OnEnable, Start, Update, ...) is driven by Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 52, NotEditable = 8, HideAndDontSave = 61 }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int _nextId;
        internal readonly int _id = ++_nextId;
        internal bool _destroyed;
        internal bool _isAsset;
        string _name = string.Empty;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && IsNull(this));
        public override int GetHashCode() => _id;
        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => Engine.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go)) go.transform.root.gameObject._dontDestroy = true;
        }

        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Engine.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) =>
            Engine.Clone(original, parent, worldPositionStays, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Engine.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Engine.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, true, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type)
        {
            Array a = FindObjectsOfType(type);
            return a.Length > 0 ? (Object)a.GetValue(0) : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => (T[])FindObjectsOfType(typeof(T));
        /// <summary>Components on active objects of the scene; the array's element type is <paramref name="type"/>.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go._components)
                    if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return Engine.TypedArray(found, type);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;
        internal bool _dontDestroy;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _isAsset = Engine.BuildingAsset;
            _transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Engine.Register(this);
            foreach (Type t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws a UnityException when the tag
        /// is not defined in the tag manager.
        /// </summary>
        public string tag { get => _tag; set => _tag = value; }
        public int layer { get; set; }
        public bool CompareTag(string t) => _tag == t;

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            Engine.ActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            (T)(object)Engine.Descendants(this, includeInactive).SelectMany(g => g._components)
                .FirstOrDefault(c => !c._destroyed && c is T);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Engine.Descendants(this, includeInactive).SelectMany(g => g._components)
                .Where(c => !c._destroyed).OfType<T>().ToArray();
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
            {
                if (!t._gameObject.activeInHierarchy) continue;
                T c = t._gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = activeInHierarchy && Engine.Dispatch(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) =>
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in Engine.Descendants(this, false).ToList())
                received |= Engine.Dispatch(g, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        /// <summary>An active object by name, or by path ("A/B" matches B under A; "/A/B" starts at a root).</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            string[] path = parts.Where(p => p.Length > 0).ToArray();
            if (path.Length == 0) return null;
            foreach (GameObject go in Engine.SceneObjects())
            {
                if (go.name != path[path.Length - 1] || !go.activeInHierarchy) continue;
                Transform t = go._transform;
                int i = path.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t._parent;
                    if (t == null || t._gameObject.name != path[i]) break;
                }
                if (i < 0 && (!rooted || t._parent == null)) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that no object carries gives null in this stub, even if it was never defined;
        /// Unity throws a UnityException for an undefined tag and returns null only for a defined
        /// tag with no active object.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.SceneObjects().FirstOrDefault(g => g._tag == tag && g.activeInHierarchy);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag gives an empty array here, where Unity throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Engine.SceneObjects().Where(g => g._tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?._transform;
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }
        public override string name { get => _gameObject?.name; set => _gameObject.name = value; }
        public bool CompareTag(string t) => _gameObject.CompareTag(t);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();

        public void SendMessage(string methodName) => _gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => _gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) =>
            _gameObject.SendMessage(methodName, value, options);
        public void SendMessage(string methodName, SendMessageOptions options) => _gameObject.SendMessage(methodName, options);
        public void BroadcastMessage(string methodName) => _gameObject.BroadcastMessage(methodName);
        public void BroadcastMessage(string methodName, object parameter) => _gameObject.BroadcastMessage(methodName, parameter);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) =>
            _gameObject.BroadcastMessage(methodName, parameter, options);
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Engine.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started;
        internal readonly List<Engine.Invocation> _invokes = new List<Engine.Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return Engine.StartCoroutine(this, routine, methodName);
        }
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c._routine == routine);
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c._owner == this && c._methodName == methodName);
        public void StopAllCoroutines() => Engine.StopCoroutines(c => c._owner == this);

        public void Invoke(string methodName, float time) => _invokes.Add(new Engine.Invocation(methodName, Time.time + time, -1));
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            _invokes.Add(new Engine.Invocation(methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => _invokes.Clear();
        public void CancelInvoke(string methodName) => _invokes.RemoveAll(i => i.method == methodName);
        public bool IsInvoking(string methodName) => _invokes.Any(i => i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs here, whereas Unity also calls the new instance's Awake and
        /// OnEnable.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Only this single-type constructor exists here, whereas Unity's attribute also takes two
        /// or three types and keeps them in m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBase : Attribute { }
    /// <summary>
    /// The menu name is dropped in this stub, whereas Unity keeps it in the componentMenu property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    /// <summary>
    /// The link is dropped in this stub, whereas Unity keeps it in the URL property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }
    /// <summary>
    /// The text is dropped in this stub, whereas Unity keeps it in the public header field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// The text is dropped in this stub, whereas Unity keeps it in the public tooltip field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The line counts are dropped and only this constructor exists, whereas Unity keeps minLines
    /// and maxLines and also has a parameterless TextArea.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    /// <summary>
    /// Only the parameterless form exists here, whereas Unity also has a constructor that takes a
    /// line count.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MultilineAttribute : Attribute { }
}
