/*
 * Cave variant of the altar tease area, adding nothing to the base.
 */
namespace ZaltaTia.Seasons
{
	abstract public class CaveAltarTeaseGameplayArea : BaseAltarTeaseGameplayArea
	{
	}
}
