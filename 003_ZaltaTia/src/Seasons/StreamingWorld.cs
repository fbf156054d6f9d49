/*
 * Sits at the top of the streaming hierarchy. It registers itself with Manager.streaming on Awake
 * and clears that registration on destroy. init numbers every branch's pages, and unload calls and
 * page lookups are passed on to branches and regions.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

namespace ZaltaTia.Seasons {
	public abstract class StreamingWorld : BaseMonoBehaviour {
		[FormerlySerializedAs("regions")]
		public StreamingBranch[] branches;

		[FormerlySerializedAs("allAreas")]
		public StreamingRegion[] allRegions;

		/// <summary>
		/// Both indexers use the enum's integer value as the array position, so branches and
		/// allRegions must be stored in enum order; findRegion searches by id instead.
		/// </summary>
		public StreamingBranch this[BranchId _id] => branches[(int)_id];
		public StreamingRegion this[RegionId _id] => allRegions[(int)_id];
		public StreamingPage this[RegionId _id, int _pageIndex] => allRegions[(int)_id].ldPages[_pageIndex];

		public StreamingRegion findRegion(RegionId _regionId) {
			return allRegions.find(r => r.id == _regionId);
		}

		protected override void Awake() {
			base.Awake();
			Manager.streaming.setWorld(this);
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			Manager.streaming.setWorld(null);
		}

		/// <summary>
		/// Must run before page indices or preload lists are used. The world counter runs across
		/// all branches, while the branch counter restarts for each branch. Example: with two
		/// regions of two pages per branch, the first page of the second branch gets indexInBranch
		/// 0 and indexInWorld 4.
		/// </summary>
		public void init() {
			int _pageIndexInWorld = 0;
			for(int _branchIndex = 0; _branchIndex < branches.Length; _branchIndex++) {
				StreamingBranch _branch = branches[_branchIndex];
				int _pageIndexInBranch = 0;
				for(int _regionIndex = 0; _regionIndex < _branch.regions.Length; _regionIndex++) {
					StreamingRegion _region = _branch.regions[_regionIndex];
					_region.init(this, ref _pageIndexInBranch, ref _pageIndexInWorld);
				}
			}
		}

		public void unloadAllBranches() {
			foreach(StreamingBranch _region in branches) {
				_region.unload();
			}
		}

		public void unloadAllBranchesExcept(RegionId _regionId) {
			foreach(StreamingBranch _region in branches) {
				_region.unloadExcept(_regionId);
			}
		}

		/// <summary>
		/// Returns the first match in allRegions order, or null.
		/// </summary>
		public StreamingPage findLdPage(Scene _ldScene) {
			foreach(StreamingRegion _region in allRegions) {
				StreamingPage _page = _region.findLdPage(_ldScene);
				if(_page) { return _page; }
			}
			return null;
		}
		
		public StreamingPage findPage(Scene _scene, bool _ldPagesOnly = false, SubSceneTypeMask _mask = SubSceneTypeMask.All) {
			return findPage(_scene, out _, _ldPagesOnly, _mask);
		}
		
		/// <summary>
		/// Stops at the first region that finds a page. Each region overwrites _type, so -1 is
		/// written again when nothing matches.
		/// </summary>
		public StreamingPage findPage(Scene _scene, out SubSceneType _type, bool _ldPagesOnly = false, SubSceneTypeMask _mask = SubSceneTypeMask.All) {
			foreach(StreamingRegion _region in allRegions) {
				StreamingPage _page = _region.findPage(_scene, out _type, _ldPagesOnly, _mask);
				if(_page) { return _page; }
			}
			_type = (SubSceneType)(-1);
			return null;
		}
	}
}
