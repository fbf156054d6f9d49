/*
 * Adds a runtime instant season change to the editor callback it inherits.
 */
namespace ZaltaTia.Seasons {
	//--------------------------------------------------------------------------------
	//
	public interface ISeasonInstantChangeListener : IEditorSeasonInstantChangeListener {
		void onSeasonInstantChange(Season _season);
	}
}
