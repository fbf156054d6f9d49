using ZaltaTia.Seasons;

namespace ZaltaTia
{
	/// <summary>
	/// Holds a persistent value and a session value, each saved to and read from its own container.
	/// </summary>
	public abstract class FullArchive<TPersistent, TSession> : BaseArchive
	{
		public TPersistent persistent;
		public TSession session;

		protected override bool savePersistent(int _id, ArchiveContainer _container)
		{
			_container.save(_id, persistent);
			return true;
		}

		protected override bool readPersistent(int _id, ArchiveContainer _container)
		{
			return _container.read(_id, out persistent);
		}

		protected override bool saveSession(int _id, ArchiveContainer _container)
		{
			_container.save(_id, session);
			return true;
		}

		protected override bool readSession(int _id, ArchiveContainer _container)
		{
			return _container.read(_id, out session);
		}
	}
}
