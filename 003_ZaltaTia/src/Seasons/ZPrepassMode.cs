/*
 * Names two choices, NoPass and ZPrepass; no behaviour is defined here.
 */
namespace ZaltaTia.Seasons
{
	public enum ZPrepassMode
	{
		NoPass,
		ZPrepass,
	}
}
