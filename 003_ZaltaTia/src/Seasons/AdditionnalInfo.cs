/*
 * Attribute that tags a field as needing audio clip details.
 */
namespace ZaltaTia.Seasons
{
	public class AdditionnalInfo : System.Attribute
	{
		public enum Type
		{
			AudioClipDetails
		}
		public		Type	type;

		public AdditionnalInfo(Type type)
		{
			this.type	= type;
		}
	}
}
