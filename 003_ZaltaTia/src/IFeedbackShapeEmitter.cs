using UnityEngine;
using ZaltaTia.Seasons;

namespace ZaltaTia
{
	/// <summary>
	/// Where a feedback is emitted from: the shape and settings its audio and visuals read.
	/// </summary>
	public interface IFeedbackShapeEmitter
	{
		bool defaultEmitter { get; }
		bool matchTag(FeedbackEmitterTag _tag);
		float speed { get; set; }
		Transform transform { get; }
		FeedbackShapeEmitter.AudioData audio { get; }
		FeedbackShapeEmitter.VisualData visual { get; }
		float evaluateAttenuationMultiplier();
		float evaluatePanning();
		bool muted { get; }
		Rect evaluateBoundingRect();
		FeedbackShapeEmitterData.Type shape { get; }
		bool isCustomEmitter { get; }
		BaseMonoBehaviour userData { get; }
	}

	/// <summary>
	/// An indexed list of emitters, emitter(0) to emitter(count - 1).
	/// </summary>
	public interface IFeedbackShapeEmitterContainer
	{
		int count { get; }
		IFeedbackShapeEmitter emitter(int _index);
	}
}
