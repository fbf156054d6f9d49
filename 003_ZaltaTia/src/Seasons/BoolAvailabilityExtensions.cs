/*
 * Tells whether a BoolAvailability flag set applies here: the editor tests only the Editor bit,
 * development builds only DevelopmentBuild, and other builds only Build.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	internal static class BoolAvailabilityExtensions
	{
		public static bool isTrue(this BoolAvailability _availability)
		{
			if(Application.isEditor)
			{
				return ((_availability & BoolAvailability.Editor) != 0);
			}
			else if(Debug.isDebugBuild)
			{
				return ((_availability & BoolAvailability.DevelopmentBuild) != 0);
			}
			else
			{
				return ((_availability & BoolAvailability.Build) != 0);
			}
		}
	}
}
