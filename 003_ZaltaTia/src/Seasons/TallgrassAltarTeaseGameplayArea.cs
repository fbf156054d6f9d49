/*
 * Tallgrass altar tease area; all behaviour comes from BaseAltarTeaseGameplayArea.
 */
namespace ZaltaTia.Seasons
{
	public abstract class TallgrassAltarTeaseGameplayArea : BaseAltarTeaseGameplayArea
	{
	}
}
