/*
 * A ScriptableObject holding one MarkerAction; FeedbackPlayer passes markers to its
 * onFeedbackMarker listeners.
 */
using UnityEngine;

namespace ZaltaTia
{
	public abstract class FeedbackMarker : BaseScriptableObject
	{
		public enum MarkerAction {
			None,
			Explode,
			Spit,
			Appear,
			Eat,
		}
		public MarkerAction action;
	}
}
