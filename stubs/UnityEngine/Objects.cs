// Stand-in for the Unity engine (headless, not Unity): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal readonly int instanceId = Interlocked.Increment(ref lastId);
        internal bool destroyed;
        string objectName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value;

        // like Unity: a destroyed object compares equal to null
        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original, null, (position, rotation));

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.ActiveObjects().SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform ownTransform;
        internal bool isActive = true;
        internal bool isAssetRoot;
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a tag that is not defined in the
        /// project is set.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            ownTransform = rect ? new RectTransform() : new Transform();
            Attach(ownTransform);
            Engine.Created(this);
            if (components != null)
                foreach (var t in components)
                    if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform => ownTransform;
        public bool activeSelf => isActive;
        public bool activeInHierarchy => isActive && (ownTransform.parent == null || ownTransform.parent.gameObject.activeInHierarchy);
        internal GameObject Root => ownTransform.root.gameObject;
        // prefabs and their children are templates outside the scene
        internal bool InScene => !destroyed && !Root.isAssetRoot;
        internal bool Live => InScene && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (isActive == value) return;
            bool before = Live;
            isActive = value;
            Engine.ActiveChanged(this, before);
        }

        internal void Attach(Component c)
        {
            c.holder = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// DisallowMultipleComponent is not checked here, so a second component of such a type is
        /// added; Unity refuses it.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.types)
                    if (GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Serialization.FillDefaults(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        internal Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        /// <summary>
        /// The object itself always counts, even when it is inactive, so without includeInactive an
        /// inactive object still returns its own components; Unity returns only components on
        /// active game objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Descendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = ownTransform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found && found != null) return found;
            return default;
        }

        // depth first, self included; without includeInactive, children that are inactive themselves are skipped
        internal IEnumerable<GameObject> Descendants(bool includeInactive = true)
        {
            yield return this;
            foreach (var child in ownTransform.children.ToArray())
                if (includeInactive || child.gameObject.isActive)
                    foreach (var g in child.gameObject.Descendants(includeInactive))
                        yield return g;
        }

        /// <summary>
        /// Matches the exact name only; Unity also reads a name with slashes as a path through the
        /// hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.ActiveObjects().FirstOrDefault(g => g.name == name);
        /// <summary>
        /// A tag that is not defined gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.ActiveObjects().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        internal GameObject holder;
        public GameObject gameObject => holder;
        public Transform transform => holder.transform;
        public string tag { get => holder.tag; set => holder.tag = value; }
        internal override string GetName() => holder.name;
        internal override void SetName(string value) => holder.name = value;

        public T GetComponent<T>() => holder.GetComponent<T>();
        public T[] GetComponents<T>() => holder.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => holder.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => holder.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => holder.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                Engine.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutine(this, null);
    }

    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 ownPosition;
        Quaternion ownRotation = Quaternion.identity;
        Vector3 ownScale = Vector3.one;

        public bool hasChanged { get; set; } = true;

        public Vector3 localPosition { get => ownPosition; set { ownPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get => ownRotation; set { ownRotation = value; hasChanged = true; } }
        public Vector3 localScale { get => ownScale; set { ownScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get => parentTransform == null ? ownPosition : parentTransform.TransformPoint(ownPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? ownRotation : parentTransform.rotation * ownRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }
        public Vector3 lossyScale => parentTransform == null ? ownScale : Vector3.Scale(parentTransform.lossyScale, ownScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = ownPosition + ownRotation * Vector3.Scale(ownScale, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(ownRotation) * (inParent - ownPosition);
            return new Vector3(Div(v.x, ownScale.x), Div(v.y, ownScale.y), Div(v.z, ownScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public void Translate(Vector3 translation) => position += rotation * translation;
        public void Rotate(Vector3 axis, float angle) => localRotation = ownRotation * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position, Vector3.up);

        public Transform parent { get => parentTransform; set => SetParent(value, true); }
        public Transform root => parentTransform == null ? this : parentTransform.root;
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTransform) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool before = gameObject.Live;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.ActiveChanged(gameObject, before);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Searches only direct children by exact name; Unity also follows a slash-separated path
        /// such as a child's child.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Clamp(index, 0, parentTransform.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        // size of the rectangle, centred on the pivot
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);

        // bottom-left, top-left, top-right, bottom-right
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0));
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Header, Space, Tooltip and Range drop their arguments; Unity's attributes keep them in
    /// public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
