/*
 * Empty event; PlayerAI reacts by giving control back to the user.
 */
namespace ZaltaTia.Seasons
{
    public class GiveControlBackEvent : EventData
    {
    }
}
