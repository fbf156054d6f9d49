/*
 * Empty abstract base for feedback tag types, deriving from BaseScriptableObject.
 */
namespace ZaltaTia.Seasons
{
    public abstract class FeedbackTag : BaseScriptableObject
    {
    }
}
