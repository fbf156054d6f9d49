namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ICutsceneCursorMove {
		void onMoveBegin(CutsceneCursorMoveData _data);
		/// <summary>
		/// _moveProgress01 runs from 0 at the start of the move to 1 at its end.
		/// </summary>
		void onMove(CutsceneCursorMoveData _data, float _moveProgress01);
		void onMoveEnd(CutsceneCursorMoveData _data);
	}
}
