namespace ZaltaTia.Seasons
{
    /// <summary>
    /// Pending integration
    /// </summary>
    public abstract class FeedbackBankPendingIntegration : BaseScriptableObject
    {


    }
}
