/*
 * A base archive that saves and restores a single session value under the given id. Saving the
 * session always reports success, while reading reports whatever the container's read returns.
 * Both persistent methods store nothing and return false.
 */
using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	public abstract class SessionArchive<TSession> : BaseArchive
	{
		public TSession session;
		
		protected override bool saveSession(int _id, ArchiveContainer _container) {
			_container.save(_id, this.session);
			return true;
		}
		
		protected override bool readSession(int _id, ArchiveContainer _container) {
			return _container.read(_id, out this.session);
		}
		
		protected override bool savePersistent(int _id, ArchiveContainer _container) {
			return false;
		}
		
		protected override bool readPersistent(int _id, ArchiveContainer _container) {
			return false;
		}
	}
}
