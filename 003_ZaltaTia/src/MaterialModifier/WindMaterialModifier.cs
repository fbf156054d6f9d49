/*
 * Declares the contract for objects that write values into a MaterialPropertyBlock, plus a flags
 * enum of wind mask channels.
 */
using System;

using UnityEngine;

namespace ZaltaTia.MaterialModifier {
	//================================================================================
	//	
	public interface IMaterialModifier {
		void fillBlock(MaterialPropertyBlock _block);
		bool isMultiSeason { get; }
		bool allowHideInInspector {get;}
	}
}

namespace ZaltaTia
{		
	//================================================================================
	//	
	[Flags]
	public enum WindMaskChannel {
		/// <summary>
		/// Each channel is a single bit (1, 2, 4), so channels combine; One|Three is 5.
		/// </summary>
		One = 1<<0,
		Two = 1<<1,
		Three = 1<<2,
	}
}
