/*
 * Empty abstract component base for quest UI, marked with IEditorOnly.
 */
using Swing.Editor;

namespace ZaltaTia.Seasons {
	public abstract class QuestUI : BaseMonoBehaviour, IEditorOnly {}
}
