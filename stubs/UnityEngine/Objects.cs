// Stand-in for Unity's engine runtime (UnityEngine): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    // Unity's null rule: a destroyed object compares equal to null.
    public class Object
    {
        private static int lastId;
        private readonly int id = Interlocked.Increment(ref lastId);
        private string objectName = string.Empty;
        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static Object Instantiate(Object original) => Engine.Instantiate(original, null, false, null);

        public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, parent, false, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Engine.Instantiate(original, parent, instantiateInWorldSpace, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Engine.Instantiate(original, null, true, position);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Engine.Instantiate(original, parent, true, position);

        public static T Instantiate<T>(T original) where T : Object => (T) Instantiate((Object) original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T) Instantiate((Object) original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T) Instantiate((Object) original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T) Instantiate((Object) original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T) Instantiate((Object) original, position, rotation, parent);

        public static Object[] FindObjectsOfType(Type type) => Engine.FindObjects(type).ToArray();

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).ConvertAll(o => (T) o).ToArray();

        public static Object FindObjectOfType(Type type)
        {
            List<Object> found = Engine.FindObjects(type);
            return found.Count > 0 ? found[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object => (T) FindObjectOfType(typeof(T));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform tr;
        internal bool active = true;
        internal SceneData sceneData;
        internal readonly Func<GameObject> recipe;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Engine.AttachTransform(this, new Transform());
            Engine.PlaceNew(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        // A prefab handle: not a live object, Instantiate runs the recipe.
        internal GameObject(string name, Func<GameObject> recipe)
        {
            this.name = name;
            this.recipe = recipe;
            Engine.AttachTransform(this, new Transform());
        }

        public Transform transform
        {
            get
            {
                Engine.Check(this);
                return tr;
            }
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => ActiveInHierarchy;

        internal bool ActiveInHierarchy
        {
            get
            {
                for (Transform t = tr; t != null; t = t.parentT)
                {
                    if (!t.go.active || t.go.destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneData);

        public void SetActive(bool value)
        {
            Engine.Check(this);
            if (active == value)
            {
                return;
            }
            bool was = ActiveInHierarchy;
            active = value;
            if (was != ActiveInHierarchy)
            {
                Engine.Propagate(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Engine.Check(this);
            return Engine.AddComponent(this, componentType);
        }

        public Component GetComponent(Type type)
        {
            Engine.Check(this);
            return components.Find(type.IsInstanceOfType);
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return c == null ? default(T) : (T) (object) c;
        }

        public Component[] GetComponents(Type type)
        {
            Engine.Check(this);
            return components.FindAll(type.IsInstanceOfType).ToArray();
        }

        public T[] GetComponents<T>() => Array.ConvertAll(GetComponents(typeof(T)), c => (T) (object) c);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            Engine.Check(this);
            List<T> found = new List<T>();
            Collect(this, typeof(T), includeInactive, found, false);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Engine.Check(this);
            List<T> found = new List<T>();
            Collect(this, typeof(T), includeInactive, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        private static void Collect<T>(GameObject go, Type type, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.ActiveInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components)
            {
                if (type.IsInstanceOfType(c))
                {
                    found.Add((T) (object) c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in go.tr.children)
            {
                Collect(child.go, type, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }

        public static GameObject Find(string name) =>
            Engine.Objects.Find(g => g.name == name && Engine.IsLive(g));
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;
        internal bool pendingWake;
        internal int createdFrame;

        internal virtual bool Enabled => true;

        public GameObject gameObject
        {
            get
            {
                Engine.Check(this);
                return go;
            }
        }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return go != null ? go.name : base.name; }
            set
            {
                if (go != null)
                {
                    go.name = value;
                }
            }
        }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        internal override bool Enabled => enabledFlag;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag != value)
                {
                    enabledFlag = value;
                    Engine.EnabledChanged(this);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && go != null && go.ActiveInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> running = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? -1 : 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            IEnumerator routine = (IEnumerator) Engine.InvokeRethrow(m, this, args);
            return Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in running.ToArray())
            {
                if (co.methodName == methodName)
                {
                    Engine.EndCoroutine(co, true);
                }
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                Engine.EndCoroutine(routine, true);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in running.ToArray())
            {
                Engine.EndCoroutine(co, true);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        // Positions add up along the parents; scale and rotation are kept but not applied.
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }

        public Transform parent
        {
            get { return parentT; }
            set { SetParent(value, true); }
        }

        public Transform root => parentT == null ? this : parentT.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string n) => children.Find(c => c.go.name == n);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Engine.Check(this);
            Engine.Reparent(this, p, worldPositionStays);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    // Rect size = parent size * (anchorMax - anchorMin) + sizeDelta; anchoredPosition is the local x/y.
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (parentT is RectTransform p)
                {
                    Rect pr = p.rect;
                    size.x += pr.width * (anchorMax.x - anchorMin.x);
                    size.y += pr.height * (anchorMax.y - anchorMin.y);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta = sizeDelta - d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta = sizeDelta + d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }

        // Bottom-left, top-left, top-right, bottom-right, around the world position.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            Vector3 p = position;
            corners[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            corners[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            corners[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            corners[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }
    }
}
