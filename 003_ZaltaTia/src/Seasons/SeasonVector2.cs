using UnityEngine;
using Swing;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Class providing a Vector2 value for each season.
	/// </summary>
	[System.Serializable]
	public struct SeasonVector2 {
	
		/// <summary>
		/// The value for Spring.
		/// </summary>
		public Vector2 spring;
		
		/// <summary>
		/// The value for Summer.
		/// </summary>
		public Vector2 summer;
		
		/// <summary>
		/// The value for Autumn.
		/// </summary>
		public Vector2 autumn;
		
		/// <summary>
		/// The value for Winter.
		/// </summary>
		public Vector2 winter;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ZaltaTia.Seasons.SeasonVector2"/> struct.
		/// </summary>
		/// <param name='_value'>
		/// The value used for all 4 seasons.
		/// </param>
		public SeasonVector2(Vector2 _value) {
			this.spring = _value;
			this.summer = _value;
			this.autumn = _value;
			this.winter = _value;
		}
		
		/// <summary>
		/// An indexer so you can access it with an index.
		/// </summary>
		/// <value>
		/// The value for the requested season.
		/// </value>
		public Vector2 this[Season _season] {
			get {
				switch(_season) {
				case Season.Spring: 	return this.spring;
				case Season.Summer: 	return this.summer;
				case Season.Autumn: 	return this.autumn;
				case Season.Winter: 	return this.winter;
				}
				// Reached only for a value outside the four named seasons, such as a cast integer.
				// The setter throws the same way.
				throw new System.ArgumentOutOfRangeException("_season");
			}
			set {
				switch(_season) {
				case Season.Spring: 	this.spring = value; return;
				case Season.Summer: 	this.summer = value; return;
				case Season.Autumn: 	this.autumn = value; return;
				case Season.Winter: 	this.winter = value; return;
				}
				throw new System.ArgumentOutOfRangeException("_season");
			}
		}
		
		/// <summary>
		/// The value corresponding to the current season.
		/// Is not the lerped value if a transition is occuring.
		/// </summary>
		/// <value>
		/// The target value.
		/// </value>
		public Vector2 target {
			// Reads the current season directly, so during a transition this jumps to the
			// destination instead of blending.
			get { return this[Manager.seasons.season]; }
		}
		
		/// <summary>
		/// The lerped value between two seasons, or the target value if no transition is occuring.
		/// </summary>
		/// <value>
		/// The lerped value.
		/// </value>
		public Vector2 lerp {
			get {
				if(Manager.seasons.isTransitioning) {
					var seasons = Manager.seasons;
					// Blends from the outgoing season to the incoming one. For example, (0,0) to
					// (10,4) at lerp 0.25 gives (2.5,1). Vector2.Lerp clamps the factor to 0..1.
					return Vector2.Lerp(this[seasons.from], this[seasons.to], seasons.lerp);
				}
				return this.target;
			}
		}
	}
}
