namespace ZaltaTia
{
	/// <summary>
	/// A bare game component with nothing of its own, for objects that only need one to exist.
	/// </summary>
	public abstract class MonoBehaviourProxy : BaseMonoBehaviour
	{
	}
}
