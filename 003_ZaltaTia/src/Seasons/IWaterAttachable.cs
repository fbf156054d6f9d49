using Swing.Geometry;

namespace ZaltaTia.Seasons {
	using Ribbon = Swing.Geometry.Ribbon;

	//--------------------------------------------------------------------------------
	//
	public interface IWaterAttachable {
		/// <summary>
		/// Called when the water ribbon it is attached to grows or shrinks: _cursor is the
		/// ribbon's appear cursor and _lengthCursor its visible length.
		/// </summary>
		void onCursorChanged(Ribbon _ribbon, float _cursor, float _lengthCursor);
	}
}
