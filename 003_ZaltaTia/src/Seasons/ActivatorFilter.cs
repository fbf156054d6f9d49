/*
 * Bit flags for kinds of activator; Player|Spirit is 5, so several combine.
 */
using System;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	[Flags]
	public enum ActivatorFilter {		
		Player	= 1<<0,
		Jellyfish	= 1<<1,
		Spirit = 1<<2,
		Crawler = 1<<3,
		Locust = 1<<4
	}
}
