/*
 * Holds one checkpoint's id, page, region and facing direction.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public struct CheckpointInfo {
		public int id;
		public int page;
		public RegionId region;
		public bool facingRight;
	}
}
