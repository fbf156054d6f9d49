/*
 * Exposes EelVortexSituationBase.deactivateAllSituations as an instance method that does nothing
 * outside play mode.
 */
using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	public abstract class CutsceneVortexHelper : BaseMonoBehaviour
	{
		public void deactivateAllSituations() {
			if(!Application.isPlaying)
				return;
			
			EelVortexSituationBase.deactivateAllSituations();
		}
	}
}
