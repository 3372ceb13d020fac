// Stand-in for the Unity engine (not Unity's code): Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    public class Object
    {
        internal bool destroyed;
        private string objectName = "";

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : objectName; }
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else objectName = value; }
        }

        public override string ToString() { return name; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        { return (T)Cloner.Clone(original, parent, true, false, Vector3.zero, Quaternion.identity); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        { return (T)Cloner.Clone(original, parent, parent != null, true, position, rotation); }

        // The object goes at the end of the frame (OnDisable runs first).
        public static void Destroy(Object obj)
        {
            if (obj) Host.MarkForDestroy(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        private readonly Transform t;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            Host.Register(this);
            t = new Transform();
            t.go = this;
            components.Add(t);
            Host.Register(t);
            foreach (var type in types) AddComponent(type);
        }

        public Transform transform { get { return t; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get { return activeSelfValue && !destroyed && (t.parent == null || t.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            Host.ChangeActivity(this, () => activeSelfValue = value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.go = this;
            components.Add(c);
            Host.Register(c);
            Host.Sync(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T found && !c.destroyed) return found;
            return default(T);
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T found && !c.destroyed) list.Add(found);
            return list.ToArray();
        }
        // Both search the whole hierarchy below (self first), active or not.
        public T GetComponentInChildren<T>(bool includeInactive = true)
        {
            // includeInactive is ignored here, but Unity skips inactive objects unless it is true,
            // and Unity's overload without the argument passes false.
            foreach (var go in Descendants()) { var c = go.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = true)
        {
            var list = new List<T>();
            foreach (var go in Descendants()) list.AddRange(go.GetComponents<T>());
            return list.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, unlike Unity's default, which skips inactive
            // objects.
            for (var p = t; p != null; p = p.parent) { var c = p.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        // Self and every object below, parents before children.
        internal List<GameObject> Descendants()
        {
            var list = new List<GameObject>();
            AddTree(list);
            return list;
        }
        private void AddTree(List<GameObject> list)
        {
            list.Add(this);
            foreach (var child in t.children) child.gameObject.AddTree(list);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = true) { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = true) { return go.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }

        // Engine components that act when their object first becomes active (ParticleSystem).
        internal virtual void EngineAwake() { }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;
        public bool enabled
        {
            get { return enabledValue; }
            set { if (enabledValue == value) return; enabledValue = value; Host.Sync(this); }
        }
        public bool isActiveAndEnabled { get { return enabledValue && go != null && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool isOn;      // OnEnable ran and OnDisable has not
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Host.StartCoroutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopAllCoroutines() { Host.StopCoroutines(this); }

        public static void print(object message) { Debug.Log(message); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T));
            so.name = "";
            return so;
        }
    }
}
