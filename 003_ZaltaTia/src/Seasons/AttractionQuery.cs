/*
 * Event payload carrying a single acceptQuery flag, which starts out true.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using UnityEngine;
using Swing.Geometry;


namespace ZaltaTia.Seasons
{
	public class AttractionQuery : EventData
	{
		public bool acceptQuery = true;
	}
}
