/*
 * Groups regions under one branch id and can unload all of them or all but one. It catches any
 * exception a region throws, so the remaining regions still get unloaded.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZaltaTia.Seasons {
	public abstract class StreamingBranch : BaseMonoBehaviour {
		[FormerlySerializedAs("areas")]
		public StreamingRegion[] regions;
		public StreamingWorld world;
		public BranchId id;

		/// <summary>
		/// Uses the id label only when the branch sits on the same GameObject as its world.
		/// </summary>
		public override string ToString() {
			if(world.gameObject == gameObject) {
				return id.label();
			}
			return base.ToString();
		}

		/// <summary>
		/// Indexes by the enum's integer value, so each region must sit at the position of its
		/// RegionId.
		/// </summary>
		public StreamingRegion this[RegionId _id] => regions[(int)_id];

		public void unload() {
			for(int _i = 0; _i < regions.Length; _i++) {
				try {
					regions[_i].unload();
				} catch(Exception) {
					// booh
				}
			}
		}

		public void unloadExcept(RegionId _regionId) {
			for(int _i = 0; _i < regions.Length; _i++) {
				try {
					StreamingRegion _region = regions[_i];
					if(_region.id != _regionId) {
						_region.unload();
					}
				} catch(Exception) {
					// booh
				}
			}
		}
	}
}
