using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace ZaltaTia
{
    /// <summary>
    /// Tracks items taken from its own pool. items is a read-only live view of them.
    /// </summary>
    [System.Serializable]
    public class Spawner<T> where T : UnityEngine.Component
    {
        #region Fields
        public T prefab;
        #endregion

        #region Readonly & Static Fields
        readonly List<T> m_items = new List<T> ();
        readonly SpawnPool<T> pool = new SpawnPool<T> ();
        #endregion
        #region Control
        UnityEngine.Transform root;
        public Spawner()
        {
            items = m_items.AsReadOnly();            
        }
        /// <summary>
        /// Must run before acquire. The prefab is copied into the pool here, so a later prefab
        /// change has no effect.
        /// </summary>
        public void init(UnityEngine.Transform _owner)
        {
            pool.prefab = prefab;
            initSpawnRoot(_owner);
        }
        public void destroy()
        {
            releaseAll();
            pool.destroy();
            ObjectExt.destroyGameObject(ref root);
        }
        public T acquire()
        {
            T item = pool.acquire(root);
            m_items.Add(item);
            return item;
        }
        public void release(T _item)
        {
            // Released items stay inactive under root, since the parent is kept.
            pool.release(_item, false);
            m_items.Remove(_item);
        }
        public void releaseAll()
        {
            pool.release(m_items, false);
            m_items.Clear();
        }
        void initSpawnRoot(UnityEngine.Transform _owner)
        {
            // With no owner, root stays unset and acquired items are not reparented.
            if (!_owner) return;
            if (!root)
            {
                // Reuses an existing child named "spawns" before creating one.
                root = _owner.Find("spawns") ?? new UnityEngine.GameObject("spawns").transform;
                root.SetParent(_owner, false);
            }
        }
        #endregion

        #region Properties
        #region Readonly & Static Properties
        public readonly System.Collections.ObjectModel.ReadOnlyCollection<T> items;
        #endregion
        public int poolCount { get { return pool.count; } }
        public int count { get { return m_items.Count; } }
        #endregion
    }

    [System.Serializable]
    public class Spawner : Spawner<UnityEngine.Transform>
    {
    }

    /// <summary>
    /// Stack-backed pool, so the last item released is the first reused. Items are created only
    /// when the stack is empty.
    /// </summary>
    public class SpawnPool<T> where T : UnityEngine.Component
    {
        #region Fields
        public T prefab;
        #endregion

        #region Readonly & Static Fields
        readonly Stack<T> items = new Stack<T>();
        #endregion
        #region Control
        public T acquire(UnityEngine.Transform _parent)
        {
            var item = items.Count > 0 ? items.Pop() : createItem(_parent);
            onAcquireItem(item, _parent);
            return item;
        }
        public void release(T _item, bool _resetParent = true)
        {
            if (!_item) return;
            items.Push(_item);
            onReleaseItem(_item, _resetParent);
        }
        public void release(IList<T> _items, bool _resetParent = true)
        {
            // Pushing in reverse leaves _items[0] on top, so it is handed out first next time.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                release (_items [i], _resetParent);
            }
        }
        public void destroy()
        {
            trim(0);
        }
        /// <summary>
        /// Destroys pooled items until at most _maxSize remain; items out in use are never touched.
        /// </summary>
        public void trim(int _maxSize)
        {
            while (items.Count > _maxSize)
            {
                destroyItem(items.Pop());
            }
        }
        T createItem(UnityEngine.Transform _parent)
        {
            return BaseMonoBehaviour.instantiate(prefab, _parent);
        }
        void destroyItem(T _item)
        {
            _item.destroyGameObject();
        }
        void onAcquireItem(T _item, UnityEngine.Transform _parent)
        {
            if (_parent) _item.transform.SetParent(_parent, false);
            _item.gameObject.SetActive(true);
        }
        /// <summary>
        /// A released item is deactivated, and its parent is cleared only when _resetParent is
        /// true.
        /// </summary>
        void onReleaseItem(T _item, bool _resetParent)
        {
            if (!_item) return;
            _item.gameObject.SetActive(false);
            if (_resetParent) _item.transform.SetParent(null, false);
        }
        #endregion
        #region Properties
        public int count { get { return items.Count; } }
        #endregion
    }
}
