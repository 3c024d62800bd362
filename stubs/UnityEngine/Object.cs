// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// RectTransform, ScriptableObject, TextAsset, coroutines). Not Unity: a plain host for the game's scripts.
// The lifecycle itself (Awake, OnEnable, Start, Update, Destroy at the end of the frame) is driven by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name { get => _name; set => _name = value ?? ""; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Host.ScheduleDestroy(obj);

        public static void DontDestroyOnLoad(Object target) => Host.KeepOnLoad(target);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, null);

        /// <summary>
        /// The rotation argument is ignored here, whereas Unity applies it to the clone.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => Host.Clone(original, parent, position);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Host.SceneData scene;
        internal bool asset;
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Host.Register(this);
        }

        public Transform transform { get; internal set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy =>
            _activeSelf && !asset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Host.Refresh(this);
        }

        internal void SetActiveQuietly(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type) => Host.AddComponent(this, type);

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        // Searches this object and its children depth first; inactive objects are skipped, as in Unity.
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Not sent to an inactive object, as Unity documents.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) Host.Send(b, methodName, value);
        }
    }

    public class Component : Object
    {
        internal long order;
        internal bool awoken, started, live;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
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
                if (gameObject != null) Host.Refresh(gameObject);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Host.StopCoroutines(this);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal bool endOfFrame;
    }

    public sealed class WaitForEndOfFrame { }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        // Rotation about z, in degrees: all a 2D game needs.
        internal float angle;

        public Transform parent => _parent;

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            _parent?.children.Remove(this);
            _parent = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
                Host.MoveToScene(gameObject, newParent.gameObject.scene);
            }
            position = world;
        }

        // Keeps the local placement, as Instantiate with a parent does.
        internal void AttachTo(Transform newParent)
        {
            Detach();
            _parent = newParent;
            newParent.children.Add(this);
            Host.MoveToScene(gameObject, newParent.gameObject.scene);
        }

        internal void Detach()
        {
            _parent?.children.Remove(this);
            _parent = null;
        }

        /// <summary>
        /// World position is only the sum of local positions up the parent chain; unlike Unity,
        /// parent scale and rotation are not applied.
        /// </summary>
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        /// <summary>
        /// Reads and writes only this object's own z angle, whereas Unity's right is in world space
        /// and includes the parents' rotation.
        /// </summary>
        public Vector3 right
        {
            get
            {
                float rad = angle * Mathf.Deg2Rad;
                return new Vector3((float)Math.Cos(rad), (float)Math.Sin(rad), 0);
            }
            set => angle = (float)(Math.Atan2(value.y, value.x) * Mathf.Rad2Deg);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root object always gives 0 here, whereas Unity gives its index among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal void CopyPlacement(Transform from)
        {
            localPosition = from.localPosition;
            localScale = from.localScale;
            angle = from.angle;
            if (this is RectTransform to && from is RectTransform rect) to.size = rect.size;
        }

        // Used when a RectTransform takes the place of the plain Transform.
        internal void TakePlaceOf(Transform old)
        {
            CopyPlacement(old);
            _parent = old._parent;
            if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
            foreach (var child in old.children)
            {
                child._parent = this;
                children.Add(child);
            }
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        internal Vector2 size;

        public Rect rect => new Rect { height = size.y };

        /// <summary>
        /// Only stores the value as the size, whereas Unity works the size out against the anchors.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            if (axis == Axis.Horizontal) size.x = value;
            else size.y = value;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Serializer.FillDefaults(instance);
            return instance;
        }

        // Editor bookkeeping only: there is no editor to save the asset.
        public void SetDirty() { }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }
}
