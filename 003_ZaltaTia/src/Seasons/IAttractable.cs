/*
 * Lets an IAttractor act on an object, returning a bool result.
 */
using UnityEngine;

namespace ZaltaTia.Seasons {
	//================================================================================
	//
	public interface IAttractable {		
		bool attract(IAttractor _attractor);
	}
}
