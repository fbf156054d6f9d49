// Stand-in for the Unity engine's Component, Behaviour, MonoBehaviour, ScriptableObject and StateMachineBehaviour; messages are sent by PlayerLoop, the state machine callbacks by an Animator running its controller.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject != null ? m_GameObject.name : base.name; } set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }
        public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

        /// <summary>
        /// Only generic lookups; Unity also has forms taking a Type, such as GetComponent(Type),
        /// which are absent here.
        /// </summary>
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(false); }

        internal override void DestroyNow() { PlayerLoop.DestroyComponent(this); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal void SetEnabledRaw(bool value) { m_Enabled = value; }
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !destroyed && m_GameObject != null && m_GameObject.activeInHierarchy)
                {
                    if (value) PlayerLoop.Enable(mb); else PlayerLoop.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<PlayerLoop.Invocation> invokes = new List<PlayerLoop.Invocation>();

        /// <summary>
        /// Only the IEnumerator form; Unity's overloads that start or stop a coroutine by method
        /// name are absent.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray()) c.Stop();
        }

        /// <summary>
        /// Only Invoke and CancelInvoke by name; Unity's InvokeRepeating, IsInvoking and
        /// parameterless CancelInvoke are absent.
        /// </summary>
        public void Invoke(string methodName, float time) { invokes.Add(new PlayerLoop.Invocation { method = methodName, at = Time.time + time }); }
        public void CancelInvoke(string methodName) { invokes.RemoveAll(i => i.method == methodName); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.Created();
            return so;
        }
        internal void Created()
        {
            PlayerLoop.SendMessage(this, "Awake");
            PlayerLoop.SendMessage(this, "OnEnable");
        }
        internal override void DestroyNow()
        {
            PlayerLoop.SendMessage(this, "OnDisable");
            PlayerLoop.SendMessage(this, "OnDestroy");
            destroyed = true;
        }
    }

    /// <summary>
    /// Only enter, update and exit; Unity's OnStateMove, OnStateIK and state machine enter and exit
    /// callbacks are absent.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
