using UnityEngine;

namespace ZaltaTia.Seasons
{
	/// <summary>
	/// Handle boolean markers to group boolean variabe and inforce when enabling them in inspector or not.
	/// </summary>
	public class EnableGroupAttribute : System.Attribute
	{
		public enum Type
		{
			Generic,
			Attenuation
		}
		public		Type	type;
		public		bool	start		= true;
		
		public EnableGroupAttribute(bool _start)
		{
			start		= _start;
			type		= Type.Generic;
		}
		/// <summary>
		/// The one-argument form always uses Generic; this form lets attenuation groups be told
		/// apart.
		/// </summary>
		public EnableGroupAttribute(bool _start, Type _type)
		{
			start		= _start;
			type		= _type;
		}
	}
}
