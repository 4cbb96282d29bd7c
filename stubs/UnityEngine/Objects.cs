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
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);
        public static Object Instantiate(Object original, Transform parent) => Engine.Instantiate(original, parent, null);

        // The callers pass false: the copy keeps its local position under the parent.
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) =>
            Engine.Instantiate(original, parent, null);

        /// <summary>
        /// The rotation is ignored, unlike Unity, which sets the copy's rotation; these transforms
        /// have no rotation at all.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Engine.Instantiate(original, parent, position);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T) Instantiate((Object) original, parent);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T) Instantiate((Object) original, parent, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T) Instantiate((Object) original, position, rotation, parent);

        public static Object[] FindObjectsOfType(Type type) => Engine.FindObjects(type).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T)).ConvertAll(o => (T) o).ToArray();
        public static Object FindObjectOfType(Type type) => Engine.FindObjects(type).Find(o => true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly Func<GameObject> recipe;
        internal Transform tr;
        internal bool active = true;
        internal SceneData sceneData;

        public GameObject(string name)
        {
            this.name = name;
            Engine.AttachTransform(this, new Transform());
            Engine.PlaceNew(this);
        }

        // A prefab handle: not a live object; Instantiate runs the recipe.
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
                    if (!t.go.active || t.go.destroyed)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            Engine.Check(this);
            if (active == value)
                return;
            bool was = ActiveInHierarchy;
            active = value;
            if (was != ActiveInHierarchy)
                Engine.Propagate(this, !was);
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

        public T[] GetComponents<T>()
        {
            Engine.Check(this);
            return components.FindAll(typeof(T).IsInstanceOfType).ConvertAll(c => (T) (object) c).ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(includeInactive, false).ToArray();

        // The first on an active object.
        public T GetComponentInChildren<T>()
        {
            List<T> found = InChildren<T>(false, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        // Depth first, this object included; without includeInactive only active objects count.
        private List<T> InChildren<T>(bool includeInactive, bool firstOnly)
        {
            Engine.Check(this);
            List<T> found = new List<T>();
            Stack<GameObject> todo = new Stack<GameObject>();
            todo.Push(this);
            while (todo.Count > 0 && !(firstOnly && found.Count > 0))
            {
                GameObject go = todo.Pop();
                if (!includeInactive && !go.ActiveInHierarchy)
                    continue;
                foreach (Component c in go.components)
                    if (c is T t)
                        found.Add(t);
                for (int i = go.tr.children.Count - 1; i >= 0; i--)
                    todo.Push(go.tr.children[i].go);
            }
            return found;
        }

        /// <summary>
        /// Matches the whole name only, so a path such as Parent/Child finds nothing here, while
        /// Unity walks such a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.Objects.Find(g => g.name == name && Engine.IsLive(g));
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
            set { go.name = value; }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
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
                if (enabledFlag == value)
                    return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> running = new List<Coroutine>();
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        // The method is found by name (any access, base classes too); StopCoroutine(name) stops it.
        public Coroutine StartCoroutine(string methodName, object value)
        {
            System.Reflection.MethodInfo m = Engine.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            return Engine.StartCoroutine(this, (IEnumerator) Engine.InvokeRethrow(m, this, args), methodName);
        }

        public void StopCoroutine(string methodName) => running.FindAll(co => co.methodName == methodName).ForEach(Engine.StopCoroutine);
        public void StopAllCoroutines() => Array.ForEach(running.ToArray(), Engine.StopCoroutine);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        // World positions add up along the parents; scale is kept but not applied.
        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // The callers pass false: the local position is kept.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Engine.Check(this);
            Engine.Reparent(this, p);
        }

        /// <summary>
        /// Enumerates a copy of the child list, so children added, removed or reparented during the
        /// loop don't change the pass. Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    // Pivot at the centre. Rect size = parent size * (anchorMax - anchorMin) + sizeDelta; the
    // anchored position is the local x/y.
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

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
                return new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return (Vector2) localPosition - sizeDelta / 2; }
            set { Resize(value - offsetMin, -1); }
        }

        public Vector2 offsetMax
        {
            get { return (Vector2) localPosition + sizeDelta / 2; }
            set { Resize(value - offsetMax, 1); }
        }

        // Moves one edge by d: the size changes by d and the centre by half of it.
        private void Resize(Vector2 d, float sign)
        {
            sizeDelta = sizeDelta + d * sign;
            localPosition = new Vector3(localPosition.x + d.x / 2, localPosition.y + d.y / 2, localPosition.z);
        }

        // Bottom-left, top-left, top-right, bottom-right, around the world position.
        public void GetWorldCorners(Vector3[] corners)
        {
            // Corners are the rect offset from the world position with no scale applied, unlike
            // Unity, which maps them through the full transform. An array shorter than four throws
            // here, where Unity logs an error and returns.
            Rect r = rect;
            Vector3 p = position;
            corners[0] = new Vector3(p.x + r.x, p.y + r.y, p.z);
            corners[1] = new Vector3(p.x + r.x, p.y + r.y + r.height, p.z);
            corners[2] = new Vector3(p.x + r.x + r.width, p.y + r.y + r.height, p.z);
            corners[3] = new Vector3(p.x + r.x + r.width, p.y + r.y, p.z);
        }
    }
}
