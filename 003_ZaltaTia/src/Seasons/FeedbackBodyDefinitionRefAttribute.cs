/*
 * Marker PropertyAttribute with no members; any effect comes from code that checks for it.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
    public class FeedbackBodyDefinitionRefAttribute : PropertyAttribute
    {
    }
}
