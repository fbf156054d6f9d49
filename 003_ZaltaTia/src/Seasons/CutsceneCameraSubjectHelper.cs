/*
 * Adds a BoxCameraSubject to the camera manager with subjectIn and removes it with subjectOut,
 * storing the matching transition duration on the subject first; outside play mode both return
 * immediately.
 */
using UnityEngine;

namespace ZaltaTia.Seasons
{
	//! Helper to help you control which subject is focused by the camera.
	public abstract class CutsceneCameraSubjectHelper : BaseMonoBehaviour
	{
		public BoxCameraSubject subject;
		public float transitionDurationIn = 1.0f;
		public float transitionDurationOut = 1.0f;
		
		public void subjectIn()
		{
			if (!Application.isPlaying)
			{
				return;
			}
			
			subject.inDuration = transitionDurationIn;
			Manager.camera.register(subject, true, transitionDurationIn);
		}
		
		public void subjectOut()
		{
			if (!Application.isPlaying)
			{
				return;
			}
			
			subject.outDuration = transitionDurationOut;
			Manager.camera.unregister(subject, transitionDurationOut);
		}
	}
}
