/*
 * Extension and static helpers that collect components from a scene's root GameObjects, merge
 * renderer bounds and move whole scenes. Each Scene overload borrows a list from
 * ListPool<GameObject>.shared, fills it with the scene's roots, passes it to the matching
 * IList<GameObject> overload and releases it before returning. Array-returning overloads do the
 * same with a pooled List<T> and copy it with ToArray, so no pooled list is handed to the caller.
 * The Internal variants get roots through a reflection-bound delegate instead of
 * Scene.GetRootGameObjects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using Object = UnityEngine.Object;

using System;
using System.Collections.Generic;

namespace Swing
{
    public static class SceneUtility
    {
        /// <summary>
        /// Returns a new array of every T under every root, with inactive objects included by
        /// default.
        /// </summary>
        public static T[] getComponents<T>(this Scene _scene, bool _includeInactive = true) where T : class
        {
            var roots = ListPool<GameObject>.shared.acquire();
            _scene.GetRootGameObjects(roots);

            var result = getComponents<T>(roots, _includeInactive);

            ListPool<GameObject>.shared.release(roots);

            return result;
        }

        /// <summary>
        /// Appends to _components without clearing it, so repeated calls accumulate results.
        /// </summary>
        public static void getComponents<T>(this Scene _scene, List<T> _components, bool _includeInactive = true) where T : class
        {
            var roots = ListPool<GameObject>.shared.acquire();
            _scene.GetRootGameObjects(roots);

            getComponents(roots, _components, _includeInactive);

            ListPool<GameObject>.shared.release(roots);
        }


        public static T[] getComponents<T>(IList<GameObject> _roots, bool _includeInactive = true) where T : class
        {
            var components = ListPool<T>.shared.acquire();
            getComponents(_roots, components, _includeInactive);

            // ToArray copies the contents, so the pooled list can go back to the pool right after.
            var result = components.ToArray();

            ListPool<T>.shared.release(components);
            return result;
        }

        public static void getComponents<T>(IList<GameObject> _roots, List<T> _components, bool _includeInactive = true) where T : class
        {
            // A single scratch list is reused for every root; only its contents are copied into
            // _components, which is never cleared here.
            var components = ListPool<T>.shared.acquire();

            for (int i = 0, iend = _roots.Count; i < iend; i++)
            {
                var root = _roots[i];
                // Null entries in _roots are skipped.
                if (root != null)
                {
                    root.GetComponentsInChildren<T>(_includeInactive, components);
                    _components.AddRange(components);
                }
            }

            ListPool<T>.shared.release(components);
        }


        /// <summary>
        /// Returns the first T found in any root's hierarchy, searching roots in scene order, or
        /// null if there is none.
        /// </summary>
        public static T getComponent<T>(this Scene _scene, bool _includeInactive = true) where T : class
        {
            var pool = ListPool<GameObject>.shared;

            var roots = pool.acquire();
            _scene.GetRootGameObjects(roots);

            var component = getComponent<T>(roots, _includeInactive);

            pool.release(roots);
            return component;
        }

        public static T getComponent<T>(IList<GameObject> _roots, bool _includeInactive = true) where T : class
        {
            for (int i = 0, iend = _roots.Count; i < iend; i++)
            {
                // Each root must be non-null here; the first root whose hierarchy holds a T wins,
                // even if later roots also hold one.
                var comp = _roots[i].GetComponentInChildren<T>(_includeInactive);
                if (comp != null)
                    return comp;
            }

            return default(T);
        }


        /// <summary>
        /// Checks only the root objects themselves, not their children.
        /// </summary>
        public static T getRootComponent<T>(this Scene _scene) where T : class
        {
            var pool = ListPool<GameObject>.shared;

            var roots = pool.acquire();
            _scene.GetRootGameObjects(roots);

            var component = getRootComponent<T>(roots);

            pool.release(roots);
            return component;
        }

        public static T getRootComponent<T>(IList<GameObject> _roots) where T : class
        {
            for (int i = 0, iend = _roots.Count; i < iend; i++)
            {
                var comp = _roots[i].GetComponent<T>();
                if (comp != null)
                    return comp;
            }

            return default(T);
        }


        public static T[] getRootComponents<T>(this Scene _scene) where T : class
        {
            var roots = ListPool<GameObject>.shared.acquire();
            _scene.GetRootGameObjects(roots);

            var components = getRootComponents<T>(roots);

            ListPool<GameObject>.shared.release(roots);
            return components;
        }

        public static void getRootComponents<T>(this Scene _scene, List<T> _components) where T : class
        {
            var roots = ListPool<GameObject>.shared.acquire();
            _scene.GetRootGameObjects(roots);

            getRootComponents(roots, _components);

            ListPool<GameObject>.shared.release(roots);
        }

        public static T[] getRootComponents<T>(IList<GameObject> _roots) where T : class
        {
            var components = ListPool<T>.shared.acquire();
            getRootComponents(_roots, components);

            var result = components.ToArray();

            ListPool<T>.shared.release(components);
            return result;
        }

        public static void getRootComponents<T>(IList<GameObject> _roots, List<T> _components) where T : class
        {
            // Clears _components first, so its contents are replaced, unlike the getComponents
            // list overload, which appends.
            _components.Clear();

            for (int i = 0, iend = _roots.Count; i < iend; i++)
            {
                var component = _roots[i].GetComponent<T>();
                if (component != null)
                    _components.Add(component);
            }
        }


        /// <summary>
        /// Same as the getComponents list overload, but the roots come from
        /// getRootGameObjectsInternal, which throws for an invalid scene.
        /// </summary>
        public static void getComponentsInternal<T>(this Scene _scene, List<T> _components, bool _includeInactive = true) where T : class
        {
            var pool = ListPool<GameObject>.shared;

            var roots = pool.acquire();
            _scene.getRootGameObjectsInternal(roots);

            getComponents(roots, _components, _includeInactive);

            pool.release(roots);
        }

        public static T getComponentInternal<T>(this Scene _scene, bool _includeInactive = true) where T : class
        {
            var pool = ListPool<GameObject>.shared;

            var roots = pool.acquire();
            _scene.getRootGameObjectsInternal(roots);

            var component = getComponent<T>(roots, _includeInactive);

            pool.release(roots);
            return component;
        }


        public static T getRootComponentInternal<T>(this Scene _scene) where T : class
        {
            var pool = ListPool<GameObject>.shared;

            var roots = pool.acquire();
            _scene.getRootGameObjectsInternal(roots);

            var component = getRootComponent<T>(roots);

            pool.release(roots);
            return component;
        }

        /// <summary>
        /// Scans the loaded scenes in SceneManager index order and returns the first root-level T;
        /// if scenes 0 and 1 both hold one, scene 0's is returned.
        /// </summary>
        public static T getRootComponentInternal<T>() where T : class
        {
            for (int i = 0, iend = SceneManager.sceneCount; i < iend; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                var result = getRootComponentInternal<T>(scene);
                if (result != null)
                    return result;
            }

            return default(T);
        }



        /// <summary>
        /// An empty list yields default(MetaBounds); otherwise each root's renderer bounds, with
        /// inactive ones excluded by default, are merged into a new MetaBounds.
        /// </summary>
        public static MetaBounds getTotalRendererBounds(IList<GameObject> _roots, bool _includeInactive = false)
        {
            int count = _roots.Count;
            if (count == 0) return default(MetaBounds);

            MetaBounds totalBounds = new MetaBounds();
            for (int i = 0; i < count; i++)
                totalBounds.Encapsulate(_roots[i].getTotalRendererBounds(_includeInactive));
            return totalBounds;
        }



        /// <summary>
        /// Moves each root in world space; children follow their root, so the whole scene shifts by
        /// _translation.
        /// </summary>
        public static void translate(this Scene _scene, Vector3 _translation)
        {
            var pool = ListPool<GameObject>.shared;

            var roots = pool.acquire();
            _scene.GetRootGameObjects(roots);

            for (int i = 0, iend = roots.Count; i < iend; i++)
                roots[i].transform.Translate(_translation, Space.World);

            pool.release(roots);
        }

        public static void translate(IList<GameObject> _roots, Vector3 _translation)
        {
            for (int i = 0, iend = _roots.Count; i < iend; i++)
                _roots[i].transform.Translate(_translation, Space.World);
        }





        //------- INTERNAL -------//


        static readonly Action<int, object> GetRootGameObjectsInternal = ReflectionUtility.getStaticDelegate<Action<int, object>>(typeof(Scene), "GetRootGameObjectsInternal");

        //NOTE 这是程序集internal访问权限的接口，以后说不定要改签名不兼容，只能当临时方案
        public static void getRootGameObjectsInternal(this Scene _this, List<GameObject> _rootGameObjects)
        {
            // Capacity is raised to rootCount up front, so the list already has room for every
            // root before the reflected call fills it.
            if (_rootGameObjects.Capacity < _this.rootCount)
                _rootGameObjects.Capacity = _this.rootCount;

            // The list is cleared before the validity check, so the caller's list is left empty
            // even when the method throws.
            _rootGameObjects.Clear();
            if (!_this.IsValid())
                throw new ArgumentException("The scene is invalid.");

            // A scene with no roots returns early with an empty list and skips the reflected call.
            if (_this.rootCount == 0)
                return;

            // The scene's hash code is the handle passed to the reflected method to identify the
            // scene.
            int hash = _this.GetHashCode();

            GetRootGameObjectsInternal(hash, _rootGameObjects);
        }

        //NOTE 这是程序集internal访问权限的接口，以后说不定要改签名不兼容，只能当临时方案
        public static GameObject[] getRootGameObjectsInternal(this Scene _this)
        {
            // Fills a pooled list, copies it into the returned array, then gives the list back to
            // the pool.
            var gos = ListPool<GameObject>.shared.acquire();
            _this.getRootGameObjectsInternal(gos);

            var result = gos.ToArray();

            ListPool<GameObject>.shared.release(gos);
            return result;
        }

    }
}
