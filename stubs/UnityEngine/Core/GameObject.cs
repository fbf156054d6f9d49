// Stand-in for the Unity engine's GameObject: components, activation and scene membership; no tags manager, layers are plain ints.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        Transform m_Transform;
        bool m_Active = true;

        public GameObject() : this("New Game Object", false) { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool rectTransform)
        {
            this.name = name;
            m_Transform = rectTransform ? new RectTransform() : new Transform();
            AttachComponent(m_Transform);
            SceneManager.AddRoot(this, SceneManager.ActiveSceneData());
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any string is compared here without a check, whereas Unity logs an error when the tag is
        /// not defined.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }
        public Scene scene { get { return new Scene(transform.root.gameObject.sceneData); } }

        #region Activation
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get
            {
                // A destroyed object simply reads as inactive here, whereas Unity throws a
                // MissingReferenceException on any use of a destroyed GameObject.
                if (destroyed) return false;
                for (var t = m_Transform; t != null; t = t.parent)
                    if (!t.gameObject.m_Active) return false;
                return true;
            }
        }
        internal void SetActiveRaw(bool value) { m_Active = value; }
        public void SetActive(bool value)
        {
            // Calling this on a destroyed object does nothing in this stub, whereas Unity throws a
            // MissingReferenceException.
            if (m_Active == value || destroyed) return;
            bool was = activeInHierarchy;
            m_Active = value;
            bool now = activeInHierarchy;
            if (now && !was) PlayerLoop.Activate(this);
            else if (was && !now) PlayerLoop.Deactivate(this);
        }
        #endregion

        #region Components
        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.Register(mb);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) ReplaceTransform(new RectTransform());
                return m_Transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            AttachComponent(c);
            if (c is MonoBehaviour mb && activeInHierarchy) PlayerLoop.AwakeAndEnable(mb);
            return c;
        }

        void ReplaceTransform(Transform n)
        {
            var old = m_Transform;
            n.CopyLocal(old);
            n.TakeOver(old);
            components[components.IndexOf(old)] = n;
            n.m_GameObject = this;
            m_Transform = n;
            old.destroyed = true;
        }

        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default(T);
        }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in components)
                if (c is T t) results.Add(t);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            var found = GetComponent<T>();
            if (found != null) return found;
            for (int i = 0; i < m_Transform.childCount; i++)
            {
                var r = m_Transform.GetChild(i).gameObject.GetComponentInChildren<T>(includeInactive);
                if (r != null) return r;
            }
            return default(T);
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            Collect(l, includeInactive);
            return l.Find(type.IsInstanceOfType);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Collect(results, includeInactive); }
        void Collect<T>(List<T> results, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components)
                if (c is T t) results.Add(t);
            for (int i = 0; i < m_Transform.childCount; i++)
                m_Transform.GetChild(i).gameObject.Collect(results, includeInactive);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var r = t.gameObject.GetComponent<T>();
                if (r != null) return r;
            }
            return default(T);
        }
        #endregion

        internal override void DestroyNow() { PlayerLoop.DestroyGameObject(this); }
    }
}
