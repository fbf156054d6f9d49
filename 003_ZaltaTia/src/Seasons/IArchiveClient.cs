/*
 * Exposes, read only, the archive an object works with.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IArchiveClient {
		BaseArchive archive {get;}
	}
}
