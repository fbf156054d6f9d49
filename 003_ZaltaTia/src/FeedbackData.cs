/*
 * Groups the optional audio, prefab, camera and rumble parts of one feedback;
 * FeedbackInstance.play starts each part that is set.
 */
using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	using FeedbackPrefab = ZaltaTia.Seasons.FeedbackPrefab;

	[System.Serializable]
	public class FeedbackData
	{
		public AudioNodes audio;
		public FeedbackPrefab prefab;
		public FeedbackCamera camera;
		public FeedbackRumble rumble;
	}
}
