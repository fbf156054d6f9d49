/*
 * Destroy helpers for Unity objects that use Destroy in play mode and DestroyImmediate otherwise.
 * The ref overloads also clear the caller's variable, and the component and GameObject forms route
 * through the same check.
 */
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaltaTia
{
    public static class ObjectExt
    {
        /// <summary>
        /// Destroys the object if it is still alive, immediately outside play mode.
        /// </summary>
        public static void destroy(this Object _object)
        {
            // Unity's overloaded truth test sends both a null reference and an already destroyed
            // object out here, with no destroy call.
            if (!_object)
            {
                return;
            }
            if (Application.isPlaying)
            {
                Object.Destroy(_object);
            }
            else
            {
                Object.DestroyImmediate(_object);
            }
        }

        /// <summary>
        /// The caller's reference is nulled even when the object was already dead, so later checks
        /// see a plain null.
        /// </summary>
        public static void destroy<T>(ref T _object) where T : Object
        {
            destroy(_object);
            _object = null;
        }

        /// <summary>
        /// Destroys the GameObject holding the component.
        /// </summary>
        public static void destroyGameObject(this Component _component)
        {
            if (_component)
            {
                destroy(_component.gameObject);
            }
        }

        public static void destroyGameObject<T>(ref T _component) where T : Component
        {
            destroyGameObject(_component);
            _component = null;
        }
    }

    public static class GameObjectExt
    {
        public static void destroy(GameObject _gameObject)
        {
            ObjectExt.destroy(_gameObject);
        }
    }
}
