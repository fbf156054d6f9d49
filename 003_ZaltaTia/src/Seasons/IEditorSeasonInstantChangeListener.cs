/*
 * Receives the season when an instant season change is made in the editor.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface IEditorSeasonInstantChangeListener {
		void onEditorSeasonInstantChange(Season _season);
	}
}
