using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaltaTia
{
    /// <summary>
    /// Base of the game's components. The engine messages are virtual so that derived classes
    /// override them and call through base; dummy_X is the base implementation of message X.
    /// </summary>
    public abstract class BaseMonoBehaviour : MonoBehaviour
    {
        #region Engine messages

        protected virtual void Awake() { dummy_Awake(); }
        protected virtual void OnEnable() { dummy_OnEnable(); }
        protected virtual void Start() { dummy_Start(); }
        protected virtual void FixedUpdate() { dummy_FixedUpdate(); }
        protected virtual void Update() { dummy_Update(); }
        protected virtual void LateUpdate() { dummy_LateUpdate(); }
        protected virtual void OnDisable() { dummy_OnDisable(); }
        protected virtual void OnDestroy() { dummy_OnDestroy(); }
        protected virtual void OnApplicationQuit() { dummy_OnApplicationQuit(); }
        protected virtual void OnApplicationFocus(bool _focused) { dummy_OnApplicationFocus(_focused); }
        protected virtual void OnApplicationPause(bool _paused) { dummy_OnApplicationPause(_paused); }
        protected virtual void OnLevelWasLoaded() { dummy_OnLevelWasLoaded(); }
        protected virtual void OnTransformParentChanged() { dummy_OnTransformParentChanged(); }
        protected virtual void OnDidApplyAnimationProperties() { dummy_OnDidApplyAnimationProperties(); }
        protected virtual void OnPreCull() { dummy_OnPreCull(); }
        protected virtual void OnPostRender() { dummy_OnPostRender(); }
        protected virtual void OnRenderImage(RenderTexture _source, RenderTexture _destination) { dummy_OnRenderImage(_source, _destination); }

        protected void dummy_Awake() { }
        protected void dummy_OnEnable() { }
        protected void dummy_Start() { }
        protected void dummy_FixedUpdate() { }
        protected void dummy_Update() { }
        protected void dummy_LateUpdate() { }
        protected void dummy_OnDisable() { }
        protected void dummy_OnDestroy() { }
        protected void dummy_OnApplicationQuit() { }
        protected void dummy_OnApplicationFocus(bool _focused) { }
        protected void dummy_OnApplicationPause(bool _paused) { }
        protected void dummy_OnLevelWasLoaded() { }
        protected void dummy_OnTransformParentChanged() { }
        protected void dummy_OnDidApplyAnimationProperties() { }
        protected void dummy_OnPreCull() { }
        protected void dummy_OnPostRender() { }
        protected void dummy_OnRenderImage(RenderTexture _source, RenderTexture _destination) { }

        #endregion

        #region Delayed calls

        /// <summary>
        /// Calls _action once _wait has been yielded (a Wait, a YieldInstruction or null for the next
        /// frame). The call runs as a coroutine of this component, so it is dropped if the component
        /// is disabled or destroyed first.
        /// </summary>
        public void delayCall(object _wait, Action _action)
        {
            StartCoroutine(delayCallRoutine(_wait, _action));
        }

        public void delayEndOfFrame(Action _action)
        {
            StartCoroutine(delayCallRoutine(new WaitForEndOfFrame(), _action));
        }

        private static IEnumerator delayCallRoutine(object _wait, Action _action)
        {
            yield return _wait;
            _action();
        }

        #endregion

        #region Components

        /// <summary>
        /// Searches the parents only, from the closest up to the root; this object is not searched.
        /// </summary>
        public T getComponentInAncestors<T>() where T : class
        {
            for (Transform parent = transform.parent; parent != null; parent = parent.parent)
            {
                T component = parent.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return null;
        }

        public T getComponentInChildren<T>(bool _includeInactive) where T : class
        {
            return GetComponentInChildren<T>(_includeInactive);
        }

        public T[] getComponentsInChildren<T>(bool _includeInactive) where T : class
        {
            return GetComponentsInChildren<T>(_includeInactive);
        }

        #endregion

        #region Instantiate

        public static T instantiate<T>(T _prefab) where T : Object
        {
            return instantiate(_prefab, null, null, null, null, Space.World, null);
        }

        public static T instantiate<T>(T _prefab, Transform _parent) where T : Object
        {
            return instantiate(_prefab, _parent, null, null, null, Space.World, null);
        }

        public static T instantiate<T>(T _prefab, Action<T> _init) where T : Object
        {
            return instantiate(_prefab, null, null, null, null, Space.World, _init);
        }

        public static T instantiate<T>(T _prefab, Transform _parent, Action<T> _init) where T : Object
        {
            return instantiate(_prefab, _parent, null, null, null, Space.World, _init);
        }

        /// <summary>
        /// The copy keeps the prefab's local transform under _parent; a given position or rotation
        /// is set in world space or in _parent's space (Space.Self), a given scale is local.
        /// _init runs on the copy before its Awake and OnEnable: the prefab is made inactive while it
        /// is copied, then the copy is activated once _init has run.
        /// </summary>
        public static T instantiate<T>(T _prefab, Transform _parent, Vector3? _position, Quaternion? _rotation = null, Vector3? _scale = null, Space _space = Space.World, Action<T> _init = null) where T : Object
        {
            GameObject prefabObject = getGameObject(_prefab);
            bool deferActivation = _init != null && prefabObject != null && prefabObject.activeSelf;
            if (deferActivation)
            {
                prefabObject.SetActive(false);
            }

            T instance;
            try
            {
                instance = Object.Instantiate(_prefab, _parent);
            }
            finally
            {
                if (deferActivation)
                {
                    prefabObject.SetActive(true);
                }
            }

            GameObject instanceObject = getGameObject(instance);
            if (instanceObject != null)
            {
                Transform t = instanceObject.transform;
                if (_space == Space.Self)
                {
                    if (_position.HasValue) t.localPosition = _position.Value;
                    if (_rotation.HasValue) t.localRotation = _rotation.Value;
                }
                else
                {
                    if (_position.HasValue) t.position = _position.Value;
                    if (_rotation.HasValue) t.rotation = _rotation.Value;
                }
                if (_scale.HasValue) t.localScale = _scale.Value;
            }

            if (_init != null)
            {
                _init(instance);
            }

            if (deferActivation && instanceObject != null)
            {
                instanceObject.SetActive(true);
            }
            return instance;
        }

        private static GameObject getGameObject(Object _object)
        {
            GameObject go = _object as GameObject;
            if (go != null)
            {
                return go;
            }
            Component component = _object as Component;
            return component != null ? component.gameObject : null;
        }

        #endregion

        #region Destroy

        /// <summary>
        /// Destroys the object if it is still alive (immediately outside play mode) and clears the
        /// reference.
        /// </summary>
        public static void destroy<T>(ref T _object) where T : Object
        {
            ObjectExt.destroy(ref _object);
        }

        /// <summary>
        /// Destroys the GameObject holding the component and clears the reference.
        /// </summary>
        public static void destroyGameObject<T>(ref T _component) where T : Component
        {
            ObjectExt.destroyGameObject(ref _component);
        }

        #endregion
    }

    /// <summary>
    /// Base of the components that own typed inner states (T is the deriving class).
    /// </summary>
    public abstract class BaseMonoBehaviour<T> : BaseMonoBehaviour where T : BaseMonoBehaviour<T>
    {
        protected virtual void OnAnimatorMove() { dummy_OnAnimatorMove(); }

        protected void dummy_OnAnimatorMove() { }
    }
}
