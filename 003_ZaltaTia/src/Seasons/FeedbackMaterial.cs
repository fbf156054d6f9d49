/*
 * Empty abstract scriptable object base that declares no members.
 */
namespace ZaltaTia.Seasons
{
	public abstract class FeedbackMaterial : BaseScriptableObject
	{
	}
}
