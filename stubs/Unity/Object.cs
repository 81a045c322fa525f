// Stand-in for UnityEngine's objects: GameObjects with their components and hierarchy, nothing drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        private string _name;
        private bool _destroyed;

        public virtual string name {
            get { return _name; }
            set { _name = value; }
        }

        // A destroyed object counts as null, as in Unity.
        private static bool IsNull(Object o) {
            return ReferenceEquals(o, null) || o._destroyed;
        }

        public static implicit operator bool(Object o) {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b) {
            return IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) {
            return !(a == b);
        }

        public override bool Equals(object other) {
            return other is Object o && this == o;
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>A copy of the object with its components and children, placed under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays) {
            GameObject copy = Copy(original);
            copy.name = original.name + "(Clone)";
            copy.transform.SetParent(parent, worldPositionStays);
            return copy;
        }

        private static GameObject Copy(GameObject original) {
            var copy = new GameObject(original.name, original.activeSelf);
            foreach (Component component in original.components) copy.Attach(component.Copy());
            foreach (Transform child in original.transform) Copy(child.gameObject).transform.SetParent(copy.transform, false);
            return copy;
        }

        public static void Destroy(Object obj) {
            DestroyImmediate(obj);
        }

        /// <summary>Detaches a GameObject and marks it, its components and its children destroyed; a component leaves its GameObject.</summary>
        public static void DestroyImmediate(Object obj) {
            if (obj is Component component) {
                component.gameObject.components.Remove(component);
            } else if (obj is GameObject go) {
                go.transform.SetParent(null, false);
                // every object below has a Transform, so this reaches each of them
                foreach (Component part in go.GetComponentsInChildren<Component>(true)) {
                    part._destroyed = true;
                    part.gameObject._destroyed = true;
                }
            }
            obj._destroyed = true;
        }
    }

    public class ScriptableObject : Object {
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, true) {
            Attach(new RectTransform());
        }

        internal GameObject(string name, bool active) {
            this.name = name;
            activeSelf = active;
        }

        /// <summary>Always a RectTransform here, the first component.</summary>
        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; }

        public void SetActive(bool value) {
            activeSelf = value;
        }

        internal void Attach(Component component) {
            component.gameObject = this;
            components.Add(component);
        }

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>Adds the component and calls its Awake.</summary>
        public Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() {
            foreach (Component component in components) if (component is T found) return found;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        /// <summary>Depth first, this object's own components first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) {
            if (!includeInactive && !activeSelf) return;
            foreach (Component component in components) if (component is T match) found.Add(match);
            foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>Calls the method of that name on each of the object's components that has one.</summary>
        public void SendMessage(string methodName) {
            foreach (Component component in components.ToArray()) Call(component, methodName);
        }

        private static void Call(Component component, string method) {
            component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        internal virtual Component Copy() {
            return (Component)MemberwiseClone();
        }

        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive) {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class MonoBehaviour : Component {
    }

    public class Transform : Component, IEnumerable {
        private List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }
        public int childCount => _children.Count;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        internal override Component Copy() {
            var copy = (Transform)base.Copy();
            copy._children = new List<Transform>();
            copy.parent = null;
            return copy;
        }

        public Transform GetChild(int index) {
            return _children[index];
        }

        /// <summary>The first direct child of that name.</summary>
        public Transform Find(string n) {
            foreach (Transform child in _children) if (child.name == n) return child;
            return null;
        }

        /// <summary>Moves this transform to the end of the new parent's children.</summary>
        public void SetParent(Transform p, bool worldPositionStays) {
            parent?._children.Remove(this);
            parent = p;
            p?._children.Add(this);
        }

        public int GetSiblingIndex() {
            return parent ? parent._children.IndexOf(this) : 0;
        }

        public void SetSiblingIndex(int index) {
            if (!parent) return;
            parent._children.Remove(this);
            parent._children.Insert(Mathf.Clamp(index, 0, parent._children.Count), this);
        }

        // Walks by index as Unity's does, so destroying a child inside the loop doesn't throw.
        public IEnumerator GetEnumerator() {
            for (int i = 0; i < childCount; i++) yield return GetChild(i);
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;

        /// <summary>Stretched anchors add their share of the parent's size to sizeDelta.</summary>
        public Rect rect {
            get {
                Rect outer = parent is RectTransform p ? p.rect : default(Rect);
                float width = outer.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float height = outer.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public Vector2 offsetMin {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += new Vector2(change.x * (1f - pivot.x), change.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y)); }
            set {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += new Vector2(change.x * pivot.x, change.y * pivot.y);
            }
        }
    }
}
