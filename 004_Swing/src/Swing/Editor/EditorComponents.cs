namespace Swing.Editor
{
	// Editor helpers placed in scenes. Their work is editor-only, so outside the editor they are
	// empty components; the global classes in 002_CinemaDirector/src make them concrete.

	public abstract class DebugProxy : ZaltaTia.BaseMonoBehaviour {
	}

	public abstract class EditorVisibilityLayer : ZaltaTia.BaseMonoBehaviour {
	}

	public abstract class ExtractToPrefab : ZaltaTia.BaseMonoBehaviour {
	}

	public abstract class PlatformDependent : ZaltaTia.BaseMonoBehaviour {
	}

	public abstract class SceneViewCamera : ZaltaTia.BaseMonoBehaviour {
	}
}
