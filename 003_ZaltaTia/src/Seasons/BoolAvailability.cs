using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	// just to define.cs new common enums not part of specific frameworks. 
	//
	[Flags]
	public enum BoolAvailability {
		/// <summary>
		/// Flags: Editor|Build is 5, which enables a setting in the editor and in release builds.
		/// </summary>
		Editor	=1<<0,
		[ZaltaTia.Label("Dev Build",null)]
		DevelopmentBuild=1<<1,
		Build=1<<2,
		
	}
}
