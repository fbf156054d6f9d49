using UnityEngine;

namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Saves and reads one object's state under an id, with separate persistent and session
    /// containers. The has flags record whether each part was written or found.
    /// </summary>
    public abstract class BaseArchive
    {
        public int seasonChangeCount;
        #region Abstract
        protected abstract bool savePersistent(int _id, ArchiveContainer _container);
        protected abstract bool readPersistent(int _id, ArchiveContainer _container);
        protected abstract bool saveSession(int _id, ArchiveContainer _container);
        protected abstract bool readSession(int _id, ArchiveContainer _container);
        #endregion
        #region Public
        public bool hasPersistent { get; protected set; }
        public bool hasSession { get; protected set; }
        public void save(int _id, ArchiveContainer _persistent, ArchiveContainer _session)
        {
            hasPersistent = savePersistent(_id, _persistent);
            hasSession = saveSession(_id, _session);
        }

        public void read(int _id, ArchiveContainer _persistent, ArchiveContainer _session, int _seasonChangeCount)
        {
            hasPersistent = readPersistent(_id, _persistent);
            hasSession = readSession(_id, _session);
            // seasonChangeCount is updated only on read, never by save.
            seasonChangeCount = _seasonChangeCount;
        }
        #endregion
    }

    /// <summary>
    /// Holds one persistent value. Session storage is unused, so hasSession is always false after
    /// save or read.
    /// </summary>
    public abstract class PersistentArchive<TPersistent> : BaseArchive
    {
        public TPersistent persistent;

        protected override bool savePersistent(int _id, ArchiveContainer _container)
        {
            _container.save (_id, persistent);
            return true;
        }

        protected override bool readPersistent(int _id, ArchiveContainer _container)
        {
            return _container.read<TPersistent>(_id, out persistent);
        }

        protected override bool saveSession(int _id, ArchiveContainer _container)
        {
            return false;
        }

        protected override bool readSession(int _id, ArchiveContainer _container)
        {
            return false;
        }
    }

}
